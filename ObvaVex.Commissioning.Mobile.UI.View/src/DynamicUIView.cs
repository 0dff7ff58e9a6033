/*
 * Web-content page for a device workspace that manages three toolbar items bound to commands of
 * DynamicUIViewModel. On appearing it sets the background colour, adds the save and write items
 * when their conditions hold, subscribes to alarm parameters and to the workspace, and checks for
 * alarms. On disappearing it unsubscribes and removes all three items. AlarmsIconManagement checks
 * parameters in a background action and edits the toolbar on the UI thread, with two flags merging
 * requests that arrive while a check runs. A switch between portrait and landscape rebuilds the
 * web view.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public class DynamicUIView : WebContentView
    {
        #region Fields

        /// <summary>
        /// ToolbarItem to create a configuration.
        /// </summary>
		private ToolbarItem createConfigurationToolbarItem;

        /// <summary>
        /// ToolbarItem to apply changes to local parameters to the hardware.
        /// </summary>
		private ToolbarItem applyChangesToolbarItem;

        /// <summary>
        /// ToolbarItem to open the alarms.
        /// </summary>
        private ToolbarItem alarmToolbarItem;

        /// <summary>
        /// If ture it's the view is in portrate mode
        /// </summary>
        private bool? IsPortrate { get; set; } = null;

        /// <summary>
        /// If true the alarmManagement is running, and it's not allow to start a new one before is end.
        /// </summary>
        private bool _isUpdatingIcon = false;


        /// <summary>
        /// Set when a check is asked for while another is running, so the running check starts one
        /// more when it ends.
        /// </summary>
        private bool _needToCheck = false;

        /// <summary>
        /// Guards _isUpdatingIcon and _needToCheck, which are read and written from several threads.
        /// </summary>
        private readonly object _iconLock = new object();
        #endregion

        /// <summary>
        /// Kept from OnAppearing so that OnDisappearing unsubscribes the same parameter objects it
        /// subscribed.
        /// </summary>
        private List<ObvaVex.Commissioning.BusinessModels.Parameter> alarmParamList;


        private DynamicUIViewModel ViewModel => (BindingContext as DynamicUIViewModel);

        public DynamicUIView() : base()
        {
            this.createConfigurationToolbarItem = new ToolbarItem()
            {
                Text = ApplicaStrings.CreateConfiguration,
                IconImageSource = "ic_toolbar_save.png",
                AutomationId = AutomationConstants.ID_CREATE_CONFIG
            };
            // Command bindings resolve against BindingContext, so they take effect once the
            // DynamicUIViewModel is bound.
            this.createConfigurationToolbarItem.SetBinding(MenuItem.CommandProperty, nameof(ViewModel.CreateConfiguration));

            this.applyChangesToolbarItem = new ToolbarItem()
            {
                Text = ApplicaStrings.Write,
                IconImageSource = "ic_toolbar_apply.png"
                
            };
            // The icon given above stands until the bound ApplyChangesImageSource supplies one.
            this.applyChangesToolbarItem.SetBinding(MenuItem.IconImageSourceProperty, nameof(DynamicUIViewModel.ApplyChangesImageSource));
            this.applyChangesToolbarItem.SetBinding(MenuItem.CommandProperty, nameof(DynamicUIViewModel.ApplyChanges));

            this.alarmToolbarItem = new ToolbarItem()
            {
                Text = ApplicaStrings.Alarms,
                IconImageSource = "ic_toolbar_alarms.png",
            };

            this.alarmToolbarItem.SetBinding(MenuItem.CommandProperty, nameof(DynamicUIViewModel.GoToAlarms));


            AllowZoom = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // Uses the workspace's hex colour when it is set; an unparseable value throws and
                // falls back to the PagesBackgroundColor resource.
                this.BackgroundColor = (ViewModel?.MobileWorkspace?.UIBackgroundColor != null) ? Color.FromHex(ViewModel.MobileWorkspace.UIBackgroundColor) : (Color)Application.Current.Resources["PagesBackgroundColor"];
            }
            catch
            {
                this.BackgroundColor = (Color)Application.Current.Resources["PagesBackgroundColor"];
            }

            // Needs both app-wide switches and an available configuration. The Contains check
            // stops duplicates because OnAppearing runs on every appearance.
            if (ApplicationConstants.DynamicView_ShowSaveConfigurationButton && ApplicationConstants.ConfigurationsSupport && this.createConfigurationToolbarItem != null && !this.ToolbarItems.Contains(this.createConfigurationToolbarItem) && ViewModel.MobileWorkspace.IsConfigurationAvailable)
            {
                this.ToolbarItems.Add(this.createConfigurationToolbarItem);
            }

            // The write item is offered only while the workspace reports no live connection.
            if (this.applyChangesToolbarItem != null && !ViewModel.MobileWorkspace.IsConnectionAlive && !this.ToolbarItems.Contains(this.applyChangesToolbarItem))
            {
                this.ToolbarItems.Add(this.applyChangesToolbarItem);
            }


            this.AlarmsIconManagement();
            // Rebuilt on each appearance; a Value change on any of these parameters triggers the
            // alarm check again.
            this.alarmParamList = ViewModel.MobileWorkspace.Workspace.Parameters.Where(p => p.HasAttribute(ParameterAttributes.Alarm)).ToList();
            alarmParamList?.ForEach(p => p.PropertyChanged += ParamName_PropertyChanged);
            // Lets the check run again once FirstMonitoringCompleted changes, since no check runs
            // before then.
            ViewModel.MobileWorkspace.PropertyChanged += MobileWorkspace_PropertyChanged;

            NFCManager.IsPaused = false;
        }

        protected override void OnDisappearing()
        {
            // Undoes each OnAppearing subscription so handlers do not pile up when the page shows
            // again.
            ViewModel.MobileWorkspace.PropertyChanged -= MobileWorkspace_PropertyChanged;
            alarmParamList?.ForEach(p => p.PropertyChanged -= ParamName_PropertyChanged);

            if (this.applyChangesToolbarItem != null && this.ToolbarItems.Contains(this.applyChangesToolbarItem))
            {
                this.ToolbarItems.Remove(this.applyChangesToolbarItem);
            }

            if (ApplicationConstants.DynamicView_ShowSaveConfigurationButton && ApplicationConstants.ConfigurationsSupport && this.createConfigurationToolbarItem != null && this.ToolbarItems.Contains(this.createConfigurationToolbarItem))
            {
                this.ToolbarItems.Remove(this.createConfigurationToolbarItem);
            }

            // The alarm item is removed too; the next appearance re-adds it through
            // AlarmsIconManagement if an alarm is still active.
            if (this.alarmToolbarItem != null && this.ToolbarItems.Contains(this.alarmToolbarItem))
            {
                this.ToolbarItems.Remove(this.alarmToolbarItem);
            }
            base.OnDisappearing();
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The first allocation only records the orientation. Later, the web view is rebuilt
            // only when width < height flips, for example from 400x800 to 800x400.
            if (IsPortrate == null)
            {
                IsPortrate = width < height;
                return;
            }
            if (IsPortrate != width < height)
            {
                IsPortrate = !IsPortrate;
                RemoveWebView();
                AddWebView();
            }
        }

        /// <summary>
        /// Check for new alarms and update WorkspaceToolbarIcon
        /// </summary>
        private void AlarmsIconManagement()
        {
            // Nothing happens when alarm support is off, the alarm item is missing or no view
            // model is bound.
            if (!ApplicationConstants.AlarmsSupport || this.alarmToolbarItem == null || ViewModel == null)
                return;
            // Only one check runs at a time; a request that comes in meanwhile is remembered
            // instead of starting a second one.
            lock (_iconLock)
            {
                if (_isUpdatingIcon)
                {
                    _needToCheck = true;
                    return;
                }
            }
            // No check runs until the first monitoring pass is done;
            // MobileWorkspace_PropertyChanged calls again when that property changes.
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
                        // An alarm counts as active when a parameter has the Alarm attribute, a
                        // non-null Watch and a boolean value of true; a null anywhere along the
                        // chain gives false.
                        bool showAlarm = ViewModel?.MobileWorkspace?.Workspace?.Parameters?.Any(p => p.HasAttribute(ParameterAttributes.Alarm) && p.Watch != null && p.ValueUnion?.BOOL == true) ?? false;
                        // The toolbar is changed only on the UI thread, through the dispatcher
                        // service.
                        IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() =>
                        {
                            if (showAlarm && this.ToolbarItems != null && !this.ToolbarItems.Contains(this.alarmToolbarItem))
                            {
                                this.ToolbarItems.Add(this.alarmToolbarItem);
                            }
                            if (!showAlarm && this.ToolbarItems != null && this.ToolbarItems.Contains(this.alarmToolbarItem))
                            {
                                this.ToolbarItems.Remove(this.alarmToolbarItem);
                            }
                        });
                    }
                    finally
                    {
                        // Runs even if the check throws. It clears the busy flag and runs one more
                        // check if a request arrived in the meantime, so the latest value change
                        // is not missed.
                        bool checkAgain;
                        lock (_iconLock)
                        {
                            _isUpdatingIcon = false;
                            checkAgain = _needToCheck;
                        }
                        if (checkAgain)
                        {
                            AlarmsIconManagement();
                        }
                    }
                }, "AlarmsIconManagement");
            }
        }

        private void ParamName_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Value changes matter, because the alarm state depends on the parameter's value.
            if (e.PropertyName == nameof(ObvaVex.Commissioning.BusinessModels.Parameter.Value))
            {
                AlarmsIconManagement();
            }
        }
        private void MobileWorkspace_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Services.MobileWorkspace.FirstMonitoringCompleted))
            {
                AlarmsIconManagement();
            }
        }
    }
}
