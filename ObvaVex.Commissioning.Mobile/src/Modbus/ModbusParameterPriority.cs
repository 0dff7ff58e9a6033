/*
 * Priority levels with gaps between values; Highest is an alias of RealTime, so both equal 0.
 */
namespace ObvaVex.Commissioning.Mobile.Modbus
{
    public enum ModbusParameterPriority
    {
        RealTime = 0,
        High = 2,
        Default = 30,
        Low = 90,
        Highest = RealTime,
        ParameterInMonitoring = 10,
        VariableInMonitoring = 20
    }
}
