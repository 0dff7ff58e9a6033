/*
 * Code-behind for the parameter list page. The constructor builds toolbar items bound by name to
 * view-model commands, but only when parameters are supported. Each OnAppearing adds the items
 * that fit the workspace's connection and configuration state, then subscribes to alarm parameters
 * and workspace changes. Those events drive AlarmsIconManagement, which shows or hides the alarm
 * button, and OnDisappearing removes the same handlers. Search text reaches the workspace only
 * after a 500 ms pause in typing, and switch toggles write boolean values through the workspace's
 * parameter-changed command.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using ObvaVex.Mobile.Services;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class VariableListView : OptionMenuContentPage
    {
        /// <summary>
        /// Stamp of the latest keystroke, read by every pending search delegate.
        /// </summary>
        private DateTime lastSeachTextRefreshTime;
        /// <summary>
        /// The same 500 ms in two forms: the constant below is the wait, and this span is the
        /// threshold it is compared against.
        /// </summary>
        private static readonly TimeSpan DELAY_REFRESH = new TimeSpan(0, 0, 0, 0, 500);
        private const int DELAY_REFRESH_MILLISECONDS = 500;
        private ToolbarItem applyChangesToolbarItem;
        private ToolbarItem createConfigToolbarItem;
        private ToolbarItem cloneMachineToolbarItem;
        private ToolbarItem alarmToolbarItem;
        private ToolbarItem exportParamsToolbarItem;
        /// <summary>
        /// Kept so that OnDisappearing unsubscribes exactly the parameters that OnAppearing
        /// subscribed to.
        /// </summary>
        private List<Parameter> alarmParamList;
        protected IDispatcherService DispatcherService =>
            dispatcherService ?? (dispatcherService = IoC.Instance.Resolve<IDispatcherService>());
        private IDispatcherService dispatcherService;
        /// <summary>
        /// _isUpdatingIcon marks an alarm check in progress, and _needToCheck records a request
        /// that arrived during it so that one more check runs afterwards.
        /// </summary>
        private bool _isUpdatingIcon, _needToCheck;
        private readonly object _iconLock = new object();

        /// <summary>
        /// Null when the binding context is unset or of another type.
        /// </summary>
        private VariableListViewModel ViewModel
        {
            get { return BindingContext as VariableListViewModel; }
        }

        public VariableListView()
        {
            InitializeComponent();

            // Without parameter support every toolbar field stays null, and the null checks in
            // OnAppearing and AlarmsIconManagement then skip them all.
            if (!ApplicationConstants.ParametersSupport)
                return;

            applyChangesToolbarItem = new ToolbarItem { Order = ToolbarItemOrder.Secondary, Text = ApplicaStrings.Write };
            // The named properties resolve against the page's binding context once the item is in
            // ToolbarItems.
            applyChangesToolbarItem.SetBinding(ToolbarItem.IconImageSourceProperty, "ApplyChangesImageSource");
            applyChangesToolbarItem.SetBinding(ToolbarItem.CommandProperty, "ApplyChanges");

            createConfigToolbarItem = new ToolbarItem { Order = ToolbarItemOrder.Secondary, Text = ApplicaStrings.CreateConfiguration, AutomationId = AutomationConstants.ID_CREATE_CONFIG };
            createConfigToolbarItem.SetBinding(ToolbarItem.CommandProperty, "CreateConfiguration");

            cloneMachineToolbarItem = new ToolbarItem { Order = ToolbarItemOrder.Secondary, Text = ApplicaStrings.CloneMachine };
            cloneMachineToolbarItem.SetBinding(ToolbarItem.CommandProperty, "CloneMachineCommand");

            exportParamsToolbarItem = new ToolbarItem { Order = ToolbarItemOrder.Secondary, Text = ApplicaStrings.Export };
            exportParamsToolbarItem.SetBinding(ToolbarItem.CommandProperty, "ExportParameters");

            // Primary item with a fixed icon; it is never added here but only by
            // AlarmsIconManagement when an alarm is active.
            alarmToolbarItem = new ToolbarItem { Text = ApplicaStrings.Alarms, IconImageSource = "ic_toolbar_alarms.png" };
            alarmToolbarItem.SetBinding(ToolbarItem.CommandProperty, "GoToAlarms");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing runs on every return to the page, so Contains prevents duplicates. Items
            // added here are never removed by this class, even if the state changes later.
            // Create-configuration is offered only when the workspace allows it and no
            // configuration is loaded.
            if (createConfigToolbarItem != null &&
                !ToolbarItems.Contains(createConfigToolbarItem) &&
                ViewModel.MobileWorkspace.IsConfigurationAvailable &&
                ViewModel.CurrentConfiguration == null)
            {
                ToolbarItems.Add(createConfigToolbarItem);
            }

            if (cloneMachineToolbarItem != null &&
                !ToolbarItems.Contains(cloneMachineToolbarItem) &&
                ViewModel.MobileWorkspace.IsCloneAvailable &&
                ViewModel.CurrentConfiguration == null)
            {
                ToolbarItems.Add(cloneMachineToolbarItem);
            }

            if (applyChangesToolbarItem != null &&
                !ToolbarItems.Contains(applyChangesToolbarItem))
            {
                // Write is shown when offline or when editing a configuration; with a live
                // connection and no configuration it stays hidden.
                if (!ViewModel.MobileWorkspace.IsConnectionAlive ||
                    ViewModel.CurrentConfiguration != null)
                {
                    ToolbarItems.Add(applyChangesToolbarItem);
                }
            }

            if (exportParamsToolbarItem != null &&
                !ToolbarItems.Contains(exportParamsToolbarItem) &&
                ViewModel.CurrentConfiguration == null)
            {
                ToolbarItems.Add(exportParamsToolbarItem);
            }

            AlarmsIconManagement();
            OnToolbarItemAdded();

            // Alarm parameters are collected again on each appearance to match the unsubscribe in
            // OnDisappearing.
            alarmParamList = ViewModel.MobileWorkspace.Workspace.Parameters.Where(p => p.HasAttribute(ParameterAttributes.Alarm)).ToList();
            alarmParamList?.ForEach(p => { p.PropertyChanged += ParamName_PropertyChanged; });

            ViewModel.MobileWorkspace.PropertyChanged += MobileWorkspace_PropertyChanged;

            TaskUtils.DoAction(() => { ViewModel.MobileWorkspace.UpdateVisibleParameters(); }, $"{nameof(OnAppearing)}");
            NFCManager.IsPaused = false;
        }

        protected override void OnDisappearing()
        {
            // Mirrors the subscriptions in OnAppearing, so repeated appear and disappear cycles do
            // not pile up handlers.
            ViewModel.MobileWorkspace.PropertyChanged -= MobileWorkspace_PropertyChanged;
            alarmParamList?.ForEach(p => { p.PropertyChanged -= ParamName_PropertyChanged; });
            base.OnDisappearing();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Accent background when the view model shows a filter button; a null view model falls
            // back to the normal page color.
            BackgroundColor = ViewModel?.ShowFilterButton == true ?
                (Color)Application.Current.Resources["AccentColor"] :
                (Color)Application.Current.Resources["PagesBackgroundColor"];
        }

        private void AlarmsIconManagement()
        {
            // Without alarm support, an alarm item or a view model there is nothing to update.
            if (!ApplicationConstants.AlarmsSupport || alarmToolbarItem == null || ViewModel == null)
                return;

            // A request during a running check is only recorded; the running check repeats once in
            // its finally block.
            lock (_iconLock)
            {
                if (_isUpdatingIcon)
                {
                    _needToCheck = true;
                    return;
                }
            }

            // Before the first monitoring pass nothing happens; MobileWorkspace_PropertyChanged
            // calls this again when FirstMonitoringCompleted changes.
            if (ViewModel.MobileWorkspace.FirstMonitoringCompleted)
            {
                lock (_iconLock)
                {
                    if (_isUpdatingIcon)
                    {
                        _needToCheck = true;
                        return;
                    }
                    _isUpdatingIcon = true;
                    _needToCheck = false;
                }

                TaskUtils.DoAction(() =>
                {
                    try
                    {
                        // True only if some watched alarm parameter currently holds boolean true;
                        // a null anywhere in the chain yields null, which == true turns into
                        // false.
                        bool showAlarm = ViewModel?.MobileWorkspace?.Workspace?.Parameters?.
                        Any(p => p.HasAttribute(ParameterAttributes.Alarm) && p.Watch != null && p.ValueUnion?.BOOL == true) == true;

                        // Toolbar changes are posted to the UI thread because this check runs
                        // inside TaskUtils.DoAction.
                        IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() =>
                        {
                            if (showAlarm && ToolbarItems != null &&
                                    !ToolbarItems.Contains(alarmToolbarItem))
                            {
                                ToolbarItems.Add(alarmToolbarItem);
                            }

                            if (!showAlarm && ToolbarItems != null &&
                                      ToolbarItems.Contains(alarmToolbarItem))
                            {
                                ToolbarItems.Remove(alarmToolbarItem);
                            }
                        });
                    }
                    finally
                    {
                        // Cleared in finally so a failed check cannot block later ones. For
                        // example, if an alarm value changes mid-check, _needToCheck is set, and
                        // this block runs a second check with the new value.
                        bool recheck;
                        lock (_iconLock)
                        {
                            _isUpdatingIcon = false;
                            recheck = _needToCheck;
                        }
                        if (recheck == true)
                        {
                            AlarmsIconManagement();
                        }
                    }
                }, $"{nameof(AlarmsIconManagement)}");
            }
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke stamps the time, waits 500 ms, then applies its text only if no
            // later keystroke restamped it. Typing "a" then "b" 200 ms apart: the "a" pass
            // sees only 300 ms since "b" and skips, and the "b" pass sets "ab".
            var refreshTime = DateTime.UtcNow;
            lastSeachTextRefreshTime = refreshTime;
            TaskUtils.DoAction(() =>
            {
                TaskUtils.Delay(DELAY_REFRESH_MILLISECONDS);
                if (lastSeachTextRefreshTime == refreshTime && DateTime.UtcNow - lastSeachTextRefreshTime >= DELAY_REFRESH &&
                    ViewModel != null)
                {
                    // Uses the text captured with this keystroke's event.
                    ViewModel.MobileWorkspace.SearchText = e.NewTextValue;
                }
            }, $"{nameof(Entry_TextChanged)}");
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The tapped row's binding context is its Parameter; taps on anything else are
            // ignored.
            if (sender is BindableObject bindableObject &&
                bindableObject.BindingContext is Parameter parameter)
            {
                ViewModel.SelectedParameter = parameter;
            }
        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            if (!(sender is Switch switchSender))
                return;

            bool? newValue = e?.Value;
            var context = switchSender.BindingContext;

            // Writes only for boolean parameters whose current value differs from the switch. A
            // toggle caused by the binding itself matches the value and is ignored. For example, a
            // parameter holding false with the switch turned on gives true != false, so the value
            // is written.
            if (context is Parameter parameter &&
                parameter.DataKind.MatchWith(ObvaVex.Targeting.DataKind.BOOL) &&
                parameter.ValueUnion.HasValue && newValue.HasValue &&
                parameter.ValueUnion.Value.BOOL != newValue.Value)
            {
                TaskUtils.DoAction(() =>
                {
                    if (ViewModel == null)
                        return;

                    // The parameter is selected first so that the command below acts on it.
                    ViewModel.MobileWorkspace.SelectedParameter = parameter;
                    // bool.ToString gives "True" or "False", sent upper-cased as "TRUE" or
                    // "FALSE".
                    parameter.Value = newValue?.ToString()?.ToUpper();
                    ViewModel.MobileWorkspace.CmdParameterChanged?.Execute("Value");
                }, $"{nameof(Switch_Toggled)}");
            }
        }

        private void ParamName_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only value changes can alter whether an alarm is active.
            if (e.PropertyName == "Value")
            {
                AlarmsIconManagement();
            }
        }

        private void MobileWorkspace_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FirstMonitoringCompleted")
            {
                AlarmsIconManagement();
            }
        }
    }
}
