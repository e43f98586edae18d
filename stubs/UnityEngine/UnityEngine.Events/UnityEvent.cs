// Stand-in for the Unity engine's UnityEvent and UnityEvent<T0> (the engine is not available here).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// A list of listeners called in the order they were added. A listener added while the event
    /// runs takes effect from the next Invoke.
    /// </summary>
    public class UnityEvent
    {
        private readonly List<UnityAction> m_Listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            m_Listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            m_Listeners.Clear();
        }

        public void Invoke()
        {
            UnityAction[] calls = m_Listeners.ToArray();
            for (int i = 0; i < calls.Length; i++)
            {
                calls[i]();
            }
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> m_Listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            m_Listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            m_Listeners.Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            UnityAction<T0>[] calls = m_Listeners.ToArray();
            for (int i = 0; i < calls.Length; i++)
            {
                calls[i](arg0);
            }
        }
    }
}
