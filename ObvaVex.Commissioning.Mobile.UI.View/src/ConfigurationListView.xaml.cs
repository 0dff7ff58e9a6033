/*
 * Lists saved configurations and folders from a ConfigurationsListViewModel, with a text filter
 * and an Import entry in the secondary toolbar. A warning toolbar icon exists only while the view
 * model's CanWarning returns true. Tapping a row opens a folder or applies a configuration, while
 * the cell's own click shows a context menu of actions supplied by the item. The page listens to
 * PropertyChanged for as long as a view model is bound, but to WarningCommandCanExecuteChanged
 * only while it is visible. Toolbar changes made in response to that event run on the UI thread.
 */
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.Styles;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.Resources;
using System;
using System.ComponentModel;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{

    [XamlFilePath("Views/ConfigurationListView.xaml")]
    public partial class ConfigurationsListView : OptionMenuContentPage
    {
        /// <summary>
        /// Resolved from the container when the page is constructed, so the dispatcher service must
        /// be registered before this page is created.
        /// </summary>
        protected readonly IDispatcherService DispatcherService = ObvaVex.IoC.Instance.Resolve<IDispatcherService>();
        private ToolbarItem warningToolbarItem;
        private ToolbarItem importConfigurationToolbarItem;

        private ConfigurationsListViewModel ViewModel => BindingContext as ConfigurationsListViewModel;
        private ConfigurationsListViewModel subscribedViewModel;

        public ConfigurationsListView()
        {
            InitializeComponent(); 
            // Created once and kept for the page's lifetime; only SetImportConfigurationToolbar
            // adds it to ToolbarItems, and its Command binds to the view model's Browse member.
            this.importConfigurationToolbarItem = new ToolbarItem()
            {
                Text = ApplicaStrings.Import,
                Order = ToolbarItemOrder.Secondary,
            };
            importConfigurationToolbarItem.SetBinding(MenuItem.CommandProperty, "Browse");
        }

        /// <summary>
        /// Unsubscribes from the previously subscribed view model, kept in a field since the context
        /// is already replaced here, then subscribes to the new one, so a context swap never leaves two subscriptions. The last
        /// call brings the warning icon in line with the new view model straight away.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            if (subscribedViewModel != null)
                subscribedViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            base.OnBindingContextChanged();
            subscribedViewModel = ViewModel;
            if (ViewModel != null)
                ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            ViewModel_WarningCommandCanExecuteChanged(null, EventArgs.Empty);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            SetImportConfigurationToolbar();
            // Subscribed here and removed in OnDisappearing, giving exactly one subscription per
            // appearance.
            ViewModel.WarningCommandCanExecuteChanged += ViewModel_WarningCommandCanExecuteChanged;
            ViewModel.InitConfigurationListAsync();
        }

        protected override void OnDisappearing()
        {
            ViewModel.WarningCommandCanExecuteChanged -= ViewModel_WarningCommandCanExecuteChanged;
            base.OnDisappearing();
        }

        protected void SetImportConfigurationToolbar()
        {
            // The Contains check means repeated calls, from OnAppearing and from SelectedType
            // changes, add the item only once; OnToolbarItemAdded still runs on every call.
            if (importConfigurationToolbarItem != null && !ToolbarItems.Contains(importConfigurationToolbarItem))
                ToolbarItems.Add(importConfigurationToolbarItem);
            OnToolbarItemAdded();
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke passes the full new text to the view model's FilterText.
            TaskUtils.DoAction(() =>
            {
                ViewModel.FilterText = e.NewTextValue;
            });
        }

        private void ViewModel_WarningCommandCanExecuteChanged(object sender, EventArgs e)
        {
            // Toolbar edits happen inside the UI-thread dispatch, so this handler can be raised
            // from another thread; ViewModel is read again inside the callback.
            DispatcherService.ExecuteOnUiThread(() =>
            {
                if (ViewModel != null)
                {
                    if (ViewModel.CanWarning())
                    {
                        // The icon is created only when absent, so repeated true results never
                        // duplicate it, and it is inserted at index 0 ahead of the other items.
                        if (warningToolbarItem == null)
                        {
                            this.warningToolbarItem = new ToolbarItem()
                            {
                                Text = ApplicaStrings.Warning,
                                IconImageSource = "ic_toolbar_alert.png",
                            };
                            warningToolbarItem.SetBinding(MenuItem.CommandProperty, "Warning");
                            ToolbarItems.Insert(0, warningToolbarItem);
                        }
                    }
                    else
                    {
                        // Removing the item and clearing the field lets the next true result build
                        // a new item.
                        if (warningToolbarItem != null)
                        {
                            this.ToolbarItems.Remove(this.warningToolbarItem);
                            this.warningToolbarItem = null;
                        }
                    }
                }
            });
        }

        private void ListView_ItemSelected(object sender, System.EventArgs e)
        {
            // Rows whose binding context is not a ConfigurationListView_ElementAdapter are
            // ignored.
            if (!((sender as VisualElement)?.BindingContext is ConfigurationListView_ElementAdapter listViewItem)) return;

            if (listViewItem.IsFolder)
                ViewModel.ExecuteOpenFolder(listViewItem);
            else
                ViewModel.ExecuteApply(listViewItem);
        }

        private void CustomViewCell_Clicked(object sender, System.EventArgs e)
        {
            ConfigurationListView_ElementAdapter view = (sender as View).BindingContext as ConfigurationListView_ElementAdapter;
            // The menu actions come from the item's own GetMenuActions delegate, called with the
            // item itself; when the delegate is null, null is passed as the actions.
            ObvaVex.IoC.Instance.Resolve<IContextMenuService>().ShowContextMenu(view, sender as View, view.GetMenuActions?.Invoke(view));
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A change of selected type runs the toolbar setup again, so OnToolbarItemAdded is
                // called for the new type while the Import item stays single.
                case nameof(ConfigurationsListViewModel.SelectedType):
                    SetImportConfigurationToolbar();
                    break;
            }
        }

    }

}
