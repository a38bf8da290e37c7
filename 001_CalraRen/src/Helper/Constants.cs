/*
 * Holds fixed strings alongside mutable static fields that pages read and write directly. The
 * fields have no locking and no change notification, so a reader sees whatever the last writer
 * left.
 */
using System.Collections.Generic;

namespace CalraRen.Helper
{
    /// <summary>
    /// Fixed values and the app-wide state that pages hand to each other.
    /// </summary>
    public static class Constants
    {
        public const string iOS_ADMOB_KEY = "ca-app-pub-3940256099942544/2934735716";
        public const string ANDROID_ADMOB_KEY = "ca-app-pub-3940256099942544/6300978111";
        public const string SF_UI_TEXT_REGULAR = "SF-UI-Text-Regular";

        public const string ThreeAdsTitle = "Ad Limit Reached";
        public const string ThreeAdsMessage = "You can have up to 3 Ads at a time. Delete one of your Ads to create a new one.";

        /// <summary>
        /// These statics live for the whole process and nothing here resets them, so values carry
        /// over between pages until a caller overwrites them.
        /// </summary>
        public static bool DidNavigate;
        public static ToInboxMessage PushNotifInfo = new ToInboxMessage();
        public static string broadcastMessage;
        public static string promotionURL;

        public static double blurLevel = 10;
        public static double obscurLevel = 10;
        /// <summary>
        /// This list is shared by reference, so an item added by one page is visible to every other
        /// reader.
        /// </summary>
        public static List<int> expired_ads_ids = new List<int>();

        public static int InboxUnreadCount;
        public static int OwnedAdsUnreadCount;
        public static int RepliedAdsUnreadCount;

        public static double currentLat;
        public static double currentLong;
        public static double zoomLevel;
        public static bool isClickSearchLocation;
    }
}
