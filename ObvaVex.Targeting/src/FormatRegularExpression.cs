/*
 * Regular expression patterns for character literals, bare or quoted, escaped with a dollar and
 * two or four alphanumerics, and for values written in base notation.
 */
namespace ObvaVex.Targeting
{
    /// <summary>
    /// Constants of regular expressions commonly used for targets.
    /// </summary>
    public static class FormatRegularExpression
    {
        public const string RegularCharAsciiWithApex = @"^'.'$";
        public const string RegularCharAsciiDollar = @"^[$][A-Za-z0-9]{2}$";
        public const string RegularCharAsciiDollarWithApex = @"^'[$][A-Za-z0-9]{2}'$";
        public const string RegularCharUnicodeWithApex = @"^"".""$";
        public const string RegularCharUnicodeDollar = @"^[$][A-Za-z0-9]{4}$";
        public const string RegularCharUnicodeDollarWithApex = @"^""[$][A-Za-z0-9]{4}""$";
        /// <summary>
        /// {0} must be replaced with the base before use; 16 gives ^16#[0-9a-fA-F]+$, which matches
        /// 16#FF.
        /// </summary>
        public const string RegularValueToBase = @"^{0}#[0-9a-fA-F]+$";
    }
}
