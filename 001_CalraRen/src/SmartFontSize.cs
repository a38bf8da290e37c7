using System;
using System.Globalization;
using CalraRen.Helper.ScaleHelper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalraRen
{
    /// <summary>
    /// A font size given for a 320 wide screen, scaled to the screen's width.
    /// </summary>
    [ContentProperty("Value")]
    public class SmartFontSize : IMarkupExtension<double>
    {
        public double Value { get; set; }

        public double ProvideValue(IServiceProvider serviceProvider)
        {
            return ScaleCS.ScaleWidth(Value);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
