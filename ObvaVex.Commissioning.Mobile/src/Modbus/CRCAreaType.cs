/*
 * Checksum and CRC algorithm choices, from 8-bit sums up to CRC32.
 */
namespace ObvaVex.Commissioning.Mobile.Modbus
{
	public enum CRCAreaType {
		Checksum8,
		Checksum16,
		Checksum32,
		CRC16Modbus,
		CRC16CCITT,
		CRC16DNP,
		CRC32
	}
}
