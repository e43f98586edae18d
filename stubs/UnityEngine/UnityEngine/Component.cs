// Stand-in for the Unity engine's Component and Behaviour (the engine is not available here).

namespace UnityEngine
{
    /// <summary>A part of a GameObject.</summary>
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;        // Awake has run
        internal bool m_EnabledActive; // OnEnable has run, OnDisable not since
        internal bool m_Started;       // Start has run

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return m_GameObject.transform; }
        }

        // The object's name.
        public override string name
        {
            get { return m_GameObject.name; }
            set { m_GameObject.name = value; }
        }

        internal virtual bool IsEnabledFlag
        {
            get { return true; }
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return m_GameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            m_GameObject.BroadcastMessage(methodName, null, options);
        }
    }

    /// <summary>A component that can be enabled and disabled (OnEnable / OnDisable follow).</summary>
    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                if (m_Destroyed || !m_Awoken || !m_GameObject.activeInHierarchy)
                    return;
                if (value)
                    Engine.EnableComponent(this);
                else
                    Engine.DisableComponent(this);
            }
        }

        // Enabled on an object active in the hierarchy (from OnEnable to OnDisable).
        public bool isActiveAndEnabled
        {
            get { return m_EnabledActive; }
        }

        internal override bool IsEnabledFlag
        {
            get { return m_Enabled; }
        }
    }
}
