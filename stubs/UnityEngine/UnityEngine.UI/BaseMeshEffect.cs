// Stand-in for the Unity engine's UI BaseMeshEffect (the engine is not available here).
namespace UnityEngine.UI
{
    /// <summary>A component that changes the mesh of the UI graphic on its object.</summary>
    public abstract class BaseMeshEffect : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }
}
