// Stand-in for the Unity engine's Instantiate (the engine is not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Copies a GameObject with its children and components: a new instance of each component
    /// class (field initialisers run), then its public and [SerializeField] fields copied from the
    /// original ([NonSerialized], readonly and delegate fields are not). References to objects,
    /// transforms or components inside the copied hierarchy point at their copies, also inside
    /// arrays and lists (which are new); [Serializable] plain classes are copied in depth;
    /// anything else is shared.
    /// </summary>
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldPose, Vector3 position, Quaternion rotation)
        {
            if (ReferenceEquals(original, null) || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject;
            if (source == null && original is Component)
                source = ((Component)original).m_GameObject;
            // Only a GameObject or a component can be copied in this stub, and any other Object,
            // such as a ScriptableObject, throws an ArgumentException here, whereas Unity's
            // Instantiate copies those too.
            if (source == null)
                throw new ArgumentException("Instantiate: only GameObjects and components can be copied here.");

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<Component> originals = new List<Component>();
            GameObject copy = CopyTree(source, map, originals);
            copy.name = source.name + "(Clone)";
            foreach (Component c in originals)
                CopyFields(c, map[c], map, 0);

            Transform t = copy.transform;
            Transform st = source.transform;
            if (!ReferenceEquals(parent, null))
                t.SetParentRaw(parent);
            if (worldPose)
            {
                t.SetWorldPosition(Transform.ToN(position));
                t.SetWorldRotation(Transform.ToN(rotation));
            }
            else if (ReferenceEquals(parent, null))
            {
                t.SetWorldPosition(st.WorldMatrix.Translation);
                t.SetWorldRotation(st.WorldRotation);
            }

            if (copy.activeInHierarchy)
                Engine.Wake(copy);
            return map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, List<Component> originals)
        {
            GameObject copy = new GameObject(source.name);
            copy.m_ActiveSelf = source.m_ActiveSelf;
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            Transform st = source.transform;
            Transform t = copy.transform;
            map[st] = t;
            t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalRotation = st.m_LocalRotation;
            t.m_LocalScale = st.m_LocalScale;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                    continue;
                map[c] = copy.AddComponentRaw(c.GetType());
                originals.Add(c);
            }
            foreach (Transform child in st.m_Children)
                CopyTree(child.m_GameObject, map, originals).transform.SetParentRaw(t);
            return copy;
        }

        private static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] fields;
            if (s_Fields.TryGetValue(type, out fields))
                return fields;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType))
                        continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                        list.Add(f);
                }
            }
            fields = list.ToArray();
            s_Fields[type] = fields;
            return fields;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
                f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
                return null;
            if (value is Object o)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type type = value.GetType();
            if (value is string || type.IsValueType)
                return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                    copy.Add(CopyValue(item, map, depth));
                return copy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !(value is Delegate) && depth < 8)
            {
                object copy;
                try
                {
                    copy = Activator.CreateInstance(type, true);
                }
                catch (MissingMethodException)
                {
                    copy = RuntimeHelpers.GetUninitializedObject(type);
                }
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return value;
        }
    }
}
