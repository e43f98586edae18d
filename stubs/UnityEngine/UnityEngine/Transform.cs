// Stand-in for the Unity engine's Transform and RectTransform (the engine is not available here).
using System.Collections.Generic;
using N = System.Numerics;

namespace UnityEngine
{
    /// <summary>
    /// Position, rotation and scale of an object, relative to its parent (local) and to the world.
    /// </summary>
    public class Transform : Component
    {
        internal N.Vector3 m_LocalPosition = N.Vector3.Zero;
        internal N.Quaternion m_LocalRotation = N.Quaternion.Identity;
        internal N.Vector3 m_LocalScale = N.Vector3.One;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        internal Transform()
        {
        }

        public int childCount
        {
            get { return m_Children.Count; }
        }

        /// <summary>
        /// Out-of-range indexes throw the List's ArgumentOutOfRangeException in this stub, while
        /// Unity throws a UnityException.
        /// </summary>
        public Transform GetChild(int index)
        {
            return m_Children[index];
        }

        public void SetAsLastSibling()
        {
            // A root transform is left where it is in this stub, while Unity moves a root object
            // to the end of the scene's root list.
            if (ReferenceEquals(m_Parent, null))
                return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Add(this);
        }

        // With worldPositionStays the world pose is kept, else the local one. The objects whose
        // activeInHierarchy changes are woken or put to sleep.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            GameObject go = m_GameObject;
            bool before = go.activeInHierarchy;
            N.Matrix4x4 world = WorldMatrix;
            N.Quaternion worldRot = WorldRotation;
            SetParentRaw(parent);
            if (worldPositionStays)
            {
                N.Matrix4x4 inv = N.Matrix4x4.Identity;
                N.Vector3 scale, translation;
                N.Quaternion rot;
                if ((ReferenceEquals(parent, null) || N.Matrix4x4.Invert(parent.WorldMatrix, out inv))
                    && N.Matrix4x4.Decompose(world * inv, out scale, out rot, out translation))
                    m_LocalScale = scale;
                SetWorldPosition(world.Translation);
                SetWorldRotation(worldRot);
            }
            bool after = go.activeInHierarchy;
            if (before && !after)
                Engine.Sleep(go);
            else if (!before && after)
                Engine.Wake(go);
        }

        internal void SetParentRaw(Transform parent)
        {
            if (!ReferenceEquals(m_Parent, null))
                m_Parent.m_Children.Remove(this);
            m_Parent = parent;
            if (!ReferenceEquals(parent, null))
                parent.m_Children.Add(this);
        }

        public Vector3 localPosition
        {
            get { return FromN(m_LocalPosition); }
            set { m_LocalPosition = ToN(value); }
        }

        public Vector3 localScale
        {
            get { return FromN(m_LocalScale); }
            set { m_LocalScale = ToN(value); }
        }

        public Vector3 position
        {
            get { return FromN(WorldMatrix.Translation); }
            set { SetWorldPosition(ToN(value)); }
        }

        public Quaternion rotation
        {
            get { return FromN(WorldRotation); }
            set { SetWorldRotation(ToN(value)); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
        }

        public Vector3 up
        {
            get { return FromN(N.Vector3.Transform(N.Vector3.UnitY, WorldRotation)); }
        }

        public Vector3 forward
        {
            get { return FromN(N.Vector3.Transform(N.Vector3.UnitZ, WorldRotation)); }
        }

        // A point given in this transform's local space, in world space.
        public Vector3 TransformPoint(float x, float y, float z)
        {
            return FromN(N.Vector3.Transform(new N.Vector3(x, y, z), WorldMatrix));
        }

        // Turns by Euler angles (degrees) about the local axes.
        public void Rotate(Vector3 eulers)
        {
            m_LocalRotation = N.Quaternion.Normalize(m_LocalRotation * ToN(Quaternion.Euler(eulers.x, eulers.y, eulers.z)));
        }

        // Scale, then rotation, then translation (row vectors, as System.Numerics).
        internal N.Matrix4x4 LocalMatrix
        {
            get
            {
                return N.Matrix4x4.CreateScale(m_LocalScale) * N.Matrix4x4.CreateFromQuaternion(m_LocalRotation)
                    * N.Matrix4x4.CreateTranslation(m_LocalPosition);
            }
        }

        internal N.Matrix4x4 WorldMatrix
        {
            get { return ReferenceEquals(m_Parent, null) ? LocalMatrix : LocalMatrix * m_Parent.WorldMatrix; }
        }

        internal N.Quaternion WorldRotation
        {
            get { return ReferenceEquals(m_Parent, null) ? m_LocalRotation : m_Parent.WorldRotation * m_LocalRotation; }
        }

        internal void SetWorldPosition(N.Vector3 p)
        {
            N.Matrix4x4 inv;
            if (ReferenceEquals(m_Parent, null) || !N.Matrix4x4.Invert(m_Parent.WorldMatrix, out inv))
                m_LocalPosition = p;
            else
                m_LocalPosition = N.Vector3.Transform(p, inv);
        }

        internal void SetWorldRotation(N.Quaternion q)
        {
            if (ReferenceEquals(m_Parent, null))
                m_LocalRotation = q;
            else
                m_LocalRotation = N.Quaternion.Normalize(N.Quaternion.Inverse(m_Parent.WorldRotation) * q);
        }

        internal static N.Vector3 ToN(Vector3 v)
        {
            return new N.Vector3(v.x, v.y, v.z);
        }

        internal static Vector3 FromN(N.Vector3 v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }

        // A quaternion of (nearly) zero length, such as default(Quaternion), counts as the identity.
        internal static N.Quaternion ToN(Quaternion q)
        {
            N.Quaternion n = new N.Quaternion(q.x, q.y, q.z, q.w);
            if (n.LengthSquared() < 1e-12f)
                return N.Quaternion.Identity;
            return N.Quaternion.Normalize(n);
        }

        internal static Quaternion FromN(N.Quaternion q)
        {
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }
    }

    /// <summary>The transform of a UI element.</summary>
    public class RectTransform : Transform
    {
    }
}
