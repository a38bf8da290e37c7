/*
 * Wraps one child view and drives its Scale and Translation from gestures. A pinch sets a clamped
 * scale around the touch point. A pan, allowed only while zoomed in, moves the child within limits
 * derived from the view's size and the current scale. ContentScale mirrors the child's scale so
 * the pan handler can tell whether zoom is active. Each instance subscribes to the shared static
 * reset event only while it has a parent.
 */
using System;
using Xamarin.Forms;

namespace CalraRen
{
    /// <summary>
    /// Holds a picture that can be pinched to zoom (1 to 4 times) and panned while zoomed.
    /// ResetScaleDetailsPage, raised by the pages, sets every shown ImageZoom back to 1.
    /// </summary>
    public class ImageZoom : ContentView
    {
        /// <summary>
        /// The event is static, so it keeps every subscriber alive until that subscriber removes
        /// its handler. OnParentSet removes the handler when the view is detached.
        /// </summary>
        public static EventHandler ResetScaleDetailsPage;

        public static readonly BindableProperty PageUsingProperty = BindableProperty.Create("PageUsing", typeof(string), typeof(ImageZoom), "");

        public string PageUsing
        {
            get { return (string)GetValue(PageUsingProperty); }
            set { SetValue(PageUsingProperty, value); }
        }

        /// <summary>
        /// Kept equal to Content.Scale after each pinch update; a value of 1 turns panning off.
        /// </summary>
        public double ContentScale { get; private set; } = 1;

        private double startScale = 1;
        private double startX;
        private double startY;

        public ImageZoom()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinch);

            var pan = new PanGestureRecognizer();
            pan.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(pan);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Removing the handler before adding it prevents a double subscription when the view
            // is reparented, because removing an absent handler does nothing. A null parent leaves
            // the view unsubscribed.
            ResetScaleDetailsPage -= OnResetScale;
            if (Parent != null)
            {
                ResetScaleDetailsPage += OnResetScale;
            }
        }

        private void OnResetScale(object sender, EventArgs e)
        {
            ContentScale = 1;
            if (Content != null)
            {
                Content.Scale = 1;
                Content.TranslationX = 0;
                Content.TranslationY = 0;
            }
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (Content == null)
            {
                return;
            }
            if (e.Status == GestureStatus.Started)
            {
                startScale = Content.Scale;
                Content.AnchorX = e.ScaleOrigin.X;
                Content.AnchorY = e.ScaleOrigin.Y;
            }
            else if (e.Status == GestureStatus.Running)
            {
                // e.Scale is the change since the previous update, so it is multiplied into the
                // running value. For example, 2 × 1.5 gives 3, and 3 × 1.5 is cut to 4.
                startScale = Math.Max(1, Math.Min(4, startScale * e.Scale));
                Content.Scale = startScale;
            }
            ContentScale = Content.Scale;
            // At 1x any leftover offset would leave the picture off-centre, so the translation is
            // cleared.
            if (ContentScale == 1)
            {
                Content.TranslationX = 0;
                Content.TranslationY = 0;
            }
        }

        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (Content == null || ContentScale == 1)
            {
                return;
            }
            if (e.StatusType == GestureStatus.Started)
            {
                startX = Content.TranslationX;
                startY = Content.TranslationY;
            }
            else if (e.StatusType == GestureStatus.Running)
            {
                // The scaled child overhangs the view by Width × (scale − 1), split between the
                // two sides. At 2x in a 300-wide view, the child may move 150 either way.
                double maxX = Width * (ContentScale - 1) / 2;
                double maxY = Height * (ContentScale - 1) / 2;
                // TotalX is measured from the start of the gesture, so it is added to the offset
                // saved at Started rather than accumulated on each update.
                Content.TranslationX = Math.Max(-maxX, Math.Min(maxX, startX + e.TotalX));
                Content.TranslationY = Math.Max(-maxY, Math.Min(maxY, startY + e.TotalY));
            }
        }
    }
}
