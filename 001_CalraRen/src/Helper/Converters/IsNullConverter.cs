using System;
using System.Globalization;
using Xamarin.Forms;

namespace CalraRen.Helper.Converters
{
    /// <summary>
    /// True when the bound value is null or an empty string. Any parameter inverts the result.
    /// </summary>
    public class IsNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isNull = value == null || (value is string text && text.Length == 0);
            return parameter == null ? isNull : !isNull;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
