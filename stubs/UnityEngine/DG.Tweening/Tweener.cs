// Stand-in for the DOTween tweening library's tweens (the library is not available here).
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// One running animation of a transform. The start value is taken on the first frame the
    /// tween runs; each frame it advances by Time.deltaTime; at the end it lands on the end value
    /// and calls OnComplete. A tween whose target is destroyed is dropped.
    /// </summary>
    public class Tweener
    {
        internal readonly Transform m_Target;
        internal object m_Id;
        internal bool m_Killed;

        private readonly float m_Duration;
        private readonly Action m_Begin;
        private readonly Action<float> m_Apply;
        private readonly bool m_Linear;
        private Ease? m_Ease;
        private Action m_OnComplete;
        private bool m_Started;
        private float m_Elapsed;

        internal Tweener(Transform target, float duration, Action begin, Action<float> apply, bool linear)
        {
            m_Target = target;
            m_Duration = duration;
            m_Begin = begin;
            m_Apply = apply;
            m_Linear = linear;
            DOTween.Add(this);
        }

        /// <summary>Tags the tween so DOTween.Kill(id) stops it.</summary>
        public Tweener SetId(object id)
        {
            m_Id = id;
            return this;
        }

        public Tweener SetEase(Ease ease)
        {
            m_Ease = ease;
            return this;
        }

        public Tweener OnComplete(Action action)
        {
            m_OnComplete = action;
            return this;
        }

        // One frame of the tween; marks it killed once it is over (completed or target gone).
        internal void Step(float deltaTime)
        {
            if (m_Killed) return;
            if (m_Target == null)
            {
                m_Killed = true;
                return;
            }
            if (!m_Started)
            {
                m_Started = true;
                m_Begin();
            }

            m_Elapsed += deltaTime;
            float t = m_Duration <= 0f ? 1f : Math.Min(1f, m_Elapsed / m_Duration);
            m_Apply(t >= 1f ? 1f : Evaluate(t));

            if (t >= 1f)
            {
                m_Killed = true;
                if (m_OnComplete != null) m_OnComplete();
            }
        }

        private float Evaluate(float t)
        {
            if (m_Linear) return t;
            if (m_Ease == null) return 1f - (1f - t) * (1f - t);
            switch (m_Ease.Value)
            {
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) / 2f;
                case Ease.InOutBack:
                    const float c = 1.70158f * 1.525f;
                    if (t < 0.5f)
                    {
                        float u = 2f * t;
                        return u * u * ((c + 1f) * u - c) / 2f;
                    }
                    else
                    {
                        float u = 2f * t - 2f;
                        return (u * u * ((c + 1f) * u + c) + 2f) / 2f;
                    }
                default:
                    return t;
            }
        }
    }
}
