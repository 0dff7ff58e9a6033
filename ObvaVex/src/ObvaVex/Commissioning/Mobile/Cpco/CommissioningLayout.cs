using System.Collections.Generic;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.Cpco
{
    /// <summary>
    /// Parameters and memory layouts of a device read from its ISAI file (c.pCO devices)
    /// </summary>
    public class CommissioningLayout
    {
        /// <summary>
        /// Devices with their parameters
        /// </summary>
        public CommissioningDeviceInfo[] Devices { get; set; } = new CommissioningDeviceInfo[0];

        /// <summary>
        /// Memory layouts: the Modbus points and the logs
        /// </summary>
        public List<CommissioningLayoutInfo> Layout { get; set; } = new List<CommissioningLayoutInfo>();
    }

    /// <summary>
    /// Device of a <see cref="CommissioningLayout"/>
    /// </summary>
    public class CommissioningDeviceInfo
    {
        public ParameterInfo[] Parameters { get; set; } = new ParameterInfo[0];
    }
}
