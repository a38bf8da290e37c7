// Stand-in for Xamarin.Essentials' connectivity: the network is there or not as the phone stand-in sets it.
namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

        public static void SetNetworkAccess(NetworkAccess access)
        {
            NetworkAccess = access;
        }
    }
}
