// Stand-in for Unity's input, camera and physics: not the engine. A view from straight above: screen
// (x, y) is world (x, z). Only SphereCollider components of active objects are hit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition;
        /// <summary>Set by the host; a press lasts one frame.</summary>
        public static int pressedButton = -1;
        public static string pressedKey;
        public static bool GetMouseButtonDown(int button) => button == pressedButton;
        public static bool GetKeyDown(string name) => name == pressedKey;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Transform transform;
    }

    public class Camera
    {
        public static Camera main { get; } = new Camera();
        public Ray ScreenPointToRay(Vector3 position) => new Ray(new Vector3(position.x, 1000, position.y), new Vector3(0, -1, 0));
    }

    public class SphereCollider : Component
    {
        public float radius = 0.5f;
    }

    public static class Physics
    {
        static SphereCollider[] Colliders() => Object.FindObjectsOfType<SphereCollider>();

        // The collider under the ray nearest its origin.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            float nearest = float.MaxValue;
            foreach (var c in Colliders())
            {
                var toCentre = c.transform.position - ray.origin;
                float along = Vector3.Dot(toCentre, ray.direction);
                float off = Vector3.Dot(toCentre, toCentre) - along * along;
                float r2 = c.radius * c.radius;
                if (off > r2) continue;
                float distance = along - MathF.Sqrt(r2 - off);
                if (distance >= 0 && distance < nearest)
                {
                    nearest = distance;
                    hitInfo.transform = c.transform;
                }
            }
            return hitInfo.transform != null;
        }

        // Whether any collider lies within radius of the segment point1-point2.
        public static bool CheckCapsule(Vector3 point1, Vector3 point2, float radius) =>
            Colliders().Any(c => DistanceToSegment(c.transform.position, point1, point2) <= radius + c.radius);

        static float DistanceToSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            var ab = b - a;
            float length2 = Vector3.Dot(ab, ab);
            float t = length2 == 0 ? 0 : Math.Clamp(Vector3.Dot(p - a, ab) / length2, 0f, 1f);
            return (p - (a + ab * t)).magnitude;
        }
    }

    public class Animator : Component
    {
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        /// <summary>
        /// Only records the value; no animation state changes, unlike Unity's Animator.
        /// </summary>
        public void SetBool(string name, bool value) => bools[name] = value;

        internal override Component Copy()
        {
            var copy = (Animator)base.Copy();
            copy.bools = new Dictionary<string, bool>(bools);
            return copy;
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying;
        /// <summary>
        /// isPlaying never goes back to false here, whereas Unity's turns false once a non-looping
        /// system finishes.
        /// </summary>
        public void Play() => isPlaying = true;
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
    }
}
