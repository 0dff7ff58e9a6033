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
        STR = DataKind.ANY_STRING
        #endregion Group
    }
}
