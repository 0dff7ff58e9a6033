/*
 * Wi-Fi state with change notifications: enabled state as a property, connection state as a
 * method, plus a shortcut to settings.
 */
using System.ComponentModel;

namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface IWifiService : INotifyPropertyChanging, INotifyPropertyChanged
    {
        bool IsWifiEnabled { get; }

        void NavigateToSettings();

        bool IsWifiConnected();
    }
}
