/*
 * Reads and writes one parameter of a connected target through Modbus holding registers. Each
 * access first reads the whole run of registers covering the parameter's bytes. A write patches
 * the new value into those bytes, or only its bit for a BOOL, then writes the run back and reads
 * it again. Transport failures, slave exceptions and a missing master give false instead of
 * throwing.
 */
using System;
using System.IO;
using System.Linq;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Modbus.Message;

namespace ObvaVex.Targeting.BusinessModels
{
    /// <summary>
    /// Watch of a parameter in the memory of a runtime target: the parameter lies at its layout byte offset in the
    /// holding registers (two bytes a register, little endian), a BOOL at its layout bit
    /// </summary>
    public class TargetWatch : Watch
    {
        private readonly RuntimeTarget target;
        private readonly ParameterLayoutInfo layout;
        private readonly DataKind dataKind;

        public TargetWatch(RuntimeTarget target, ParameterLayoutInfo layout, DataKind dataKind)
        {
            this.target = target;
            this.layout = layout;
            this.dataKind = dataKind;
        }

        /// <summary>
        /// Register holding the first byte: two bytes per register, so byte offset 5 lies in
        /// register 2.
        /// </summary>
        private ushort Address => (ushort)(this.layout.Offset / 2);

        /// <summary>
        /// A kind smaller than 8 bits still takes one byte.
        /// </summary>
        private int ByteCount => (int)Math.Max(1, this.dataKind.GetSizeBit() / 8);

        /// <summary>
        /// Registers spanning the value, counting the odd leading byte: offset 5 with 2 bytes gives
        /// (1 + 2 + 1) / 2 = 2 registers.
        /// </summary>
        private ushort RegisterCount => (ushort)((this.layout.Offset % 2 + this.ByteCount + 1) / 2);

        public override bool Read(out ValueUnion value)
        {
            value = new ValueUnion();
            try
            {
                byte[] bytes = this.ReadBytes();
                // Drops the leading byte of an odd offset, and the mask picks the parameter's bit
                // when the kind is BOOL.
                value = DataTypeConverter.ConvertBytes(bytes.Skip((int)(this.layout.Offset % 2)).Take(this.ByteCount).ToArray(), this.dataKind, (byte)(1 << (int)this.layout.Bit));
            }
            catch (Exception e) when (e is IOException || e is TimeoutException || e is SlaveException || e is NullReferenceException)
            {
                // NullReferenceException covers a target whose Master is null after Disconnect.
                return false;
            }

            this.OnValueRead(value);
            return true;
        }

        public override bool Write(ValueUnion value)
        {
            try
            {
                // The registers are read first so that bytes sharing them with neighbouring
                // parameters are written back unchanged.
                byte[] bytes = this.ReadBytes();
                int start = (int)(this.layout.Offset % 2);
                if (this.dataKind.MatchWith(DataKind.BOOL))
                {
                    byte mask = (byte)(1 << (int)this.layout.Bit);
                    bytes[start] = (byte)(value.BOOL ? bytes[start] | mask : bytes[start] & ~mask);
                }
                else
                {
                    // Only the low ByteCount bytes of the 64-bit value are kept.
                    BitConverter.GetBytes(value.ULINT).Take(this.ByteCount).ToArray().CopyTo(bytes, start);
                }

                // Packs the bytes back low byte first, matching ReadBytes.
                ushort[] registers = Enumerable.Range(0, this.RegisterCount).Select(i => (ushort)(bytes[2 * i] | bytes[2 * i + 1] << 8)).ToArray();
                this.target.Master.Transact(master =>
                {
                    master.WriteMultipleRegisters(this.target.Master.Node, this.Address, registers);
                    return true;
                });
            }
            catch (Exception e) when (e is IOException || e is TimeoutException || e is SlaveException || e is NullReferenceException)
            {
                return false;
            }

            // The read-back reports the stored value through OnValueRead and makes the result
            // depend on it.
            return this.Read(out _);
        }

        private byte[] ReadBytes()
        {
            ushort[] registers = this.target.Master.Transact(master => master.ReadHoldingRegisters(this.target.Master.Node, this.Address, this.RegisterCount));
            return registers.SelectMany(r => new[] { (byte)r, (byte)(r >> 8) }).ToArray();
        }
    }
}
