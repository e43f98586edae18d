// Stand-in for the Unity engine's UI Dropdown (the engine is not available here).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
        }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;

        /// <summary>Fired with the new index each time value changes.</summary>
        public UnityEvent<int> onValueChanged { get; } = new UnityEvent<int>();

        public List<OptionData> options
        {
            get { return m_Options; }
        }

        /// <summary>
        /// The index of the selected option. A new value is clamped to the options; with no
        /// options it is ignored.
        /// </summary>
        public int value
        {
            get { return m_Value; }
            set
            {
                if (m_Options.Count == 0) return;
                int clamped = System.Math.Clamp(value, 0, m_Options.Count - 1);
                if (clamped == m_Value) return;
                m_Value = clamped;
                onValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<string> options)
        {
            for (int i = 0; i < options.Count; i++)
            {
                m_Options.Add(new OptionData { text = options[i] });
            }
        }
    }
}
