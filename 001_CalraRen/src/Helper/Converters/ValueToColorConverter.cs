using System;
using System.Globalization;
using Xamarin.Forms;

namespace CalraRen.Helper.Converters
{
    /// <summary>
    /// Turns an online state (0 offline, 1 online, anything else unknown) into the colour of the
    /// online dot, the same colours the ad details page sets in code.
    /// </summary>
    public class ValueToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int state;
            if (value == null || !int.TryParse(value.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out state))
            {
                return Color.Transparent;
            }
            if (state == 0)
            {
                return Color.FromHex("1E1313");
            }
            if (state == 1)
            {
                return Color.FromHex("3CFF00");
            }
            return Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
