// Stand-in for Microsoft.AppCenter.Analytics: analytics is a service not rebuilt here, so events are accepted and sent nowhere.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
        }
    }
}
