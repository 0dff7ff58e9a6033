using System;
using System.Collections.Generic;
using ObvaVex.Commissioning.Mobile.DataModels;
using ObvaVex.Targeting;
using static ObvaVex.Communication.CommMasterTypes;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Decides whether a configuration can be applied to a device as it is, or needs binaries downloaded first, and applies its values
    /// </summary>
    public static class ConfigurationManager
    {
        /// <summary>
        /// Binaries of a device
        /// </summary>
        public enum BinTypes
        {
            App,
            Fw,
            Boot
        }

        /// <summary>
        /// Carries a value about to be written to a parameter
        /// </summary>
        public class ApplyingValueEventArgs : EventArgs
        {
            public ApplyingValueEventArgs(Parameter parameter, ValueUnion valueUnion)
            {
                this.Parameter = parameter;
                this.ValueUnion = valueUnion;
            }

            public Parameter Parameter { get; }

            public ValueUnion ValueUnion { get; }
        }

        /// <summary>
        /// Raised for each value a configuration applies
        /// </summary>
        public static event EventHandler<ApplyingValueEventArgs> ApplyingValue;

        /// <summary>
        /// Indicates whether the configuration was made for the application of the device (same application and version)
        /// </summary>
        public static bool MatchApp(ApplicationInfo configurationInfo, ApplicationInfo deviceInfo)
        {
            return deviceInfo != null && configurationInfo.Guid == deviceInfo.Guid && configurationInfo.Version == deviceInfo.Version;
        }

        /// <summary>
        /// Indicates whether the firmware version suits the configuration (it names none, or the same)
        /// </summary>
        public static bool MatchFwVer(ApplicationInfo configurationInfo, string firmwareVersion)
        {
            return string.IsNullOrEmpty(configurationInfo.FirmwareVersion) || configurationInfo.FirmwareVersion == firmwareVersion;
        }

        /// <summary>
        /// Indicates whether the bootloader version suits the configuration (it names none, or the same)
        /// </summary>
        public static bool MatchBootVer(ApplicationInfo configurationInfo, string bootloaderVersion)
        {
            return string.IsNullOrEmpty(configurationInfo.BootloaderVersion) || configurationInfo.BootloaderVersion == bootloaderVersion;
        }

        /// <summary>
        /// Indicates whether the device needs the binary of the configuration before the configuration is applied
        /// </summary>
        public static bool NeedBinaryDownload(BinTypes binType, ApplicationInfo configurationInfo, ApplicationInfo deviceAppInfo, DevVer deviceVersion)
        {
            switch (binType)
            {
                case BinTypes.App:
                    return !MatchApp(configurationInfo, deviceAppInfo);
                case BinTypes.Fw:
                    return !MatchFwVer(configurationInfo, deviceVersion?.FirmwareVersion);
                default:
                    return !MatchBootVer(configurationInfo, deviceVersion?.BootloaderVersion);
            }
        }

        /// <summary>
        /// Indicates whether the device needs any binary of the configuration
        /// </summary>
        public static bool NeedBinaryDownload(ApplicationInfo configurationInfo, ApplicationInfo deviceAppInfo, DevVer deviceVersion)
        {
            return NeedBinaryDownload(BinTypes.App, configurationInfo, deviceAppInfo, deviceVersion)
                || NeedBinaryDownload(BinTypes.Fw, configurationInfo, deviceAppInfo, deviceVersion)
                || NeedBinaryDownload(BinTypes.Boot, configurationInfo, deviceAppInfo, deviceVersion);
        }

        /// <summary>
        /// Indicates whether the connected device needs any binary of the configuration
        /// </summary>
        public static bool NeedBinaryDownload(ApplicationInfo configurationInfo, ApplicationInfo deviceAppInfo, DeviceInfoData deviceInfo)
        {
            return NeedBinaryDownload(configurationInfo, deviceAppInfo, new DevVer { FirmwareVersion = deviceInfo?.FirmwareVersion, BootloaderVersion = deviceInfo?.BootloaderVersion });
        }

        /// <summary>
        /// Writes the values of the configuration to the parameters that have them
        /// </summary>
        /// <returns>False when a value is not valid or was not written</returns>
        public static bool Apply(Configuration configuration, IEnumerable<Parameter> parameters)
        {
            bool applied = true;
            foreach (var parameter in parameters)
            {
                if (configuration.Parameters.TryGetValue(parameter.Name, out string text) && !parameter.ReadOnly)
                {
                    applied &= ApplyValue(parameter, text) == null;
                }
            }

            return applied;
        }

        /// <summary>
        /// Writes a value of a configuration to the parameter (through its watch, when it has one)
        /// </summary>
        /// <returns>The error, null when the value was written</returns>
        public static string ApplyValue(Parameter parameter, string text)
        {
            string error = parameter.ParseAndConvertValue(text, out var value);
            if (error != null)
            {
                return error;
            }

            ApplyingValue?.Invoke(null, new ApplyingValueEventArgs(parameter, value));
            return parameter.Watch?.Write(value) ?? true ? null : $"the device did not accept {text}";
        }
    }
}
