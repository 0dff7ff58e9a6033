/*
 * Shows a list of string options in a popup and hands the tapped option back through the bound
 * view model. The list height is worked out by measuring each item from its template, stopping
 * before the items would fill half the main page. Tapping an option stores it as a one-element
 * array in Result, fades the item's background, closes the popup if it is still on the popup
 * stack, and then sets the view model's ManualResetEvent so a waiting caller can read Result. The
 * cancel button follows the same path with a null Result.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlFilePath("Views/Dialogs/SelectInputDialogView.xaml")]
    public partial class SelectInputDialogView : PopupPage
    {
        /// <summary>
        /// Read from BindingContext on every access, so it is null until a
        /// SelectInputDialogViewModel is bound.
        /// </summary>
        private SelectInputDialogViewModel ViewModel => (BindingContext as SelectInputDialogViewModel);

        public SelectInputDialogView()
        {
            InitializeComponent();
            // Caps the dialog at 300 units wide, or at the main page width on narrower screens.
            this.Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, 300);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            try
            {
                // Recomputed on every new binding context because the items source, and so the
                // item count, comes from it; any exception while measuring leaves the previous
                // height in place.
                this.collectionView.HeightRequest = newHeight();
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Recursively adds item heights, each plus 20 for spacing, starting at option i with
        /// currentH already used, and stops before the option that would pass half the main page
        /// height. Example: an 800-high page gives a 400 limit, and 60-high items add 80 each.
        /// After five items the total is 400, the sixth would reach 480, so 400 is returned. An
        /// items source that is not an IList&lt;string&gt; counts as empty and gives 0.
        /// </summary>
        private double newHeight(double currentH = 0.0, int i = 0)
        {
            int max = ((this.collectionView.ItemsSource as IList<string>)?.Count) ?? 0;
            if (i >= max)  //max = number of list options
                return currentH;
            else
            {
                View itemTr = (this.collectionView?.ItemTemplate?.CreateContent()) as View;
                itemTr.BindingContext = (this.collectionView.ItemsSource as IList<string>)[i];  //option i
                // The 1000 by 1000 bound lets the templated item report its natural height.
                SizeRequest itemSize = itemTr.Measure(1000, 1000);
                if (currentH + itemSize.Request.Height + 20 > Xamarin.Forms.Application.Current.MainPage.Height * 0.5)
                {
                    return currentH;
                }
                else
                {
                    return newHeight(currentH + itemSize.Request.Height + 20, i + 1);
                }
            }
        }

        private async void NegativeButton_Clicked(object sender, EventArgs e)
        {
            ViewModel.Result = null;
            if (PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await PopupNavigation.Instance.RemovePageAsync(this, true);
            }
            // Set only after the popup has been removed, so the waiting caller resumes with the
            // dialog already gone.
            ViewModel?.ManualResetEvent?.Set();
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The chosen option is the tapped view's binding context, which is the string it was
            // templated with.
            ViewModel.Result = new string[] { (sender as View).BindingContext as string };
            await (sender as View).ChangeBackgroundColorTo(Xamarin.Forms.Color.FromHex("#F7F7F7"));
            if (PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await PopupNavigation.Instance.RemovePageAsync(this, true);
            }
            ViewModel?.ManualResetEvent?.Set();
        }
    }

    /// <summary>
    ///Class to add the async version of 'ChangeBackgroundColorTo'
    /// </summary>
    public static class AnimationExtensions
    {
        /// <summary>
        /// Asynchronous version of 'ChangeBackgroundColorTo' from a Xamarin.Forms.ViewExtensions.
        /// </summary>
        public static Task<bool> ChangeBackgroundColorTo(this VisualElement self, Color newColor, uint length = 250, Easing easing = null)
        {
            // Returned unchanged, as a task that is created but not started, when an animation
            // with this name is already running on the view, since no new animation begins in that
            // case.
            Task<bool> result = new Task<bool>(() => { return false; });

            Color fromColor;
            if (!self.AnimationIsRunning(nameof(ChangeBackgroundColorTo)))
            {
                fromColor = self.BackgroundColor;
                try
                {
                    // Blends each channel linearly as t goes from 0 to 1. For example, at t = 0.5
                    // a red channel going from 0.2 to 1.0 gives 0.6.
                    Func<double, Color> transform = (t) => Color.FromRgba(
                        fromColor.R + t * (newColor.R - fromColor.R),
                        fromColor.G + t * (newColor.G - fromColor.G),
                        fromColor.B + t * (newColor.B - fromColor.B),
                        fromColor.A + t * (newColor.A - fromColor.A));
                    result = TransmuteColorAnimation(self, nameof(ChangeBackgroundColorTo), transform, length, easing);
                    
                }
                catch
                {
                    // If starting the animation throws, the colour it started from is put back.
                    self.BackgroundColor = fromColor;
                }
            }
            return result;
        }

        /// <summary>
        /// Helper to transmute color animation.
        /// </summary>
        private static Task<bool> TransmuteColorAnimation(VisualElement element, string name, Func<double, Color> transform, uint length, Easing easing)
        {
            easing = easing ?? Easing.Linear;
            var taskCompletionSource = new TaskCompletionSource<bool>();

            // Steps every 16 ms. The finished callback passes its flag, which is true when the
            // animation was cancelled, as the task's result.
            element.Animate<Color>(name, transform, color => element.BackgroundColor = color, 16, length, easing, (v, c) => taskCompletionSource.SetResult(c));
            return taskCompletionSource.Task;
        }
    }
}
