/*
 * Android implementation of the platform service: storage folders, version name, connectivity and
 * opening files. Connectivity is checked by probing three web addresses at once, stopping at the
 * first success or when the timeout runs out. Network state receiver callbacks are forwarded as
 * connection status changes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Cache;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using ObvaVex.Commissioning.Mobile.Droid.Receivers;
using ObvaVex.Components.Services;
using ObvaVex.Utils;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidPlatformService : DefaultPlatformService, INetworkStateReceiverListener
    {
        ConnectivityManager connectivityManager = (ConnectivityManager)Android.App.Application.Context.GetSystemService(global::Android.Content.Context.ConnectivityService);

        public DroidPlatformService()
        {
        }

        #region --- Properties ---

        /// <summary>
        /// The documents and reserved directories resolve to the same folder.
        /// </summary>
        public override string ApplicationDataDirectory => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        public override string DocumentsDirectory => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        public override string ApplicationReservedDirectory => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        public override string AssemblyVersion
        {
            get
            {
                try
                {
                    var context = Android.App.Application.Context;
                    // A failed lookup gives an empty string instead of throwing.
                    return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
                }
                catch
                {
                    return String.Empty;
                }
            }
        }

        public override PlatformOS CurrentPlatformOS => PlatformOS.Android;
        #endregion

        #region --- Public methods ---

        public override bool IsConnected(int timeout)
        {
            return TryConnect(timeout);
        }

        /// <summary>
        /// Opens the file with the app of the phone that views it, as <see cref="DroidPdfOpener"/> does: a view intent on the
        /// file's content URI (its type given by the provider).
        /// </summary>
        public override bool OpenFilePath(string filePath)
        {
            var uri = AndroidX.Core.Content.FileProvider.GetUriForFile(Platform.CurrentActivity, Platform.CurrentActivity.ApplicationContext.PackageName + ".provider", new Java.IO.File(filePath));
            var intent = new Intent(Intent.ActionView, uri);
            // The MIME type is left to the provider.
            intent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.ClearTop);

            try
            {
                Platform.CurrentActivity.StartActivity(intent);
                return true;
            }
            catch (ActivityNotFoundException)
            {
                // Returns false when no installed app can view the file.
                return false;
            }
        }
        #endregion

        #region --- Internal methods ---

        /// <summary>
        /// Probes the three addresses in parallel and returns true if any probe has opened a
        /// response stream when the wait ends. Each probe reports false on any exception.
        /// </summary>
        public static bool TryConnect(int timeout)
        {
            string[] urlList = new string[] { "http://clients3.google.com/generate_204", "http://www.baidu.com", "http://www.microsoft.com" };

            List<Task<bool>> tasks = new List<Task<bool>>();
            foreach (string site in urlList)
            {
                // create a task for every site
                Task<bool> task = TaskUtils.DoAction<bool>(delegate
                {
                    WebClient webClient = null;
                    try
                    {
                        using (webClient = new WebClient())
                        {
                            // Revalidate makes each probe check with the server instead of
                            // trusting a cached answer.
                            webClient.CachePolicy = new RequestCachePolicy(RequestCacheLevel.Revalidate);

                            // attempt to download DNS entry
                            using (webClient.OpenRead(site))
                            {
                                return true;
                            }
                        }
                    }
                    catch
                    {
                        return false;
                    }
                    finally
                    {
                        // free resources
                        webClient?.Dispose();
                    }
                }, caller: "TryConnect");

                tasks.Add(task);
            }

            // wait until a site responds or all tasks finish
            Task[] taskArray = tasks.ToArray();
            List<Task> pending = new List<Task>(taskArray);
            DateTime start = DateTime.UtcNow;
            while (pending.Count > 0)
            {
                // The remaining time shrinks with the elapsed time. For example, with a timeout of
                // 1000 and 300 ms gone, WaitAny gets 700. Once the time is used up it gets 0, and
                // -1 waits without limit.
                int remaining = timeout < 0 ? timeout : Math.Max(0, timeout - (int)(DateTime.UtcNow - start).TotalMilliseconds);
                int index = Task.WaitAny(pending.ToArray(), remaining);
                // A negative index means the time ran out. A probe that returns true ends the wait
                // at once, while a failed probe is dropped and the wait goes on for the others.
                if (index < 0 || (pending[index] is Task<bool> done && done.Status == TaskStatus.RanToCompletion && done.Result))
                    break;
                pending.RemoveAt(index);
            }

            // make sure all tasks are completed
            bool hasResult = false;
            // Only finished tasks are read, so nothing blocks here. Probes still running are left
            // to finish on their own.
            foreach (Task<bool> task in tasks)
            {
                if (task.IsCompleted)
                {
                    hasResult |= task.Result;
                    task.Dispose();
                }
            }

            return hasResult;
        }

        /// <summary>
        /// Receiver callbacks become connection status events on the base service.
        /// </summary>
        public void NetworkAvailable()
        {
            OnConnectionStatusChanged(true);
        }

        public void NetworkUnavailable()
        {
            OnConnectionStatusChanged(false);
        }
        #endregion
    }
}
