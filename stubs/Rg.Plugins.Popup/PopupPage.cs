// Stands in for Rg.Plugins.Popup.Pages.PopupPage (the package is not served): a ContentPage that
// PopupNavigation shows on the app's modal navigation stack. Only the members the app calls.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>A page shown over the current page by <see cref="Services.PopupNavigation"/>.</summary>
    public class PopupPage : ContentPage
    {
        /// <summary>Identifies the <see cref="CloseWhenBackgroundIsClicked"/> property.</summary>
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        /// <summary>Identifies the <see cref="HasKeyboardOffset"/> property.</summary>
        public static readonly BindableProperty HasKeyboardOffsetProperty =
            BindableProperty.Create(nameof(HasKeyboardOffset), typeof(bool), typeof(PopupPage), true);

        /// <summary>Gets or sets whether a tap outside the popup closes it.</summary>
        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        /// <summary>Gets or sets whether the popup moves up over the keyboard (kept for the XAML; nothing to move here).</summary>
        public bool HasKeyboardOffset
        {
            get => (bool)GetValue(HasKeyboardOffsetProperty);
            set => SetValue(HasKeyboardOffsetProperty, value);
        }

        /// <summary>Called for the hardware back button; returning false lets the popup close.</summary>
        protected override bool OnBackButtonPressed() => false;
    }
}
