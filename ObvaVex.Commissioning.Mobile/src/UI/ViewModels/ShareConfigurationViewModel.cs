/*
 * Finds the saved configurations that can be shared and sends one of them by mail or through the
 * platform save/share dialog. Reading ConfigurationsGroup walks the device and version folders
 * under the personal folder and loads each configuration file found there. ExecuteShare first asks
 * the user for an export type through a popup, then hands the file path to SendConfiguration. For
 * mail, SendConfiguration takes its default recipients from the registry.
 */
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Components.Services;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class ShareConfigurationViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// Nothing is cached, so each read rescans the disk and reloads every matching
        /// configuration file.
        /// </summary>
        public List<ShareConfig> ConfigurationsGroup => GetDevicesList();

        public ShareConfigurationViewModel()
        {
            PageTitle = Resources.ApplicaStrings.Configurations;
        }

        /// <summary>
        /// Returns without doing anything when either argument is blank or when the export popup is
        /// dismissed.
        /// </summary>
        public async Task ExecuteShare(string configuartionName, string configurationPath)
        {
            if (string.IsNullOrWhiteSpace(configuartionName) || string.IsNullOrWhiteSpace(configurationPath))
            {
                return;
            }

            // A null result means the popup was closed without a choice; Item2 of its value is the
            // chosen ExportType.
            var exportDataModel = await IoC.Instance.Resolve<IPopupService>().ShowExport(new ExportRequest());
            if (exportDataModel == null)
            {
                return;
            }


            await TaskUtils.DoAction(() =>
            {
                SendConfiguration(exportDataModel.Value.Item2, configurationPath);
            }, nameof(ExecuteShare));
        }

        /// <summary>
        /// String.Empty is passed as the fallback value when the registry key is missing.
        /// </summary>
        public static string GetDefaultMails()
        {
            IoC.Instance.Resolve<IRegistryService>().TryGetValue("LogExportDefaultMail", out string defaultMails, String.Empty);
            return defaultMails;
        }

        /// <summary>
        /// Builds one provider for each folder two levels below the personal folder; for example
        /// personal/DeviceA/1.2 gives the version folder "DeviceA/1.2". Directory.GetDirectories
        /// throws if the personal folder does not exist.
        /// </summary>
        private List<WorkspacePathsProvider> GetDevicePaths()
        {
            List<WorkspacePathsProvider> paths = new List<WorkspacePathsProvider>();

            string personalFolderPath = PathUtils.Combine(
                MobileWorkspace.PersonalPaths.AppFolder,
                "/",
                CommissioningConstants.PersonalDir);

            foreach (string deviceFolder in Directory.GetDirectories(personalFolderPath))
            {
                foreach (string versionFolder in Directory.GetDirectories(deviceFolder))
                {
                    string versionFolderPath = Path.GetFileName(deviceFolder) + "/" + Path.GetFileName(versionFolder);
                    WorkspacePathsProvider workspacePathsProvider = new WorkspacePathsProvider()
                    {
                        AppFolder = CommissioningConstants.PersonalDir,
                    };
                    workspacePathsProvider.SetVersionFolder(versionFolderPath);
                    paths.Add(workspacePathsProvider);
                }
            }

            return paths;
        }


        private List<ShareConfig> GetDevicesList()
        {
            var configurationsList = new List<ShareConfig>();

            List<WorkspacePathsProvider> paths = GetDevicePaths();
            foreach (WorkspacePathsProvider workspacePathsProvider in paths)
            {
                // The device name is the name of the folder that holds the version folder; for
                // "DeviceA/1.2" it is "DeviceA".
                string deviceName = Path.GetFileName(Path.GetDirectoryName(workspacePathsProvider.VersionFolder));
                configurationsList.AddRange(GetConfigurations(workspacePathsProvider.ConfigurationsFolder, deviceName));
            }

            return configurationsList;
        }

        private List<ShareConfig> GetConfigurations(string path, string deviceName)
        {
            var configurationsList = new List<ShareConfig>();

            if (Directory.Exists(path))
            {
                // Files are picked by their ending alone; the loop variable holds a full file
                // path.
                foreach (string company in Directory.GetFiles(path).Where(file => file.EndsWith(CommissioningConstants.ConfigurationFileExtension) || file.EndsWith(CommissioningConstants.CloneFileExtension)))
                {
                    var configuration = MobileWorkspace.LoadConfiguration(company);
                    // Archive configurations are left out of the share list.
                    if (configuration.Type == ConfigurationType.Archives)
                    {
                        continue;
                    }

                    // Each row keeps the file path that ExecuteShare later receives.
                    configurationsList.Add(new ShareConfig()
                    {
                        DeviceName = deviceName,
                        Name = configuration.Name,
                        Path = company,
                    });
                }
            }

            return configurationsList;
        }

        /// <summary>
        /// ExportType values other than SendEmail and ShareWith do nothing.
        /// </summary>
        private void SendConfiguration(ExportType type, string filePath)
        {
            // The mail and save APIs take a list of files, so the single path is wrapped in a
            // one-element array.
            string[] filesPath = { filePath }; //To match the api requirements
            string defaultMail = GetDefaultMails();

            switch (type)
            {
                case ExportType.SendEmail:
                    string subject = Resources.ApplicaStrings.DataExportMailSubject ?? "";
                    // The registry value is split on commas into recipients, so "a@x,b@y" becomes
                    // two addresses.
                    MobileWorkspace.SendAttachmentsViaMail(subject, filesPath, defaultMail?.Split(','));
                    break;
                case ExportType.ShareWith:
                    (IoC.Instance.Resolve<IDialogService>() as MobileDialogService).SaveFile(filesPath);
                    break;
            }
        }

        /// <summary>
        /// One list row: the device folder name, the configuration's display name and the full path
        /// of its file.
        /// </summary>
        public class ShareConfig
        {
            public string DeviceName { get; set; }
            public string Name { get; set; }
            public string Path { get; set; }
        }
    }
}
