// Stand-in for the Heyzap ad service's rewarded (incentivized) video ads (the ad service is not available here).
namespace Heyzap
{
    /// <summary>
    /// Available once the service is started and a video fetched; a shown ad reports "show" then
    /// "incentivized_result_complete" (watched to the end).
    /// </summary>
    public static class HZIncentivizedAd
    {
        private static readonly FetchedAd s_Ad = new FetchedAd("rewarded video", "incentivized_result_complete");

        public static void Fetch()
        {
            s_Ad.m_Fetched = true;
        }

        public static void SetDisplayListener(AdDisplayListener listener)
        {
            s_Ad.m_Listener = listener;
        }

        public static bool IsAvailable()
        {
            return s_Ad.IsAvailable();
        }

        public static void Show()
        {
            s_Ad.Show();
        }
    }
}
