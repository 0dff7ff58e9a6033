/*
 * Service connection that copies the bound UpdateServiceBinder into the DroidUpdateService that
 * owns it. It then raises ServiceConnected or ServiceDisconnected, and DroidUpdateService starts
 * the update from ServiceConnected.
 */
using System;
using Android.Content;
using Android.OS;
using Java.Lang;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    internal class UpdateServiceConnection : Java.Lang.Object, IServiceConnection
    {
        private DroidUpdateService droidUpdateService;
        public event EventHandler<EventArgs> ServiceConnected;
        public event EventHandler<EventArgs> ServiceDisconnected;

        public UpdateServiceConnection(DroidUpdateService droidUpdateService)
        {
            this.droidUpdateService = droidUpdateService;
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            var sBinder = service as UpdateServiceBinder;
            // A binder of another type leaves Binder and IsBound unchanged, but ServiceConnected
            // still fires.
            if (sBinder != null)
            {
                droidUpdateService.Binder = sBinder;
                droidUpdateService.IsBound = true;
            }

            ServiceConnected?.Invoke(this, EventArgs.Empty);
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            // Android calls this when the bound service goes away unexpectedly. The Java peer is
            // disposed before the reference is cleared.
            droidUpdateService.Binder.Dispose();
            droidUpdateService.Binder = null;
            droidUpdateService.IsBound = false;

            ServiceDisconnected?.Invoke(this, EventArgs.Empty);
        }
    }
}
