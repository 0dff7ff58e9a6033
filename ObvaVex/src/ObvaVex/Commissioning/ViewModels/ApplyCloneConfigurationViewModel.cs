/*
 * Drives the dialog that checks a chosen package against a cloned configuration before it is
 * applied. Init sets Config, and its setter fills the version strings shown for the app, firmware
 * and bootloader. Choosing a single .pack file runs UpdateStatus, which asks ConfigurationManager
 * which binaries the device needs. It opens the packet only if something is needed, then marks
 * each needed binary as matching or not and derives CanApply. Apply trims the packet down to the
 * needed binaries, or drops it when none are needed, and closes the dialog with Ok. Init must run
 * before a file is chosen, because UpdateStatus reads Config.Info and the device info.
 */
namespace ObvaVex.Commissioning.ViewModels
{
    using System;
    using System.IO;
    using System.Windows.Input;
    using Components.Commands;
    using Components.ViewModels;
    using Components.Services;
    using Resources;
    using BusinessModels;
    using static ObvaVex.Communication.CommMasterTypes;
    using ObvaVex.Targeting;

    public class ApplyCloneConfigurationViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Set only by UpdateStatus and read by Apply. Until a pack has been chosen all three are
        /// false, so Apply clears Packet.
        /// </summary>
        private bool appNeeded;
        private bool fwNeeded;
        private bool bootNeeded;

        #region Public Properties

        private Configuration config;
        public Configuration Config
        {
            get
            {
                return this.config;
            }

            set
            {
                // SetProperty runs first, then UpdateConfigInfo reads Config.Info. The assigned
                // configuration and its Info must therefore be non-null.
                this.SetProperty(ref this.config, value);
                this.UpdateConfigInfo();
            }
        }

        public DevVer DeviceVersion { get; set; }

        public ApplicationInfo DeviceAppInfo { get; set; }

        private string packPath;
        public string PackPath
        {
            get
            {
                return this.packPath;
            }

            set
            {
                this.SetProperty(ref this.packPath, value);
            }
        }

        private string configApp;
        public string ConfigApp
        {
            get
            {
                return this.configApp;
            }

            set
            {
                this.SetProperty(ref this.configApp, value);
            }
        }

        private string configFw;
        public string ConfigFw
        {
            get
            {
                return this.configFw;
            }

            set
            {
                this.SetProperty(ref this.configFw, value);
            }
        }

        private string configBoot;
        public string ConfigBoot
        {
            get
            {
                return this.configBoot;
            }

            set
            {
                this.SetProperty(ref this.configBoot, value);
            }
        }

        private bool statusApp;
        public bool StatusApp
        {
            get
            {
                return this.statusApp;
            }

            set
            {
                this.SetProperty(ref this.statusApp, value);
            }
        }

        private bool statusFw;
        public bool StatusFw
        {
            get
            {
                return this.statusFw;
            }

            set
            {
                this.SetProperty(ref this.statusFw, value);
            }
        }

        private bool statusBoot;
        public bool StatusBoot
        {
            get
            {
                return this.statusBoot;
            }

            set
            {
                this.SetProperty(ref this.statusBoot, value);
            }
        }

        private bool canApply;
        public bool CanApply
        {
            get
            {
                return this.canApply;
            }

            set
            {
                this.SetProperty(ref this.canApply, value);
            }
        }

        private bool detailsVisible;
        public bool DetailsVisible
        {
            get
            {
                return this.detailsVisible;
            }

            // Only UpdateStatus sets this, and only to true when some binary is needed, so the
            // details stay visible once shown.
            private set
            {
                this.SetProperty(ref this.detailsVisible, value);
            }
        }

        /// <summary>
        /// Gets the elaborate <see cref="T:ObvaVex.Targeting.SmartPacket"/>
        /// </summary>
        public SmartPacket Packet { get; private set; }
        #endregion

        #region Public Methods

        public void Init(Configuration config, DevVer deviceVersion, ApplicationInfo deviceAppInfo)
        {
            // Assigning Config first fills the display strings. The device version and app info
            // are used only later by UpdateStatus.
            this.Config = config;
            this.DeviceVersion = deviceVersion;
            this.DeviceAppInfo = deviceAppInfo;
        }

        #endregion

        #region Commands

        private ICommand cmdChoosePath;
        public ICommand CmdChoosePath
        {
            get
            {
                // Created on first read and reused afterwards, so bindings always get the same
                // command instance.
                return this.cmdChoosePath ?? (this.cmdChoosePath = new DelegateCommand(this.ChoosePath));
            }
        }

        private ICommand cmdApply;
        public ICommand CmdApply
        {
            get
            {
                return this.cmdApply ?? (this.cmdApply = new DelegateCommand(this.Apply));
            }
        }

        #endregion

        #region Command Action Methods

