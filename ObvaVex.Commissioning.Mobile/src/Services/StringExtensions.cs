/*
 * Capitalises the first character and lowercases the rest, so "hELLO" gives "Hello"; null and
 * empty strings pass through unchanged.
 */
using System.Linq;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public static class StringExtensions
    {
        public static string FirstCharToUpper(this string input) =>
            input switch
            {
                null => null,
                "" => "",
                _ => input.First().ToString().ToUpper() + input.ToLower().Substring(1)
            };
    }
}
