/*
 * Serial-line and boot settings for the protocol. Each value is an index from 0, not the physical
 * quantity, so NewBaud9600 is 2, StopBit2 is 1 and Length9Bit is 1.
 */
namespace ObvaVex.Commissioning.Mobile.Modbus
{
    public enum ProtocolNewDataLength
    {
        Length8Bit = 0,
        Length9Bit = 1
    }

    public enum ProtocolNewParity
    {
        None = 0,
        ODDParity = 1,
        EVENParity = 2,
    }

    public enum ProtocolStopbit
    {
        StopBit1 = 0,
        StopBit2 = 1,
    }

    /// <summary>
    /// unknown follows EnterInBootloader without an explicit value, so it is 2.
    /// </summary>
    public enum StatusBootType
    {
        ExitFromBootloader = 0,
        EnterInBootloader,
        unknown,
    }

    public enum ProtocolNewBaud
    {
        NewBaud2400 = 0,
        NewBaud4800,
        NewBaud9600,
        NewBaud19200,
        NewBaud38400,
        NewBaud57600,
        NewBaud115200,
        NewBaud230400,
        NewBaud460800,
        NewBaud921600
    }
}
