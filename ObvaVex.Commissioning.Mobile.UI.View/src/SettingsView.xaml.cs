/*
 * Settings page that adds toolbar items on appearing and clears them on disappearing. It colors
 * its background by connection state whenever the binding context changes. A tapped option runs
 * its OnClick through TaskUtils.DoAction, with a flag that skips a new option while another is
 * inside OnClick.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class SettingsView : OptionMenuContentPage
    {
        /// <summary>
        /// True only while an adapter's OnClick call is running inside the DoAction lambda.
        /// </summary>
        private bool isPerformingAction = false;
        
        private SettingsViewModel ViewModel => BindingContext as SettingsViewModel;
        
        public SettingsView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            OnToolbarItemAdded();
            // After 500 ms, cancels the view model's CustomCancellationToken, doing nothing if the
            // view model or token is null.
            TaskUtils.DoActionDelayed(500, ()=>
            {
                ViewModel?.CustomCancellationToken?.Cancel();
            }, "OnAppearing");
            
        }

        protected override void OnDisappearing()
        {
            this.ToolbarItems.Clear();
            base.OnDisappearing();
        }

        protected override void OnBindingContextChanged()
        {
              base.OnBindingContextChanged();
              // AccentColor only when IsConnected is true; otherwise PagesBackgroundColor,
              // including when the binding context is not a SettingsViewModel.
              BackgroundColor = ViewModel?.IsConnected ?? false ? (Color)Application.Current.Resources["AccentColor"] : (Color)Application.Current.Resources["PagesBackgroundColor"];
        }

        private void ListView_ItemSelected(object sender, System.EventArgs e)
        {
            var context = (sender as VisualElement)?.BindingContext;

            // The adapter is read from the sender's binding context, not from the event arguments;
            // other items are ignored.
            if (context is SettingsViewModel.SettingAdapter adapter)
            {
                TaskUtils.DoAction(() =>
               {
                   if (!isPerformingAction)
                   {
                       isPerformingAction = true;
                       try
                       {
                           adapter?.OnClick.Invoke(adapter);
                       }
                       finally
                       {
                           // Cleared once OnClick returns, whether normally or by an exception.
                           isPerformingAction = false;
                       }
                   }
               });
                
            }
        }
    }
}
