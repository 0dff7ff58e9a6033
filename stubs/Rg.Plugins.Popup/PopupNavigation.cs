// Stands in for Rg.Plugins.Popup.Services.PopupNavigation (the package is not served): popups are
// pushed on and removed from the app's modal navigation stack
// (Application.Current.MainPage.Navigation), and PopupStack lists the ones shown, oldest first.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>Shows and closes popups.</summary>
    public class PopupNavigation
    {
        private static readonly Lazy<PopupNavigation> instance = new Lazy<PopupNavigation>(() => new PopupNavigation());

        private readonly List<PopupPage> popupStack = new List<PopupPage>();

        /// <summary>Gets the single instance.</summary>
        public static PopupNavigation Instance => instance.Value;

        /// <summary>Gets the popups shown, oldest first.</summary>
        public ReadOnlyCollection<PopupPage> PopupStack
        {
            get { lock (popupStack) return popupStack.ToList().AsReadOnly(); }
        }

        private static INavigation Navigation => Application.Current.MainPage.Navigation;

        /// <summary>Shows a popup on top of the modal stack.</summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (popupStack)
            {
                if (popupStack.Contains(page))
                    throw new InvalidOperationException("The popup is already shown.");
                popupStack.Add(page);
            }
            return Invoke(() => Navigation.PushModalAsync(page, animate));
        }

        /// <summary>Closes the popup on top.</summary>
        public Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (popupStack)
            {
                if (popupStack.Count == 0)
                    throw new IndexOutOfRangeException("No popup to close.");
                page = popupStack[popupStack.Count - 1];
            }
            return RemovePageAsync(page, animate);
        }

        /// <summary>Closes every popup.</summary>
        public async Task PopAllAsync(bool animate = true)
        {
            foreach (var page in PopupStack.Reverse())
                await RemovePageAsync(page, animate);
        }

        /// <summary>Closes a popup wherever it is on the stack.</summary>
        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            lock (popupStack)
            {
                if (!popupStack.Remove(page))
                    throw new InvalidOperationException("The popup is not shown.");
            }
            return Invoke(async () =>
            {
                var navigation = Navigation;
                if (!navigation.ModalStack.Contains(page))
                    return;
                // Forms only pops the top modal page: the pages above go and come back, and so does a page pushed
                // while this pops (work runs on the calling thread here, so another thread can push meanwhile).
                var above = new Stack<Page>();
                Page popped;
                while ((popped = await navigation.PopModalAsync(false)) != page)
                    above.Push(popped);
                while (above.Count > 0)
                    await navigation.PushModalAsync(above.Pop(), false);
            });
        }

        private static Task Invoke(Func<Task> action)
        {
            if (!Device.IsInvokeRequired)
                return action();
            var done = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try { await action(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }
    }
}
