/*
 * Code-behind for a page that lists settings adapters; selecting a list element runs that
 * element's adapter click action through TaskUtils.DoAction. A page-level flag keeps a second
 * selection from starting another action while one is still running.
 */
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using ObvaVex.Mobile.Services;
using ObvaVex.Utils;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class SyncPacketsView : InitContentPage
    {
        /// <summary>
        /// True only while an adapter's OnClick is running, so that selections arriving meanwhile
        /// are dropped.
        /// </summary>
        private bool isPerformingAction;

        public SyncPacketsView()
        {
            InitializeComponent();
        }

        private void ListView_ItemSelected(object sender, EventArgs e)
        {
            // Uses the sending element's own binding context, not the selected item from the event
            // arguments.
            object context = (sender as VisualElement)?.BindingContext;
            // Elements bound to any other type do nothing.
            if (context is SettingsViewModel.SettingAdapter adapter)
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
                            isPerformingAction = false;
                        }
                    }
                }, $"{nameof(ListView_ItemSelected)}");
        }
    }
}
