// Stand-in for the Unity engine's value types and services: vector and quaternion math, colour,
// time, input, player prefs, sphere casts, camera projection, renderers, attributes and events.
// No rendering: renderers only hold what the scripts write to them.
using System;
using System.Collections.Generic;
using System.Linq;
using Sys = System.Numerics;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => default;
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        internal static Vector3 Inverse(Vector3 a) => new Vector3(1 / a.x, 1 / a.y, 1 / a.z);
        internal Sys.Vector3 N => new Sys.Vector3(x, y, z);
        internal static Vector3 From(Sys.Vector3 v) => new Vector3(v.X, v.Y, v.Z);

        // As points: the direction turns at a steady rate while the length is interpolated.
        public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            float la = a.magnitude, lb = b.magnitude;
            float angle = la * lb > 0 ? MathF.Acos(Math.Clamp(Sys.Vector3.Dot(a.N, b.N) / (la * lb), -1, 1)) : 0;
            if (angle < 1e-4f)
            {
                return a + (b - a) * t;
            }
            var dir = (a * (MathF.Sin((1 - t) * angle) / la) + b * (MathF.Sin(t * angle) / lb)) * (1 / MathF.Sin(angle));
            return dir * (la + (lb - la) * t);
        }

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity => From(Sys.Quaternion.Identity);
        internal Sys.Quaternion N => new Sys.Quaternion(x, y, z, w);
        internal static Quaternion From(Sys.Quaternion q) => new Quaternion { x = q.X, y = q.Y, z = q.Z, w = q.W };

        // Unity's order: Z first, then X, then Y.
        public static Quaternion Euler(float x, float y, float z)
        {
            return From(Axis(Sys.Vector3.UnitY, y) * Axis(Sys.Vector3.UnitX, x) * Axis(Sys.Vector3.UnitZ, z));
        }

        public static Quaternion Euler(Vector3 angles) => Euler(angles.x, angles.y, angles.z);
        private static Sys.Quaternion Axis(Sys.Vector3 axis, float degrees) => Sys.Quaternion.CreateFromAxisAngle(axis, degrees * Mathf.Deg2Rad);

        public Vector3 eulerAngles => new Vector3(
            Degrees(MathF.Asin(Math.Clamp(2 * (w * x - y * z), -1, 1))),
            Degrees(MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))),
            Degrees(MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));

        private static float Degrees(float radians) => (radians / Mathf.Deg2Rad % 360 + 360) % 360;

        public static Quaternion operator *(Quaternion a, Quaternion b) => From(a.N * b.N);
        public static Vector3 operator *(Quaternion q, Vector3 v) => Vector3.From(Sys.Vector3.Transform(v.N, q.N));
        public static Quaternion Inverse(Quaternion q) => From(Sys.Quaternion.Inverse(q.N));
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => From(Sys.Quaternion.Slerp(a.N, b.N, Mathf.Clamp01(t)));

        public static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            var z = Sys.Vector3.Normalize(forward.N);
            var x = Sys.Vector3.Normalize(Sys.Vector3.Cross(up.N, z));
            var y = Sys.Vector3.Cross(z, x);
            return From(Sys.Quaternion.CreateFromRotationMatrix(new Sys.Matrix4x4(x.X, x.Y, x.Z, 0, y.X, y.Y, y.Z, 0, z.X, z.Y, z.Z, 0, 0, 0, 0, 1)));
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color blue => new Color(0, 0, 1);
        public static Color clear => new Color(0, 0, 0, 0);

        public static Color Lerp(Color from, Color to, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        }

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180;

        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Clamp01(float f) => Math.Clamp(f, 0, 1);
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0;
    }

    public static class Random
    {
        private static System.Random random = new System.Random();

        public static void InitState(int seed) => random = new System.Random(seed);
        public static int Range(int min, int max) => random.Next(min, max);
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public static class Time
    {
        /// <summary>
        /// Plain fields that the host writes, whereas in Unity deltaTime and unscaledDeltaTime are
        /// read-only properties the engine sets each frame.
        /// </summary>
        public static float deltaTime;
        public static float unscaledDeltaTime;
        public static float timeScale = 1;
    }

    public enum KeyCode
    {
        Space
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Ended
    }

    public struct Touch
    {
        public TouchPhase phase;
    }

    // The host fills these before a frame; the frame clears them.
    public static class Input
    {
        public static Touch[]       touches = new Touch[0];
        public static List<KeyCode> keysDown = new List<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in this static dictionary for the life of the process, unlike Unity,
        /// which keeps PlayerPrefs between runs of the game.
        /// </summary>
        internal static Dictionary<string, int> values = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0) => values.GetValueOrDefault(key, defaultValue);
        public static void SetInt(string key, int value) => values[key] = value;
    }

    public struct LayerMask
    {
        private int value;

        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        public static implicit operator int(LayerMask mask) => mask.value;
    }

    public class Collider : Component
    {
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public static class Physics
    {
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float nearest = float.MaxValue;
            var d = Sys.Vector3.Normalize(direction.N);
            // Only SphereColliders in the scene are tested, whereas Unity casts against colliders
            // of every shape.
            foreach (var sphere in Object.FindObjectsOfType<SphereCollider>().Where(s => (layerMask & 1 << s.gameObject.layer) != 0))
            {
                var centre = sphere.transform.position;
                var toOrigin = (origin - centre).N;
                float reach = radius + sphere.radius;
                float b = Sys.Vector3.Dot(toOrigin, d);
                float disc = b * b - (toOrigin.LengthSquared() - reach * reach);
                float distance = -b - MathF.Sqrt(disc);
                if (disc >= 0 && distance >= 0 && distance <= maxDistance && distance < nearest)
                {
                    nearest = distance;
                    var touch = origin + Vector3.From(d * distance);
                    hitInfo.point = centre + (touch - centre) * (sphere.radius / reach);
                }
            }
            return nearest < float.MaxValue;
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// The screen size is fixed at 1080 by 1920 here, while Unity uses the actual screen size.
        /// </summary>
        internal const float width = 1080, height = 1920;
        public float         fieldOfView = 60;

        /// <summary>
        /// Picks the first enabled camera and ignores tags, whereas Unity's Camera.main looks for
        /// an enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            var p = Quaternion.Inverse(cam.transform.rotation) * (worldPoint - cam.transform.position);
            float focal = Camera.height / 2 / MathF.Tan(cam.fieldOfView * Mathf.Deg2Rad / 2);
            return new Vector2(Camera.width / 2 + p.x / p.z * focal, Camera.height / 2 + p.y / p.z * focal);
        }

        // An overlay canvas spans the screen with its centre at the middle.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // The cam argument is ignored and the result is always true, whereas Unity returns
            // false when the point cannot be mapped onto the rectangle's plane.
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x - Camera.width / 2, screenPoint.y - Camera.height / 2, 0));
            return true;
        }
    }

    public static class Shader
    {
        private static Dictionary<string, int> ids = new Dictionary<string, int>();

        public static int PropertyToID(string name) => ids.TryGetValue(name, out int id) ? id : ids[name] = ids.Count;
    }

    public class MaterialPropertyBlock
    {
        internal Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public Color GetColor(int id) => colors.GetValueOrDefault(id);
        public void SetColor(int id, Color color) => colors[id] = color;
    }

    public class Renderer : Behaviour
    {
        private Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public void GetPropertyBlock(MaterialPropertyBlock block) => block.colors = new Dictionary<int, Color>(colors);
        public void SetPropertyBlock(MaterialPropertyBlock block)
        {
            // Throws InvalidOperationException for a destroyed renderer, where Unity throws its
            // MissingReferenceException; GetPropertyBlock has no such check here.
            colors = this ? new Dictionary<int, Color>(block.colors) : throw new InvalidOperationException("The Renderer has been destroyed");
        }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        /// <summary>
        /// Copies the whole array and ignores positionCount, whereas Unity writes only as many
        /// points as the renderer's positionCount.
        /// </summary>
        public void SetPositions(Vector3[] points) => positions = points.ToArray();
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        /// <summary>
        /// Clear does nothing here because no particles are simulated; Play and Stop only flip
        /// isPlaying.
        /// </summary>
        public void Clear() { }
    }

    public class SerializeField : Attribute
    {
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class SpaceAttribute : Attribute
    {
    }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName, menuName;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() => listeners.ToList().ForEach(call => call());
    }
}
