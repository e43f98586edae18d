// Stand-in for the Unity engine's UI VertexHelper (the engine is not available here).
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>A UI mesh kept as a stream of triangles (three vertices each).</summary>
    public class VertexHelper
    {
        private readonly List<UIVertex> m_Triangles = new List<UIVertex>();

        /// <summary>Fills stream with the mesh's triangle vertices.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            stream.AddRange(m_Triangles);
        }

        public void Clear()
        {
            m_Triangles.Clear();
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            m_Triangles.AddRange(verts);
        }
    }
}
