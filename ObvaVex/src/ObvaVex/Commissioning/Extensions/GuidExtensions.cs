using System;

namespace ObvaVex.Commissioning.Extensions
{
    /// <summary>
    /// Extension methods of identifiers
    /// </summary>
    public static class GuidExtensions
    {
        /// <summary>
        /// Indicates whether the identifier is set (not empty)
        /// </summary>
        public static bool IsValid(this Guid guid)
        {
            return guid != Guid.Empty;
        }

        /// <summary>
        /// Indicates whether the code is set (not empty)
        /// </summary>
        public static bool IsValid(this string code)
        {
            return !string.IsNullOrWhiteSpace(code);
        }
    }
}
