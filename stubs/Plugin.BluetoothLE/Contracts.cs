// Stands in for the Plugin.BluetoothLE package (not served): the adapter, scan and device
// contracts with only the members the app and its BLE channel call.
using System;

namespace Plugin.BluetoothLE
{
    public enum AdapterStatus
    {
        Unknown,
        Unsupported,
        Unauthorized,
        PoweredOff,
        PoweredOn
    }

    public enum BleScanType
    {
        Background,
        LowPowered,
        Balanced,
        LowLatency
    }

    public class ScanConfig
    {
        public BleScanType ScanType { get; set; }
    }

    public interface IAdapter
    {
        AdapterStatus Status { get; }
        bool IsScanning { get; }
        IObservable<AdapterStatus> WhenStatusChanged();
        IObservable<IScanResult> Scan(ScanConfig config = null);
        void StopScan();
        IDevice GetKnownDevice(Guid uuid);
    }

    public interface IScanResult
    {
        int Rssi { get; }
        IDevice Device { get; }
        IAdvertisementData AdvertisementData { get; }
    }

    public interface IAdvertisementData
    {
        string LocalName { get; }
        byte[] ManufacturerData { get; }
    }

    public interface IDevice
    {
        Guid Uuid { get; }
        string Name { get; }
        bool IsConnected { get; }

        /// <summary>Connects and returns the characteristic that carries the serial data both ways.</summary>
        IGattCharacteristic Connect();
        void CancelConnection();
    }

    public interface IGattCharacteristic
    {
        void Write(byte[] value);

        /// <summary>Values notified by the device.</summary>
        IObservable<byte[]> WhenNotificationReceived();
    }
}
