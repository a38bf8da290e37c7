/*
 * Sends the shared code's analytics events to App Center. The assembly attribute registers this
 * class so Xamarin.Forms DependencyService returns it for IEventTracker on Android.
 */
using System.Collections.Generic;
using CalraRen.DependencyServices;
using Microsoft.AppCenter.Analytics;

[assembly: Xamarin.Forms.Dependency(typeof(CalraRen.Droid.EventTracker))]
namespace CalraRen.Droid
{
    public class EventTracker : IEventTracker
    {
        public void SendEvent(string eventName)
        {
            Analytics.TrackEvent(eventName);
        }

        public void SendEvent(string eventName, string key, string value)
        {
            // The one key and value become the event's only property.
            Analytics.TrackEvent(eventName, new Dictionary<string, string> { { key, value } });
        }
    }
}
