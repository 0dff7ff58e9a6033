/*
 * Code-behind for the log settings list. When a selected row's binding context is a LogAdapter,
 * the view calls that adapter's own OnClick callback with the adapter itself; all other rows are
 * ignored.
 */
using System;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Utils;
using ObvaVex;
using Page = Xamarin.Forms.Page;
using PageIos = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;


namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlFilePath("Views/LogSettingsView.xaml")]
    public partial class LogSettingsView : InitContentPage
    {
        /// <summary>
        /// Set while an OnClick callback runs, so a selection that arrives during it is dropped
        /// instead of starting a second callback.
        /// </summary>
        bool isPerformingAction = false;
        public LogSettingsView()
        {
            InitializeComponent();
        }

        private void ListView_ItemSelected(object sender, EventArgs e)
        {
            var nativeView = sender as VisualElement;
            // The sender's binding context is the row item that was tapped.
            var item = nativeView?.BindingContext;

            if (item is LogSettingsViewModel.LogAdapter logAdapter)
            {
                TaskUtils.DoAction(() => 
                {
                    if (!isPerformingAction)
                    {
                        isPerformingAction = true;
                        try
                        {
                            logAdapter?.OnClick?.Invoke(logAdapter);
                        }
                        finally
                        {
                            isPerformingAction = false;
                        }
                    }
                });
            }
        }
    }
}
