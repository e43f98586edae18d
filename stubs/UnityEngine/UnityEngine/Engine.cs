// Stand-in for the Unity engine's player loop: the frame step and the object life cycle (the engine is not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The frame step. Step advances the clock and runs one frame: input, Start of new components,
    /// Update, coroutines, invokes, the Frame event, then the destroys due.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Enabled = new List<MonoBehaviour>();
        internal static int s_Frame;
        internal static double s_Time;
        internal static double s_RealTime;
        internal static float s_DeltaTime;
        internal static float s_UnscaledDeltaTime;
        internal static float s_TimeScale = 1f;

        private const double Epsilon = 1e-6;

        private class Invocation
        {
            public MonoBehaviour m_Target;
            public string m_Method;
            public double m_Time;
        }

        private class PendingDestroy
        {
            public Object m_Object;
            public double m_Time;
        }

        private static readonly List<Coroutine> s_Routines = new List<Coroutine>();
        private static readonly List<Invocation> s_Invokes = new List<Invocation>();
        private static readonly List<PendingDestroy> s_Destroys = new List<PendingDestroy>();
        private static readonly List<KeyValuePair<int, Action>> s_Later = new List<KeyValuePair<int, Action>>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();

        // Raised once per Step after Update, coroutines and invokes.
        public static event Action Frame;

        // Raised by Clear.
        public static event Action Cleared;

        public static void Step(float seconds)
        {
            s_Frame++;
            Input.Apply(s_Frame);

            s_UnscaledDeltaTime = seconds;
            // deltaTime is the step length times timeScale, with no upper bound. Unity clamps
            // Time.deltaTime to Time.maximumDeltaTime, so one long step here moves the clock,
            // WaitForSeconds and invokes further than one engine frame would.
            s_DeltaTime = seconds * s_TimeScale;
            s_Time += s_DeltaTime;
            s_RealTime += seconds;

            foreach (MonoBehaviour mb in s_Enabled.ToArray())
            {
                if (mb.m_Started || !mb.m_EnabledActive || mb.m_Destroyed)
                    continue;
                mb.m_Started = true;
                object ret = CallMessage(mb, "Start");
                if (ret is IEnumerator routine)
                    StartRoutine(mb, routine);
            }

            // Only Update is sent in this stub's frame. Unity also calls FixedUpdate at its fixed
            // rate and LateUpdate after Update, and neither is ever sent here.
            foreach (MonoBehaviour mb in s_Enabled.ToArray())
            {
                if (mb.m_Started && mb.m_EnabledActive && !mb.m_Destroyed)
                    CallMessage(mb, "Update");
            }

            ResumeRoutines();
            RunInvokes();
            Raise(Frame);
            foreach (KeyValuePair<int, Action> later in s_Later.ToArray())
            {
                if (later.Key <= s_Frame && s_Later.Remove(later))
                    later.Value();
            }
            RunDestroys(false);
        }

        // For the plug-in stand-ins: runs the action in a later frame than the current one.
        internal static void Later(Action action)
        {
            s_Later.Add(new KeyValuePair<int, Action>(s_Frame + 1, action));
        }

        // OnApplicationQuit on every component of the objects active in the hierarchy; prefs kept.
        public static void Quit()
        {
            // Only OnApplicationQuit is sent here, and every object stays alive. When Unity quits,
            // it goes on to unload the scene, which calls OnDisable and OnDestroy on the
            // components.
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy)
                    continue;
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.m_Destroyed)
                        CallMessage(mb, "OnApplicationQuit");
                }
            }
        }

        // Destroys every object at once (no messages), clears the prefs in memory, the input,
        // the screen size and the clock, then raises Cleared.
        public static void Clear()
        {
            foreach (GameObject go in s_Objects)
            {
                go.m_Destroyed = true;
                foreach (Component c in go.m_Components)
                    c.m_Destroyed = true;
            }
            s_Objects.Clear();
            s_Enabled.Clear();
            foreach (Coroutine r in s_Routines)
                r.m_Stopped = true;
            s_Routines.Clear();
            s_Invokes.Clear();
            s_Destroys.Clear();
            s_Later.Clear();
            s_Frame = 0;
            s_Time = 0;
            s_RealTime = 0;
            s_DeltaTime = 0f;
            s_UnscaledDeltaTime = 0f;
            s_TimeScale = 1f;
            Input.Reset();
            Screen.Reset();
            Application.runInBackground = false;
            PlayerPrefs.ClearMemory();
            Raise(Cleared);
        }

        private static void Raise(Action action)
        {
            if (action == null)
                return;
            foreach (Action handler in action.GetInvocationList())
            {
                try
                {
                    handler();
                }
                catch (Exception e)
                {
                    LogException(e);
                }
            }
        }

        internal static void LogException(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            string trace = e.StackTrace ?? string.Empty;
            string[] lines = trace.Split('\n');
            List<string> top = new List<string>();
            for (int i = 0; i < lines.Length && top.Count < 4; i++)
            {
                string line = lines[i].Trim();
                if (line.Length > 0)
                    top.Add(line);
            }
            // Unity reports an uncaught script exception as an Exception log entry with its full
            // stack trace. This stub writes a LogError line instead, with only the type name, the
            // message and at most four non-blank stack lines.
            Debug.LogError(e.GetType().Name + ": " + e.Message + (top.Count > 0 ? " | " + string.Join(" | ", top) : string.Empty));
        }

        //--------------------------------------
        //        Messages
        //--------------------------------------

        // The most derived method of that name (any access) below MonoBehaviour; paramCount -1 = any.
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && (paramCount < 0 || m.GetParameters().Length == paramCount))
                        return m;
                }
            }
            return null;
        }

        // Calls a parameterless message if the script has it; an exception is logged.
        internal static object CallMessage(MonoBehaviour mb, string name)
        {
            Type type = mb.GetType();
            MethodInfo m;
            if (!s_Messages.TryGetValue((type, name), out m))
            {
                m = FindMethod(type, name, 0);
                s_Messages[(type, name)] = m;
            }
            if (m == null)
                return null;
            try
            {
                return m.Invoke(mb, null);
            }
            catch (Exception e)
            {
                LogException(e);
                return null;
            }
        }

        // SendMessage: a method of that name with one parameter (given the value) or none.
        internal static bool CallByName(MonoBehaviour mb, string name, object value)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, value != null ? 1 : 0) ?? FindMethod(mb.GetType(), name, value != null ? 0 : 1);
            if (m == null)
                return false;
            object[] args = null;
            if (m.GetParameters().Length == 1)
            {
                Type pt = m.GetParameters()[0].ParameterType;
                args = new object[] { value ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
            }
            try
            {
                m.Invoke(mb, args);
            }
            catch (Exception e)
            {
                LogException(e);
            }
            return true;
        }

        //--------------------------------------
        //        Life cycle
        //--------------------------------------

        internal static void CollectTree(GameObject root, List<GameObject> list)
        {
            list.Add(root);
            foreach (Transform child in root.transform.m_Children)
                CollectTree(child.m_GameObject, list);
        }

        // Awake (first time) then OnEnable on the components of every object of the subtree that
        // is active in the hierarchy, parents first.
        internal static void Wake(GameObject root)
        {
            List<GameObject> all = new List<GameObject>();
            CollectTree(root, all);
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (go.m_Destroyed || !go.activeInHierarchy)
                        break;
                    if (!c.m_Destroyed)
                        WakeComponent(c);
                }
            }
        }

        internal static void WakeComponent(Component c)
        {
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                if (c is MonoBehaviour mb)
                    CallMessage(mb, "Awake");
            }
            if (!c.m_Destroyed && c.m_GameObject.activeInHierarchy && c.IsEnabledFlag)
                EnableComponent(c);
        }

        internal static void EnableComponent(Component c)
        {
            if (c.m_EnabledActive)
                return;
            c.m_EnabledActive = true;
            if (c is MonoBehaviour mb)
            {
                s_Enabled.Add(mb);
                CallMessage(mb, "OnEnable");
            }
        }

        internal static void DisableComponent(Component c)
        {
            if (!c.m_EnabledActive)
                return;
            c.m_EnabledActive = false;
            if (c is MonoBehaviour mb)
            {
                s_Enabled.Remove(mb);
                CallMessage(mb, "OnDisable");
            }
        }

        // OnDisable and the end of coroutines on the objects of the subtree no longer active.
        internal static void Sleep(GameObject root)
        {
            List<GameObject> all = new List<GameObject>();
            CollectTree(root, all);
            foreach (GameObject go in all)
            {
                if (go.activeInHierarchy)
                    continue;
                foreach (Component c in go.m_Components.ToArray())
                {
                    DisableComponent(c);
                    if (c is MonoBehaviour mb)
                        StopRoutines(mb);
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_Destroys.Add(new PendingDestroy { m_Object = obj, m_Time = s_Time + Math.Max(0f, delay) });
        }

        private static void RunDestroys(bool all)
        {
            while (true)
            {
                List<PendingDestroy> due = s_Destroys.FindAll(d => all || d.m_Time <= s_Time + Epsilon);
                if (due.Count == 0)
                    return;
                s_Destroys.RemoveAll(d => due.Contains(d));
                foreach (PendingDestroy d in due)
                    DestroyNow(d.m_Object);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
                return;
            if (obj is GameObject go)
            {
                List<GameObject> tree = new List<GameObject>();
                CollectTree(go, tree);
                foreach (GameObject g in tree)
                    foreach (Component c in g.m_Components.ToArray())
                        DisableComponent(c);
                foreach (GameObject g in tree)
                    foreach (Component c in g.m_Components.ToArray())
                        EndComponent(c);
                foreach (GameObject g in tree)
                {
                    g.m_Destroyed = true;
                    s_Objects.Remove(g);
                }
                go.transform.SetParentRaw(null);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (obj is Component comp)
            {
                DisableComponent(comp);
                EndComponent(comp);
                comp.m_GameObject.m_Components.Remove(comp);
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        private static void EndComponent(Component c)
        {
            if (c.m_Destroyed)
                return;
            if (c is MonoBehaviour mb)
            {
                if (mb.m_Awoken)
                    CallMessage(mb, "OnDestroy");
                StopRoutines(mb);
                CancelInvokes(mb, null);
            }
            c.m_Destroyed = true;
        }

        //--------------------------------------
        //        Coroutines
        //--------------------------------------

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: the routine is null.");
                return null;
            }
            if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine r = new Coroutine(owner, routine);
            s_Routines.Add(r);
            Run(r);
            return r;
        }

        internal static void StopRoutines(MonoBehaviour owner)
        {
            foreach (Coroutine r in s_Routines)
            {
                if (ReferenceEquals(r.m_Owner, owner))
                    r.m_Stopped = true;
            }
        }

        // Runs the routine until it yields something to wait for, or ends.
        private static void Run(Coroutine r)
        {
            while (true)
            {
                if (r.m_Stopped || r.m_Done)
                    return;
                bool more;
                try
                {
                    more = r.m_Routine.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    more = false;
                }
                if (r.m_Stopped)
                    return;
                if (!more)
                {
                    Finish(r);
                    return;
                }
                object y = r.m_Routine.Current;
                r.m_YieldFrame = s_Frame;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    Coroutine child = StartRoutine(r.m_Owner, nested);
                    if (child == null)
                        return;
                    y = child;
                }
                if (y is Coroutine waited)
                {
                    if (waited.m_Done)
                        continue;
                    r.m_WaitFor = waited;
                    waited.m_Waiters.Add(r);
                }
                else if (y is WaitForSeconds wait)
                {
                    r.m_ResumeAt = s_Time + wait.m_Seconds;
                }
                else if (y is CustomYieldInstruction custom)
                {
                    r.m_Custom = custom;
                }
                return;
            }
        }

        private static void Finish(Coroutine r)
        {
            r.m_Done = true;
            s_Routines.Remove(r);
            foreach (Coroutine waiter in r.m_Waiters.ToArray())
            {
                if (!ReferenceEquals(waiter.m_WaitFor, r))
                    continue;
                waiter.m_WaitFor = null;
                Run(waiter);
            }
            r.m_Waiters.Clear();
        }

        private static void ResumeRoutines()
        {
            foreach (Coroutine r in s_Routines.ToArray())
            {
                if (r.m_Done || r.m_Stopped || r.m_WaitFor != null || r.m_YieldFrame >= s_Frame)
                    continue;
                if (r.m_Custom != null)
                {
                    bool keepWaiting;
                    try
                    {
                        keepWaiting = r.m_Custom.keepWaiting;
                    }
                    catch (Exception e)
                    {
                        LogException(e);
                        keepWaiting = false;
                    }
                    if (keepWaiting)
                        continue;
                    r.m_Custom = null;
                }
                else if (r.m_ResumeAt >= 0)
                {
                    if (s_Time + Epsilon < r.m_ResumeAt)
                        continue;
                    r.m_ResumeAt = -1;
                }
                Run(r);
            }
            s_Routines.RemoveAll(r => r.m_Done || r.m_Stopped);
        }

        //--------------------------------------
        //        Invoke
        //--------------------------------------

        internal static void AddInvoke(MonoBehaviour target, string method, float delay)
        {
            s_Invokes.Add(new Invocation { m_Target = target, m_Method = method, m_Time = s_Time + delay });
        }

        internal static void CancelInvokes(MonoBehaviour target, string method)
        {
            s_Invokes.RemoveAll(i => ReferenceEquals(i.m_Target, target) && (method == null || i.m_Method == method));
        }

        private static void RunInvokes()
        {
            foreach (Invocation i in s_Invokes.ToArray())
            {
                if (i.m_Time > s_Time + Epsilon || !s_Invokes.Contains(i))
                    continue;
                s_Invokes.Remove(i);
                if (i.m_Target.m_Destroyed)
                    continue;
                MethodInfo m = FindMethod(i.m_Target.GetType(), i.m_Method, 0);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + i.m_Target.GetType().Name + "." + i.m_Method + " couldn't be called.");
                    continue;
                }
                try
                {
                    m.Invoke(i.m_Target, null);
                }
                catch (Exception e)
                {
                    LogException(e);
                }
            }
        }
    }
}
