// Stand-in for the Heyzap ad service's HeyzapAds class (the ad service is not available here).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Heyzap
{
    /// <summary>How an ad type reports what its shown ad does: "show", "hide", "failed", ...</summary>
    public delegate void AdDisplayListener(string state, string tag);

    /// <summary>
    /// The stand-in ad service. No ad is really shown: showing one is logged and reported to the
    /// display listener on later frames (Engine.Later). Engine.Cleared forgets everything.
    /// </summary>
    public static class HeyzapAds
    {
        public const int FLAG_NO_OPTIONS = 0;

        internal const string k_Tag = "default";

        internal static bool s_Started;

        internal static event Action ClearedState;

        static HeyzapAds()
        {
            Engine.Cleared += OnCleared;
        }

        public static void Start(string publisherId, int options)
        {
            s_Started = true;
            Debug.Log("Heyzap: started for publisher " + publisherId);
        }

        // Shows an ad of that kind: "show" on a later frame, then endState on the frame after.
        internal static void ShowAd(string kind, bool available, Func<AdDisplayListener> listener, string endState)
        {
            if (!available)
            {
                Debug.Log("Heyzap: no " + kind + " ad to show");
                Engine.Later(() => Report(listener(), "failed"));
                return;
            }
            Debug.Log("Heyzap: showing " + kind + " ad");
            Engine.Later(() =>
            {
                Report(listener(), "show");
                Engine.Later(() => Report(listener(), endState));
            });
        }

        private static void Report(AdDisplayListener listener, string state)
        {
            if (listener != null) listener(state, k_Tag);
        }

        private static void OnCleared()
        {
            s_Started = false;
            if (ClearedState != null) ClearedState();
        }
    }
}
