// Stand-in for the Unity engine's renderers, materials, shaders, sprites, Animator and Gizmos (the engine is not available here; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_Material;
        private bool m_OwnsMaterial;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        // The first read gives this renderer its own copy of the shared material, as in the engine.
        public Material material
        {
            get
            {
                if (!m_OwnsMaterial && m_Material != null)
                {
                    m_Material = new Material(m_Material);
                    m_OwnsMaterial = true;
                }
                return m_Material;
            }
            set
            {
                m_Material = value;
                m_OwnsMaterial = false;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Material : Object
    {
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();

        public Material(Shader shader)
        {
            name = string.Empty;
        }

        // A copy (named "... (Instance)").
        public Material(Material source)
        {
            name = source.name + " (Instance)";
            foreach (KeyValuePair<int, float> kv in source.m_Floats)
                m_Floats[kv.Key] = kv.Value;
        }

        public void SetFloat(int nameID, float value)
        {
            m_Floats[nameID] = value;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        private Shader()
        {
        }

        // The same id for the same name, for the whole run.
        public static int PropertyToID(string name)
        {
            int id;
            if (!s_Ids.TryGetValue(name, out id))
            {
                id = s_Ids.Count + 1;
                s_Ids[name] = id;
            }
            return id;
        }

        // The shader of that name (one per name).
        public static Shader Find(string name)
        {
            Shader s;
            if (!s_Shaders.TryGetValue(name, out s))
            {
                s = new Shader();
                s.name = name;
                s_Shaders[name] = s;
            }
            return s;
        }
    }

    public class Sprite : Object
    {
    }

    // Keeps the parameters it is given; nothing animates here.
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value)
        {
            m_Bools[name] = value;
        }
    }

    // Nothing is drawn (there is no renderer).
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }
}
