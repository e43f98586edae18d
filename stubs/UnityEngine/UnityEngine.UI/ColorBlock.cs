// Stand-in for the Unity engine's UI ColorBlock (the engine is not available here).
namespace UnityEngine.UI
{
    /// <summary>The tints of a selectable UI element in its different states.</summary>
    public struct ColorBlock
    {
        private Color m_NormalColor;
        private Color m_HighlightedColor;

        public Color normalColor
        {
            get { return m_NormalColor; }
            set { m_NormalColor = value; }
        }

        public Color highlightedColor
        {
            get { return m_HighlightedColor; }
            set { m_HighlightedColor = value; }
        }
    }
}
