namespace ObvaVex.Modbus.Message
{
    /// <summary>
    /// Function codes a device answers to for each kind of access
    /// </summary>
    public class ModbusCommandsInfo
    {
        public byte ReadCoils { get; set; } = ModbusMessage.ReadCoils;
        public byte ReadHoldingRegisters { get; set; } = ModbusMessage.ReadHoldingRegisters;
        public byte WriteSingleCoil { get; set; } = ModbusMessage.WriteSingleCoil;
        public byte WriteSingleRegister { get; set; } = ModbusMessage.WriteSingleRegister;
        public byte WriteMultipleCoils { get; set; } = ModbusMessage.WriteMultipleCoils;
        public byte WriteMultipleRegisters { get; set; } = ModbusMessage.WriteMultipleRegisters;
    }
}
