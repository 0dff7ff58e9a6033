/*
 * Starts a firmware update by binding the current activity to FWUpdateService and running the
 * update once the binding reports in. UpdateServiceConnection fills Binder and IsBound, then
 * raises ServiceConnected. That handler takes a partial wake lock and calls the service's
 * ExecuteUpdateAsync, and the lock is released after onFinish has run.
 */
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Compression;
using ObvaVex.Components.Services;
using ObvaVex.Utils;
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Java.Lang;
using Xamarin.Essentials;
using Class = Java.Lang.Class;
using Exception = System.Exception;
using IServiceConnection = Android.Content.IServiceConnection;
using Debug = System.Diagnostics.Debug;
using Environment = Android.OS.Environment;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidUpdateService : IUpdateService
    {
        public UpdateServiceBinder Binder { get; set; }
        public bool IsBound { get; set; }

        public void Update(MobileWorkspace mobileWorkspace, Action<string> onFinish, byte[] file, LoadingOperation operation)
        {
            Activity activity = Platform.CurrentActivity;

            PowerManager pm = (PowerManager)activity.GetSystemService("power");
            // A partial wake lock keeps the CPU running while the screen may switch off during the
            // update.
            PowerManager.WakeLock wlock = pm.NewWakeLock(WakeLockFlags.Partial, "DroidUpdateService");

            var serviceToStart = new Intent(activity, typeof(FWUpdateService));
            var updateServiceConnection = new UpdateServiceConnection(this);
            updateServiceConnection.ServiceConnected += (sender, e) =>
            {
                // The lock is acquired only after the connection callback, not when Update is
                // called.
                wlock.Acquire();
                Binder?.Service?.ExecuteUpdateAsync(mobileWorkspace, (s) =>
                {
                    try
                    {
                        onFinish?.Invoke(s);
                    }
                    finally
                    {
                        // The release sits in a finally block, so a throwing onFinish still
                        // releases the lock.
                        wlock.Release();
                        activity.UnbindService(updateServiceConnection);
                    }

                }, file, operation);
            };
            // AutoCreate creates the service if it isn't running. Binding is asynchronous, so
            // nothing runs until OnServiceConnected.
            activity.BindService(serviceToStart, updateServiceConnection, Bind.AutoCreate);
        }
    }
}
