using System;

namespace ObvaVex.Targeting
{
    /// <summary>
    /// Enumeration of the iec data kinds (with a dual usage, for numbers: as bitwise value).
    /// </summary>
    [Flags]
    public enum DataKind : long
    {
        /// <summary>
        /// No data
        /// </summary>
        NONE = 0,

        /// <summary>
        /// BOOL data type.
        /// </summary>
        BOOL = 1 << 0,

        /// <summary>
        /// BYTE data type.
        /// </summary>
        BYTE = 1 << 1,

        /// <summary>
        /// WORD data type.
        /// </summary>
        WORD = 1 << 2,

        /// <summary>
        /// DWORD data type.
        /// </summary>
        DWORD = 1 << 3,

        /// <summary>
        /// LWORD data type.
        /// </summary>
        LWORD = 1 << 4,

        /// <summary>
        /// SINT data type.
        /// </summary>
        SINT = 1 << 5,

        /// <summary>
        /// INT data type.
        /// </summary>
        INT = 1 << 6,

        /// <summary>
        /// DINT data type.
        /// </summary>
        DINT = 1 << 7,

        /// <summary>
        /// LINT data type.
        /// </summary>
        LINT = 1 << 8,

        /// <summary>
        /// USINT data type.
        /// </summary>
        USINT = 1 << 9,

        /// <summary>
        /// UINT data type.
        /// </summary>
        UINT = 1 << 10,

        /// <summary>
        /// UDINT data type.
        /// </summary>
        UDINT = 1 << 11,

        /// <summary>
        /// ULINT data type.
        /// </summary>
        ULINT = 1 << 12,

        /// <summary>
        /// REAL data type.
        /// </summary>
        REAL = 1 << 13,

        /// <summary>
        /// LREAL data type.
        /// </summary>
        LREAL = 1 << 14,

        /// <summary>
        /// STRING data type.
        /// </summary>
        STRING = 1 << 15,

        /// <summary>
        /// WSTRING data type.
        /// </summary>
        WSTRING = 1 << 16,

        /// <summary>
        /// CHAR data type.
        /// </summary>
        CHAR = 1 << 17,

        /// <summary>
        /// WCHAR data type.
        /// </summary>
        WCHAR = 1 << 18,

        #region Time functions
        /// <summary>
        /// TIME type.
        /// </summary>
        TIME = 1 << 19,

        /// <summary>
        /// LTIME type.
        /// </summary>
        LTIME = 1 << 20,

        /// <summary>
        /// DATE type.
        /// </summary>
        DATE = 1 << 21,

        /// <summary>
        /// LDATE type.
        /// </summary>
        LDATE = 1 << 22,

        /// <summary>
        /// DATE_AND_TIME type.
        /// </summary>
        DT = 1 << 23,

        /// <summary>
        /// LDT type.
        /// </summary>
        LDT = 1 << 24,

        /// <summary>
        /// TIME_OF_DAY type.
        /// </summary>
        TOD = 1 << 25,

        /// <summary>
        /// LTOD type.
        /// </summary>
        LTOD = 1 << 26,
        #endregion Time functions

        /// <summary>
        /// ARRAY type.
        /// </summary>
        ARRAY = 1 << 27,

        /// <summary>
        /// STRUCT type.
        /// </summary>
        STRUCT = 1 << 28,

        /// <summary>
        /// TASK type.
        /// </summary>
        TASK = 1 << 29,

        #region Group
        /// <summary>
        /// Any magnitude group.
        /// </summary>
        ANY_MAGNITUDE = DataKind.ANY_NUM | DataKind.TIME | DataKind.LTIME,

        /// <summary>
        /// Any num group.
        /// </summary>
        ANY_NUM = DataKind.ANY_REAL | DataKind.ANY_INT,

        /// <summary>
        /// Any real group.
        /// </summary>
        ANY_REAL = DataKind.REAL | DataKind.LREAL,

        /// <summary>
        /// Any integer group.
        /// </summary>
        ANY_INT = DataKind.ANY_SIGNED | DataKind.ANY_UNSIGNED,

        /// <summary>
        /// Any unsigned group.
        /// </summary>
        ANY_UNSIGNED = DataKind.USINT | DataKind.UINT | DataKind.UDINT | DataKind.ULINT,

        /// <summary>
        /// Any signed group.
        /// </summary>
        ANY_SIGNED = DataKind.SINT | DataKind.INT | DataKind.DINT | DataKind.LINT,

        /// <summary>
        /// Any duration group.
        /// </summary>
        ANY_DURATION = DataKind.TIME | DataKind.LTIME,

        /// <summary>
        /// Any byte group.
        /// </summary>
        ANY_BYTE = DataKind.BYTE | DataKind.WORD | DataKind.DWORD | DataKind.LWORD,

        /// <summary>
        /// Any bit group.
        /// </summary>
        ANY_BIT = DataKind.BOOL | DataKind.BYTE | DataKind.WORD | DataKind.DWORD | DataKind.LWORD,

