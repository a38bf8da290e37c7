using System;
using System.Globalization;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalraRen
{
    /// <summary>
    /// A size given as a percentage of the screen: of its width for a property whose name has
    /// "Width" in it, of its height otherwise. "l,t,r,b" gives a Thickness whose left and right
    /// are percentages of the width and top and bottom of the height. The value is returned in
    /// the type of the property it is set on.
    /// </summary>
    [ContentProperty("Value")]
    public class DynamicSize : IMarkupExtension
    {
        public string Value { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            string name = "";
            Type type = typeof(double);
            if (target?.TargetProperty is BindableProperty bindable)
            {
                name = bindable.PropertyName;
                type = bindable.ReturnType;
            }
            else if (target?.TargetProperty is PropertyInfo info)
            {
                name = info.Name;
                type = info.PropertyType;
            }

            var parts = (Value ?? "0").Split(',');
            if (parts.Length == 4)
            {
                return new Thickness(OfWidth(parts[0]), OfHeight(parts[1]), OfWidth(parts[2]), OfHeight(parts[3]));
            }
            double size = name.Contains("Width") ? OfWidth(parts[0]) : OfHeight(parts[0]);
            if (type == typeof(GridLength))
            {
                return new GridLength(size);
            }
            if (type == typeof(Thickness))
            {
                return new Thickness(size);
            }
            if (type == typeof(float))
            {
                return (float)size;
            }
            if (type == typeof(int))
            {
                return (int)Math.Round(size);
            }
            if (type == typeof(CornerRadius))
            {
                return new CornerRadius(size);
            }
            return size;
        }

        private static double OfWidth(string percent)
        {
            return double.Parse(percent, NumberStyles.Float, CultureInfo.InvariantCulture) * App.ScreenWidth / 100d;
        }

        private static double OfHeight(string percent)
        {
            return double.Parse(percent, NumberStyles.Float, CultureInfo.InvariantCulture) * App.ScreenHeight / 100d;
        }
    }
}
