// Stand-in for the Unity engine's coroutine types (the engine is not available here).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>
    /// A running routine. Yielding it from another routine waits until it ends; a stopped routine
    /// never ends, so whatever waits for it waits on (until itself stopped).
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal bool m_Done;
        internal bool m_Stopped;
        internal int m_YieldFrame;             // frame of the last yield: resumed on a later frame
        internal double m_ResumeAt = -1;       // WaitForSeconds: scaled time to resume at
        internal CustomYieldInstruction m_Custom;
        internal Coroutine m_WaitFor;
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
        }
    }

    // Waits the given scaled time.
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    // A routine that yields one waits, from the next frame on, while keepWaiting is true.
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }
}
