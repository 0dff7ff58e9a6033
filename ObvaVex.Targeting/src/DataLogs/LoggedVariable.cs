/*
 * Holds one logged parameter's decoding settings and its samples. DataLog.AddRecord calls
 * AddSample once per record, passing the record bytes and this variable's width in bits. AddSample
 * cuts the bytes at BitOffset, decodes them by DataKind and appends a LogSample, whose value is
 * null when no bytes were given.
 */
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;
using JsonIgnore = Newtonsoft.Json.JsonIgnoreAttribute;
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Communication;

namespace ObvaVex.Targeting.DataLogs
{
    public class LoggedVariable
    {

        #region Public Properties 

        [JsonIgnore]
        public DataKind DataKind { get; set; }

        public string Name { get; }

        [JsonIgnore]
        public uint BitOffset { get; set; }

        [JsonIgnore]
        public double Factor { get; set; }

        [JsonIgnore]
        public int Increment { get; set; }
        
        /// <summary>
        /// The getter builds a new timestamp-sorted array on every call; the setter replaces the
        /// stored list with a copy of the given array.
        /// </summary>
        public LogSample[] Samples
        {
            get => samples.OrderBy(sample => sample.TimeStamp).ToArray();
            set => samples = value != null ? value.ToList() : null;
        }
            
        #endregion

        #region private Fields

        private List<LogSample> samples = new List<LogSample>();

        #endregion

        #region Constructor

        public LoggedVariable(string name)
        {
            Name = name;
        }

        #endregion 

        #region Methods

        public void AddSample(uint timeStamp, byte[] recordData, int bitCount)
        {
            object value = null;

            if (recordData != null)
            {
                ValueUnion union = new ValueUnion();

                // REAL and LREAL values with a Factor other than 1 are read as scaled signed
                // integers whose size comes from bitCount; all other cases decode by DataKind
                // size.
                if (DataKind == DataKind.REAL || DataKind == DataKind.LREAL) // Need to apply scaling for REAL values which are based on soft float libs
                {
                    // Is not floating point
                    if (Factor != 1)
                    {
                        // Slice bytes
                        int numberOfBytes = Math.Max(1, bitCount / 8);
                        var data = recordData.Slice((int)BitOffset / 8, numberOfBytes).ToArray();

                        switch (numberOfBytes)
                        {
                            case 2:
                                // e.g. a raw value of 250 with Factor 0.1 and Increment 0 decodes
                                // to 25.0; widths other than 2, 4 or 8 bytes leave the default
                                // ValueUnion.
                                union = new ValueUnion((float)(BitConverter.ToInt16(data, 0) * Factor + Increment));
                                break;
                            case 4:
                                union = new ValueUnion((float)(BitConverter.ToInt32(data, 0) * Factor + Increment));
                                break;
                            case 8:
                                union = new ValueUnion(BitConverter.ToInt64(data, 0) * Factor + Increment);
                                break;
                        }

                    }
                    else
                    {
                        int numberOfBytes = Math.Max(1, (int)DataKind.GetSizeBit() / 8);
                        var data = recordData.Slice((int)BitOffset / 8, numberOfBytes).ToArray();
                        // The mask marks the bit within the first byte, e.g. BitOffset 29 reads
                        // from byte 3 with mask 0x20.
                        byte bitMask = (byte)(0x01 << ((int)BitOffset % 8));
                        union = DataTypeConverter.ConvertBytes(data, DataKind, bitMask);
                    }
                }
                else
                {
                    // Here the byte count comes from the DataKind size, not from bitCount.
                    int numberOfBytes = Math.Max(1, (int)DataKind.GetSizeBit() / 8);
                    var data = recordData.Slice((int)BitOffset / 8, numberOfBytes).ToArray();
                    byte bitMask = (byte)(0x01 << ((int)BitOffset % 8));
                    union = DataTypeConverter.ConvertBytes(data, DataKind, bitMask);
                }

                value = union.ToObject(DataKind);
            }
            samples.Add(new LogSample(timeStamp, value));
        }

        #endregion

    }
}
