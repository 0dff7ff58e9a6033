// Stands in for Xamarin.Essentials.Connectivity (the served package throws off-platform): only its
// change event. The Android host stand-in's "online on|off" lives in a project this one does not
// reach, so nothing here tells of a change and the event is never raised.
using System;

namespace Xamarin.Essentials
{
    /// <summary>Tells of changes of the network access.</summary>
    public static class Connectivity
    {
        /// <summary>Occurs when the network access or the connection profiles change.</summary>
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    /// <summary>The data of <see cref="Connectivity.ConnectivityChanged"/>.</summary>
    public class ConnectivityChangedEventArgs : EventArgs
    {
    }
}
