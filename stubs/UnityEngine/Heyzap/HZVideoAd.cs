// Stand-in for the Heyzap ad service's video ads (the ad service is not available here).
namespace Heyzap
{
    /// <summary>Available once the service is started and a video fetched; a shown ad reports "show" then "hide".</summary>
    public static class HZVideoAd
    {
        private static readonly FetchedAd s_Ad = new FetchedAd("video", "hide");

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

    // A kind of ad that must be fetched before it can be shown; shown, it reports "show" then endState.
    internal sealed class FetchedAd
    {
        internal AdDisplayListener m_Listener;
        internal bool m_Fetched;
        private readonly string m_Kind;
        private readonly string m_EndState;

        internal FetchedAd(string kind, string endState)
        {
            m_Kind = kind;
            m_EndState = endState;
            HeyzapAds.ClearedState += () =>
            {
                m_Listener = null;
                m_Fetched = false;
            };
        }

        internal bool IsAvailable()
        {
            return HeyzapAds.s_Started && m_Fetched;
        }

        internal void Show()
        {
            HeyzapAds.ShowAd(m_Kind, IsAvailable(), () => m_Listener, m_EndState);
        }
    }
}
