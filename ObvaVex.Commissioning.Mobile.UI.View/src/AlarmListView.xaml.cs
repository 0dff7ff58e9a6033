/*
 * Alarm and log list page whose secondary toolbar follows the view model's selected tab.
 * OnAppearing builds the reset, clear and refresh items and subscribes to TabChanged;
 * OnDisappearing unsubscribes. The reset and clear items are built only when the active profile
 * has a parameter with the matching attribute. On tab 1 (logs) the page shows send report, clear
 * logs and refresh; on any other tab it shows send report and reset alarms. Tapping an alarm row
 * copies its model into SelectedAlarm.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.WebServices;
using ObvaVex.Commissioning.WebServices.Atvise.Services;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using Rg.Plugins.Popup.Services;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class AlarmListView : OptionMenuContentPage
    {
        /// <summary>
        /// The send report item is built once in the constructor. The other three are rebuilt on
        /// every appearing, and they stay null when their condition is not met.
        /// </summary>
        ToolbarItem sendReportToolbarItem;
        ToolbarItem resetAlarmsToolbarItem;
        ToolbarItem refreshAlarmsToolbarItem;
        ToolbarItem clearLogsToolbarItem;

        /// <summary>
        /// Null when the binding context is not an AlarmListViewModel. OnAppearing dereferences it
        /// unchecked, so the context must be set before the page appears.
        /// </summary>
        private AlarmListViewModel ViewModel
        {
            get { return BindingContext as AlarmListViewModel; }
        }

        public AlarmListView()
        {
            InitializeComponent();

            sendReportToolbarItem = new ToolbarItem() { Text = ApplicaStrings.SendReport, Order = ToolbarItemOrder.Secondary };
            sendReportToolbarItem.SetBinding(MenuItem.CommandProperty, "SendReportCommand");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.TabChanged += ViewModel_TabChanged;

            if (resetAlarmsToolbarItem != null) ToolbarItems.Remove(resetAlarmsToolbarItem);
            if (clearLogsToolbarItem != null) ToolbarItems.Remove(clearLogsToolbarItem);
            if (refreshAlarmsToolbarItem != null) ToolbarItems.Remove(refreshAlarmsToolbarItem);
            resetAlarmsToolbarItem = null;
            clearLogsToolbarItem = null;

            // The reset and clear items bind the same command and label properties, so the view
            // model decides what that action does and how it is labelled.
            if (ViewModel.MobileWorkspace.ActiveProfile.Parameters.FirstOrDefault(p => p.HasAttribute(ParameterAttributes.ResetAlarms)) != null)
            {
                resetAlarmsToolbarItem = new ToolbarItem() { Order = ToolbarItemOrder.Secondary };
                resetAlarmsToolbarItem.SetBinding(MenuItem.CommandProperty, "ClearResetCommand");
                resetAlarmsToolbarItem.SetBinding(MenuItem.TextProperty, "ClearResetToolbarItemText");
            }

            if (ViewModel.MobileWorkspace.ActiveProfile.Parameters.FirstOrDefault(p => p.HasAttribute(ParameterAttributes.ResetLogs)) != null)
            {
                clearLogsToolbarItem = new ToolbarItem() { Order = ToolbarItemOrder.Secondary };
                clearLogsToolbarItem.SetBinding(MenuItem.CommandProperty, "ClearResetCommand");
                clearLogsToolbarItem.SetBinding(MenuItem.TextProperty, "ClearResetToolbarItemText");
            }

            refreshAlarmsToolbarItem = new ToolbarItem() { Text = ApplicaStrings.Refresh, Order = ToolbarItemOrder.Secondary };
            refreshAlarmsToolbarItem.SetBinding(MenuItem.CommandProperty, "RefreshCommand");

            if (sendReportToolbarItem != null && !ToolbarItems.Contains(sendReportToolbarItem))
                ToolbarItems.Add(sendReportToolbarItem);

            OnToolbarItemAdded();
            // Every appearing starts with the alarms layout (index 0), whatever tab the view model
            // is currently on.
            ViewModel_TabChanged(this, new AlarmListViewModel.TabChangedEventArgs(0));
        }

        protected override void OnDisappearing()
        {
            ViewModel.TabChanged -= ViewModel_TabChanged;

            base.OnDisappearing();
        }

        private void ViewModel_TabChanged(object sender, EventArgs e)
        {
            AlarmListViewModel.TabChangedEventArgs eventArgs = e as AlarmListViewModel.TabChangedEventArgs;
            // Events that carry any other EventArgs type leave the toolbar untouched.
            if (eventArgs == null) return;

            // Only index 1 is treated as the logs tab; index 0 and every other value get the
            // alarms layout.
            if (eventArgs.TabIndex == 1)
            {
                #region Logs Tab
                // Each add or remove is guarded by a null check and a Contains check, so repeated
                // events for the same tab do not add the same instance twice.
                if (sendReportToolbarItem != null && !ToolbarItems.Contains(sendReportToolbarItem))
                    ToolbarItems.Add(sendReportToolbarItem);

                if (clearLogsToolbarItem != null && !ToolbarItems.Contains(clearLogsToolbarItem))
                    ToolbarItems.Add(clearLogsToolbarItem);

                if (resetAlarmsToolbarItem != null && ToolbarItems.Contains(resetAlarmsToolbarItem))
                    ToolbarItems.Remove(resetAlarmsToolbarItem);

                if (refreshAlarmsToolbarItem != null && !ToolbarItems.Contains(refreshAlarmsToolbarItem))
                    ToolbarItems.Add(refreshAlarmsToolbarItem);
                #endregion
            }
            else
            {
                #region Alarms Tab
                if (sendReportToolbarItem != null && !ToolbarItems.Contains(sendReportToolbarItem))
                    ToolbarItems.Add(sendReportToolbarItem);

                if (clearLogsToolbarItem != null && ToolbarItems.Contains(clearLogsToolbarItem))
                    ToolbarItems.Remove(clearLogsToolbarItem);

                if (resetAlarmsToolbarItem != null && !ToolbarItems.Contains(resetAlarmsToolbarItem))
                    ToolbarItems.Add(resetAlarmsToolbarItem);

                // Refresh exists only on the logs tab, and reset alarms only on the alarms tab.
                if (refreshAlarmsToolbarItem != null && ToolbarItems.Contains(refreshAlarmsToolbarItem))
                    ToolbarItems.Remove(refreshAlarmsToolbarItem);
                #endregion
            }

            OnToolbarItemAdded();
        }

        private void AlarmsListView_ItemSelected(object sender, EventArgs e)
        {
            // The sender's BindingContext is the tapped row's item. Anything other than an
            // AlarmInfoModel is ignored, and the previous selection is kept.
            var senderBindableObject = sender as BindableObject;

            if (senderBindableObject != null)
            {
                var selectedAlarm = senderBindableObject.BindingContext as AlarmInfoModel;
                if (selectedAlarm != null) ViewModel.SelectedAlarm = selectedAlarm;
            }
        }
    }
}
