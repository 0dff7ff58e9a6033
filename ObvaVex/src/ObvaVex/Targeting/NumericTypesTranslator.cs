using System;
using System.Globalization;

namespace ObvaVex.Targeting
{
    /// <summary>
    /// Translates values between IEC numeric types
    /// </summary>
    public class NumericTypesTranslator
    {
        /// <summary>
        /// Reads the invariant text of a value of a data kind as a value of another data kind
        /// </summary>
        /// <exception cref="FormatException">The text is not a value of <paramref name="from"/></exception>
        /// <exception cref="OverflowException">The value does not fit in <paramref name="to"/></exception>
        public ValueUnion Translate(string text, DataKind from, DataKind to)
        {
            string error = DataTypeConverter.TryParseValue(text, from, out ValueUnion value);
            if (error != null)
            {
                throw new FormatException(error);
            }

            if (from == to || !from.MatchWith(DataKind.ANY_NUM) || !to.MatchWith(DataKind.ANY_NUM))
            {
                return value;
            }

            object converted = Convert.ChangeType(value.ToObject(from), new ValueUnion().ToObject(to).GetType(), CultureInfo.InvariantCulture);
            ValueUnion.TryParse(Convert.ToString(converted, CultureInfo.InvariantCulture), to, out value);
            return value;
        }
    }
}
