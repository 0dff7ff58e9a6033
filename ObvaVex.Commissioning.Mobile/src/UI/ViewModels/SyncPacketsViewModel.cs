/*
 * Backs a settings-style page with an Export group and an Import group, each offering a cloud
 * entry and a user-storage entry. Both exports compress the cloud cache folder into one archive in
 * the application data folder, but only when the cache holds subfolders and is not over 500 MB.
 * One export then uploads the archive to a per-tenant, per-user remote path; the other hands it to
 * the platform save dialog. Both imports first move the current cache aside to CloudCache.old and
 * then extract the new archive. KeepCloudCacheIfFailed then deletes the old copy or puts it back.
 * Each handler runs inside LoadingService.ExecuteOperationAsync and turns its result tuple into a
 * dialog.
 */
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Compression;
using ObvaVex.CloudServices;
using ObvaVex.CloudServices.Extensions;
using ObvaVex.Components.Services;
using ObvaVex.Mobile.Contracts;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading.Tasks;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class SyncPacketsViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// 500 × 1024 × 1024 = 524,288,000 bytes; the checks use a strict greater-than, so a cache
        /// of exactly this size still passes.
        /// </summary>
        private const long maxSize = 500L * 1024 * 1024; //500 MB

        private IRegistryService registryService;
        /// <summary>
        /// Resolved from the container on first use and kept in the field after that.
        /// </summary>
        protected IRegistryService RegistryService => registryService ?? (registryService = IoC.Instance.Resolve<IRegistryService>());
        
        /// <summary>
        /// Every handler writes or reads this one archive path.
        /// </summary>
        private string zipFilePath = PathUtils.Combine(CommissioningConstants.ApplicationDataDir, "CloudCache.zip");
        /// <summary>
        /// Holds the previous cache while an import extracts, so that it can be restored.
        /// </summary>
        private string oldCloudCacheDir = PathUtils.Combine(CommissioningConstants.ApplicationDataDir, "CloudCache.old");

        public IList<SettingsViewModel.SettingAdapter> Settings { get; } = new ObservableCollection<SettingsViewModel.SettingAdapter>();

        public SyncPacketsViewModel()
        {
            // The entries with no action are the Export and Import captions; the page shows the
            // six entries in the order they are added.
            Settings.Add(new SettingsViewModel.SettingAdapter(() => Resources.ApplicaStrings.Export, string.Empty, null, false, true));

            Settings.Add(new SettingsViewModel.SettingAdapter(() => Resources.ApplicaStrings.Cloud, string.Empty, ExecuteUploadPackets));
            Settings.Add(new SettingsViewModel.SettingAdapter(() => Resources.ApplicaStrings.UserStorage, string.Empty, ExecuteExportApplication));

            Settings.Add(new SettingsViewModel.SettingAdapter(() => ObvaVex.Commissioning.Resources.CommissioningStrings.Import, string.Empty, null, false, true));

            Settings.Add(new SettingsViewModel.SettingAdapter(() => Resources.ApplicaStrings.Cloud, string.Empty, ExecuteDownloadPackets));
            Settings.Add(new SettingsViewModel.SettingAdapter(() => Resources.ApplicaStrings.UserStorage, string.Empty, ExecuteImportFromLocal));
        }

        /// <summary>
        /// As an async void handler, any exception thrown outside the wrapped lambda cannot be
        /// observed by the caller. Tenant "t1" and user "u1" give the remote path
        /// personal/t1-u1/CloudCache.zip.
        /// </summary>
        private async void ExecuteUploadPackets(SettingsViewModel.SettingAdapter adapter)
        {
            RegistryService.TryGetValue<string>("ContentTenant", out string tenant);
            RegistryService.TryGetValue<string>("ContentUser", out string user);

            LoadingOperation operation = new LoadingOperation(Resources.ApplicaStrings.Compressing + ", " + Resources.ApplicaStrings.PleaseWait, Resources.ApplicaStrings.Upload, 0, -1);
            var operationResult = await LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                try
                {
                    // Removing any leftover archive first means the File.Exists check further down
                    // reflects only this run.
                    FileUtils.DeleteSafe(zipFilePath);

                    try
                    {
                        // Only subfolders are counted, so a cache that holds loose files only is
                        // reported as empty.
                        if (Directory.GetDirectories(CommissioningConstants.CloudCacheDir)?.Length == 0)
                        {
                            return (Resources.ApplicaStrings.CloudCacheEmpty, Resources.ApplicaStrings.Error, DialogMessageType.Error);
                        }
                        // The size check runs before compressing, so an oversized cache never
                        // produces an archive.
                        if (ApplicationUtils.DirectorySize(new DirectoryInfo(CommissioningConstants.CloudCacheDir)) > maxSize)
                        {
                            return (Resources.ApplicaStrings.CloudCacheTooBig, Resources.ApplicaStrings.Error, DialogMessageType.Error);
                        }

                        using (ZipOutputStream OutputStream = new ZipOutputStream(File.Create(zipFilePath)))
                        {
                            ZipUtils.CompressFolder(CommissioningConstants.CloudCacheDir, OutputStream);

                            // Finish writes the zip central directory; without it the archive
                            // could not be read back.
                            OutputStream.Finish();
                            OutputStream.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        // Error creating zip file
                        return (e.Message + Environment.NewLine + e.StackTrace, Resources.ApplicaStrings.Error, DialogMessageType.Error);
                    }

                    if (!File.Exists(zipFilePath))
                    {
                        return (Resources.ApplicaStrings.ErrorCreateZipFile, Resources.ApplicaStrings.Error, DialogMessageType.Error);
                    }

                    // Upload progress goes to the loading operation through the callback. The
                    // public tenant setting falls back to a fixed host name when it is null.
                    operation.Message = Resources.ApplicaStrings.PleaseWait;
                    using (var response = await ContentManagerApi.ExtraUpload(zipFilePath, $"personal/{tenant}-{user}/CloudCache.zip", ApplicationSettings.WelsaliaPublicTenant ?? "shared.contenthub.example", (p, t) => { operation.UpdateProgress(p, t); }))
                    {
                        // Once the upload call returns, the progress display switches to
                        // indeterminate while the response is checked.
                        operation.Indeterminate = true;
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            return (Resources.ApplicaStrings.UploadFileSucceded, Resources.ApplicaStrings.Info, DialogMessageType.Info);
                        }

                        // For a non-OK status, the server's reason phrase is shown, or a generic
                        // upload error if there is none.
                        return (response.ReasonPhrase ?? Resources.ApplicaStrings.ErrorUploadZipFile, Resources.ApplicaStrings.Error, DialogMessageType.Error);
                    }
                }
                catch (Exception ex)
                {
                    return (ex.Message + Environment.NewLine + ex.StackTrace, Resources.ApplicaStrings.Error, DialogMessageType.Error);
                }
                });

            // The three tuple items are the message, the dialog title and the message type, in
            // that order.
            DialogService.ShowMessage(new DialogMessageSettings(operationResult.Item1, operationResult.Item2, operationResult.Item3));
        }
        /// <summary>
        /// Mirrors the cloud upload: it reads the same registry values and fetches the same remote
        /// path, then replaces the local cache with the downloaded content.
        /// </summary>
        private async void ExecuteDownloadPackets(SettingsViewModel.SettingAdapter adapter)
        {
            RegistryService.TryGetValue<string>("ContentTenant", out string tenant);
            RegistryService.TryGetValue<string>("ContentUser", out string user);
            LoadingOperation operation = new LoadingOperation(Resources.ApplicaStrings.RetrievingInformations + ", " + Resources.ApplicaStrings.PleaseWait, Resources.ApplicaStrings.Download, 0, -1);


            var operationResult = await LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                try
                {
                    using (var response = await ContentManagerApi.ExtraDownload($"personal/{tenant}-{user}/CloudCache.zip", ApplicationSettings.WelsaliaPublicTenant ?? "shared.contenthub.example"))
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            try
                            {
                                operation.Message = Resources.ApplicaStrings.PleaseWait;
                                // FileMode.Create overwrites any archive left at the shared path.
                                using (var stream = File.Open(zipFilePath, FileMode.Create, FileAccess.Write))
                                {
                                    // The response body is streamed into the file, and progress is
                                    // reported through the operation.
                                    await response.DownloadAsync(stream, operation);
                                    operation.Indeterminate = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                return (ex.Message + Environment.NewLine + ex.StackTrace, Resources.ApplicaStrings.Error, DialogMessageType.Error);
                            }

                            if (File.Exists(zipFilePath))
                            {
                                operation.Message = Resources.ApplicaStrings.DeletingOldFolder;

                                // Directory.Move throws IOException if CloudCache.old already
                                // exists; the outer catch turns that into an error message.
                                Directory.Move(CommissioningConstants.CloudCacheDir, oldCloudCacheDir);

                                operation.Message = Resources.ApplicaStrings.ExtractingFile;

                                // Whether extraction succeeds or fails, KeepCloudCacheIfFailed
                                // then either drops the old copy or restores it.
                                var extracted = KeepCloudCacheIfFailed(ZipUtils.ExtractZipFile(zipFilePath, CommissioningConstants.ApplicationDataDir));
                                if (!extracted.Success)
                                {
                                    // A failed extraction with no error text falls back to the
                                    // invalid-zip message.
                                    return (extracted.Error ?? Resources.ApplicaStrings.InvalidZipFile, Resources.ApplicaStrings.Error, DialogMessageType.Error);
                                }

                                return (Resources.ApplicaStrings.DownloadFileSucceded, Resources.ApplicaStrings.Info, DialogMessageType.Info);
                            }
                            else
                            {
                                return (Resources.ApplicaStrings.ErrorDownloadZipFile, Resources.ApplicaStrings.Error, DialogMessageType.Error);
                            }
                        }
                        else
                        {
                            return (response.ReasonPhrase ?? Resources.ApplicaStrings.ErrorUploadZipFile, Resources.ApplicaStrings.Error, DialogMessageType.Error);
                        }
                    }
                }
                catch (Exception ex)
                {
                    return (ex.Message + Environment.NewLine + ex.StackTrace, Resources.ApplicaStrings.Error, DialogMessageType.Error);
                }
                finally
                {
                    // Runs on every outcome, early returns included, so the downloaded archive
                    // never stays on disk.
                    FileUtils.DeleteSafe(zipFilePath);
                }
            });

            DialogService.ShowMessage(new DialogMessageSettings(operationResult.Item1, operationResult.Item2, operationResult.Item3));
        }

        /// <summary>
        /// Builds the same archive as the cloud upload, but the lambda returns an (error, path)
        /// pair, and a null error means success.
        /// </summary>
        private async void ExecuteExportApplication(SettingsViewModel.SettingAdapter adapter)
        {
            LoadingOperation operation = new LoadingOperation(Resources.ApplicaStrings.Compressing + ", " + Resources.ApplicaStrings.PleaseWait, Resources.ApplicaStrings.Upload, 0, -1);
            var operationResult = await LoadingService.ExecuteOperationAsync(operation, () =>
            {
                try
                {
                    FileUtils.DeleteSafe(zipFilePath);

                    // These checks sit inside the outer try, so any exception from them becomes an
                    // error message as well.
                    if (Directory.GetDirectories(CommissioningConstants.CloudCacheDir)?.Length == 0)
                    {
                        return (Resources.ApplicaStrings.CloudCacheEmpty, null);
                    }

                    if (ApplicationUtils.DirectorySize(new DirectoryInfo(CommissioningConstants.CloudCacheDir)) > maxSize)
                    {
                        return (Resources.ApplicaStrings.CloudCacheTooBig, null);
                    }
                    
                    try
                    {
                        using (ZipOutputStream OutputStream = new ZipOutputStream(File.Create(zipFilePath)))
                        {
                            ZipUtils.CompressFolder(CommissioningConstants.CloudCacheDir, OutputStream);

                            OutputStream.Finish();
                            OutputStream.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        // Error creating zip file
                        return (e.Message + Environment.NewLine + e.StackTrace, null);
                    }

                    if (!File.Exists(zipFilePath))
                    {
                        return (Resources.ApplicaStrings.ErrorCreateZipFile, null);
                    }

                    // The casts give the tuple elements a string type, since null literals alone
                    // have none.
                    return ((string)null, zipFilePath);
                }
                catch (Exception ex)
                {
                    return (ex.Message + Environment.NewLine + ex.StackTrace, (string)null);
                }

            });

            // A blank error sends the archive to the save dialog; any other text is shown with a
            // fixed Error title.
            if (String.IsNullOrWhiteSpace(operationResult.Item1))
            {
                await (IoC.Instance.Resolve<IDialogService>() as MobileDialogService).SaveFile(new string[] { zipFilePath });
            }
            else
            {
                DialogService.ShowMessage(new DialogMessageSettings(operationResult.Item1, Resources.ApplicaStrings.Error, DialogMessageType.Error));
            }
        }

        /// <summary>
        /// Imports a zip chosen by the user. This follows the same move-aside, extract and restore
        /// steps as the cloud download, but reads from the picked file's stream.
        /// </summary>
        private async void ExecuteImportFromLocal(SettingsViewModel.SettingAdapter adapter)
        {
            LoadingOperation operation = new LoadingOperation(Resources.ApplicaStrings.RetrievingInformations + ", " + Resources.ApplicaStrings.PleaseWait, Resources.ApplicaStrings.Download, 0, -1);


            var operationResult = await LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                try
                {
                    // Keeps the lambda async, returning a Task of the tuple like the other
                    // handlers, although the work below runs synchronously.
                    await Task.CompletedTask;

                    // The stream is null when nothing is picked or when the dialog service is not
                    // an IMobileDialogService. Both cases give the invalid-zip message.
                    using (var stream = (DialogService as IMobileDialogService)?.BrowseFile(Resources.ApplicaStrings.Import, null, "*.zip", out string filename))
                    {
                        if (stream == null)
                        {
                            return (Resources.ApplicaStrings.InvalidZipFile, Resources.ApplicaStrings.Error, DialogMessageType.Error);
                        }

                        operation.Message = Resources.ApplicaStrings.DeletingOldFolder;

                        // The cache is moved aside only after a file was picked, so cancelling
                        // leaves it untouched.
                        Directory.Move(CommissioningConstants.CloudCacheDir, oldCloudCacheDir);

                        operation.Message = Resources.ApplicaStrings.ExtractingFile;

                        var extBigMap = KeepCloudCacheIfFailed(ZipUtils.ExtractZipFile(stream, CommissioningConstants.ApplicationDataDir, "CloudCache"));

                        // Success needs all three: a non-null result, blank error text and Success
                        // set to true.
                        if (extBigMap != null && string.IsNullOrWhiteSpace(extBigMap.Error) && extBigMap.Success)
                        {
                            return (Resources.ApplicaStrings.DownloadFileSucceded, Resources.ApplicaStrings.Info, DialogMessageType.Info);
                        }

                        return (extBigMap?.Error ?? Resources.ApplicaStrings.InvalidZipFile, Resources.ApplicaStrings.Error, DialogMessageType.Error);
                    }
                }
                catch (Exception ex)
                {
                    return (ex.Message + Environment.NewLine + ex.StackTrace, Resources.ApplicaStrings.Error, DialogMessageType.Error);
                }
            });

            DialogService.ShowMessage(new DialogMessageSettings(operationResult.Item1, operationResult.Item2, operationResult.Item3));
        }

        /// <summary>
        /// Deletes the old cloud cache, moved aside before the extraction, once the extraction succeeded; else puts it back in
        /// place of what was extracted
        /// </summary>
        private ZipUtils.ExtractResult KeepCloudCacheIfFailed(ZipUtils.ExtractResult extracted)
        {
            // A null result fails this test, so it is treated as a failed extraction. Whatever the
            // extraction created is deleted recursively, and the old copy is moved back to
            // ApplicationDataDir/CloudCache. Directory.Delete throws if nothing was created there.
            if (extracted?.Success != true)
            {
                Directory.Delete(CommissioningConstants.CloudCacheDir, true);
                Directory.Move(oldCloudCacheDir, PathUtils.Combine(CommissioningConstants.ApplicationDataDir, "CloudCache"));
            }
            else
            {
                // The caller must already have moved the cache to oldCloudCacheDir; otherwise this
                // delete throws DirectoryNotFoundException.
                Directory.Delete(oldCloudCacheDir, true);
            }

            // The result is returned unchanged, so callers can check it in the same expression.
            return extracted;
        }
    }
}
