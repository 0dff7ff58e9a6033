namespace Pribero.Compiler.Helpers
{
    using System.Linq;
    using Pribero.Compiler.DataModel;

    /// <summary>
    /// Reads ISAI files
    /// </summary>
    public static class ISAIHelper
    {
        /// <summary>
        /// Reads an ISAI file and gives its variables, points, log variables and alarms their names (and points and
        /// log variables their variable)
        /// </summary>
        /// <param name="file">Path of the file</param>
        public static ISAI_section_list Load(string file)
        {
            var list = ISAI_section_list.parseFile(file);
            string name(string id) => list.isai_ext?.e?.FirstOrDefault(e => e.varId == id)?.n;
            ISAI_MainFileItemT main(string id) => list.isai_main?.Items?.FirstOrDefault(i => i.id == id);

            foreach (var item in (list.isai_main?.Items ?? new ISAI_MainFileItemT[0]).Concat(list.isai_mf?.Items ?? new ISAI_MainFileItemT[0]))
            {
                item.Name = name(item.id);
            }
            foreach (var line in (list.isai_line?.Items?.OfType<ISAI_ModbusSlaveLineFileItemT>() ?? new ISAI_ModbusSlaveLineFileItemT[0]).Concat(list.isai_mbs?.lines?.H ?? new ISAI_ModbusSlaveLineFileItemT[0]))
            {
                foreach (var (point, end) in line.dev.SelectMany(d => d.p.Select(p => (p, d.end))).Concat(line.dpts.H.Select(p => (p, line.dev.FirstOrDefault()?.end ?? 0))))
                {
                    point.Name = name(point.varId);
                    point.Main = main(point.varId);
                    point.DeviceEnd = end;
                }
            }
            foreach (var logVar in list.isai_log?.Items?.SelectMany(l => l.logVars.v) ?? new ISAI_LogVarT[0])
            {
                logVar.Name = name(logVar.varId);
                logVar.Main = main(logVar.varId);
            }
            foreach (var alarm in list.isai_alm?.Items ?? new ISAI_AlarmFileItemT[0])
            {
                alarm.Name = name(alarm.actId);
            }
            return list;
        }
    }

    /// <summary>
    /// Alarms of an ISAI file
    /// </summary>
    public static class AlarmInfo
    {
        /// <summary>
        /// Gets the number of the alarm and the name of the variable that activates it
        /// </summary>
        public static (string ID, string Name) ToASwitchLayoutInfo(ISAI_AlarmFileItemT alarm) => (alarm.id, alarm.Name);
    }
}
