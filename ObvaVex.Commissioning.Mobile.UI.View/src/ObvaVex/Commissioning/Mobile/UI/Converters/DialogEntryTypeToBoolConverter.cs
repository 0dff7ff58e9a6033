using ObvaVex.Components.Services;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Converters
{
    /// <summary>
    /// Converts the <see cref="DialogInputType"/> of an entry to whether its input is hidden (true for the password kinds).
    /// </summary>
    public class DialogEntryTypeToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is DialogInputType type && (type == DialogInputType.Password || type == DialogInputType.NumericPassword);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
