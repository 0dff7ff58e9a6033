using System;
using System.Collections.Generic;
using ObvaVex.Utils;
using ObvaVex.Commissioning.Mobile.Utils;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>
    /// Represents an ModbusReportSlaveData message
    /// </summary>
    public class ModbusReportSlaveData : ObvaVex.Modbus.Data.IModbusMessageDataCollection
    {
        public byte[] NetworkBytes { get; }

        /// <summary>
        /// Minimum size of reponse data network length
        /// </summary>
        public const int MIN_LENGTH = 21;

        /// <summary>
        /// Total number of bytes in the response data collection
        /// </summary>
        public byte ByteCount
        {
            get { return (byte)NetworkBytes.Length; }
        }

        /// <summary>
        /// Slave ID of the machine
        /// </summary>
        public byte SlaveID
        {
            get { return NetworkBytes[0]; }
        }

        /// <summary>
        /// Run indicator of the slave machine
        /// </summary>
        public byte RunIndicator
        {
            get { return NetworkBytes[1]; }
        }

        /// <summary>
        /// Code of the slave machine type
        /// </summary>
        public UInt16 MachineType
        {
            get { return BigEndianBytesConverter.ToUInt16(NetworkBytes, 2); }
        }

        /// <summary>
        /// Firmware release of the machine
        /// </summary>
        public UInt16 FWRelease
        {
            get { return BigEndianBytesConverter.ToUInt16(NetworkBytes, 4); }
        }

        /// <summary>
        /// Hardware code of the Master
        /// </summary>
        public UInt16 HWCode
        {
            get { return BigEndianBytesConverter.ToUInt16(NetworkBytes, 6); }
        }

        /// <summary>
        /// Protocol capability of the Master
        /// </summary>
        public UInt16 ProtocolCap
        {
            get { return BigEndianBytesConverter.ToUInt16(NetworkBytes, 8); }
        }

        /// <summary>
        /// Max number of HD Holding Registers readable 
        /// </summary>
        public byte RegMaxRead
        {
            get { return NetworkBytes[10]; }
        }

        /// <summary>
        /// Max number of discrete coils readable
        /// </summary>
        public UInt16 CoilMaxRead
        {
            get { return BigEndianBytesConverter.ToUInt16(NetworkBytes, 11); }
        }

        /// <summary>
        /// Optional Modbus code. To activate the optional sections of the response a non amdated code must be sended.
        /// </summary>
        public UInt16 OptionCode
        {
            get { return BigEndianBytesConverter.ToUInt16(NetworkBytes, 13); }
        }

        /// <summary>
        /// Export code if software uploaded by programmer was modified by changing code page
        /// </summary>
        public byte ExportCode
        {
            get { return NetworkBytes[15]; }
        }

        /// <summary>
        /// Software relase number (Year)
        /// </summary>
        public byte ApplicationRelease
        {
            get { return NetworkBytes[16]; }
        }

        /// <summary>
        /// Application unique code
        /// </summary>
        public UInt16 ApplicationCode
        {
            get { return BigEndianBytesConverter.ToUInt16(NetworkBytes, 17); }
        }

        /// <summary>
        /// Application customer code
        /// </summary>
        public UInt16 CustomerCode
        {
            get { return BigEndianBytesConverter.ToUInt16(NetworkBytes, 19); }
        }

        /// <summary>
        /// Optional sections of the response
        /// </summary>
        public List<OptionalSection> OptionalSections { get; }

        /// <summary>
        /// Initializes the Response data collection
        /// </summary>
        /// <param name="bytes">Response data bytes</param>
        public ModbusReportSlaveData(byte[] bytes)
        {
            NetworkBytes = bytes;
            OptionalSections = new List<OptionalSection>();

            if (ByteCount <= MIN_LENGTH)
                return;

            //v2 legacy PJ boot optional section
            if (ByteCount == 73)
            {
                OptionalSections.Add(new LegacyPJBootOptionalSection(NetworkBytes.Slice(MIN_LENGTH, 52)));
                return;
            }

            //v2 legacy PJ firmware optional section
            if (ByteCount == 121)
            {
                OptionalSections.Add(new LegacyPJFirmwareOptionalSection(NetworkBytes.Slice(MIN_LENGTH, 100)));
                return;
            }

            //invalid data length
            if (ByteCount < 32)
                return;

            //standard optional section with mandatory header
            OptionalSections.Add(new StandardOptionalSection(NetworkBytes.Slice(MIN_LENGTH, StandardOptionalSection.MODBUS_SECTION_LENGTH)));
            


            for (int i = 32; i < NetworkBytes.Length - 3; i+= (byte)NetworkBytes[i])
            {
                //optional sections mandatory header
                byte headerLength = NetworkBytes[i];
                byte headerType = NetworkBytes[i + 1];                
                byte headerVersion = NetworkBytes[i + 2];

                //validate response data
                if (i + headerLength > ByteCount || headerLength < 3)
                {
                    OptionalSections.Clear();
                    return;
                }

                switch (headerType)
                {
                    case ApplicaOptionalSection.SECTION_TYPE:                        
                        if (headerLength < ApplicaOptionalSection.MODBUS_SECTION_LENGTH)
                        {
                            OptionalSections.Clear();
                            return;
                        }

                        OptionalSections.Add(new ApplicaOptionalSection(NetworkBytes.Slice(i, headerLength)));
                        break;

                    case AcuBcuOptionalSection.SECTION_TYPE:
                        if (headerLength < AcuBcuOptionalSection.MODBUS_SECTION_LENGTH)
                        {
                            OptionalSections.Clear();
                            return;
                        }

                        OptionalSections.Add(new AcuBcuOptionalSection(NetworkBytes.Slice(i, headerLength)));
                        break;

                    case CpcoOptionalSection.SECTION_TYPE:
                        if (headerLength < CpcoOptionalSection.MODBUS_SECTION_LENGTH)
                        {
                            OptionalSections.Clear();
                            return;
                        }

                        OptionalSections.Add(new CpcoOptionalSection(NetworkBytes.Slice(i, headerLength)));
                        break;

                    case PcoOptionalSection.SECTION_TYPE:
                        if (headerLength < PcoOptionalSection.MODBUS_SECTION_LENGTH)
                        {
                            OptionalSections.Clear();
                            return;
                        }

                        OptionalSections.Add(new PcoOptionalSection(NetworkBytes.Slice(i, headerLength)));
                        break;

                    default:
                        OptionalSections.Add(new OptionalSection( NetworkBytes.Slice(i, headerLength) ));
                        continue;
                }
            }
        }
    }
}
