using System;

namespace CalraRen.Helper.ScaleHelper
{
    /// <summary>
    /// Sizes scaled from a 320 by 568 layout to the screen, as ScaleXAML does for XAML.
    /// The responsive forms scale by the smaller of the two ratios, so a wide screen does not
    /// stretch a size out of proportion.
    /// </summary>
    public static class ScaleCS
    {
        public static double ScaleHeight(double value)
        {
            return value * (App.ScreenHeight / 568d);
        }

        public static double ScaleWidth(double value)
        {
            return value * (App.ScreenWidth / 320d);
        }

        public static double ScaleHeightResponsive(double value)
        {
            return value * Math.Min(App.ScreenHeight / 568d, App.ScreenWidth / 320d);
        }

        public static double ScaleWidthResponsive(double value)
        {
            return value * Math.Min(App.ScreenHeight / 568d, App.ScreenWidth / 320d);
        }
    }
}
