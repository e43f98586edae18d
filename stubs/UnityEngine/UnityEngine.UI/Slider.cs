// Stand-in for the Unity engine's UI Slider (the engine is not available here).
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [SerializeField] private float m_Value;

        /// <summary>Fired with the new value each time value changes (the scene wires its label here).</summary>
        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        public float value
        {
            get { return m_Value; }
            set
            {
                if (m_Value == value) return;
                m_Value = value;
                onValueChanged.Invoke(m_Value);
            }
        }
    }
}
