// Stand-in for the Unity engine's UI CanvasScaler (the engine is not available here).
namespace UnityEngine.UI
{
    /// <summary>Holds the canvas scaling settings; there is no renderer to apply them to.</summary>
    public class CanvasScaler : MonoBehaviour
    {
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] private float m_MatchWidthOrHeight;

        public Vector2 referenceResolution
        {
            get { return m_ReferenceResolution; }
            set { m_ReferenceResolution = value; }
        }

        /// <summary>0 matches the width, 1 the height.</summary>
        public float matchWidthOrHeight
        {
            get { return m_MatchWidthOrHeight; }
            set { m_MatchWidthOrHeight = value; }
        }
    }
}
