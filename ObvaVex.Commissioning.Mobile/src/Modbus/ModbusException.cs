/*
 * Modbus exception codes a slave can return; the values follow the standard numbering, and 0x09
 * has no member.
 */
namespace ObvaVex.Commissioning.Mobile.Modbus
{
	public enum ModbusException
	{
		IllegalFunction = 0x01,
		IllegalDataAddress = 0x02,
		IllegalDataValue = 0x03,
		SlaveDeviceFailure = 0x04,
		Acknowledge = 0x05,
		SlaveDeviceBusy = 0x06,
		NegativeAcknowledge = 0x07,
		MemoryParityError = 0x08,
		GatewayPathUnavailable = 0x0A,
		GatewayTargetDeviceFailedtoRespond = 0x0B,
	}
}
