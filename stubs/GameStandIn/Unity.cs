// Stand-in for the UnityEngine engine: live objects by type, components on game objects, a frame
// step that calls Update/FixedUpdate, time that advances with it, and physics queries answered
// from colliders with box bounds (no simulation). Only what the plug-ins and the stand-in game use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32, HideAndDontSave = 61 }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public enum PhysicMaterialCombine { Average, Minimum, Multiply, Maximum }

    public class Object : Il2CppObjectBase
    {
        internal static readonly List<Object> Live = new();

        public Object() { Live.Add(this); }
        public Object(IntPtr pointer) : base(pointer) { Live.Add(this); }

        public virtual string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        /// <summary>
        /// Destroy takes effect at once in this stub, and a destroyed object still compares unequal
        /// to null, unlike Unity, which destroys at the end of the frame and makes destroyed
        /// objects compare equal to null.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o == null) return;
            Live.Remove(o);
            if (o is GameObject go)
            {
                foreach (var c in go.components.ToArray()) Live.Remove(c);
                foreach (var child in go.transform.children.ToArray()) Destroy(child.gameObject);
            }
            else if (o is Component c) c.gameObject.components.Remove(c);
        }

        /// <summary>A copy of an asset, named as the engine names copies.</summary>
        public static T Instantiate<T>(T original) where T : ScriptableObject
        {
            // Fields are copied by reference, so a list or array field is shared by the copy and
            // the original, unlike Unity's Instantiate, which clones serialized fields into new
            // instances.
            var copy = (T)original.MemberwiseCopy();
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }

    public class ScriptableObject : Object
    {
        internal object MemberwiseCopy()
        {
            var copy = (ScriptableObject)Activator.CreateInstance(GetType());
            for (var t = GetType(); t != typeof(ScriptableObject); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(copy, f.GetValue(this));
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }
        public Transform transform { get; private set; }
        public int layer { get; set; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var withPointer = type.GetConstructor(new[] { typeof(IntPtr) });
            var c = (Component)(withPointer != null
                ? withPointer.Invoke(new object[] { Il2CppObjectBase.NewPointer() })
                : Activator.CreateInstance(type, true));
            c.gameObject = this;
            components.Add(c);
            c.Awake();
            return c;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public Component() { }
        public Component(IntPtr pointer) : base(pointer) { }
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject?.name ?? ""; set { if (gameObject != null) gameObject.name = value; } }
        internal virtual void Awake() { }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public Il2CppArrayBase<T> GetComponents<T>() where T : Component => new(gameObject.components.OfType<T>().ToArray());

        public Il2CppArrayBase<T> GetComponentsInChildren<T>() where T : Component
        {
            var found = new List<T>();
            void Walk(Transform t)
            {
                found.AddRange(t.gameObject.components.OfType<T>());
                foreach (var child in t.children) Walk(child);
            }
            Walk(transform);
            return new(found.ToArray());
        }

        public T GetComponentInParent<T>() where T : Component
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return null;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        private Transform parentT;
        /// <summary>
        /// Positions are stored per transform and do not follow the parent, unlike Unity, where
        /// moving a parent moves its children.
        /// </summary>
        public Vector3 position { get; set; }
        public Vector3 forward { get; set; } = Vector3.forward;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent { get => parentT; set => SetParent(value); }

        public void SetParent(Transform p)
        {
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
        }
    }

    public struct Rect
    {
        public float width, height;
        /// <summary>
        /// The stub drops x and y, unlike Unity's Rect, which keeps them.
        /// </summary>
        public Rect(float x, float y, float width, float height) { this.width = width; this.height = height; }
        public Vector2 size => new(width, height);
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public Rect rect { get; set; }
        public void SetSizeWithCurrentAnchors(Axis axis, float size) =>
            rect = axis == Axis.Horizontal ? new Rect(0, 0, size, rect.height) : new Rect(0, 0, rect.width, size);
    }

    public class Behaviour : Component
    {
        public Behaviour() { }
        public Behaviour(IntPtr pointer) : base(pointer) { }
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr pointer) : base(pointer) { }
    }

    public class Camera : Behaviour
    {
        /// <summary>The first live, enabled camera.</summary>
        public static Camera main => Object.Live.OfType<Camera>().FirstOrDefault(c => c.enabled);
    }

    public class Rigidbody : Component
    {
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public float mass { get; set; } = 1f;

        /// <summary>
        /// Velocity changes at once in this stub, even on a kinematic body, unlike Unity, which
        /// applies the force at the next physics step and never to a kinematic body.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            velocity += mode switch
            {
                ForceMode.VelocityChange => force,
                ForceMode.Impulse => force / mass,
                ForceMode.Acceleration => force * Time.fixedDeltaTime,
                _ => force * Time.fixedDeltaTime / mass,
            };
        }

        /// <summary>Nothing sleeps without a simulation, so there is nothing to wake.</summary>
        public void WakeUp() { }
    }

    public class PhysicMaterial : Object
    {
        public PhysicMaterial(string name) { this.name = name; }
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }
        public PhysicMaterialCombine frictionCombine { get; set; }
    }

    /// <summary>An axis-aligned box around the transform's position.</summary>
    public class Collider : Component
    {
        public Vector3 size { get; set; } = Vector3.one;
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal Vector3 Min => transform.position - size / 2f;
        internal Vector3 Max => transform.position + size / 2f;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new(0f, -9.81f, 0f);
        private static readonly HashSet<(IntPtr, IntPtr)> ignored = new();

        private static IEnumerable<Collider> Colliders => Object.Live.OfType<Collider>().Where(c => c.gameObject != null);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
        {
            var hits = RaycastAll(origin, direction, maxDistance);
            hit = hits.Length == 0 ? default : hits.OrderBy(h => h.distance).First();
            return hits.Length > 0;
        }

        /// <summary>
        /// There is no layer mask in this stub, so colliders on every layer are hit, including
        /// Ignore Raycast, unlike Unity.
        /// </summary>
        public static Il2CppStructArray<RaycastHit> RaycastAll(Vector3 origin, Vector3 direction, float maxDistance)
        {
            var dir = direction.normalized;
            var hits = new List<RaycastHit>();
            // As in the engine, a collider the ray starts inside is not hit.
            foreach (var c in Colliders.Where(c => origin != Vector3.Max(c.Min, Vector3.Min(origin, c.Max))))
                if (Slab(origin, dir, c.Min, c.Max, out float d, out Vector3 n) && d <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = d, normal = n });
            return hits.ToArray();
        }

        // Ray against a box: the entry distance and the normal of the face it enters by.
        private static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float dist, out Vector3 normal)
        {
            float enter = 0f, exit = float.MaxValue;
            normal = Vector3.up;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = o[axis], da = d[axis], lo = min[axis], hi = max[axis];
                if (Math.Abs(da) < 1e-8f)
                {
                    if (oa < lo || oa > hi) { dist = 0; return false; }
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                float sign = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); sign = 1f; }
                if (t1 > enter)
                {
                    enter = t1;
                    normal = Vector3.zero;
                    normal[axis] = sign;
                }
                exit = Math.Min(exit, t2);
                if (enter > exit) { dist = 0; return false; }
            }
            dist = enter;
            return true;
        }

        public static Il2CppReferenceArray<Collider> OverlapSphere(Vector3 position, float radius) =>
            Colliders.Where(c => (Vector3.Max(c.Min, Vector3.Min(position, c.Max)) - position).sqrMagnitude <= radius * radius).ToArray();

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            var key = a.Pointer.ToInt64() < b.Pointer.ToInt64() ? (a.Pointer, b.Pointer) : (b.Pointer, a.Pointer);
            if (ignore) ignored.Add(key); else ignored.Remove(key);
        }

        public static bool GetIgnoreCollision(Collider a, Collider b) =>
            ignored.Contains((a.Pointer, b.Pointer)) || ignored.Contains((b.Pointer, a.Pointer));
    }

    public static class LayerMask
    {
        /// <summary>
        /// The layer names are a fixed table in this stub, unlike Unity, where user layers come
        /// from the project's settings.
        /// </summary>
        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Interactables", "Citizens" };
        public static int NameToLayer(string name) => Array.IndexOf(names, name) is var i && i >= 0 && name != "" ? i : -1;
        public static string LayerToName(int layer) => layer >= 0 && layer < names.Length ? names[layer] : "";
    }

    public static class Resources
    {
        public static Il2CppReferenceArray<Object> FindObjectsOfTypeAll(Il2CppSystem.Type type) =>
            Object.Live.Where(o => type.Managed.IsInstanceOfType(o)).ToArray();

        public static Il2CppArrayBase<T> FindObjectsOfTypeAll<T>() where T : Object => new(Object.Live.OfType<T>().ToArray());
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float deltaTime { get; internal set; } = 0.02f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    /// <summary>The engine's player loop: each frame advances time, then calls every live
    /// behaviour's FixedUpdate and Update.</summary>
    public static class Frames
    {
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new();

        public static void Step(int count = 1, float seconds = 0.02f)
        {
            for (int i = 0; i < count; i++)
            {
                Time.frameCount++;
                Time.deltaTime = seconds * Time.timeScale;
                Time.time += Time.deltaTime;
                Time.unscaledTime += seconds;
                // FixedUpdate runs exactly once per frame whatever fixedDeltaTime is, unlike
                // Unity, which runs it as many times as fixed steps fit into the elapsed time,
                // possibly none.
                Call("FixedUpdate");
                Call("Update");
            }
        }

        /// <summary>
        /// Only the named method is called, so a behaviour's Start never runs in this stub, unlike
        /// Unity, which calls Start once before that behaviour's first Update.
        /// </summary>
        private static void Call(string what)
        {
            foreach (var b in Object.Live.OfType<MonoBehaviour>().Where(b => b.enabled && b.gameObject != null).ToArray())
            {
                var key = (b.GetType(), what);
                if (!methods.TryGetValue(key, out var m))
                    methods[key] = m = b.GetType().GetMethod(what, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
                m?.Invoke(b, null);
            }
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Clamp(float v, float min, float max) => Math.Clamp(v, min, max);
        public static float Clamp01(float v) => Math.Clamp(v, 0f, 1f);
        public static int RoundToInt(float v) => (int)Math.Round(v, MidpointRounding.ToEven);
        public static float Sqrt(float v) => (float)Math.Sqrt(v);
        public static float Sin(float v) => (float)Math.Sin(v);
        public static float Cos(float v) => (float)Math.Cos(v);
        public static float Acos(float v) => (float)Math.Acos(v);
    }

    public static class Random
    {
        private static System.Random rng = new();
        public static void InitState(int seed) => rng = new System.Random(seed);
        public static float value => (float)rng.NextDouble();
        /// <summary>
        /// The max value is never returned in this stub, and seeded sequences differ from Unity's,
        /// whose float Range can return max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new(0f, 0f);
        public float magnitude => Mathf.Sqrt(x * x + y * y);
        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float f) => new(a.x * f, a.y * f);
        public static Vector2 operator /(Vector2 a, float f) => new(a.x / f, a.y / f);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public float this[int i]
        {
            get => i == 0 ? x : i == 1 ? y : z;
            set { if (i == 0) x = value; else if (i == 1) y = value; else z = value; }
        }

        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 one => new(1f, 1f, 1f);
        public static Vector3 up => new(0f, 1f, 0f);
        public static Vector3 down => new(0f, -1f, 0f);
        public static Vector3 forward => new(0f, 0f, 1f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => Mathf.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Min(Vector3 a, Vector3 b) => new(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        public static Vector3 Max(Vector3 a, Vector3 b) => new(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));

        /// <summary>The angle in degrees between two directions.</summary>
        public static float Angle(Vector3 a, Vector3 b)
        {
            float d = a.magnitude * b.magnitude;
            return d < 1e-15f ? 0f : Mathf.Acos(Mathf.Clamp(Dot(a, b) / d, -1f, 1f)) * 180f / Mathf.PI;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
        public static Vector3 operator *(float f, Vector3 a) => a * f;
        public static Vector3 operator /(Vector3 a, float f) => new(a.x / f, a.y / f, a.z / f);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && v == this;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }
}
