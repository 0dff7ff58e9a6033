using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.Mobile.Cpco;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Services
{
    /// <summary>
    /// Diagnostics of a device read from its ISAI file: its alarms, named by their activation variable
    /// </summary>
    public class DiagnosticUnitsConverter
    {
        /// <param name="layout">Parameters and memory layouts of the device</param>
        /// <param name="zone">Conversion zone of the values (the diagnostics keep the units of the device: the zone is not applied)</param>
        /// <param name="alarmIds">Identifiers of the alarms</param>
        /// <param name="alarmNames">Names of the alarms, in the order of <paramref name="alarmIds"/> (null when the ISAI file does not name one)</param>
        public DiagnosticUnitsConverter(CommissioningLayout layout, ConversionZone zone, IEnumerable<string> alarmIds, IEnumerable<string> alarmNames)
        {
            var parameters = layout.Devices.SelectMany(device => device.Parameters).Select(parameter => parameter.Name).ToHashSet();
            this.AlarmNames = alarmIds.Zip(alarmNames, (id, name) => (Id: id, Name: name)).Where(alarm => parameters.Contains(alarm.Name)).ToArray();
        }

        /// <summary>
        /// Identifiers and names of the alarms whose activation variable is a parameter of the layout
        /// </summary>
        public IReadOnlyList<(string Id, string Name)> AlarmNames { get; }
    }
}
