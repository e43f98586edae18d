// Stand-in for the Unity engine's UI Graphic base class (the engine is not available here).
namespace UnityEngine.UI
{
    /// <summary>
    /// Base of the UI components that draw something (Text, Image). There is no renderer here,
    /// so it only holds the tint.
    /// </summary>
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }
}
