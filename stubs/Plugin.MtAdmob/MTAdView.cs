// Stand-in for MarcTron's AdMob banner: ads are a service not rebuilt here, so the banner takes its settings and fails to load once it is placed.
using System;
using Xamarin.Forms;

namespace MarcTron.Plugin.Controls
{
    public enum AdSize
    {
        SMART_BANNER
    }

    public class MTAdView : View
    {
        public string AdsId { get; set; }

        public bool IsTest { get; set; }

        public AdSize AdSize { get; set; }

        public event EventHandler AdsLoaded;

        public event EventHandler AdsFailedToLoad;

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null)
            {
                Device.BeginInvokeOnMainThread(() => AdsFailedToLoad?.Invoke(this, EventArgs.Empty));
            }
        }
    }
}
