// Stand-in for the Heyzap ad service's rewarded (incentivized) video ads (the ad service is not available here).
namespace Heyzap
{
    /// <summary>
    /// Available once the service is started and a video fetched; a shown ad reports "show" then
    /// "incentivized_result_complete" (watched to the end).
    /// </summary>
    public static class HZIncentivizedAd
    {
        private static AdDisplayListener s_Listener;
        private static bool s_Fetched;

        static HZIncentivizedAd()
        {
            HeyzapAds.ClearedState += () =>
            {
                s_Listener = null;
                s_Fetched = false;
            };
        }

        public static void Fetch()
        {
            s_Fetched = true;
        }

        public static void SetDisplayListener(AdDisplayListener listener)
        {
            s_Listener = listener;
        }

        public static bool IsAvailable()
        {
            return HeyzapAds.s_Started && s_Fetched;
        }

        public static void Show()
        {
            HeyzapAds.ShowAd("rewarded video", IsAvailable(), () => s_Listener, "incentivized_result_complete");
        }
    }
}
