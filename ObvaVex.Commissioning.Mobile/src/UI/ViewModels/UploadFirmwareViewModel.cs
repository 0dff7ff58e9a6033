/*
 * Lets the user pick a .pack package, either from the firmware folder or through the file browser.
 * For non-legacy targets it shows the package's versions next to the device's versions and asks
 * for confirmation. It then runs the update through IUpdateService behind a progress operation and
 * closes the connection. Each early return and the normal end clear the static busy flag again,
 * and most early exits disconnect a device left in boot mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Components.Services;
using ObvaVex.Communication;
using ObvaVex.Targeting;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Mobile.Contracts;
using ObvaVex.Serialization;
using ObvaVex.Utils;
using ObvaVex.Targeting.Resources;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class UploadFirmwareViewModel : BaseMobileNavigableViewModel
    {

        /// <summary>
        /// Static, so one running update blocks FullDownload on every instance of this view model.
        /// </summary>
        public static bool alreadyUpdating = false;

        public UploadFirmwareViewModel()
        {

        }

        public async Task FullDownload()
        {

            if(alreadyUpdating)
                return;

            alreadyUpdating = true;

            // With no live connection nothing is read or written; a device stuck in the bootloader
            // is still disconnected.
            if (!MobileWorkspace.IsConnectionAlive)
            {
                if (MobileWorkspace?.LegacyManager?.IsInBootMode == true)
                    Disconnect();

                alreadyUpdating = false;

                return;
            }

            string[] paths = null;

            if (System.IO.Directory.Exists(MobileWorkspace.Paths.FirmwareFolder))
            {
                paths = System.IO.Directory.GetFiles(MobileWorkspace.Paths.FirmwareFolder, "*.pack");
            }

            byte[] file = null;

            if (paths != null && paths.Length > 0)
            {
                // The Browse entry is appended after the package names, so it is always the last
                // choice offered.
                var names = new List<string>(paths.Select(s => System.IO.Path.GetFileName(s))) { ApplicaStrings.Browse };

                var messageResult = DialogService.SelectInput(new DialogInputSettings(ApplicaStrings.SelectFile, null, names));

                if (messageResult == null)
                {
                    if (MobileWorkspace?.LegacyManager?.IsInBootMode == true)
                        Disconnect();

                    alreadyUpdating = false;

                    return;
                }

                // Only a single pick other than Browse loads a file here; picking Browse leaves
                // file null, and the browser below is opened instead.
                if (messageResult.Length == 1 && messageResult[0] != ApplicaStrings.Browse)
                {
                    // The full path is found by its file-name suffix, so for "a.pack" a path
                    // ending in "/a.pack" matches.
                    file = System.IO.File.ReadAllBytes(paths.First(f => f.EndsWith(messageResult[0])));
                }
            }
            else if (DialogService.ShowMessage(new DialogMessageSettings(
                ApplicaStrings.PleaseSelectFirmware,
                null,
                DialogMessageType.Warning,
                DialogButton.OKCancel
            )) == DialogResult.Cancel)
            {
                // No package in the folder: the warning offered OK/Cancel, and Cancel ends here
                // while OK goes on to the file browser.
                if (MobileWorkspace?.LegacyManager?.IsInBootMode == true)
                    Disconnect();

                alreadyUpdating = false;

                return;
            }

            if (file == null)
            {
                // When the dialog service is not an IMobileDialogService, or nothing is picked,
                // the stream is null and file stays null.
                using (var stream = (DialogService as IMobileDialogService)?.BrowseFile(TargetingStrings.Firmware, null, "*.pack", out _))
                    file = stream?.ReadAllBytes();
            }

            if (file == null)
            {
                if (MobileWorkspace?.LegacyManager?.IsInBootMode == true)
                    Disconnect();

                alreadyUpdating = false;

                return;
            }

            List<string> mobileValues = new List<string>();
            List<string> targetValues = new List<string>();
            try
            {
                // A null LegacyTarget counts as non-legacy. For legacy targets both lists stay
                // empty, so the confirmation below is skipped.
                if (MobileWorkspace.LegacyTarget != true)
                {
                    var smartPacket = new SmartPacket(file);

                    var commInfo = smartPacket.TryGetCommissioningInfo();

                    if (smartPacket.ContainsBoot)
                    {
                        // Rows are added in pairs, package value against device value. For
                        // example, a package holding boot and firmware gives two rows on each
                        // side, with "----" where the device reports no version.
                        string fileVersion = CommMasterTypes.DevVer.Format(smartPacket.TryGetBinaryInfo(SmartPacketBinary.Boot).Version);
                        string version = MobileWorkspace.DeviceInfo?.BootloaderVersion ?? "----";

                        targetValues.Add(ApplicaStrings.Bootloader + ": " + fileVersion);
                        mobileValues.Add(ApplicaStrings.Bootloader + ": " + version);
                    }

                    if (smartPacket.ContainsFirmware)
                    {
                        string fileVersion = CommMasterTypes.DevVer.Format(smartPacket.TryGetBinaryInfo(SmartPacketBinary.Firmware).Version);
                        string version = MobileWorkspace.DeviceInfo?.FirmwareVersion ?? "----";

                        targetValues.Add(ApplicaStrings.FirmwareA + ": " + fileVersion);
                        mobileValues.Add(ApplicaStrings.FirmwareA + ": " + version);
                    }

                    if (smartPacket.ContainsApplication)
                    {
                        // The application version comes from the commissioning info of the
                        // package, not from its binary info.
                        string fileVersion = commInfo.Info.Version;
                        string version = MobileWorkspace.ApplicationInfo?.Version ?? "----";

                        targetValues.Add(ApplicaStrings.FirmwareB + ": " + fileVersion);
                        mobileValues.Add(ApplicaStrings.FirmwareB + ": " + version);
                    }
                }
            }
            catch (Exception e)
            {
                // A package that cannot be parsed is logged, and the user sees either the full
                // exception (verbose mode) or a short error.
                DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.UpdateFileCorruptedOrNotValid}:{e.Message}{Environment.NewLine}{e.StackTrace}");

                if (MobileWorkspace.IsVerboseEnabled)
                    DialogService.ShowMessage(new DialogMessageSettings(e.Message + Environment.NewLine + e.StackTrace, ApplicaStrings.UpdateFileCorruptedOrNotValid, DialogMessageType.Info, DialogButton.OK));
                else
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UpdateFileCorruptedOrNotValid, DialogMessageType.Error, DialogButton.OK));

                alreadyUpdating = false;

                return;
            }

            // A result other than true, whether Cancel or null, aborts before anything is sent to
            // the device.
            if (mobileValues.Count == targetValues.Count && mobileValues.Count > 0 && await IoC.Instance.Resolve<IPopupService>().ConfirmChanges(ApplicaStrings.UpdateInfo, ApplicaStrings.Before, ApplicaStrings.After, mobileValues, targetValues, DialogButton.OKCancel) != true)
            {
                DialogService.ShowMessageAsync(new DialogMessageSettings(ApplicaStrings.UpdateAborted, DialogMessageType.Error), 2000);
                alreadyUpdating = false;

                return;
            }

            string error = null;

            // Not cancelable and determinate; the same operation object is handed to the update
            // service.
            LoadingOperation operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Updating, 250)
            {
                Cancelable = false,
                Indeterminate = false
            };

            await LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                // Update reports its end only through the callback. The handle keeps the loading
                // operation open until the callback stores the error text and signals.
                var waitHandle = new System.Threading.ManualResetEvent(false);

                IoC.Instance.Resolve<IUpdateService>().Update(MobileWorkspace, s =>
                {
                    error = s;
                    waitHandle.Set();
                }, file, operation);

                await waitHandle.WaitOneAsync();

            });

            // Runs after every update, whatever its outcome.
            Disconnect();

            // A null or blank error means success; otherwise no message is shown here.
            if (string.IsNullOrWhiteSpace(error))
            {
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UpdateSuccessfull, DialogMessageType.Info, DialogButton.OK));
            }

            alreadyUpdating = false;
        }

        private void Disconnect()
        {
            // Close is not awaited, so Disconnect returns before the connection has finished
            // closing.
            MobileWorkspace.Close(true).ConfigureAwait(false);
        }
    }
}
