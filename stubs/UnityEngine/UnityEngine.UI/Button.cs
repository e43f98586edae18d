// Stand-in for the Unity engine's UI Button (the engine is not available here).
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// A press is onClick.Invoke(). Listeners added at run time belong to this instance only
    /// (a copy made by Instantiate starts with none).
    /// </summary>
    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }
}
