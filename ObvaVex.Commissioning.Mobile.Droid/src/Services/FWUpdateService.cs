/*
 * An Android bound service that runs one firmware update at a time as a foreground service and
 * shows a notification while it runs. Clients reach it through the UpdateServiceBinder returned by
 * OnBind and call ExecuteUpdateAsync, which hands the work to TaskUtils.DoAction. For legacy
 * targets, the firmware zip is extracted to a scratch directory and uploaded by a
 * BootLoaderManager over the workspace's Modbus master. Other targets go through
 * FullDownloadSmart. Either way onFinish receives a message string or null, and the outer finally
 * leaves the foreground and clears Updating.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using ObvaVex.Commissioning.Mobile.Droid.Helpers;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Components.Services;
using ObvaVex.Compression;
using ObvaVex.Utils;
using Debug = System.Diagnostics.Debug;
using Environment = Android.OS.Environment;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    [Service]
    public class FWUpdateService : Service
    {
        #region [Properties]

        /// <summary>
        /// Fixed ID of the foreground notification. StopForeground(true) removes that notification
        /// again.
        /// </summary>
        private const int NOTIFICATION_ID = 1069;

        /// <summary>
        /// Set before the work starts and cleared in the outer finally. While it is true, further
        /// calls are ignored and their onFinish is never called.
        /// </summary>
        private bool Updating { get; set; }

        #endregion

        #region [Service]

        public override IBinder OnBind(Intent intent)
        {
            return new UpdateServiceBinder(this);
        }
        #endregion
        #region [ExecuteUpdateAsync]
        public void ExecuteUpdateAsync(MobileWorkspace mobileWorkspace, Action<string> onFinish, byte[] file, LoadingOperation operation)
        {
            if (!this.Updating)
            {
                #region [Variables]

                this.Updating = true;

                #region [Notification]

                Notification.Builder Builder = null;

                // From API 26, a notification needs a channel. Creating a channel with an ID that
                // already exists leaves the existing channel in place.
                if ((int)Build.VERSION.SdkInt >= 26)
                {
                    ((NotificationManager)GetSystemService("notification")).CreateNotificationChannel(NotificationHelper.CreateNotificationChannel("FWUpdateService"));

                    Builder = new Notification.Builder(this, "FWUpdateService");
                }
                else
                {
                    Builder = new Notification.Builder(this);
                }

                Notification notification = Builder
                    .SetContentTitle(ApplicationConstants.AppName)
                    .SetLargeIcon(Android.Graphics.Drawables.Icon.CreateWithResource(this.ApplicationContext, this.ApplicationContext.ApplicationInfo.Icon))
                    .SetContentText(ApplicaStrings.UpdateFirmware)
                    .Build();
                // The service stays in the foreground with this notification until the finally
                // block below.
                this.StartForeground(NOTIFICATION_ID, notification);

                #endregion

                #endregion

                TaskUtils.DoAction(() =>
                {
                    #region [Variables]
                    // Holds the message passed to onFinish. It stays null unless a branch below
                    // assigns it.
                    String falha = null;
                    #endregion

                    try
                    {
                        #region [File]
                        if (mobileWorkspace.LegacyTarget)
                        {
                            #region [Variables]
                            // Scratch folder under the app's reserved directory. It is emptied
                            // before extraction and deleted afterwards.
                            string tmpDestinationDirectory = PathUtils.Combine(mobileWorkspace.PlatformService.ApplicationReservedDirectory, "firmwareTMP");
                            #endregion

                            try
                            {
                                #region [Update procedures]

                                // Monitoring is stopped before the bootloader uses the same
                                // ModbusMaster, and nothing here restarts it.
                                mobileWorkspace.LegacyManager.ModbusManager?.StopMonitoring();

                                // Any leftover folder is removed first, so extraction starts from
                                // an empty directory.
                                if (System.IO.Directory.Exists(tmpDestinationDirectory))
                                {
                                    System.IO.Directory.Delete(tmpDestinationDirectory, true);
                                }
                                System.IO.Directory.CreateDirectory(tmpDestinationDirectory);

                                BootLoaderProcedureOutcome outcome;
                                using (MemoryStream memoryStream = new MemoryStream())
                                {
                                    memoryStream.Write(file);
                                    // A failed extraction throws. The catch below turns that into
                                    // "UpdateFailed: InvalidZipFile".
                                    if (!ZipUtils.ExtractZipFile(memoryStream, tmpDestinationDirectory).Success)
                                    {
                                        throw new Exception(ApplicaStrings.InvalidZipFile);
                                    }
                                }

                                BootLoaderManager bootLoaderManager = new BootLoaderManager(mobileWorkspace.LegacyManager.ModbusMaster);
                                bootLoaderManager.Progress += (object s, BootLoaderManager.BootLoaderProgressEventArgs e) =>
                                {
                                    // Forwards uploaded and total byte counts to the loading
                                    // operation, which may be null.
                                    operation?.UpdateProgress(e.UploadedBytes, e.TotalBytes);
                                };

                                outcome = bootLoaderManager.Start(tmpDestinationDirectory);

                                // Validation and upload errors get the failure prefix. Success
                                // passes the outcome message through, which may be non-null.
                                // AbortError and any response not listed here leave falha null.
                                switch (outcome.Response)
                                {
                                    case OperationResponse.ValidationError:
                                    case OperationResponse.UploadError:
                                        falha = string.Concat(ApplicaStrings.UpdateFailed, ": ", outcome.Message);
                                        break;
                                    case OperationResponse.Success:
                                        falha = outcome.Message;
                                        break;
                                    case OperationResponse.AbortError:
                                        break;
                                }

                                #endregion
                            }
                            catch (Exception e)
                            {
                                falha = string.Concat(ApplicaStrings.UpdateFailed, ": ", e.Message);
                            }
                            finally
                            {
                                #region [Remove tmp folder]

                                // Runs even after a failure, so the scratch folder never outlives
                                // the update.
                                if (System.IO.Directory.Exists(tmpDestinationDirectory))
                                {
                                    System.IO.Directory.Delete(tmpDestinationDirectory, true);
                                }

                                #endregion
                            }
                        }
                        else
                        {
                            // The string returned by FullDownloadSmart goes to onFinish unchanged.
                            falha = mobileWorkspace.FullDownloadSmart(file, operation);
                        }

                        #endregion

                        if (onFinish != null)
                        {
                            onFinish(falha);
                        }
                    }
                    catch (Exception e)
                    {
                        // This also catches an exception thrown by the onFinish call above, in
                        // which case onFinish is called a second time with that message.
                        onFinish?.Invoke(e.Message);
                    }
                    finally
                    {
                        // Passing true also removes the notification. Updating is cleared last, so
                        // a new update can start only after cleanup.
                        this.StopForeground(true);

                        this.Updating = false;
                    }
                }, nameof(ExecuteUpdateAsync));

            }
        }
        #endregion
    }
}
