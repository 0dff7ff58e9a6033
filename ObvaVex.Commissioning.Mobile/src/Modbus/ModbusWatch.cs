using System;
using System.Linq;
using System.Threading;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Modbus.Message;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>
    /// Watch of a parameter held in holding registers of a legacy device, polled by its <see cref="ModbusManager"/>:
    /// multi-register values are big endian (first register most significant), a BOOL is a bit of its register
    /// </summary>
    public class ModbusWatch : Watch
    {
        private readonly ModbusManager manager;
        private readonly ushort address;
        private readonly ushort count;
        private readonly int bit = -1;
        private ulong lastRegisters;

        /// <summary>
        /// Watches the parameter at the register (layout offset) and bit of its Modbus layout; the manager polls every
        /// monitored block at each cycle, whatever the priority
        /// </summary>
        public ModbusWatch(ModbusManager manager, ParameterInfo parameter, ParameterLayoutInfo layout, ModbusParameterPriority priority)
            : this(manager, (ushort)layout.Offset, (ushort)Math.Max(1, parameter.DataKind.GetSizeBit() / 16))
        {
            if (parameter.DataKind.MatchWith(DataKind.BOOL))
            {
                this.bit = (int)layout.Bit;
            }
        }

        /// <summary>
        /// Watches a block of registers as an unsigned value
        /// </summary>
        public ModbusWatch(ModbusManager manager, ushort groupAddress, ushort size)
        {
            this.manager = manager;
            this.address = groupAddress;
            this.count = size;
            manager.Monitor(groupAddress, size, this.OnRegistersRead);
        }

        /// <summary>
        /// Stops the reporting of the values polled once canceled
        /// </summary>
        public CancellationTokenSource Cts { get; set; }

        /// <summary>
        /// Gives the last value polled
        /// </summary>
        public override bool Read(out ValueUnion value)
        {
            var last = this.Values.LastOrDefault()?.Value;
            value = last ?? new ValueUnion();
            return last.HasValue;
        }

        /// <summary>
        /// Writes the registers of the value (a BOOL sets or clears its bit in the last polled value of its register)
        /// </summary>
        public override bool Write(ValueUnion value)
        {
            ushort[] registers;
            if (this.bit >= 0)
            {
                ushort register = (ushort)this.lastRegisters;
                registers = new[] { (ushort)(value.BOOL ? register | 1 << this.bit : register & ~(1 << this.bit)) };
            }
            else
            {
                registers = Enumerable.Range(0, this.count).Select(i => (ushort)(value.ULINT >> (16 * (this.count - 1 - i)))).ToArray();
            }

            return this.manager.Write(this.address, registers);
        }

        private void OnRegistersRead(ushort[] registers)
        {
            if (!this.IsMonitored || (this.Cts?.IsCancellationRequested ?? false))
            {
                return;
            }

            this.lastRegisters = registers.Aggregate(0UL, (value, register) => value << 16 | register);
            this.OnValueRead(this.bit >= 0 ? new ValueUnion((this.lastRegisters >> this.bit & 1) != 0) : new ValueUnion(BitConverter.GetBytes(this.lastRegisters)));
        }
    }
}
