// Stand-in for the DOTween tweening library's Transform shortcuts (the library is not available here).
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static readonly System.Random s_ShakeRandom = new System.Random();

        /// <summary>Moves the world position to endValue.</summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = Vector3.zero;
            return new Tweener(target, duration,
                () => start = target.position,
                t => target.position = Lerp(start, endValue, t),
                false);
        }

        /// <summary>Moves the world position's y to endValue; x and z are left as they are.</summary>
        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            float start = 0f;
            return new Tweener(target, duration,
                () => start = target.position.y,
                t =>
                {
                    Vector3 position = target.position;
                    position.y = start + (endValue - start) * t;
                    target.position = position;
                },
                false);
        }

        /// <summary>Moves the local position to endValue.</summary>
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = Vector3.zero;
            return new Tweener(target, duration,
                () => start = target.localPosition,
                t => target.localPosition = Lerp(start, endValue, t),
                false);
        }

        /// <summary>Turns the world rotation, the shortest way, to the rotation of these euler angles.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            Quaternion start = Quaternion.identity;
            Quaternion end = Quaternion.Euler(endValue);
            return new Tweener(target, duration,
                () => start = target.rotation,
                t => target.rotation = t >= 1f ? end : Slerp(start, end, t),
                false);
        }

        /// <summary>
        /// Shakes the world position around where it was: about vibrato moves a second, strength
        /// units at most, fading out, and back to the start at the end.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato)
        {
            int moves = Math.Max(1, (int)Math.Round(vibrato * duration));
            var offsets = new Vector3[moves + 1];
            for (int i = 1; i < moves; i++)
            {
                float fade = 1f - (float)i / moves;
                offsets[i] = RandomDirection() * (strength * fade);
            }
            offsets[0] = Vector3.zero;
            offsets[moves] = Vector3.zero;

            Vector3 start = Vector3.zero;
            return new Tweener(target, duration,
                () => start = target.position,
                t =>
                {
                    float segment = t * moves;
                    int index = Math.Min(moves - 1, (int)segment);
                    Vector3 offset = Lerp(offsets[index], offsets[index + 1], segment - index);
                    target.position = start + offset;
                },
                true);
        }

        private static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        // Spherical interpolation; t outside 0..1 (an overshooting ease) carries on along the same arc.
        private static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            if (dot < 0f)
            {
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
                dot = -dot;
            }

            float wa, wb;
            if (dot > 0.9995f)
            {
                wa = 1f - t;
                wb = t;
            }
            else
            {
                double theta = Math.Acos(Math.Min(1.0, dot));
                double sinTheta = Math.Sin(theta);
                wa = (float)(Math.Sin((1.0 - t) * theta) / sinTheta);
                wb = (float)(Math.Sin(t * theta) / sinTheta);
            }

            float x = wa * a.x + wb * b.x;
            float y = wa * a.y + wb * b.y;
            float z = wa * a.z + wb * b.z;
            float w = wa * a.w + wb * b.w;
            float length = (float)Math.Sqrt(x * x + y * y + z * z + w * w);
            return new Quaternion(x / length, y / length, z / length, w / length);
        }

        private static Vector3 RandomDirection()
        {
            Vector3 direction;
            do
            {
                direction = new Vector3(
                    (float)(s_ShakeRandom.NextDouble() * 2.0 - 1.0),
                    (float)(s_ShakeRandom.NextDouble() * 2.0 - 1.0),
                    (float)(s_ShakeRandom.NextDouble() * 2.0 - 1.0));
            } while (direction.magnitude < 0.01f || direction.magnitude > 1f);
            return direction.normalized;
        }
    }
}