        /// <summary>
        /// Any chars group.
        /// </summary>
        ANY_CHARS = DataKind.ANY_STRING | DataKind.ANY_CHAR,

        /// <summary>
        /// Any string group.
        /// </summary>
        ANY_STRING = DataKind.STRING | DataKind.WSTRING,

        /// <summary>
        /// Any char group.
        /// </summary>
        ANY_CHAR = DataKind.CHAR | DataKind.WCHAR,

        /// <summary>
        /// Any short date.
        /// </summary>
        ANY_DATE_SHORT = DataKind.DATE | DataKind.TOD | DataKind.DT,

        /// <summary>
        /// Any long date.
        /// </summary>
        ANY_DATE_LONG = DataKind.LDATE | DataKind.LTOD | DataKind.LDT,

        /// <summary>
        /// Any date.
        /// </summary>
        ANY_DATE = DataKind.ANY_DATE_SHORT | DataKind.ANY_DATE_LONG,

        /// <summary>
        /// Any elementary group.
        /// </summary>
        ANY_ELEMENTARY = DataKind.ANY_MAGNITUDE | DataKind.ANY_BIT | DataKind.ANY_CHARS | DataKind.ANY_DATE,

        /// <summary>
        /// Any derived group.
        /// </summary>
        ANY_DERIVED = DataKind.STRUCT | DataKind.ARRAY,

        /// <summary>
        /// Any group.
        /// </summary>
        ANY = DataKind.ANY_ELEMENTARY | DataKind.ANY_DERIVED,

        ANY_INT_8 = DataKind.SINT | DataKind.USINT | DataKind.BYTE | DataKind.CHAR,
        ANY_INT_16 = DataKind.INT | DataKind.UINT | DataKind.WORD | DataKind.WCHAR,
        ANY_INT_32 = DataKind.DINT | DataKind.UDINT | DataKind.DWORD,
        ANY_INT_64 = DataKind.LINT | DataKind.ULINT | DataKind.LWORD,
        ANY_32 = DataKind.REAL | DataKind.TIME | DataKind.DWORD | DataKind.DINT | DataKind.DATE | DataKind.DT | DataKind.TOD | DataKind.UDINT,
        ANY_LONG = DataKind.ULINT | DataKind.LWORD | DataKind.LREAL | DataKind.LINT | DataKind.LDATE | DataKind.LTOD | DataKind.LTIME | DataKind.LDT,

        /// <summary>
        /// Name used by the commissioning code for the string group.
        /// </summary>
        STR = DataKind.ANY_STRING,

        #region Kinds without IEC name
        /// <summary>Reference to another parameter.</summary>
        Parameter = 1L << 30,
        /// <summary>Enumeration defined by the application.</summary>
        Enum = 1L << 31,
        /// <summary>Enumeration with fixed values.</summary>
        SaticEnum = 1L << 32,
        /// <summary>Array of bytes.</summary>
        RAWDATA = DataKind.ARRAY | DataKind.BYTE,
        /// <summary>Array of unsigned bytes.</summary>
        UBYTE_ARRAY = DataKind.ARRAY | DataKind.USINT,
        #endregion

        #region Names used by the commissioning code for the kinds above
        UNKNOWN = DataKind.NONE,
        Bool = DataKind.BOOL,
        BOOLEAN = DataKind.BOOL,
        Number = DataKind.ANY_NUM,
        ALL_INT = DataKind.ANY_INT,
        ALL_SINT = DataKind.ANY_SIGNED,
        ALL_UINT = DataKind.ANY_UNSIGNED,
        Float = DataKind.ANY_REAL,
        SInt = DataKind.ANY_SIGNED,
        UInt = DataKind.ANY_UNSIGNED,
        Octet = DataKind.BYTE,
        SInt08_TYPE = DataKind.SINT,
        SInt16_TYPE = DataKind.INT,
        INT16 = DataKind.INT,
        INT32 = DataKind.DINT,
        INT64 = DataKind.LINT,
        UInt08_TYPE = DataKind.USINT,
        Unsigned8 = DataKind.USINT,
        UBYTE = DataKind.USINT,
        UInt16_TYPE = DataKind.UINT,
        UINT16 = DataKind.UINT,
        UINT32 = DataKind.UDINT,
        LU32 = DataKind.UDINT,
        UINT64 = DataKind.ULINT,
        SINGLE = DataKind.REAL,
        FLOAT = DataKind.REAL,
        DK_SINGLE = DataKind.REAL,
        DOUBLE = DataKind.LREAL,
        DK_DOUBLE = DataKind.LREAL,
        String16 = DataKind.WSTRING,
        Date = DataKind.DATE,
        LocalTime = DataKind.TOD,
        TimeOfDay = DataKind.TOD,
        LocalTimeAndDate = DataKind.DT,
        TimeAndDate = DataKind.DT,
        DATETIME = DataKind.DT,
        Duration = DataKind.ANY_DURATION
        #endregion
        #endregion Group
    }
}
