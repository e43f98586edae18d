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
    /// display listener on later frames (Engine.Frame). Engine.Cleared forgets everything.
    /// </summary>
    public static class HeyzapAds
    {
        public const int FLAG_NO_OPTIONS = 0;

        internal const string k_Tag = "default";

        internal static bool s_Started;

        private static readonly List<KeyValuePair<int, Action>> s_Pending = new List<KeyValuePair<int, Action>>();
        private static int s_FrameCount;
        private static bool s_InFrame;

        internal static event Action ClearedState;

        static HeyzapAds()
        {
            Engine.Frame += OnFrame;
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
                Later(() => Report(listener(), "failed"));
                return;
            }
            Debug.Log("Heyzap: showing " + kind + " ad");
            Later(() =>
            {
                Report(listener(), "show");
                Later(() => Report(listener(), endState));
            });
        }

        private static void Report(AdDisplayListener listener, string state)
        {
            if (listener != null) listener(state, k_Tag);
        }

        // Runs the action on a later frame than the current one.
        private static void Later(Action action)
        {
            int due = s_InFrame ? s_FrameCount + 1 : s_FrameCount + 2;
            s_Pending.Add(new KeyValuePair<int, Action>(due, action));
        }

        private static void OnFrame()
        {
            s_FrameCount++;
            s_InFrame = true;
            try
            {
                var due = new List<Action>();
                for (int i = 0; i < s_Pending.Count; i++)
                {
                    if (s_Pending[i].Key <= s_FrameCount)
                    {
                        due.Add(s_Pending[i].Value);
                        s_Pending.RemoveAt(i);
                        i--;
                    }
                }
                for (int i = 0; i < due.Count; i++)
                {
                    due[i]();
                }
            }
            finally
            {
                s_InFrame = false;
            }
        }

        private static void OnCleared()
        {
            s_Started = false;
            s_Pending.Clear();
            if (ClearedState != null) ClearedState();
        }
    }
}
