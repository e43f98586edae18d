// Stand-in for the Heyzap ad service's banner ads (the ad service is not available here).
using UnityEngine;

namespace Heyzap
{
    public class HZBannerShowOptions
    {
        public const string POSITION_BOTTOM = "bottom";

        public string Position { get; set; } = POSITION_BOTTOM;
    }

    /// <summary>One banner at most; showing and destroying it is logged.</summary>
    public static class HZBannerAd
    {
        private static bool s_Shown;

        static HZBannerAd()
        {
            HeyzapAds.ClearedState += () => s_Shown = false;
        }

        public static void ShowWithOptions(HZBannerShowOptions showOptions)
        {
            if (!HeyzapAds.s_Started)
            {
                Debug.Log("Heyzap: banner not shown (not started)");
                return;
            }
            s_Shown = true;
            Debug.Log("Heyzap: banner shown at " + showOptions.Position);
        }

        public static void Destroy()
        {
            if (!s_Shown) return;
            s_Shown = false;
            Debug.Log("Heyzap: banner destroyed");
        }
    }
}
