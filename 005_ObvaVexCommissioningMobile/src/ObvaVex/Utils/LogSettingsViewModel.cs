using System;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;

namespace ObvaVex.Utils
{
    /// <summary>
    /// Settings of the device logs: how many days an export covers, the default recipients and attachment name
    /// </summary>
    public class LogSettingsViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// A row of the log settings page
        /// </summary>
        public class LogAdapter : BaseViewModel
        {
            public string Name { get; set; }

            public string Value { get; set; }

            public Action<LogAdapter> OnClick { get; set; }
        }

        /// <summary>
        /// Gets the number of days before today that an export of the logs covers (setting LogMgmtExportPeriod, 7 when unset)
        /// </summary>
        public static int DayCountToExport()
        {
            IoC.Instance.Resolve<IRegistryService>().TryGetValue(RegistryKeys.LogMgmtExportPeriod, out int days, 7);
            return days;
        }

        /// <summary>
        /// Gets the comma separated recipients of the exported logs
        /// </summary>
        public static string GetDefaultMails()
        {
            IoC.Instance.Resolve<IRegistryService>().TryGetValue(RegistryKeys.LogMgmtDefaultExportEMails, out string mails, string.Empty);
            return mails;
        }

        /// <summary>
        /// Gets the name given to the exported log files
        /// </summary>
        public static string GetAttachmentSubtitle()
        {
            IoC.Instance.Resolve<IRegistryService>().TryGetValue(RegistryKeys.LogMgmtDefaultExportAttachmentFileName, out string name, string.Empty);
            return name;
        }
    }
}
