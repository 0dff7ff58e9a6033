/*
 * No-op notifications implementation. GetTones returns null, and every beep and vibrate call does
 * nothing.
 */
using ObvaVex.Mobile.Services.Contracts;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public class DefaultNotificationsUtility : INotificationsUtility
    {
        public string[] GetTones()
        {
            return null;
        }

        public void PerformBeep(string tone)
        {
        }

        public void PerformNegativeBeep()
        {
        }

        public void PerformPositiveBeep()
        {
        }

        public void StopBeep()
        {
        }

        public void Vibrate(int milliseconds)
        {
        }
    }
}
