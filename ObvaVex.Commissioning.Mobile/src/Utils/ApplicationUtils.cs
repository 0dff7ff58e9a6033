/*
 * Application-wide helpers. One checks installed content packages for cloud updates. Two upload
 * queued crash logs and device error logs, deleting each file once it has been uploaded. The rest
 * clean file names, measure folder sizes and choose a font weight per platform. Both upload
 * methods go through TryUploadFile. It counts an upload as successful only when the server answers
 * OK and reports a non-blank success value.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ObvaVex.CloudServices;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Utils;
using Newtonsoft.Json;
using Xamarin.Essentials;
using ObvaVex.Commissioning.Utils;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    public static class ApplicationUtils
    {
        /// <summary>
        /// Returns true when at least one locally managed package has a server version different
        /// from the version last recorded for it. Any exception ends the scan, and whatever has
        /// been found so far is returned.
        /// </summary>
        public static async Task<bool> CheckForCloudUpdates()
        {
            bool anyNewVersionAvailable = false;

            try
            {
                foreach (WorkspacePathsProvider projectPath in WorkspacePackageProvider.GetAllLocalManagedPaths())
                {
                    // The package manifest is tried first. The package info file is the fallback
                    // for older packages.
                    if (ProductManifest.Load(projectPath.ManifestFilePath) == null)
                    {
                        ProductManifest.Load(projectPath.PackageInfoFilePath); // old ps packages
                    }

                    // Credentials are read again on every iteration. A token renewed by login is
                    // therefore picked up for each package.
                    var mobileSettings = new MobileSettingsService();
                    mobileSettings.TryGetValue("ContentEnvironment", out string contentEnvironment);
                    mobileSettings.TryGetValue("ContentTenant", out string contentTenant);
                    mobileSettings.TryGetValue("ContentUser", out string contentUsername);
                    mobileSettings.TryGetValue("ContentPassword", out string contentPassword);
                    mobileSettings.TryGetValue("ContentToken", out string contentToken);

                    // Only a non-blank token that has expired triggers a new login. A blank token
                    // is passed on unchanged.
                    if (!String.IsNullOrWhiteSpace(contentToken) && MobileWorkspace.GetJwtExpirationDate(contentToken) < DateTime.UtcNow)
                    {
                        contentToken = await MobileWorkspace.WelsaliaLogin(mobileSettings, contentTenant, contentUsername, contentPassword);
                    }

                    if (WorkspacePackageProvider.UpdateAvailable(projectPath, out int version, contentEnvironment, contentTenant, contentToken))
                    {
                        mobileSettings.TryGetValue(
                            RegistryKeys.GetProductKey("ContentUpdateCheck", projectPath.OemId, projectPath.ProductId, projectPath.ProjectVersion), out int localVersion);
                        // The stored version is written below once a change has been flagged. The
                        // same server version is therefore reported only once.
                        if (localVersion != version)
                        {
                            anyNewVersionAvailable = true;

                            // make sure installed package will not display the update button again
                            mobileSettings.TrySetValue(
                                RegistryKeys.GetProductKey("ContentUpdateCheck", projectPath.OemId, projectPath.ProductId, projectPath.ProjectVersion), version);
                        }
                    }
                }
            }
            catch (Exception)
            { }

            return anyNewVersionAvailable;
        }

        /// <summary>
        /// Returns true when the queue folder is missing or empty. Returns false if any upload
        /// failed. Failed files stay in the queue for the next call.
        /// </summary>
        public static bool UploadCrashLogs()
        {
            var baseFolder = PathUtils.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "CrashLogsQueue");
            if (!Directory.Exists(baseFolder))
            {
                return true;
            }

            // Files are searched in all subfolders and sorted by path, so uploads happen in a
            // stable order.
            var logs = Directory.GetFiles(baseFolder, "*.txt", SearchOption.AllDirectories).OrderBy(f => f).ToList();
            if (logs == null || logs.Count == 0)
            {
                return true;
            }

            var success = true;
            foreach (var logPath in logs)
            {
                // The remote path keeps the file's location relative to the queue folder. The
                // extra character skipped is the separator. For example, the queued file sub/a.txt
                // is sent to crash-logs/sub/a.txt.
                if (TryUploadFile(logPath, PathUtils.Combine("crash-logs", logPath.Substring(baseFolder.Length + 1))))
                {
                    // remove file that has been successfully uploaded
                    foreach (var path in Directory.GetFiles(Path.GetDirectoryName(logPath), Path.GetFileNameWithoutExtension(logPath) + ".*"))
                    {
                        File.Delete(path);
                    }
                }
                else
                {
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Same contract as UploadCrashLogs. Only top-level .xml files are sent, and only the
        /// uploaded file itself is deleted.
        /// </summary>
        public static bool UploadDeviceSystemErrors()
        {
            var baseFolder = PathUtils.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DeviceSystemErrors");
            if (!Directory.Exists(baseFolder))
            {
                return true;
            }

            var logs = Directory.GetFiles(baseFolder, "*.xml").ToList();
            if (logs == null || logs.Count == 0)
            {
                return true;
            }

            var success = true;
            foreach (var logPath in logs)
            {
                if (!TryUploadFile(logPath, PathUtils.Combine("device-system-errors", Path.GetFileName(logPath))))
                {
                    success = false;
                }
                else
                {
                    // remove file that has been successfully uploaded
                    File.Delete(logPath);
                }
            }

            return success;
        }

        /// <summary>
        /// Returns the folder of the files made to be shared, such as exported logs.
        /// </summary>
        public static string NotifyRoot()
        {
            return CommissioningConstants.CachePath;
        }

        /// <summary>
        /// Strips every character that is invalid in file names or paths on the current platform.
        /// Null yields an empty string. For example, "a/b" becomes "ab".
        /// </summary>
        public static string RemoveInvalidCharacters(this string nameToCheck)
        {
            var invalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            var regex = new Regex(string.Format("[{0}]", Regex.Escape(invalidChars)));

            return regex.Replace(nameToCheck ?? string.Empty, "");
        }

        /// <summary>
        /// Recursively sums the lengths of all files below the directory. Subfolders themselves add
        /// nothing to the total.
        /// </summary>
        public static long DirectorySize(DirectoryInfo directory)
        {
            long size = 0;

            // Add file sizes.
            FileInfo[] fis = directory.GetFiles();
            foreach (FileInfo fi in fis)
            {
                size += fi.Length;
            }
            // Add subdirectory sizes.
            DirectoryInfo[] dis = directory.GetDirectories();
            foreach (DirectoryInfo di in dis)
            {
                size += DirectorySize(di);
            }
            return size;
        }

        /// <summary>
        /// Exports the reports of the connected device that the flags select (parameter list, active alarms, alarm
        /// history, stored logs, device info) and packs them in a zip in the reports folder.
        /// </summary>
        /// <returns>The path of the zip, null when nothing was exported</returns>
        public static async Task<string> ExportAll(ObvaVex.Targeting.Services.ITargetsManager targets, MobileWorkspace workspace, bool trends, bool parameters, bool alarms, bool alarmsHistory, bool logs, bool device)
        {
            var files = new System.Collections.Generic.List<string>();
            if (parameters) files.Add(await workspace.ExportParametersList());
            if (alarms) files.Add(workspace.ExportActiveAlarms());
            if (alarmsHistory) files.Add(workspace.ExportAlarmHistory());
            if (logs) files.AddRange(workspace.GenerateLogsFiles(null, await workspace.RetrieveStoredLogsForDeviceAsync(workspace.DeviceInfo?.SerialNumber), false) ?? new string[0]);
            if (device) files.Add(await workspace.ExportDeviceInfo());

            files = files.Where(File.Exists).ToList();
            if (files.Count == 0)
                return null;

            string zipFilePath = PathUtils.Combine(workspace.PersonalPaths.ReportsFolder, $"{workspace.BleDeviceName}_{RemoveInvalidCharacters(DateTime.Now.ToString(DateUtils.DateTimeFormat)).Replace(":", ".")}.zip");
            File.Delete(zipFilePath);
            using (var zip = System.IO.Compression.ZipFile.Open(zipFilePath, System.IO.Compression.ZipArchiveMode.Create))
            {
                files.ForEach(file => System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(zip, file, Path.GetFileName(file)));
            }
            return zipFilePath;
        }

        /// <summary>
        /// Returns "normal" on iOS and "bold" on every other platform.
        /// </summary>
        public static string GetFontWeight()
        {
            var weight = "bold";
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                weight = "normal";
            }

            return weight;
        }

        private static bool TryUploadFile(string filePath, string destinationFolderName)
        {
            bool executionSuccess = false;

            try
            {
                // The call blocks until the upload finishes. When no public tenant is configured,
                // the fixed tenant literal is used instead.
                using (var extraUploadResult = ContentManagerApi.ExtraUpload(filePath, destinationFolderName, ApplicationSettings.WelsaliaPublicTenant ?? "public.tenant.example").Result)
                {
                    if (extraUploadResult.StatusCode == HttpStatusCode.OK)
                    {
                        executionSuccess = !string.IsNullOrWhiteSpace(JsonConvert.DeserializeObject<ExtraUploadResponse>(extraUploadResult.Content.ReadAsStringAsync().Result).Success);
                    }
                }
            }
            catch (Exception)
            {
                executionSuccess = false;
            }

            return executionSuccess;
        }
    }
}
