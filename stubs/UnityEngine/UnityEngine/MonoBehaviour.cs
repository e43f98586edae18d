// Stand-in for the Unity engine's MonoBehaviour (the engine is not available here).
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Base of the scripts. The engine calls their messages (Awake, OnEnable, Start, Update,
    /// OnDisable, OnDestroy, OnApplicationQuit) by name, whatever their access.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        // Runs the routine at once up to its first yield; null if the object is inactive.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartRoutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (!ReferenceEquals(routine, null) && ReferenceEquals(routine.m_Owner, this))
                routine.m_Stopped = true;
        }

        public void StopAllCoroutines()
        {
            Engine.StopRoutines(this);
        }

        // Calls the parameterless method of that name (any access) after time seconds (scaled
        // time), if this component still exists then.
        public void Invoke(string methodName, float time)
        {
            Engine.AddInvoke(this, methodName, time);
        }

        public void CancelInvoke()
        {
            Engine.CancelInvokes(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            Engine.CancelInvokes(this, methodName);
        }
    }
}
