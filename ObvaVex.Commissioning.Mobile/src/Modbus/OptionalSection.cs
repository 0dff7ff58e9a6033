using System;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>
    /// Optional response section information
    /// </summary>
    public class OptionalSection
    {
        /// <summary>
        /// Optional section length
        /// </summary>
        public virtual byte Lenght { get { return Payload[0]; } }

        /// <summary>
        /// Optional optional sectiontype
        /// </summary>
        public virtual byte Type { get { return Payload[1]; } }

        /// <summary>
        /// Optional section version
        /// </summary>
        public virtual byte Version { get { return Payload[2]; } }

        /// <summary>
        /// Data of the optional section
        /// </summary>
        public byte[] Payload { get; }


        /// <summary>
        /// Gets the section type
        /// </summary>
        public virtual OptionalSectionType SectionType { get { return OptionalSectionType.NONE; } }


        /// <summary>
        /// Initializes the optional section reference information
        /// </summary>
        /// <param name="data">Mandatory enabled section data</param>
        public OptionalSection(byte[] data)
        {
            Payload = data;
        }
    }
}
