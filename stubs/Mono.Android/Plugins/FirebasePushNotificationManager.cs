// Stands in for Plugin.FirebasePushNotification's Android manager: no Firebase; an intent from a tapped notification carries its data to the plugin's opened event.
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Plugin.FirebasePushNotification
{
    public static class FirebasePushNotificationManager
    {
        public static string DefaultNotificationChannelId { get; set; }

        public static string DefaultNotificationChannelName { get; set; }

        public static int IconResource { get; set; }

        public static int LargeIconResource { get; set; }

        /// <summary>
        /// resetToken and createDefaultNotificationChannel are ignored here, so no channel is
        /// created, unlike in the real plugin.
        /// </summary>
        public static void Initialize(Context context, bool resetToken, bool createDefaultNotificationChannel = true, bool autoRegistration = true)
        {
            if (autoRegistration)
            {
                CrossFirebasePushNotification.Current.RegisterForPushNotifications();
            }
        }

        public static void ProcessIntent(Activity activity, Intent intent, bool enableDelayedResponse = true)
        {
            var extras = intent?.Extras;
            if (extras == null)
            {
                return;
            }
            var data = new Dictionary<string, object>();
            foreach (var key in extras.KeySet())
            {
                data[key] = extras.GetString(key);
            }
            if (data.Count > 0)
            {
                CrossFirebasePushNotification.Current.OpenNotification(data);
            }
        }
    }
}