        private void ChoosePath()
        {
            // The browse filter offers only files with PackFileExtension.
            string[] fileNames = this.DialogService.BrowseFile(new DialogFileSettings(
                                                                  CommissioningStrings.ApplyCloneCfgSelectFile,
                                                                  null,
                                                                   CommissioningConstants.PackFileExtension,
                                                                  new[] { Tuple.Create(CommissioningConstants.PackFileExtension, CommissioningStrings.DownloadSmartPacketSmartPacketFiles) },
                                                                   null,
                                                                   false));

            // Only a single selected file is taken. A null result or several files leave PackPath
            // and the status flags unchanged.
            if (fileNames != null && fileNames.Length == 1)
            {
                this.PackPath = fileNames[0];
                this.UpdateStatus();
            }
        }

        private void UpdateConfigInfo()
        {
            // Shows the name and version together: Name "Main" with Version "2.1" becomes "Main
            // (2.1)".
            this.ConfigApp = string.Format(this.Config.Info.Name + " (" + this.Config.Info.Version + ")");
            this.ConfigFw = this.Config.Info.FirmwareVersion;
            this.ConfigBoot = this.Config.Info.BootloaderVersion;
        }

        private void UpdateStatus()
        {
            // Every status starts true, so a binary that is not needed counts as matching. If only
            // firmware is needed and it matches, all three end up true.
            this.StatusApp = true;
            this.StatusFw = true;
            this.StatusBoot = true;

            // The three checks share the same configuration and device inputs and differ only in
            // the BinTypes value.
            this.appNeeded = ConfigurationManager.NeedBinaryDownload(ConfigurationManager.BinTypes.App, this.Config.Info, this.DeviceAppInfo, this.DeviceVersion);
            this.fwNeeded = ConfigurationManager.NeedBinaryDownload(ConfigurationManager.BinTypes.Fw, this.Config.Info, this.DeviceAppInfo, this.DeviceVersion);
            this.bootNeeded = ConfigurationManager.NeedBinaryDownload(ConfigurationManager.BinTypes.Boot, this.Config.Info, this.DeviceAppInfo, this.DeviceVersion);

            if (this.appNeeded || this.fwNeeded || this.bootNeeded)
            {
                this.DetailsVisible = true;
                // Each new file choice opens a fresh SmartPacket from PackPath, replacing any
                // earlier one. When nothing is needed, the earlier packet is left as it was.
                this.Packet = new SmartPacket(this.PackPath);

                //Check if Packet is ok 
                if (this.Packet.IsOk)
                {
                    //Check binaries
                    if (this.appNeeded)
                    {
                        CommissioningInfo commInfo = this.Packet.TryGetCommissioningInfo();
                        // The app status comes from comparing the configuration's info with the
                        // commissioning info stored in the packet.
                        this.StatusApp = ConfigurationManager.MatchApp(this.Config.Info, commInfo.Info);
                    }
                    if (this.fwNeeded)
                    {
                        BinaryFileInfo fwInfo = this.Packet.TryGetValidBinInfo(SmartPacketBinary.Firmware);
                        // A missing firmware entry gives false and blocks Apply. Otherwise the
                        // packet's version is normalised by FormatVersion before it is compared
                        // with the configuration.
                        this.StatusFw = fwInfo != null ? ConfigurationManager.MatchFwVer(this.Config.Info, BinaryFileInfo.FormatVersion(fwInfo.Version)) : false;
                    }
                    if (this.bootNeeded)
                    {
                        BinaryFileInfo bootInfo = this.Packet.TryGetValidBinInfo(SmartPacketBinary.Boot);
                        // The bootloader follows the same rule as the firmware: no valid entry
                        // means false, otherwise the formatted version is compared.
                        this.StatusBoot = bootInfo != null ? ConfigurationManager.MatchBootVer(this.Config.Info, BinaryFileInfo.FormatVersion(bootInfo.Version)) : false;
                    }
                }
                else
                {
                    this.StatusApp = !this.appNeeded;
                    this.StatusFw = !this.fwNeeded;
                    this.StatusBoot = !this.bootNeeded;
                }
            }

            // Apply is allowed only when all three statuses hold. For example, app true, firmware
            // false and boot true gives false.
            this.CanApply = this.StatusApp && this.StatusFw && this.StatusBoot;
        }

        private void Apply()
        {
            if (this.appNeeded || this.bootNeeded || this.fwNeeded)
            {
                // When something is needed, binaries the device does not need are removed from the
                // packet. The app content is never removed here.
                if (!this.bootNeeded)
                {
                    this.Packet.Remove(SmartPacketBinary.Boot);
                }

                if (!this.fwNeeded)
                {
                    this.Packet.Remove(SmartPacketBinary.Firmware);
                }
            }
            else
            {
                // When no binary is needed, no packet is passed on, yet the dialog still ends with
                // Ok.
                this.Packet = null;
            }

            // Result is set before Disappear, so it is already in place when the dialog closes.
            this.Result = DialogResult.Ok;
            this.Disappear();
        }

        #endregion
    }
}
