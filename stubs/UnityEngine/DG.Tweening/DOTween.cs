// Stand-in for the DOTween tweening library's DOTween class (the library is not available here).
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Runs every tween once per frame (Engine.Frame); Engine.Cleared drops them all.</summary>
    public static class DOTween
    {
        private static readonly List<Tweener> s_Tweens = new List<Tweener>();

        static DOTween()
        {
            Engine.Frame += OnFrame;
            Engine.Cleared += OnCleared;
        }

        /// <summary>Stops, where they are and without OnComplete, the tweens with this id or this target.</summary>
        public static int Kill(object targetOrId)
        {
            int killed = 0;
            if (targetOrId == null) return killed;
            for (int i = 0; i < s_Tweens.Count; i++)
            {
                Tweener tween = s_Tweens[i];
                if (tween.m_Killed) continue;
                if (Equals(tween.m_Id, targetOrId) || ReferenceEquals(tween.m_Target, targetOrId))
                {
                    tween.m_Killed = true;
                    killed++;
                }
            }
            return killed;
        }

        internal static void Add(Tweener tween)
        {
            s_Tweens.Add(tween);
        }

        private static void OnFrame()
        {
            float deltaTime = Time.deltaTime;
            Tweener[] running = s_Tweens.ToArray();
            for (int i = 0; i < running.Length; i++)
            {
                running[i].Step(deltaTime);
            }
            s_Tweens.RemoveAll(tween => tween.m_Killed);
        }

        private static void OnCleared()
        {
            s_Tweens.Clear();
        }
    }
}
