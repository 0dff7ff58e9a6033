/*
 * The four Modbus data tables: coils, discrete inputs, holding and input registers.
 */
namespace ObvaVex.Commissioning.Mobile.Modbus
{
    public enum ModbusKind
    {
        CoilStatus,
        InputStatus,
        HoldingRegister,
        InputRegister
    }
}
