using System.Xml.Serialization;

namespace File2CFHelper.HighLevel.CF
{
    /// <summary>
    /// Kind of a supervisor variable
    /// </summary>
    public enum SVVarType
    {
        /// <summary>Digital variable (one bit)</summary>
        Bit,
        /// <summary>Integer of 8 bits</summary>
        Integer8,
        /// <summary>Analog variable in tenths</summary>
        Temperature,
        /// <summary>Integer of 16 bits</summary>
        UInteger16,
    }

    /// <summary>
    /// Access of a supervisor variable
    /// </summary>
    public enum SVVarRW
    {
        /// <summary>Read only</summary>
        ReadOnly,
        /// <summary>Read and write</summary>
        ReadWrite,
    }

    /// <summary>
    /// Variable of a supervisor port (a <c>Variable</c> element of a .2cf file, one attribute per property)
    /// </summary>
    public class SVVariable
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public int Index { get; set; }
        [XmlAttribute] public SVVarType Type { get; set; }
        [XmlAttribute] public int BitPosition { get; set; }
        /// <summary>Size in bits</summary>
        [XmlAttribute] public int Dimension { get; set; }
        [XmlAttribute] public SVVarRW RW { get; set; }
        [XmlAttribute] public bool Signed { get; set; }
        [XmlAttribute] public float Min { get; set; }
        [XmlAttribute] public float Max { get; set; }
        [XmlAttribute] public float Default { get; set; }
        /// <summary>Name of the variable that gives the minimum, if any</summary>
        [XmlAttribute] public string MinRifName { get; set; }
        /// <summary>Name of the variable that gives the maximum, if any</summary>
        [XmlAttribute] public string MaxRifName { get; set; }
        /// <summary>Predefined category number</summary>
        [XmlAttribute] public int Category { get; set; }
        [XmlAttribute] public string CustomCategory { get; set; }
        /// <summary>Predefined unit number</summary>
        [XmlAttribute] public int Unit { get; set; }
        [XmlAttribute] public string CustomUnit { get; set; }
    }

    /// <summary>
    /// Supervisor port: a memory layout of the device
    /// </summary>
    public class SVPort
    {
        /// <summary>CRC of the layout (hex)</summary>
        public string Crc { get; set; }

        /// <summary>The variables by name</summary>
        public System.Collections.Generic.Dictionary<string, SVVariable> Variables { get; } = new System.Collections.Generic.Dictionary<string, SVVariable>();
    }

    /// <summary>
    /// The device a .2cf file describes
    /// </summary>
    public class SVDevice
    {
        public string HWType { get; set; }
        public string FWVer { get; set; }
    }
}
