/*
 * Maps a dialog entry's input type to a Xamarin.Forms keyboard: email keyboard for email, numeric
 * keyboard for the number, password-digit, positive and IP address kinds, default keyboard
 * otherwise; converting back is not supported.
 */
using ObvaVex.Components.Services;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Converters
{
    /// <summary>
    /// Converts the <see cref="DialogInputType"/> of an entry to the keyboard shown for it.
    /// </summary>
    public class DialogEntryTypeToKeyboardConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case DialogInputType.Email:
                    return Keyboard.Email;
                case DialogInputType.Number:
                case DialogInputType.DecimalNumber:
                case DialogInputType.NumericPassword:
                case DialogInputType.Positive:
                case DialogInputType.IPAddress:
                    return Keyboard.Numeric;
                // Also reached by a null value or one of another type, since the switch matches on
                // the boxed object rather than on a DialogInputType.
                default:
                    return Keyboard.Default;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
