// Stand-in for the Unity engine's GameObject (the engine is not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    /// <summary>
    /// An object of the scene: a name, tag, layer, a Transform and components. A new one is
    /// active, at the root.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        private readonly Transform m_Transform;

        public string tag = "Untagged";
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            Engine.s_Objects.Add(this);
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf)
                    return false;
                Transform parent = m_Transform.m_Parent;
                return ReferenceEquals(parent, null) || parent.m_GameObject.activeInHierarchy;
            }
        }

        // Activating wakes (Awake the first time, then OnEnable) the components of every object of
        // the subtree that becomes active; deactivating calls OnDisable and stops coroutines there.
        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value)
                return;
            bool before = activeInHierarchy;
            m_ActiveSelf = value;
            bool after = activeInHierarchy;
            if (before && !after)
                Engine.Sleep(this);
            else if (!before && after)
                Engine.Wake(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        // Adds the components named by [RequireComponent] first; wakes the new one at once if the
        // object is active in the hierarchy.
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null)
                    AddComponent(req.m_Type0);
            }
            Component c = AddComponentRaw(componentType);
            if (activeInHierarchy)
                Engine.WakeComponent(c);
            return c;
        }

        internal Component AddComponentRaw(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        // Depth first, this object first; only objects active in the hierarchy unless includeInactive.
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(this, includeInactive, true, found);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(this, includeInactive, false, found);
            return found.ToArray();
        }

        private static bool Collect<T>(GameObject go, bool includeInactive, bool firstOnly, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
                return false;
            foreach (Component c in go.m_Components)
            {
                if (!c.m_Destroyed && c is T)
                {
                    found.Add((T)(object)c);
                    if (firstOnly)
                        return true;
                }
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                if (Collect(child.m_GameObject, includeInactive, firstOnly, found))
                    return true;
            }
            return false;
        }

        // Calls the method of that name (any access) on every MonoBehaviour of this object and all
        // its children.
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            List<GameObject> all = new List<GameObject>();
            Engine.CollectTree(this, all);
            bool received = false;
            foreach (GameObject go in all)
                received |= go.Deliver(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        private bool Deliver(string methodName, object value)
        {
            if (m_Destroyed || !activeInHierarchy)
                return false;
            bool received = false;
            foreach (Component c in m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed && Engine.CallByName(mb, methodName, value))
                    received = true;
            }
            return received;
        }
    }
}
