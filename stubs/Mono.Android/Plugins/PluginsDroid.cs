// Stands in for the Android halves of the plugins the head starts: Rg.Plugins.Popup, XamForms calendar, LeoJHarris EnhancedEntry, FFImageLoading, Stormlion PhotoBrowser.
using System.Linq;
using Android.App;
using Android.Content;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Platform.Android;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static bool IsInitialized { get; private set; }

        // The popup stack is drawn above the app's pages, and the back key closes its top page.
        public static void Init(Context context)
        {
            AndroidPlatform.OverlayPages = () => PopupNavigation.Instance.PopupStack;
            AndroidPlatform.CloseOverlay = page => PopupNavigation.Instance.RemovePageAsync((Pages.PopupPage)page);
            IsInitialized = true;
        }
    }
}

namespace XamForms.Controls.Droid
{
    public static class Calendar
    {
        public static void Init()
        {
        }
    }
}

namespace LeoJHarris.FormsPlugin.Droid
{
    public class EnhancedEntryRenderer
    {
        public static void Init(Activity activity)
        {
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}

namespace Stormlion.PhotoBrowser.Droid
{
    public static class Platform
    {
        public static void Init(Activity activity)
        {
        }
    }
}
