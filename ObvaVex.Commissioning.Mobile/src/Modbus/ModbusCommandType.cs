/*
 * Whether a Modbus command reads from or writes to a device.
 */
namespace ObvaVex.Commissioning.Mobile.Modbus
{
	public enum ModbusCommandType {
		Read,
		Write
	}
}
