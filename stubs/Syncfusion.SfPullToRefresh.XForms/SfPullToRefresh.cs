// Stand-in for Syncfusion's SfPullToRefresh: holds the pullable content; Pull() raises Refreshing, and Refreshed follows when IsRefreshing goes back to false.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfPullToRefresh.XForms
{
    public enum TransitionType
    {
        Push,
        SlideOnTop
    }

    public class RefreshingEventArgs : EventArgs
    {
    }

    public class SfPullToRefresh : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(SfPullToRefresh), false, BindingMode.TwoWay, propertyChanged: OnIsRefreshingChanged);

        public static readonly BindableProperty PullableContentProperty = BindableProperty.Create(nameof(PullableContent), typeof(View), typeof(SfPullToRefresh), null, propertyChanged: (b, o, n) => ((SfPullToRefresh)b).Content = (View)n);

        bool pulled;

        public bool IsRefreshing
        {
            get => (bool)GetValue(IsRefreshingProperty);
            set => SetValue(IsRefreshingProperty, value);
        }

        public View PullableContent
        {
            get => (View)GetValue(PullableContentProperty);
            set => SetValue(PullableContentProperty, value);
        }

        /// <summary>
        /// These settings are only stored: no drag gesture or progress indicator exists here, so a
        /// refresh starts only through Pull.
        /// </summary>
        public Color ProgressBackgroundColor { get; set; }

        public Color ProgressStrokeColor { get; set; }

        public double ProgressStrokeWidth { get; set; }

        public double PullingThreshold { get; set; }

        public double RefreshContentHeight { get; set; }

        public double RefreshContentWidth { get; set; }

        public TransitionType TransitionMode { get; set; }

        public event EventHandler<RefreshingEventArgs> Refreshing;

        public event EventHandler Refreshed;

        public void Pull()
        {
            if (IsRefreshing)
            {
                return;
            }
            pulled = true;
            IsRefreshing = true;
            Refreshing?.Invoke(this, new RefreshingEventArgs());
        }

        static void OnIsRefreshingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (SfPullToRefresh)bindable;
            if (!(bool)newValue && view.pulled)
            {
                view.pulled = false;
                view.Refreshed?.Invoke(view, EventArgs.Empty);
            }
        }
    }
}
