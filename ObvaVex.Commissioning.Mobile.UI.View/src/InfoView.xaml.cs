/*
 * Info page whose Export toolbar item is visible only while the view model reports that device
 * info is selected. The item is checked when the binding context changes and when the page
 * appears, and a PropertyChanged subscription adds or removes it whenever IsDeviceInfoSelected
 * changes. Row taps run the row adapter's OnClick action. A row button opens a context menu with
 * the adapter's MenuActions through the IContextMenuService resolved from IoC.
 */
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoView : OptionMenuContentPage
    {
        /// <summary>
        /// The export toolbar item
        /// </summary>
        private ToolbarItem exportInfosToolbarItem;

        private InfoViewModel subscribedViewModel;

        #region Accessors

        public InfoViewModel ViewModel => BindingContext as InfoViewModel;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoView"/> class.
        /// </summary>
        public InfoView()
        {
            InitializeComponent();

            // Built once. The same instance is added to and removed from ToolbarItems as the
            // selection flips, so the Contains checks can find it.
            exportInfosToolbarItem = new ToolbarItem()
            {
                Text = ApplicaStrings.Export,
                IconImageSource = "ic_toolbar_alarms.png",
                Order = ToolbarItemOrder.Secondary, //priority: Primary, Secondary, Default
            };

            // The command comes from a binding on ExportInfos instead of a direct reference, so it
            // follows the current binding context.
            exportInfosToolbarItem.SetBinding(ToolbarItem.CommandProperty, "ExportInfos");
        }

        #endregion

        #region Initialize

        /// <summary>
        /// Invoked whenever the binding context of the element changes.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            //Check if device info is selected and if so, show export option
            if (exportInfosToolbarItem != null && !ToolbarItems.Contains(exportInfosToolbarItem))
                if (ViewModel?.IsDeviceInfoSelected ?? false)
                {
                    ToolbarItems.Add(exportInfosToolbarItem);
                }

            if (exportInfosToolbarItem != null && ToolbarItems.Contains(exportInfosToolbarItem) && !(ViewModel?.IsDeviceInfoSelected ?? false))
                ToolbarItems.Remove(exportInfosToolbarItem);

            // Called even when nothing was added in this pass.
            OnToolbarItemAdded();

            if (subscribedViewModel != null)
                subscribedViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            subscribedViewModel = ViewModel;

            if (ViewModel != null)
            {
                // Subscribing here lets later changes to IsDeviceInfoSelected add or remove the
                // item without waiting for the page to appear again.
                ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// Invoked whenever the page is about to be shown.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This check can only add the item; removal happens only in the property-change
            // handler.
            if (exportInfosToolbarItem != null && !ToolbarItems.Contains(exportInfosToolbarItem))
                if (ViewModel?.IsDeviceInfoSelected ?? false)
                {
                    ToolbarItems.Add(exportInfosToolbarItem);
                }

            OnToolbarItemAdded();
        }

        /// <summary>
        /// Shows or hides the export option when the device info selection changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsDeviceInfoSelected is handled; every other property name falls through with
            // no effect.
            switch (e.PropertyName)
            {
                case nameof(ViewModel.IsDeviceInfoSelected):
                    if (ViewModel != null)
                    {
                        // This add and the removal below have opposite conditions, so at most one
                        // of them runs for a given change.
                        if (exportInfosToolbarItem != null && !ToolbarItems.Contains(exportInfosToolbarItem) && ViewModel.IsDeviceInfoSelected)
                        {
                            ToolbarItems.Add(exportInfosToolbarItem);
                        }

                        if (exportInfosToolbarItem != null && ToolbarItems.Contains(exportInfosToolbarItem) && !ViewModel.IsDeviceInfoSelected)
                        {
                            ToolbarItems.Remove(exportInfosToolbarItem);
                        }

                        OnToolbarItemAdded();
                    }
                    break;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// The user tapped on a row. This calls the relevant action for the row.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemSelected(object sender, System.EventArgs e)
        {
            var fe = sender as VisualElement;
            // Only senders whose BindingContext is an InfoAdapter react; rows with an unset
            // OnClick do nothing.
            if (fe?.BindingContext is InfoViewModel.InfoAdapter adapter)
            {
                adapter?.OnClick?.Invoke();
            }
        }

        /// <summary>
        /// The user wants to see the context menu of a row.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Clicked(object sender, System.EventArgs e)
        {
            var fe = sender as View;
            if (fe?.BindingContext is InfoViewModel.InfoAdapter adapter)
            {
                // The service is resolved from IoC on every click, not cached on the page.
                var contextMenuService = IoC.Instance.Resolve<IContextMenuService>();
                // The cast requires MenuActions to really be a Dictionary<string, Action<object>>
                // at runtime; an explicit cast to an incompatible type throws
                // InvalidCastException.
                contextMenuService.ShowContextMenu<object>(adapter, fe, (Dictionary<string, Action<object>>)adapter.MenuActions);
            }
        }

        #endregion

    }

}
