using System;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.NFC.DataModels;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.NFC
{
    /// <summary>
    /// Watch of a parameter held in the data memory of an NFC tag: a memory section of the <see cref="BaseNFCManager"/>
    /// at the offset and bit of the parameter's layout, little endian
    /// </summary>
    public class NFCWatch : Watch
    {
        private readonly BaseNFCManager manager;
        private readonly NFCMemorySection section;
        private readonly DataKind dataKind;

        /// <summary>
        /// Watches the parameter at the offset and bit of its layout
        /// </summary>
        public NFCWatch(BaseNFCManager manager, ParameterInfo parameter, ParameterLayoutInfo layout)
        {
            this.manager = manager;
            this.dataKind = parameter.DataKind;
            this.section = new NFCMemorySection(parameter.Name, layout.Offset, (int)layout.Bit, (int)Math.Max(1, parameter.DataKind.GetSizeBit()));
            manager.AddSection(this.section);
        }

        /// <summary>
        /// Gives the value last read from the tag
        /// </summary>
        public override bool Read(out ValueUnion value)
        {
            value = new ValueUnion();
            if (this.section.Memory == null)
                return false;

            value = DataTypeConverter.ConvertBytes(this.section.Memory, this.dataKind, (byte)(1 << (this.section.BitOffset % 8)));
            this.OnValueRead(value);
            return true;
        }

        /// <summary>
        /// Puts the value in the section and queues the section for the next write of the tag
        /// </summary>
        public override bool Write(ValueUnion value)
        {
            if (this.dataKind.MatchWith(DataKind.BOOL))
            {
                this.section.Memory = new[] { (byte)(value.BOOL ? 1 << (this.section.BitOffset % 8) : 0) };
            }
            else
            {
                this.section.Memory = BitConverter.GetBytes(value.ULINT).AsSpan(0, this.section.BitSize / 8).ToArray();
            }

            this.manager.AddWriteSection(this.section);
            return true;
        }

        /// <summary>
        /// Puts the value before the change back in the section and takes the section out of the next write of the tag
        /// </summary>
        public override void Revert(ValueUnion value)
        {
            this.Write(value);
            this.manager.RemoveWriteSection(this.section);
            base.Revert(value);
        }
    }
}
