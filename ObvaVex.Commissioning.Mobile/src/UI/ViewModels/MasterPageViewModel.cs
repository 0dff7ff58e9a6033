/*
 * Builds the side-menu entries of the mobile app from the state of a shared MobileWorkspace, and
 * turns a chosen entry into navigation by running the entry's factory and calling Appear on the
 * view model it returns. The list is rebuilt on every read of MasterPageItems. The workspace's
 * load, disconnect and menu-title events raise property-changed notifications so bound views read
 * the list and titles again. Static, settable factory delegates pick the home screen, the
 * connection screen and the screen used to write modified parameters, so other code can replace
 * what they produce.
 */
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Mobile.ViewModels.PopUps;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.ViewModels;
using ObvaVex.Targeting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class MasterPageViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// Starts null and is filled on the first read of MobileWorkspace; after that, the same
        /// instance is used for every event subscription and menu decision.
        /// </summary>
        private MobileWorkspace mobileWorkspace = null;

        /// <summary>
        /// Resolves WorkspaceDesignerViewModel only once and casts it directly, so the registered
        /// instance must be a MobileWorkspace or the cast throws InvalidCastException. The `new`
        /// modifier hides the base member of the same name.
        /// </summary>
        public new MobileWorkspace MobileWorkspace => this.mobileWorkspace ?? (this.mobileWorkspace = (MobileWorkspace)IoC.Instance.Resolve<WorkspaceDesignerViewModel>());

        /// <summary>
        /// No list is stored: each read calls SetMasterPageItems again, so the entries always
        /// reflect the workspace's current DataLoaded, connection and availability flags.
        /// </summary>
        public virtual IEnumerable<MasterPageItem> MasterPageItems => this.SetMasterPageItems();
        public string BackgroundImage { get; } = "gradient_background.png";
        /// <summary>
        /// Null titles become empty strings, so bindings never receive null.
        /// </summary>
        public string Title => this.MobileWorkspace.MenuTitle ?? string.Empty;
        public string Subtitle => this.MobileWorkspace.MenuSubTitle ?? string.Empty;
        /// <summary>
        /// Every read returns a new item, and the static ConnectPageViewModelFactory is captured
        /// when the item is built, so replacing that delegate takes effect the next time the menu
        /// is rebuilt.
        /// </summary>
        protected MasterPageItem ConnectPageItem => new MasterPageItem()
        {
            Title = Resources.ApplicaStrings.Connect,
            IconSource = "ic_menu_connect.png",
            IsEnabled = true,
            ProduceTargetViewModel = ConnectPageViewModelFactory
        };

        protected MasterPageItem SettingsPageItem => new MasterPageItem()
        {
            Title = Resources.ApplicaStrings.Settings,
            IconSource = "ic_menu_settings.png",
            IsEnabled = true,
            ProduceTargetViewModel = () =>
            {
                // Menu targets set ShowInChildPage to false on the resolved view model before it
                // is returned; ChangeDevicePageItem is the only menu entry that sets it to true.
                SettingsViewModel settingsViewModel = IoC.Instance.Resolve<SettingsViewModel>();
                settingsViewModel.ShowInChildPage = false;
                return settingsViewModel;
            }
        };

        protected MasterPageItem PacketsManagerPageItem => new MasterPageItem()
        {
            Title = Resources.ApplicaStrings.PacketsManager,
            IconSource = "ic_menu_content.png",
            IsEnabled = true,
            ProduceTargetViewModel = () =>
            {
                var packetsManagerViewModel = IoC.Instance.Resolve<PacketsManagerViewModel>();
                packetsManagerViewModel.ShowInChildPage = false;
                return packetsManagerViewModel;
            }
        };

        protected MasterPageItem DynamicPageItem => new MasterPageItem()
        {
            Title = Resources.ApplicaStrings.ConfigurationWizard,
            IconSource = "ic_menu_home.png",
            IsEnabled = true,
            ProduceTargetViewModel = DynamicUIViewModelFactory
        };

        protected MasterPageItem ParameterListPageItem => new MasterPageItem()
        {
            Title = Resources.ApplicaStrings.ParameterList,
            IsEnabled = true,
            IconSource = "ic_menu_list.png",
            ProduceTargetViewModel = ParametersListViewModelFactory
        };

        protected MasterPageItem ConfigurationPageItem => new MasterPageItem()
        {
            Title = Resources.ApplicaStrings.Configurations,
            IsEnabled = true,
            IconSource = "ic_menu_configuration.png",
            ProduceTargetViewModel = () =>
            {
                ConfigurationsListViewModel configurationPageViewModel = IoC.Instance.Resolve<ConfigurationsListViewModel>();
                configurationPageViewModel.ShowInChildPage = false;
                return configurationPageViewModel;
            }
        };

        protected MasterPageItem ShareConfigurationPageItem => new MasterPageItem()
        {
            Title = Resources.ApplicaStrings.Share,
            IsEnabled = true,
            IconSource = "ic_menu_share.png",
            ProduceTargetViewModel = () =>
            {
                var shareConfigurationViewModel = IoC.Instance.Resolve<ShareConfigurationViewModel>();
                shareConfigurationViewModel.ShowInChildPage = false;
                return shareConfigurationViewModel;
            }
        };

        protected MasterPageItem AlarmsPageItem => new MasterPageItem()
        {
            Title = Resources.ApplicaStrings.Alarms,
            IsEnabled = true,
            IconSource = "ic_menu_bell.png",
            ProduceTargetViewModel = () =>
            {
                var alarmsViewModel = IoC.Instance.Resolve<AlarmListViewModel>();
                alarmsViewModel.ShowInChildPage = false;
                return alarmsViewModel;
            }
        };

        protected MasterPageItem LogsManagementPageItem => new MasterPageItem()
        {
            Title = Resources.ApplicaStrings.LogFeatureUnitData,
            IsEnabled = true,
            IconSource = "ic_menu_data.png",
            ProduceTargetViewModel = () =>
            {
                LogManagementViewModel logManagementViewModel = IoC.Instance.Resolve<LogManagementViewModel>();
                logManagementViewModel.ShowInChildPage = false;
                return logManagementViewModel;
            }
        };

        protected MasterPageItem ManualPageItem => new MasterPageItem()
        {
            Title = Resources.ApplicaStrings.Manuals,
            IsEnabled = true,
            IconSource = "ic_menu_documents.png",
            ProduceTargetViewModel = () =>
            {
                ManualsListViewModel manualListViewModel = IoC.Instance.Resolve<ManualsListViewModel>();

                // The page title is set to the same string as the menu entry each time the entry
                // is selected.
                manualListViewModel.PageTitle = Resources.ApplicaStrings.Manuals;
                manualListViewModel.ShowInChildPage = false;

                return manualListViewModel;
            }
        };

        protected MasterPageItem InfoPageItem => new MasterPageItem()
        {
            Title = Resources.ApplicaStrings.Info,
            IconSource = "ic_menu_info.png",
            IsEnabled = true,
            ProduceTargetViewModel = () =>
            {
                // Created with new rather than resolved from IoC, so every selection produces a
                // fresh InfoViewModel.
                InfoViewModel infoViewModel = new InfoViewModel();
                infoViewModel.ShowInChildPage = false;
                return infoViewModel;
            }
        };

        protected MasterPageItem DisconnectPageItem => new MasterPageItem()
        {
            Title = Resources.ApplicaStrings.Disconnect,
            IconSource = "ic_menu_disconnect.png",
            IsEnabled = true,
            ProduceTargetViewModel = () =>
            {
                // Returns the resolved LogoutViewModel as is, without setting ShowInChildPage.
                return IoC.Instance.Resolve<LogoutViewModel>();
            }
        };

        /// <summary>
        /// Uses the same title and icon as DisconnectPageItem. SetMasterPageItems adds only one of
        /// the two, based on the connection type, so the user always sees a single Disconnect
        /// entry.
        /// </summary>
        protected MasterPageItem ChangeDevicePageItem => new MasterPageItem()
        {
            Title = Resources.ApplicaStrings.Disconnect,
            IconSource = "ic_menu_disconnect.png",
            IsEnabled = true,
            ProduceTargetViewModel = () =>
            {
                ChangeDeviceViewModel viewModel = IoC.Instance.Resolve<ChangeDeviceViewModel>();
                viewModel.ShowInChildPage = true;
                return viewModel;
            }
        };

        public MasterPageViewModel() : base()
        {
            // The workspace keeps these handlers, and through them this view model, for as long as
            // they stay attached.
            this.MobileWorkspace.LoadCompleted += MobileWorkspace_LoadCompleted;
            this.MobileWorkspace.Disconnected += MobileWorkspace_Disconnected;
            this.MobileWorkspace.MenuTitleChanged += this.MobileWorkspace_TitleChanged;
            this.MobileWorkspace.MenuSubTitleChanged += this.MobileWorkspace_SubTitleChanged;
        }

        /// <summary>
        /// Removes the four handlers added by the constructor. The workspace was cached in the
        /// field there, so the same instance is used here.
        /// </summary>
        ~MasterPageViewModel()
        {
            this.MobileWorkspace.LoadCompleted -= MobileWorkspace_LoadCompleted;
            this.MobileWorkspace.Disconnected -= MobileWorkspace_Disconnected;
            this.MobileWorkspace.MenuTitleChanged -= this.MobileWorkspace_TitleChanged;
            this.MobileWorkspace.MenuSubTitleChanged -= this.MobileWorkspace_SubTitleChanged;
        }

        /// <summary>
        /// Example: a local connection with loaded data, dynamic UI available, parameters supported
        /// and none of the other conditions met gives Disconnect, ConfigurationWizard,
        /// ParameterList, PacketsManager, Settings, Info. Without loaded data and with share
        /// support, the list is Connect, Share, PacketsManager, Settings, Info.
        /// </summary>
        protected IEnumerable<MasterPageItem> SetMasterPageItems()
        {
            List<MasterPageItem> masterPageItems = new List<MasterPageItem>();

            // DataLoaded chooses between the connected menu and the not-connected menu.
            if (this.MobileWorkspace.DataLoaded)
            {
                // Remote connections get the change-device entry; any other connection type gets
                // the plain disconnect entry.
                if (this.MobileWorkspace.ConnectionType == ConnectionType.remote)
                    masterPageItems.Add(this.ChangeDevicePageItem);
                else
                    masterPageItems.Add(this.DisconnectPageItem);
                if (this.MobileWorkspace.IsDynamicUIAvailable)
                    masterPageItems.Add(this.DynamicPageItem);
                if (ApplicationConstants.ParametersSupport)
                    masterPageItems.Add(this.ParameterListPageItem);
                if (ApplicationConstants.AlarmsSupport)
                {
                    // && binds tighter than ||, so the Alarms entry is added when any of three
                    // groups holds. The first is a non-empty workspace alarm list together with a
                    // watched active-profile parameter that has one of the three alarm-event
                    // attributes. The second is a non-empty LegacyAlarmsName. The third is any
                    // watched workspace parameter with the Alarm attribute. A null Alarms or
                    // LegacyAlarmsName counts as zero.
                    if ((this.MobileWorkspace.Workspace.Alarms?.Count ?? 0) > 0 && this.MobileWorkspace.ActiveProfile.Parameters.Any(p => (p.HasAttribute(Targeting.ParameterAttributes.AlarmEvent) || p.HasAttribute(Targeting.ParameterAttributes.AlarmEventArchive) || p.HasAttribute(Targeting.ParameterAttributes.AlarmEventHistory)) && p.Watch != null) ||
                        (this.MobileWorkspace.LegacyAlarmsName?.Count ?? 0) > 0 || this.MobileWorkspace.Workspace.Parameters.Any(p => p.HasAttribute(Targeting.ParameterAttributes.Alarm) && p.Watch != null))
                        masterPageItems.Add(this.AlarmsPageItem);
                }
                
                if (this.MobileWorkspace.ShouldShowDataForCurrentDevice())
                    masterPageItems.Add(this.LogsManagementPageItem);
                // Both the application switch and either configuration or clone availability are
                // required.
                if (ApplicationConstants.ConfigurationsSupport)
                    if (this.MobileWorkspace.IsConfigurationAvailable || this.MobileWorkspace.IsCloneAvailable)
                        masterPageItems.Add(this.ConfigurationPageItem);
                if (this.MobileWorkspace.IsManualAvailable)
                    masterPageItems.Add(this.ManualPageItem);
            }
            else
            {
                masterPageItems.Add(this.ConnectPageItem);
                if (ApplicationConstants.ShareSupport)
                    masterPageItems.Add(this.ShareConfigurationPageItem);
            }
            // These three entries close the list in both states.
            masterPageItems.Add(this.PacketsManagerPageItem);
            masterPageItems.Add(this.SettingsPageItem);
            masterPageItems.Add(this.InfoPageItem);
            return masterPageItems;
        }

        /// <summary>
        /// A null item, a missing factory or a null result does nothing because of the
        /// null-conditional chain. Otherwise the factory runs on every selection and Appear is
        /// called on its result.
        /// </summary>
        public void SelectedPageItem(MasterPageItem masterPageItem)
        {
            masterPageItem?.ProduceTargetViewModel?.Invoke()?.Appear();
        }

        private void MobileWorkspace_LoadCompleted(object sender, EventArgs e)
        {
            // Raising the change for MasterPageItems makes the binding read it again, which
            // rebuilds the list for the newly loaded state.
            this.OnPropertyChanged(nameof(this.MasterPageItems));
        }

        private void MobileWorkspace_Disconnected(object sender, EventArgs e)
        {
            this.OnPropertyChanged(nameof(this.MasterPageItems));
        }

        private void MobileWorkspace_TitleChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged(nameof(this.Title));
        }

        private void MobileWorkspace_SubTitleChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged(nameof(this.Subtitle));
        }

        /// <summary>
        /// Returns a type in priority order: WizardViewModel when the wizard-status flag is set,
        /// then ConnectionViewModel when there is no usable profile, then DynamicUIViewModel when
        /// available, and otherwise VariableListViewModel.
        /// </summary>
        public static Func<Type> GetHomeViewModelType { get; set; } = () =>
        {
            MobileWorkspace workspaceEditor = IoC.Instance.Resolve<WorkspaceDesignerViewModel>() as MobileWorkspace;
            // The wizard check looks for an active-profile parameter whose name equals
            // Wizard.Global.WizardStatus and whose data kind matches BOOL, BYTE, WORD, DWORD or
            // LWORD. Its flag counts as set if, while the connection is not alive, the stored
            // ValueUnion has a value whose BOOL is true, or if it has a Watch and a successful
            // Read yields BOOL true. rd is only inspected after Read returns true.
            if (workspaceEditor.Wizard != null && 
                workspaceEditor.ActiveProfile?.Parameters?.FirstOrDefault(p =>
                    p.Name == workspaceEditor.Wizard.Global.WizardStatus && p.DataKind.MatchWith(DataKind.BOOL | DataKind.BYTE | DataKind.WORD | DataKind.DWORD | DataKind.LWORD) &&
                    (!workspaceEditor.IsConnectionAlive && p.ValueUnion.HasValue && p.ValueUnion.Value.BOOL ||
                     p.Watch != null && p.Watch.Read(out var rd) && rd.BOOL)) != null)
                return typeof(WizardViewModel);
            // The error dialog appears only if the error text is non-blank, the wizard file exists
            // and verbose mode is on. Afterwards the type selection goes on unchanged.
            if (!string.IsNullOrWhiteSpace(workspaceEditor.ErrorWizard) && File.Exists(workspaceEditor.Paths.WizardPath) && workspaceEditor.IsVerboseEnabled)
                workspaceEditor.DialogService.ShowMessage(new Components.Services.DialogMessageSettings(
                    workspaceEditor.ErrorWizard, Components.Services.DialogMessageType.Error, Components.Services.DialogButton.OK));
            // A null profile and the WorkspaceManagerViewModel.NoProfile value both lead to the
            // connection screen.
            if (workspaceEditor.ActiveProfile == null ||
                workspaceEditor.ActiveProfile == WorkspaceManagerViewModel.NoProfile)
                return typeof(ConnectionViewModel);
            if (workspaceEditor.IsDynamicUIAvailable)
                return typeof(DynamicUIViewModel);
            return typeof(VariableListViewModel);
        };
        /// <summary>
        /// Same body as ConnectPageViewModelFactory, but a separate settable delegate, so replacing
        /// one does not change the other.
        /// </summary>
        public static Func<ConnectionViewModel> ConnectionViewModelFactory { get; set; } = () => 
        {
            ConnectionViewModel connectionViewModel = IoC.Instance.Resolve<ConnectionViewModel>();
            connectionViewModel.ShowInChildPage = false;
            return connectionViewModel;
        };
        /// <summary>
        /// Resolves by the runtime type that GetHomeViewModelType returns, so any replacement of
        /// that delegate must return a type resolvable as BaseMobileNavigableViewModel.
        /// </summary>
        public static Func<BaseMobileNavigableViewModel> HomeViewModelFactory { get; set; } = () =>
        {
            BaseMobileNavigableViewModel navigationPageViewModel = IoC.Instance.Resolve<BaseMobileNavigableViewModel>(GetHomeViewModelType());
            navigationPageViewModel.ShowInChildPage = false;
            return navigationPageViewModel;
        };
        public static Func<ConnectionViewModel> ConnectPageViewModelFactory { get; set; } = () =>
        {
            ConnectionViewModel connectionViewModel = IoC.Instance.Resolve<ConnectionViewModel>();
            connectionViewModel.ShowInChildPage = false;
            return connectionViewModel;
        };
        public static Func<DynamicUIViewModel> DynamicUIViewModelFactory { get; set; } = () =>
        {
            DynamicUIViewModel dynamicUIViewModel = IoC.Instance.Resolve<DynamicUIViewModel>();
            dynamicUIViewModel.ShowInChildPage = false;
            return dynamicUIViewModel;
        };
        public static Func<VariableListViewModel> ParametersListViewModelFactory { get; set; } = () => 
        {
            VariableListViewModel variableListViewModel = IoC.Instance.Resolve<VariableListViewModel>();
            variableListViewModel.ShowInChildPage = false;
            return variableListViewModel;
        };
        /// <summary>
        /// Unlike the other factories here, this one does not set ShowInChildPage.
        /// </summary>
        public static Func<ChangesListViewModel> ChangesListViewModelFactory { get; set; } = () => IoC.Instance.Resolve<ChangesListViewModel>();
        /// <summary>
        /// Example: with three modified parameters, one without any excluded attribute and two
        /// watched, the changes list is returned. With a single modified, watched parameter, the
        /// second count is 1, so the NFC write popup is returned instead.
        /// </summary>
        public static Func<BaseMobileNavigableViewModel> GetWriteParametersViewModel { get; set; } = () =>
        {
            WorkspaceDesignerViewModel workspaceEditor = IoC.Instance.Resolve<WorkspaceDesignerViewModel>();
            BaseMobileNavigableViewModel viewmodel;
            // The first test needs at least one modified parameter with none of the nine listed
            // attributes. The second needs more than one modified parameter that has a Watch.
            if (workspaceEditor.ActiveProfile.Parameters.Select(param => param.Parameter).Where(param => param != null && param.IsModified 
                && !param.Attributes.Contains(ParameterAttributes.AlarmEvent) && !param.Attributes.Contains(ParameterAttributes.AlarmEventArchive)
                && !param.Attributes.Contains(ParameterAttributes.AlarmEventHistory) 
                && !param.Attributes.Contains(ParameterAttributes.Command) && !param.Attributes.Contains(ParameterAttributes.ReadOnly)
                && !param.Attributes.Contains(ParameterAttributes.Report) && !param.Attributes.Contains(ParameterAttributes.Watch) 
                && !param.Attributes.Contains(ParameterAttributes.Hmi) && !param.Attributes.Contains(ParameterAttributes.NcForcePassword)).Count() > 0
                && workspaceEditor.ActiveProfile.Parameters.Count(param => param.Parameter.IsModified && param.Watch != null) > 1)
                viewmodel = IoC.Instance.Resolve<ChangesListViewModel>();
            else
            {
                // The popup's title and request are set to the write case every time this branch
                // runs.
                NfcPopupViewModel nfcPopupViewModel = IoC.Instance.Resolve<NfcPopupViewModel>();
                nfcPopupViewModel.Title = Resources.ApplicaStrings.ApproachNFCToWrite;
                nfcPopupViewModel.NfcRequest = NfcRequest.Write;
                viewmodel = nfcPopupViewModel;
            }
            return viewmodel;
        };
    }
}
