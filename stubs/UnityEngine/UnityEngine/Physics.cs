// Stand-in for the Unity engine's Physics queries and colliders (the engine is not available here).
using System;
using System.Collections.Generic;
using N = System.Numerics;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
        }

        // Distance along the ray (world units, direction of unit length) where it enters, or -1.
        internal virtual float Intersect(N.Vector3 origin, N.Vector3 direction)
        {
            return -1f;
        }
    }

    // A box (center and size in the object's local space) that turns and scales with its transform.
    public class BoxCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; } = Vector3.zero;
        [field: SerializeField] public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        internal override float Intersect(N.Vector3 origin, N.Vector3 direction)
        {
            N.Matrix4x4 inv;
            if (!N.Matrix4x4.Invert(transform.WorldMatrix, out inv))
                return -1f;
            // An affine map keeps the ray's parameter, so t stays a world distance.
            N.Vector3 o = N.Vector3.Transform(origin, inv);
            N.Vector3 d = N.Vector3.TransformNormal(direction, inv);
            N.Vector3 min = Transform.ToN(center) - Transform.ToN(size) * 0.5f;
            N.Vector3 max = Transform.ToN(center) + Transform.ToN(size) * 0.5f;
            float tEnter = float.NegativeInfinity;
            float tExit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = axis == 0 ? o.X : axis == 1 ? o.Y : o.Z;
                float da = axis == 0 ? d.X : axis == 1 ? d.Y : d.Z;
                float lo = axis == 0 ? min.X : axis == 1 ? min.Y : min.Z;
                float hi = axis == 0 ? max.X : axis == 1 ? max.Y : max.Z;
                if (Math.Abs(da) < 1e-12f)
                {
                    if (oa < lo || oa > hi)
                        return -1f;
                    continue;
                }
                float t1 = (lo - oa) / da;
                float t2 = (hi - oa) / da;
                tEnter = Math.Max(tEnter, Math.Min(t1, t2));
                tExit = Math.Min(tExit, Math.Max(t1, t2));
            }
            // A ray starting inside the box does not hit it, as in the engine.
            if (tEnter > tExit || tEnter < 0f)
                return -1f;
            return tEnter;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public struct LayerMask
    {
        public int value { get; set; }

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        public static implicit operator LayerMask(int value)
        {
            LayerMask mask = new LayerMask();
            mask.value = value;
            return mask;
        }
    }

    /// <summary>
    /// Ray casts against the enabled BoxColliders of objects active in the hierarchy whose layer
    /// is in the mask; hits nearest first.
    /// </summary>
    public static class Physics
    {
        // Fills results (up to its length) and returns how many were filled.
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = Cast(ray.origin, ray.direction, maxDistance, layerMask);
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++)
                results[i] = hits[i];
            return n;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return Cast(origin, direction, maxDistance, layerMask).ToArray();
        }

        private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            N.Vector3 o = Transform.ToN(origin);
            N.Vector3 d = Transform.ToN(direction);
            if (d.LengthSquared() < 1e-12f)
                return hits;
            d = N.Vector3.Normalize(d);
            foreach (GameObject go in Engine.s_Objects)
            {
                if (go.m_Destroyed || (layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy)
                    continue;
                foreach (Component c in go.m_Components)
                {
                    if (!(c is Collider col) || col.m_Destroyed || !col.enabled)
                        continue;
                    float t = col.Intersect(o, d);
                    if (t < 0f || t > maxDistance)
                        continue;
                    RaycastHit hit = new RaycastHit();
                    hit.collider = col;
                    hit.distance = t;
                    hit.point = Transform.FromN(o + d * t);
                    hits.Add(hit);
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }
    }
}
