// Stands in for Android.Views and Android.Widget of Mono.Android: the activity window, views, and toasts that the phone shows on its screen.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        ForceNotFullscreen = 0x800
    }

    [Flags]
    public enum SoftInput
    {
        AdjustPan = 0x20
    }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }

        /// <summary>
        /// Flags are only stored; no window changes.
        /// </summary>
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            Flags = (Flags & ~mask) | (flags & mask);
        }
    }

    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Content.Res.Resources Resources => Context?.Resources ?? Content.Res.Resources.System;

        public Drawable Background { get; set; }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast
    {
        static readonly List<Toast> shown = new List<Toast>();

        Toast(string text, ToastLength duration)
        {
            Text = text;
            Duration = duration;
        }

        public string Text { get; }

        public ToastLength Duration { get; }

        public DateTime ShownAt { get; private set; }

        /// <summary>
        /// The context is ignored.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text, duration);
        }

        public void Show()
        {
            // Show only records the toast; nothing is drawn.
            ShownAt = DateTime.UtcNow;
            lock (shown)
            {
                shown.Add(this);
            }
        }

        public bool IsShowing => DateTime.UtcNow - ShownAt < TimeSpan.FromSeconds(Duration == ToastLength.Long ? 3.5 : 2);

        // Toasts still on screen, and those shown since the last look even if they are gone already.
        public static List<Toast> TakeVisible()
        {
            lock (shown)
            {
                var result = new List<Toast>(shown);
                shown.RemoveAll(t => !t.IsShowing);
                return result;
            }
        }
    }
}
