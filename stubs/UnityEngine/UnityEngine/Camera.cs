// Stand-in for the Unity engine's Camera (the engine is not available here).
using N = System.Numerics;

namespace UnityEngine
{
    /// <summary>
    /// An orthographic view from its transform (looking along its forward), orthographicSize
    /// half the view's height in world units, aspect Screen.width / Screen.height. Screen points
    /// are in pixels, origin bottom-left.
    /// </summary>
    public class Camera : Behaviour
    {
        [field: SerializeField] public float farClipPlane { get; set; } = 1000f;
        [field: SerializeField] public float orthographicSize { get; set; } = 5f;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.s_Objects.ToArray())
                {
                    if (go.m_Destroyed || go.tag != "MainCamera" || !go.activeInHierarchy)
                        continue;
                    foreach (Component c in go.m_Components)
                    {
                        if (c is Camera cam && !cam.m_Destroyed && cam.enabled)
                            return cam;
                    }
                }
                return null;
            }
        }

        // The camera rendering now: there is no rendering here, so the main one.
        public static Camera current
        {
            get { return main; }
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float halfHeight = orthographicSize;
            float halfWidth = halfHeight * Screen.width / Screen.height;
            N.Vector3 local = new N.Vector3((position.x / Screen.width * 2f - 1f) * halfWidth,
                (position.y / Screen.height * 2f - 1f) * halfHeight, 0f);
            N.Quaternion rot = transform.WorldRotation;
            N.Vector3 origin = transform.WorldMatrix.Translation + N.Vector3.Transform(local, rot);
            N.Vector3 direction = N.Vector3.Transform(N.Vector3.UnitZ, rot);
            return new Ray(Transform.FromN(origin), Transform.FromN(direction));
        }

        // z is the distance in front of the camera, in world units.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float halfHeight = orthographicSize;
            float halfWidth = halfHeight * Screen.width / Screen.height;
            N.Quaternion rot = transform.WorldRotation;
            N.Vector3 local = N.Vector3.Transform(Transform.ToN(position) - transform.WorldMatrix.Translation, N.Quaternion.Inverse(rot));
            return new Vector3((local.X / halfWidth + 1f) * 0.5f * Screen.width,
                (local.Y / halfHeight + 1f) * 0.5f * Screen.height, local.Z);
        }
    }
}
