// Stand-in for the Unity engine's UI InputField (the engine is not available here).
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private int m_CharacterLimit;

        /// <summary>The typed text, cut to characterLimit when there is one.</summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                string newText = value ?? string.Empty;
                if (m_CharacterLimit > 0 && newText.Length > m_CharacterLimit)
                {
                    newText = newText.Substring(0, m_CharacterLimit);
                }
                m_Text = newText;
            }
        }

        /// <summary>Most characters the field takes; 0 means no limit.</summary>
        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set
            {
                m_CharacterLimit = value;
                text = m_Text;
            }
        }
    }
}
