// Stand-in for the Unity engine's UI LayoutGroup (the engine is not available here).
namespace UnityEngine.UI
{
    /// <summary>
    /// Marks an object whose children are laid out one after another. There is no renderer here,
    /// so only the children's order (the hierarchy) counts; it is not abstract so a scene can add it.
    /// </summary>
    public class LayoutGroup : MonoBehaviour
    {
    }
}
