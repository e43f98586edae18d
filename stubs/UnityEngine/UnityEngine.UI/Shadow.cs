// Stand-in for the Unity engine's UI Shadow effect (the engine is not available here).
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>Adds a darker copy of the mesh behind it, moved by effectDistance.</summary>
    public class Shadow : BaseMeshEffect
    {
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        public Vector2 effectDistance
        {
            set { m_EffectDistance = value; }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
                return;

            var stream = new List<UIVertex>();
            vh.GetUIVertexStream(stream);

            var output = new List<UIVertex>(stream.Count * 2);
            for (int i = 0; i < stream.Count; i++)
            {
                UIVertex shadow = stream[i];
                shadow.position = new Vector3(shadow.position.x + m_EffectDistance.x, shadow.position.y + m_EffectDistance.y, shadow.position.z);
                Color original = shadow.color;
                shadow.color = new Color(m_EffectColor.r, m_EffectColor.g, m_EffectColor.b, m_EffectColor.a * original.a);
                output.Add(shadow);
            }
            output.AddRange(stream);

            vh.Clear();
            vh.AddUIVertexTriangleStream(output);
        }
    }
}
