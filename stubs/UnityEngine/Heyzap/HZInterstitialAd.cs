// Stand-in for the Heyzap ad service's interstitial ads (the ad service is not available here).
namespace Heyzap
{
    /// <summary>Available once the service is started; a shown ad reports "show" then "hide".</summary>
    public static class HZInterstitialAd
    {
        private static AdDisplayListener s_Listener;

        static HZInterstitialAd()
        {
            HeyzapAds.ClearedState += () => s_Listener = null;
        }

        public static void SetDisplayListener(AdDisplayListener listener)
        {
            s_Listener = listener;
        }

        public static bool IsAvailable()
        {
            return HeyzapAds.s_Started;
        }

        public static void Show()
        {
            HeyzapAds.ShowAd("interstitial", IsAvailable(), () => s_Listener, "hide");
        }
    }
}
