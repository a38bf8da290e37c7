// Stand-in for MarcTron's AdMob plugin settings: ads are a service not rebuilt here, so the settings are kept and used by nothing.
namespace MarcTron.Plugin
{
    public static class CrossMTAdmob
    {
        public static MTAdmobImplementation Current { get; } = new MTAdmobImplementation();
    }

    public class MTAdmobImplementation
    {
        public bool UserPersonalizedAds { get; set; }

        public string AdsId { get; set; }
    }
}
