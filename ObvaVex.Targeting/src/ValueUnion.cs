using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace ObvaVex.Targeting
{
    /// <summary>Value of a device variable, held like a C union: every numeric view shares the same 8 bytes (little endian).</summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct ValueUnion
    {
        #region Fields
        /// <summary>The value as BOOL.</summary>
        [FieldOffset(0)] public bool BOOL;
        /// <summary>The value as SINT.</summary>
        [FieldOffset(0)] public sbyte SINT;
        /// <summary>The value as INT.</summary>
        [FieldOffset(0)] public short INT;
        /// <summary>The value as DINT.</summary>
        [FieldOffset(0)] public int DINT;
        /// <summary>The value as LINT.</summary>
        [FieldOffset(0)] public long LINT;
        /// <summary>The value as USINT.</summary>
        [FieldOffset(0)] public byte USINT;
        /// <summary>The value as UINT.</summary>
        [FieldOffset(0)] public ushort UINT;
        /// <summary>The value as UDINT.</summary>
        [FieldOffset(0)] public uint UDINT;
        /// <summary>The value as ULINT.</summary>
        [FieldOffset(0)] public ulong ULINT;
        /// <summary>The value as REAL.</summary>
        [FieldOffset(0)] public float REAL;
        /// <summary>The value as LREAL.</summary>
        [FieldOffset(0)] public double LREAL;
        /// <summary>The value as STRING.</summary>
        [FieldOffset(8)] public string STRING;

        /// <summary>Gets the TIME value (milliseconds in <see cref="UDINT"/>).</summary>
        public TimeSpan TIME => TimeSpan.FromMilliseconds(UDINT);
        #endregion

        #region Constructors
        /// <summary>Initializes a new instance of the <see cref="ValueUnion"/> struct with all bytes at zero.</summary>
        public ValueUnion()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="ValueUnion"/> struct with a boolean.</summary>
        public ValueUnion(bool value) => LINT = value ? 1 : 0;

        /// <summary>Initializes a new instance of the <see cref="ValueUnion"/> struct with a single precision real.</summary>
        public ValueUnion(float value) => REAL = value;

        /// <summary>Initializes a new instance of the <see cref="ValueUnion"/> struct with a double precision real.</summary>
        public ValueUnion(double value) => LREAL = value;

        /// <summary>Initializes a new instance of the <see cref="ValueUnion"/> struct with the bytes indicated (little endian, up to 8).</summary>
        public ValueUnion(byte[] bytes)
        {
            for (int i = Math.Min(bytes.Length, 8) - 1; i >= 0; i--)
                ULINT = (ULINT << 8) | bytes[i];
        }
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
            return LINT;
        }

        /// <summary>Gets the value as invariant text of the data kind indicated (BOOL as "1" or "0").</summary>
        /// <param name="dataKind">Data kind of the value.</param>
        public string ToText(DataKind dataKind)
        {
            if (dataKind.MatchWith(DataKind.BOOL)) return BOOL ? "1" : "0";
            return Convert.ToString(ToObject(dataKind), CultureInfo.InvariantCulture);
        }

        /// <summary>Parses invariant text of the data kind indicated.</summary>
        /// <param name="text">Text to parse ("true"/"false" or a number for BOOL).</param>
        /// <param name="dataKind">Data kind of the value.</param>
        /// <param name="value">The value parsed.</param>
        /// <returns>True if the text is a value of the data kind.</returns>
        public static bool TryParse(string text, DataKind dataKind, out ValueUnion value)
        {
            value = new ValueUnion();
            if (text == null) return false;
            var inv = CultureInfo.InvariantCulture;
            if (dataKind.MatchWith(DataKind.ANY_STRING)) { value.STRING = text; return true; }
            if (dataKind.MatchWith(DataKind.BOOL))
            {
                if (bool.TryParse(text, out bool b)) { value = new ValueUnion(b); return true; }
                if (long.TryParse(text, NumberStyles.Integer, inv, out long l) && (l == 0 || l == 1)) { value = new ValueUnion(l == 1); return true; }
                return false;
            }
            if (dataKind.MatchWith(DataKind.REAL)) return float.TryParse(text, NumberStyles.Float, inv, out value.REAL);
            if (dataKind.MatchWith(DataKind.LREAL)) return double.TryParse(text, NumberStyles.Float, inv, out value.LREAL);
            if (dataKind.MatchWith(DataKind.SINT)) return sbyte.TryParse(text, NumberStyles.Integer, inv, out value.SINT);
            if (dataKind.MatchWith(DataKind.INT)) return short.TryParse(text, NumberStyles.Integer, inv, out value.INT);
            if (dataKind.MatchWith(DataKind.DINT)) return int.TryParse(text, NumberStyles.Integer, inv, out value.DINT);
            if (dataKind.MatchWith(DataKind.USINT | DataKind.BYTE | DataKind.CHAR)) return byte.TryParse(text, NumberStyles.Integer, inv, out value.USINT);
            if (dataKind.MatchWith(DataKind.UINT | DataKind.WORD | DataKind.WCHAR)) return ushort.TryParse(text, NumberStyles.Integer, inv, out value.UINT);
            if (dataKind.MatchWith(DataKind.UDINT | DataKind.DWORD | DataKind.TIME | DataKind.ANY_DATE_SHORT)) return uint.TryParse(text, NumberStyles.Integer, inv, out value.UDINT);
            if (dataKind.MatchWith(DataKind.ULINT | DataKind.LWORD)) return ulong.TryParse(text, NumberStyles.Integer, inv, out value.ULINT);
            return long.TryParse(text, NumberStyles.Integer, inv, out value.LINT);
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

        /// <summary>Parses invariant text of the data kind indicated.</summary>
        /// <returns>The error, null when the text is a value of the data kind.</returns>
        public static string TryParseValue(string text, DataKind dataKind, out ValueUnion value)
        {
            return ValueUnion.TryParse(text, dataKind, out value) ? null : $"'{text}' is not a valid {dataKind} value";
        }

        /// <summary>Checks a value against limits: a number within min and max (invariant texts, null when none), a string no longer than the capacity.</summary>
        /// <returns>The error, null when the value is valid.</returns>
        public static string ValidateValue(ValueUnion value, DataKind dataKind, string min, string max, int capacity)
        {
            if (dataKind.MatchWith(DataKind.ANY_STRING))
                return (value.STRING?.Length ?? 0) > capacity ? $"'{value.STRING}' is longer than {capacity} characters" : null;
            if (!dataKind.MatchWith(DataKind.ANY_NUM))
                return null;
            double number = Convert.ToDouble(value.ToObject(dataKind), CultureInfo.InvariantCulture);
            return IsBeyond(min, number, -1) || IsBeyond(max, number, 1) ? $"{value.ToText(dataKind)} is out of range [{min};{max}]" : null;
        }

        private static bool IsBeyond(string limit, double number, int side)
        {
            return double.TryParse(limit, NumberStyles.Float, CultureInfo.InvariantCulture, out double bound) && Math.Sign(number - bound) == side;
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
