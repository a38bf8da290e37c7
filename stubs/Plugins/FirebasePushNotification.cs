// Stand-in for Plugin.FirebasePushNotification: no push service; the phone stand-in hands in tokens and notifications, which raise the plugin's events.
using System;
using System.Collections.Generic;
using Plugin.FirebasePushNotification.Abstractions;

namespace Plugin.FirebasePushNotification.Abstractions
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data, string identifier = "")
        {
            Data = data;
            Identifier = identifier;
        }

        public IDictionary<string, object> Data { get; }

        public string Identifier { get; }
    }
}

namespace Plugin.FirebasePushNotification
{
    public delegate void FirebasePushNotificationTokenEventHandler(object source, FirebasePushNotificationTokenEventArgs e);

    public delegate void FirebasePushNotificationDataEventHandler(object source, FirebasePushNotificationDataEventArgs e);

    public delegate void FirebasePushNotificationResponseEventHandler(object source, FirebasePushNotificationResponseEventArgs e);

    public static class CrossFirebasePushNotification
    {
        // The phone starts each app process with a fresh one.
        public static PushNotificationImplementation Current { get; set; } = new PushNotificationImplementation();
    }

    public class PushNotificationImplementation
    {
        public event FirebasePushNotificationTokenEventHandler OnTokenRefresh;

        public event FirebasePushNotificationDataEventHandler OnNotificationReceived;

        public event FirebasePushNotificationResponseEventHandler OnNotificationOpened;

        /// <summary>
        /// OnNotificationAction and OnNotificationDeleted are never raised in this stub, while the
        /// plugin raises them for notification action taps and dismissed notifications.
        /// </summary>
        public event FirebasePushNotificationResponseEventHandler OnNotificationAction;

        public event FirebasePushNotificationDataEventHandler OnNotificationDeleted;

        public string Token { get; private set; }

        // Registering issues this install's token once, as the push service does on first registration: the token
        // arrives afterwards, on the main thread, not inside the registering call.
        public void RegisterForPushNotifications()
        {
            if (Token == null)
            {
                // The token is a random hex string made here, not one issued by Firebase Cloud
                // Messaging.
                Token = Guid.NewGuid().ToString("N");
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => RefreshToken(Token));
            }
        }

        /// <summary>
        /// Subscribe and Unsubscribe have empty bodies here, so topics have no effect, while the
        /// plugin subscribes the device to or from the Firebase topic.
        /// </summary>
        public void Subscribe(string topic)
        {
        }

        public void Unsubscribe(string topic)
        {
        }

        public void RefreshToken(string token)
        {
            Token = token;
            OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(token));
        }

        public void ReceiveNotification(IDictionary<string, object> data)
        {
            OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(data));
        }

        public void OpenNotification(IDictionary<string, object> data)
        {
            OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(data));
        }
    }
}
