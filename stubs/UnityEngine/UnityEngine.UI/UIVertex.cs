// Stand-in for the Unity engine's UI UIVertex (the engine is not available here).
namespace UnityEngine.UI
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }
}
