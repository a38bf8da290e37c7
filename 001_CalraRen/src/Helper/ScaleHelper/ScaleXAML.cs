/*
 * Turns a XAML converter parameter into a size scaled to the current screen, ignoring the bound
 * value. The parameter takes one of three forms: "kind=value" picks a scaling by kind, a bare
 * comma list is a thickness, and any other value is one number scaled by height. Numbers parse
 * with the invariant culture, and a value written "a|b" is first reduced to the current platform's
 * half. Widths scale by App.ScreenWidth / 320 and heights by App.ScreenHeight / 568, and
 * unsupported or malformed input throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CalraRen.Helper.ScaleHelper
{
    public class ScaleXAML : IValueConverter
    {
        /// <summary>
        /// A null parameter throws on ToString, and ConvertBack is unsupported, so bindings using
        /// this converter work in one direction only.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter.ToString().Contains("=")) // Sets a specified update prop without concern for orientation
            {
                // The kind is everything before the first '=' and the value everything after it,
                // so "thickness=4,2,4,2" splits into "thickness" and "4,2,4,2".
                string propertyType = parameter.ToString().Remove(parameter.ToString().IndexOf("=", StringComparison.CurrentCulture));
                string strValue = parameter.ToString().Remove(0, propertyType.Length + 1);

                if (strValue.Contains("|"))
                {
                    var arr = strValue.Split('|');
                    // Android takes the first half and every other platform the second, so "12|14"
                    // gives 14 on iOS.
                    strValue = Device.RuntimePlatform == Device.Android ? arr[0] : arr[1];
                }

                double val;

                // Kinds are matched with Contains in this order, so a kind whose name contains an
                // earlier one's takes that earlier branch. "height-responsive" and
                // "width-responsive" are tested before "height" and "width" for that reason.
                if (propertyType.Contains("height-responsive"))
                {
                    // A number that fails to parse skips the return and falls through to the
                    // exception after the chain, as does a kind no branch matches.
                    if (double.TryParse(strValue, NumberStyles.Number, CultureInfo.InvariantCulture, out val))
                        return ScaleCS.ScaleHeightResponsive(val);
                }
                else if (propertyType.Contains("height"))
                {
                    if (double.TryParse(strValue, NumberStyles.Number, CultureInfo.InvariantCulture, out val))
                        return ScaleCS.ScaleHeight(val);
                }
                else if (propertyType.Contains("width-responsive"))
                {
                    if (double.TryParse(strValue, NumberStyles.Number, CultureInfo.InvariantCulture, out val))
                        return ScaleCS.ScaleWidthResponsive(val);
                }
                else if (propertyType.Contains("width"))
                {
                    if (double.TryParse(strValue, NumberStyles.Number, CultureInfo.InvariantCulture, out val))
                        return ScaleCS.ScaleWidth(val);
                }
                else if (propertyType.Contains("platform-thickness"))
                {
                    // The '|' choice above has already run, so this branch parses a plain
                    // four-number list exactly like "thickness".
                    return ConvertToThicknessProperty(strValue);
                }
                else if (propertyType.Contains("thickness"))
                {
                    return ConvertToThicknessProperty(strValue);
                }
                else if (propertyType.Contains("fontSize"))
                {
                    if (double.TryParse(strValue, NumberStyles.Number, CultureInfo.InvariantCulture, out val))
                    {
                        // Font sizes use the height scale, minus 0.5 on iOS; 14 on a 568-high
                        // screen gives 14 on Android and 13.5 on iOS.
                        return ScaleCS.ScaleHeight(val) - (Device.RuntimePlatform == Device.iOS ? 0.5 : 0);
                    }
                }
                else if (propertyType.Contains("absolute-WH")) // ABSOLUTE WITH, HEIGHT
                {
                    return ConvertToAbsoluteProperty(strValue);
                }
                else if (propertyType.Contains("absolute-NONE")) // NONE - NOTHING
                {
                    return ConvertToRectangleProperty(strValue);
                }
                throw new InvalidOperationException("[" + parameter.ToString() + "] is an Invalid parameters. Supported parameters are height, width, thickness, fontSize, absolute-WH, absolute-NONE");
            }
            if (parameter.ToString().Contains(",")) // Only parameter is a thickness
            {
                return ConvertToThicknessProperty(parameter.ToString());
            }
            // A bare number scales with height only: "10" on an 852-high screen gives 10 × 852 /
            // 568 = 15. Non-numeric text throws FormatException.
            return double.Parse(parameter.ToString(), CultureInfo.InvariantCulture) * (App.ScreenHeight / 568d);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Expects exactly four numbers as left, top, right and bottom. Left and right scale by
        /// width and top and bottom by height, so "10,5,10,5" at 640 × 1136 gives 20, 10, 20, 10.
        /// </summary>
        private object ConvertToThicknessProperty(string param)
        {
            var split = param.Split(',');
            double left, top, right, bottom;
            if (split.Length == 4 && double.TryParse(split[0], NumberStyles.Number, CultureInfo.InvariantCulture, out left) && double.TryParse(split[1], NumberStyles.Number, CultureInfo.InvariantCulture, out top) && double.TryParse(split[2], NumberStyles.Number, CultureInfo.InvariantCulture, out right) &&
                double.TryParse(split[3], NumberStyles.Number, CultureInfo.InvariantCulture, out bottom))
                return new Thickness(left * (App.ScreenWidth / 320d), top * (App.ScreenHeight / 568d), right * (App.ScreenWidth / 320d), bottom * (App.ScreenHeight / 568d));

            throw new InvalidOperationException("Cannot convert thickness");
        }

        /// <summary>
        /// Takes two four-number lists separated by '|'. Android uses the first list and other
        /// platforms the second, and each is then scaled as in ConvertToThicknessProperty.
        /// </summary>
        private object ConvertToPlatformThicknessProperty(string param)
        {
            var split = param.Split('|');
            var platformSplit = Device.RuntimePlatform == Device.Android ? split[0].Split(',') : split[1].Split(',');
            double left, top, right, bottom;
            if (platformSplit.Length == 4 && double.TryParse(platformSplit[0], NumberStyles.Number, CultureInfo.InvariantCulture, out left) && double.TryParse(platformSplit[1], NumberStyles.Number, CultureInfo.InvariantCulture, out top) && double.TryParse(platformSplit[2], NumberStyles.Number, CultureInfo.InvariantCulture, out right) && double.TryParse(platformSplit[3], NumberStyles.Number, CultureInfo.InvariantCulture, out bottom))
                return new Thickness(left * (App.ScreenWidth / 320d), top * (App.ScreenHeight / 568d), right * (App.ScreenWidth / 320d), bottom * (App.ScreenHeight / 568d));

            throw new InvalidOperationException("Cannot convert platform-thickness");
        }

        /// <summary>
        /// The x and y positions stay unscaled while width and height are scaled, so "0.5,1,100,40"
        /// at 640 × 1136 gives x 0.5, y 1, width 200 and height 80.
        /// </summary>
        private object ConvertToAbsoluteProperty(string param)
        {
            var split = param.Split(',');
            double left, top, right, bottom;
            if (split.Length == 4 && double.TryParse(split[0], NumberStyles.Number, CultureInfo.InvariantCulture, out left) && double.TryParse(split[1], NumberStyles.Number, CultureInfo.InvariantCulture, out top) && double.TryParse(split[2], NumberStyles.Number, CultureInfo.InvariantCulture, out right) && double.TryParse(split[3], NumberStyles.Number, CultureInfo.InvariantCulture, out bottom))
                return new Rectangle(left, top, right * (App.ScreenWidth / 320d), bottom * (App.ScreenHeight / 568d));
            throw new InvalidOperationException("Cannot convert rectangle");
        }

        /// <summary>
        /// All four numbers are scaled, and a negative width or height becomes
        /// AbsoluteLayout.AutoSize, so "10,10,-1,-1" places the view and lets it size itself.
        /// </summary>
        private object ConvertToRectangleProperty(string param)
        {
            var split = param.Split(',');
            double left, top, right, bottom;
            if (split.Length == 4 && double.TryParse(split[0], NumberStyles.Number, CultureInfo.InvariantCulture, out left) && double.TryParse(split[1], NumberStyles.Number, CultureInfo.InvariantCulture, out top) && double.TryParse(split[2], NumberStyles.Number, CultureInfo.InvariantCulture, out right) && double.TryParse(split[3], NumberStyles.Number, CultureInfo.InvariantCulture, out bottom))
                return new Rectangle(left * (App.ScreenWidth / 320d), top * (App.ScreenHeight / 568d), right >= 0 ? right * (App.ScreenWidth / 320d) : AbsoluteLayout.AutoSize, bottom >= 0 ? bottom * (App.ScreenHeight / 568d) : AbsoluteLayout.AutoSize);
            throw new InvalidOperationException("Cannot convert thickness");
        }
    }
}
