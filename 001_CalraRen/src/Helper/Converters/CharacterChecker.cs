using System;
using System.Globalization;
using Xamarin.Forms;

namespace CalraRen.Helper.Converters
{
    /// <summary>
    /// True when the bound text has at least as many characters as the parameter asks (one when
    /// no parameter is given).
    /// </summary>
    public class CharacterChecker : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int minimum;
            if (parameter == null || !int.TryParse(parameter.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out minimum))
            {
                minimum = 1;
            }
            return (value?.ToString() ?? "").Trim().Length >= minimum;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
