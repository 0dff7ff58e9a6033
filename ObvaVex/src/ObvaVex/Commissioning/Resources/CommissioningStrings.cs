/*
 * Gives typed access to localized texts: each static property asks one shared ResourceManager for
 * the string whose key is the property's own name, in the culture set in Culture. The manager is
 * built on the first property read and then reused by every property, so a change of Culture
 * affects the next read of any property without rebuilding anything.
 */
namespace ObvaVex.Commissioning.Resources
{
    using System.Globalization;
    using System.Resources;

    /// <summary>Strings of CommissioningStrings.resx (one property a key, in the current UI culture).</summary>
    public static class CommissioningStrings
    {
        /// <summary>
        /// Backing field of ResourceManager; null until the first property read creates the
        /// manager, which loads the resources embedded under the base name
        /// "ObvaVex.Commissioning.Resources.CommissioningStrings" in this class's assembly.
        /// </summary>
        private static ResourceManager resourceManager;

        /// <summary>Gets the resource manager of the strings.</summary>
        public static ResourceManager ResourceManager => resourceManager ?? (resourceManager = new ResourceManager("ObvaVex.Commissioning.Resources.CommissioningStrings", typeof(CommissioningStrings).Assembly));

        /// <summary>Gets or sets the culture of the strings (null: the current UI culture).</summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// Each key comes from nameof, so renaming a property also renames the key it looks up, and
        /// the resource file must have an entry of the same name. With Culture null, GetString uses
        /// the current UI culture and falls back to the neutral resources when that culture has no
        /// text. A key absent everywhere yields null.
        /// </summary>
        public static string AccessDenied => ResourceManager.GetString(nameof(AccessDenied), Culture);
        public static string ApplyCloneCfgSelectFile => ResourceManager.GetString(nameof(ApplyCloneCfgSelectFile), Culture);
        public static string CheckingCloudContent => ResourceManager.GetString(nameof(CheckingCloudContent), Culture);
        public static string Configuration => ResourceManager.GetString(nameof(Configuration), Culture);
        public static string DiagnosisInfo => ResourceManager.GetString(nameof(DiagnosisInfo), Culture);
        public static string DownloadFailed => ResourceManager.GetString(nameof(DownloadFailed), Culture);
        public static string DownloadSmartPacketSmartPacketFiles => ResourceManager.GetString(nameof(DownloadSmartPacketSmartPacketFiles), Culture);
        public static string Downloading => ResourceManager.GetString(nameof(Downloading), Culture);
        public static string Error => ResourceManager.GetString(nameof(Error), Culture);
        public static string ExportConfigTitle => ResourceManager.GetString(nameof(ExportConfigTitle), Culture);
        public static string ExportCurrentTitle => ResourceManager.GetString(nameof(ExportCurrentTitle), Culture);
        public static string GoToDeviceManager => ResourceManager.GetString(nameof(GoToDeviceManager), Culture);
        public static string Import => ResourceManager.GetString(nameof(Import), Culture);
        public static string InvalidContent => ResourceManager.GetString(nameof(InvalidContent), Culture);
        public static string LoadWorkspaceTitle => ResourceManager.GetString(nameof(LoadWorkspaceTitle), Culture);
        /// <summary>
        /// Every getter looks its string up again on each access and caches nothing per property,
        /// so a value read after Culture changes is in the new culture.
        /// </summary>
        public static string LoginCanceled => ResourceManager.GetString(nameof(LoginCanceled), Culture);
        public static string Logs => ResourceManager.GetString(nameof(Logs), Culture);
        public static string MissingDataForTargetCommunication => ResourceManager.GetString(nameof(MissingDataForTargetCommunication), Culture);
        public static string NoCloneableParametersFound => ResourceManager.GetString(nameof(NoCloneableParametersFound), Culture);
        public static string OpenProfile => ResourceManager.GetString(nameof(OpenProfile), Culture);
        public static string OpeningWorkspace => ResourceManager.GetString(nameof(OpeningWorkspace), Culture);
        public static string Parameters => ResourceManager.GetString(nameof(Parameters), Culture);
        public static string PleaseCheckYourInternetConnection => ResourceManager.GetString(nameof(PleaseCheckYourInternetConnection), Culture);
        public static string Profile => ResourceManager.GetString(nameof(Profile), Culture);
        public static string ProfileInvalidForApplication => ResourceManager.GetString(nameof(ProfileInvalidForApplication), Culture);
        public static string ProfileSelection => ResourceManager.GetString(nameof(ProfileSelection), Culture);
        public static string RetrieveDevInfo => ResourceManager.GetString(nameof(RetrieveDevInfo), Culture);
        public static string RetrievingDeviceLogs => ResourceManager.GetString(nameof(RetrievingDeviceLogs), Culture);
        public static string UOM_Imperial => ResourceManager.GetString(nameof(UOM_Imperial), Culture);
        public static string UOM_NO => ResourceManager.GetString(nameof(UOM_NO), Culture);
        public static string UOM_SI => ResourceManager.GetString(nameof(UOM_SI), Culture);
        public static string UnableToDownloadContent => ResourceManager.GetString(nameof(UnableToDownloadContent), Culture);
        /// <summary>
        /// The text is returned exactly as stored and unformatted; this class passes it no
        /// arguments.
        /// </summary>
        public static string UnableToGetParameter_0 => ResourceManager.GetString(nameof(UnableToGetParameter_0), Culture);
        public static string UnableToOpenWorkspace => ResourceManager.GetString(nameof(UnableToOpenWorkspace), Culture);
        public static string UnableToReadParametersRetry => ResourceManager.GetString(nameof(UnableToReadParametersRetry), Culture);
        public static string UnableToSetParameter_0 => ResourceManager.GetString(nameof(UnableToSetParameter_0), Culture);
        public static string UnzipFailed => ResourceManager.GetString(nameof(UnzipFailed), Culture);
        public static string UpdateFirmwareMandatory => ResourceManager.GetString(nameof(UpdateFirmwareMandatory), Culture);
        public static string Value => ResourceManager.GetString(nameof(Value), Culture);
        /// <summary>
        /// A new string needs both a property here and a matching entry in the resource file, or
        /// its getter returns null.
        /// </summary>
        public static string WrongPassword => ResourceManager.GetString(nameof(WrongPassword), Culture);
    }
}
