using System;
using System.Text;

namespace ObvaVex.Targeting
{
    /// <summary>Value of a device variable, held like a C union: every numeric view reads the same 8 bytes (little endian).</summary>
    public class ValueUnion
    {
        #region Fields
        private long raw;
        #endregion

        #region Constructors
        /// <summary>Initializes a new instance of the <see cref="ValueUnion"/> class with all bytes at zero.</summary>
        public ValueUnion()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="ValueUnion"/> class with a boolean.</summary>
        public ValueUnion(bool value) => raw = value ? 1 : 0;

        /// <summary>Initializes a new instance of the <see cref="ValueUnion"/> class with a single precision real.</summary>
        public ValueUnion(float value) => raw = (uint)BitConverter.SingleToInt32Bits(value);

        /// <summary>Initializes a new instance of the <see cref="ValueUnion"/> class with a double precision real.</summary>
        public ValueUnion(double value) => raw = BitConverter.DoubleToInt64Bits(value);

        /// <summary>Initializes a new instance of the <see cref="ValueUnion"/> class with the bytes indicated (little endian, up to 8).</summary>
        public ValueUnion(byte[] bytes)
        {
            for (int i = Math.Min(bytes.Length, 8) - 1; i >= 0; i--)
                raw = (raw << 8) | bytes[i];
        }
        #endregion

        #region Properties
        /// <summary>Gets the value as BOOL.</summary>
        public bool BOOL => raw != 0;

        /// <summary>Gets the value as SINT.</summary>
        public sbyte SINT => (sbyte)raw;

        /// <summary>Gets the value as INT.</summary>
        public short INT => (short)raw;

        /// <summary>Gets the value as DINT.</summary>
        public int DINT => (int)raw;

        /// <summary>Gets the value as LINT.</summary>
        public long LINT => raw;

        /// <summary>Gets the value as USINT.</summary>
        public byte USINT => (byte)raw;

        /// <summary>Gets the value as UINT.</summary>
        public ushort UINT => (ushort)raw;

        /// <summary>Gets the value as UDINT.</summary>
        public uint UDINT => (uint)raw;

        /// <summary>Gets the value as ULINT.</summary>
        public ulong ULINT => (ulong)raw;

        /// <summary>Gets the value as REAL.</summary>
        public float REAL => BitConverter.Int32BitsToSingle((int)raw);

        /// <summary>Gets the value as LREAL.</summary>
        public double LREAL => BitConverter.Int64BitsToDouble(raw);

        /// <summary>Gets or sets the value as STRING.</summary>
        public string STRING { get; set; }
        #endregion

        #region Methods
        /// <summary>Gets the value as the .NET object of the data kind indicated.</summary>
        /// <param name="dataKind">Data kind of the value.</param>
        public object ToObject(DataKind dataKind)
        {
            if (dataKind.MatchWith(DataKind.BOOL)) return BOOL;
            if (dataKind.MatchWith(DataKind.SINT)) return SINT;
            if (dataKind.MatchWith(DataKind.INT)) return INT;
            if (dataKind.MatchWith(DataKind.DINT)) return DINT;
            if (dataKind.MatchWith(DataKind.LINT | DataKind.LTIME | DataKind.ANY_DATE_LONG)) return LINT;
            if (dataKind.MatchWith(DataKind.USINT | DataKind.BYTE | DataKind.CHAR)) return USINT;
            if (dataKind.MatchWith(DataKind.UINT | DataKind.WORD | DataKind.WCHAR)) return UINT;
            if (dataKind.MatchWith(DataKind.UDINT | DataKind.DWORD | DataKind.TIME | DataKind.ANY_DATE_SHORT)) return UDINT;
            if (dataKind.MatchWith(DataKind.ULINT | DataKind.LWORD)) return ULINT;
            if (dataKind.MatchWith(DataKind.REAL)) return REAL;
            if (dataKind.MatchWith(DataKind.LREAL)) return LREAL;
            if (dataKind.MatchWith(DataKind.ANY_STRING)) return STRING;
            return raw;
        }
        #endregion
    }

    /// <summary>Conversions of raw device bytes.</summary>
    public static class DataTypeConverter
    {
        /// <summary>Converts the little endian bytes of a variable to its value.</summary>
        /// <param name="data">Bytes of the variable.</param>
        /// <param name="dataKind">Data kind of the variable.</param>
        /// <param name="bitMask">Mask of the bit of a BOOL in its byte.</param>
        public static ValueUnion ConvertBytes(byte[] data, DataKind dataKind, byte bitMask)
        {
            if (dataKind.MatchWith(DataKind.BOOL))
                return new ValueUnion((data[0] & bitMask) != 0);
            if (dataKind.MatchWith(DataKind.ANY_STRING))
                return new ValueUnion { STRING = Encoding.UTF8.GetString(data).TrimEnd('\0') };
            return new ValueUnion(data);
        }
    }

    /// <summary>Extension methods of <see cref="DataKind"/>.</summary>
    public static class DataKindExtensions
    {
        /// <summary>Gets if the data kind is one of the kinds indicated.</summary>
        public static bool MatchWith(this DataKind dataKind, DataKind kinds) => (dataKind & kinds) != 0;

        /// <summary>Gets the size in bits of a value of the data kind (zero for a kind without fixed size).</summary>
        public static uint GetSizeBit(this DataKind dataKind)
        {
            if (dataKind.MatchWith(DataKind.BOOL)) return 1;
            if (dataKind.MatchWith(DataKind.ANY_INT_8)) return 8;
            if (dataKind.MatchWith(DataKind.ANY_INT_16)) return 16;
            if (dataKind.MatchWith(DataKind.ANY_32)) return 32;
            if (dataKind.MatchWith(DataKind.ANY_LONG)) return 64;
            return 0;
        }
    }
}
