// Stand-in for the Unity engine's UI Selectable base class (the engine is not available here).
namespace UnityEngine.UI
{
    /// <summary>
    /// Base of the UI elements the player can use (Button, Toggle, Dropdown, InputField, Slider).
    /// </summary>
    public class Selectable : MonoBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private ColorBlock m_Colors = new ColorBlock { normalColor = Color.white, highlightedColor = Color.white };

        /// <summary>When false the element does not react to the player (the start's "press" checks it).</summary>
        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }
    }
}
