using System;
using Android.App;
using Android.Content;

namespace ObvaVex.Mobile.Contracts
{
    /// <summary>
    /// Starts activities of other apps (file pickers, system settings) and gives back their results.
    /// </summary>
    public interface IIntentsLauncher
    {
        /// <summary>
        /// Starts the activity and waits for its result: the data intent, null when it was cancelled.
        /// </summary>
        Intent StartActivityWaitForResult(Intent intent);

        /// <summary>
        /// Starts the activity; <paramref name="onResult"/> gets its result code and data intent when it ends.
        /// </summary>
        void StartAsyncActivity(Intent intent, Action<Result, Intent> onResult);
    }
}
