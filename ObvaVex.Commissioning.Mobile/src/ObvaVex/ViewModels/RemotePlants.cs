using System.Collections.Generic;
using ObvaVex.Commissioning.Mobile.Welsalia;

namespace ObvaVex.ViewModels
{
    /// <summary>
    /// Answer of the remote-plant calls of <see cref="WelsaliaAPI"/>: { resources: [ ... ] }
    /// </summary>
    public class CustomResponse<T>
    {
        /// <summary>
        /// Resources listed by the portal
        /// </summary>
        public IEnumerable<T> Resources { get; set; }
    }

    /// <summary>
    /// Plant of the Tera portal (<see cref="WelsaliaAPI.GetTeraPlants"/>)
    /// </summary>
    public class Plant
    {
        /// <summary>
        /// Name of the plant
        /// </summary>
        public string ID { get; set; }
    }

    /// <summary>
    /// Device of a plant (<see cref="WelsaliaAPI.GetDevices"/>)
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Name of the device in the plant
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// OEM and machine of the device
        /// </summary>
        public string OemId { get; set; }
        public string MachineCode { get; set; }

        /// <summary>
        /// OEM and machine overriding those of the device (empty when not overridden)
        /// </summary>
        public string OvOemId { get; set; }
        public string OvMachineCode { get; set; }
    }

    /// <summary>
    /// Application model of a device (<see cref="WelsaliaAPI.GetModels"/>)
    /// </summary>
    public class Model
    {
        /// <summary>
        /// Product and version of the model, as "{product}:{version}"
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Whether the model is the main application of the device
        /// </summary>
        public bool IsMain { get; set; }
    }

    /// <summary>
    /// Metric of a device (<see cref="WelsaliaAPI.GetMetrics"/>); user parameters start with "@"
    /// </summary>
    public class Metric
    {
        public string ID { get; set; }
        public DType Type { get; set; }
        public bool ReadOnly { get; set; }
        public double? Min { get; set; }
        public double? Max { get; set; }
        public bool IsAlarm { get; set; }

        /// <summary>
        /// Description of the metric by language
        /// </summary>
        public Dictionary<string, string> Descriptions { get; set; } = new Dictionary<string, string>();
    }
}
