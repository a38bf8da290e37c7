/*
 * Gives a CustomFrame on Android a separate radius for each corner by rewriting the corner radii
 * of the frame's native GradientDrawable background. OnElementChanged applies the radii once the
 * native control exists, and OnElementPropertyChanged applies them again when the CornerRadius or
 * CustomFrame property changes. Both call the base handler first, and UpdateCornerRadius then
 * edits whatever background that left.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: ExportRenderer(typeof(CalraRen.CustomViews.CustomFrame), typeof(CalraRen.Droid.CustomFrameRenderer))]
namespace CalraRen.Droid
{
    public class CustomFrameRenderer : Xamarin.Forms.Platform.Android.AppCompat.FrameRenderer
    {
        public CustomFrameRenderer(Context context) : base(context)
       {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null && Control != null)
            {
                UpdateCornerRadius();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == "CornerRadius"
                || e.PropertyName == "CustomFrame")
            {
                UpdateCornerRadius();
            }
        }

        private void UpdateCornerRadius()
        {
            // Nothing changes unless the background is a GradientDrawable, and nothing changes
            // when Element is not a CustomFrame or its CornerRadius is null.
            if (Control.Background is GradientDrawable gd)
            {
                var cornerRadius = (Element as CustomViews.CustomFrame)?.CornerRadius;
                if (cornerRadius == null) return;

                // Radii are in device-independent units and are converted to pixels; for example,
                // 8 on a density-2.5 screen gives 20 px.
                float topLeft = Context.ToPixels(cornerRadius.Value.TopLeft);
                float topRight = Context.ToPixels(cornerRadius.Value.TopRight);
                float bottomLeft = Context.ToPixels(cornerRadius.Value.BottomLeft);
                float bottomRight = Context.ToPixels(cornerRadius.Value.BottomRight);
                // SetCornerRadii expects four x/y pairs in the order top-left, top-right,
                // bottom-right, bottom-left. Each corner's value therefore fills both slots of its
                // pair, and bottom-right comes before bottom-left.
                float[] cornerRadiiConfig = new float[8];
                cornerRadiiConfig[0] = cornerRadiiConfig[1] = topLeft;
                cornerRadiiConfig[2] = cornerRadiiConfig[3] = topRight;
                cornerRadiiConfig[4] = cornerRadiiConfig[5] = bottomRight;
                cornerRadiiConfig[6] = cornerRadiiConfig[7] = bottomLeft;

                gd.SetCornerRadii(cornerRadiiConfig);
            }
        }
    }
}
