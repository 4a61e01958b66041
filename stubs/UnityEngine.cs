// Stand-in for the Unity engine (namespace UnityEngine), which is not on these machines: objects,
// components, transforms, values, coroutines and, for the host, the frames. Members the plugin and
// the other stand-ins call only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name;

        static bool Alive(Object o) => !(o is null) && !o.destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || !Alive(a) && !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o is null && !Alive(this);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Unity destroys at the end of the frame; here the object, its children and its components
        /// go at once, so the object compares equal to null straight after the call.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (!Alive(o)) return;
            if (o is GameObject go) go.DestroyTree();
            else ((Component)o).DestroyComponent();
        }

        /// <summary>Copies the hierarchy of original with its own components; references inside it point at the copies.</summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var source = original as GameObject ?? ((Component)(object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = source.CopyTree(map);
            foreach (var kv in map) CopyFields(kv.Key, kv.Value, map);
            copy.transform.SetParent(parent, worldPositionStays);
            foreach (var b in map.Values.OfType<MonoBehaviour>()) Frames.Call(b, "Awake");
            return (T)map[original];
        }

        // Copies what Unity would serialize: values, strings and object references (remapped into the copy).
        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            // Unity copies only public and [SerializeField] fields, lists and arrays included.
            // Here private fields are copied as well. Lists, arrays and any other class-typed
            // field that is neither a string nor an engine object are not copied, so the copy
            // keeps its own initial value for them.
            for (var t = from.GetType(); t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!(f.FieldType.IsValueType || f.FieldType == typeof(string) || typeof(Object).IsAssignableFrom(f.FieldType))) continue;
                    var v = f.GetValue(from);
                    if (v is Object o && map.TryGetValue(o, out var mapped)) v = mapped;
                    f.SetValue(to, v);
                }
        }

        /// <summary>For the host: the live objects of a type.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Unity leaves out inactive objects; here components of inactive GameObjects are
            // returned too.
            lock (GameObject.live) return GameObject.live.SelectMany(g => g.components.OfType<T>()).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] Transform _transform;
        public int layer;
        public bool activeSelf = true;

        public Transform transform => _transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            lock (live) live.Add(this);
            _transform = (Transform)Attach(components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform), true);
            foreach (var t in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) Attach(t, true);
        }

        internal Component Attach(Type type, bool awake)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b)
            {
                Frames.behaviours.Add(b);
                if (awake) Frames.Call(b, "Awake");
            }
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)Attach(typeof(T), true);

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>()
        {
            var own = GetComponent<T>();
            // Unlike Unity's default, inactive children are searched too.
            return own != null ? own : transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        }

        /// <summary>
        /// Unity also fires OnEnable or OnDisable and deactivates the children in the hierarchy;
        /// here only this flag changes, and frames check it on the object alone.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public static GameObject Find(string name)
        {
            // Unity treats a name with slashes as a path and needs the whole hierarchy active.
            // Here only an exact name matches, on an object whose own flag is set.
            lock (live) return live.FirstOrDefault(g => g.name == name && g.activeSelf);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            foreach (var b in components.OfType<MonoBehaviour>().ToArray()) Frames.Call(b, methodName, value);
        }

        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            SendMessage(methodName, value, options);
            foreach (var child in transform.children.ToArray()) child.gameObject.BroadcastMessage(methodName, value, options);
        }

        internal GameObject CopyTree(Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name, transform.GetType());
            map[this] = copy;
            map[transform] = copy.transform;
            foreach (var c in components.Where(c => !(c is Transform))) map[c] = copy.Attach(c.GetType(), false);
            foreach (var child in transform.children) child.gameObject.CopyTree(map).transform.SetParent(copy.transform, false);
            return copy;
        }

        internal void DestroyTree()
        {
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyTree();
            foreach (var c in components.Where(c => !(c is Transform)).ToArray()) c.DestroyComponent();
            transform.SetParent(null, false);
            destroyed = _transform.destroyed = true;
            lock (live) live.Remove(this);
        }
    }

    public class Component : Object
    {
        [field: NonSerialized] public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public void SendMessage(string methodName, object value, SendMessageOptions options) => gameObject.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options) => gameObject.BroadcastMessage(methodName, value, options);

        /// <summary>
        /// Unity calls OnDisable before OnDestroy; here only OnDestroy is called.
        /// </summary>
        internal void DestroyComponent()
        {
            if (this is MonoBehaviour b)
            {
                Frames.behaviours.Remove(b);
                Frames.Call(b, "OnDestroy");
            }
            gameObject.components.Remove(this);
            destroyed = true;
        }
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            c.Step();
            if (!c.done) Frames.routines.Add(c);
            return c;
        }
    }

    /// <summary>Positions and rotations are kept local and worked out through the parents; reads and writes are safe from any thread.</summary>
    public class Transform : Component
    {
        /// <summary>
        /// Unity allows transform access only from the main thread; here all transforms share this
        /// one lock instead.
        /// </summary>
        internal static readonly object sync = new object();
        [NonSerialized] Transform _parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        Vector3 _localPosition;
        Quaternion _localRotation = Quaternion.identity;
        Vector3 _localScale = new Vector3(1, 1, 1);

        public Transform parent => _parent;

        public Vector3 localPosition { get { lock (sync) return _localPosition; } set { lock (sync) _localPosition = value; } }
        public Quaternion localRotation { get { lock (sync) return _localRotation; } set { lock (sync) _localRotation = value; } }
        public Vector3 localScale { get { lock (sync) return _localScale; } set { lock (sync) _localScale = value; } }
        public Vector3 localEulerAngles { set => localRotation = Quaternion.Euler(value.x, value.y, value.z); }

        Vector3 ToWorld(Vector3 p)
        {
            var local = _localRotation * Vector3.Scale(_localScale, p) + _localPosition;
            return _parent is null ? local : _parent.ToWorld(local);
        }

        Vector3 FromWorld(Vector3 p)
        {
            var r = Quaternion.Inverse(_localRotation) * ((_parent is null ? p : _parent.FromWorld(p)) - _localPosition);
            return new Vector3(r.x / _localScale.x, r.y / _localScale.y, r.z / _localScale.z);
        }

        public Vector3 position
        {
            get { lock (sync) return _parent is null ? _localPosition : _parent.ToWorld(_localPosition); }
            set { lock (sync) _localPosition = _parent is null ? value : _parent.FromWorld(value); }
        }

        public Quaternion rotation
        {
            get { lock (sync) return _parent is null ? _localRotation : _parent.rotation * _localRotation; }
            set { lock (sync) _localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            lock (sync)
            {
                var p = position;
                var r = rotation;
                _parent?.children.Remove(this);
                _parent = parent;
                parent?.children.Add(this);
                if (!worldPositionStays) return;
                position = p;
                rotation = r;
            }
        }

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.gameObject.name == part);
                if (t is null) return null;
            }
            return t;
        }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            lock (sync) position = position + (relativeTo == Space.World ? translation : rotation * translation);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
        {
            var e = Quaternion.Euler(xAngle, yAngle, zAngle);
            lock (sync)
            {
                if (relativeTo == Space.World) rotation = e * rotation;
                else localRotation = localRotation * e;
            }
        }

        public void LookAt(Vector3 worldPosition)
        {
            lock (sync) rotation = Quaternion.LookRotation(worldPosition - position);
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public Vector2 sizeDelta, anchorMin, anchorMax, pivot, anchoredPosition;

        // The parent's rect is not modelled, so the size is taken as it is.
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal) sizeDelta.x = size;
            else sizeDelta.y = size;
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;

        internal static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        internal static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        /// <summary>
        /// Unity gives the zero vector for a very short vector; here a zero vector gives NaN
        /// components.
        /// </summary>
        internal Vector3 normalized => this * (1f / (float)Math.Sqrt(sqrMagnitude));
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = 2f * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static float Angle(Quaternion a, Quaternion b)
        {
            var dot = Math.Min(Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w), 1f);
            return dot > 0.999999f ? 0f : (float)(Math.Acos(dot) * 2 * 180 / Math.PI);
        }

        static Quaternion Axis(float degrees, float ax, float ay, float az)
        {
            var h = degrees * Math.PI / 360;
            var s = (float)Math.Sin(h);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(h));
        }

        // Unity's order: around z, then x, then y.
        public static Quaternion Euler(float x, float y, float z) => Axis(y, 0, 1, 0) * Axis(x, 1, 0, 0) * Axis(z, 0, 0, 1);

        internal static Quaternion LookRotation(Vector3 forward)
        {
            if (forward.sqrMagnitude < 1e-12f) return identity;
            var f = forward.normalized;
            var right = Vector3.Cross(new Vector3(0, 1, 0), f);
            var r = right.sqrMagnitude < 1e-12f ? new Vector3(1, 0, 0) : right.normalized;
            var u = Vector3.Cross(f, r);
            float trace = r.x + u.y + f.z;
            if (trace > 0)
            {
                var s = (float)Math.Sqrt(trace + 1) * 2;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
            }
            if (r.x > u.y && r.x > f.z)
            {
                var s = (float)Math.Sqrt(1 + r.x - u.y - f.z) * 2;
                return new Quaternion(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z)
            {
                var s = (float)Math.Sqrt(1 + u.y - r.x - f.z) * 2;
                return new Quaternion((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            var s3 = (float)Math.Sqrt(1 + f.z - r.x - u.y) * 2;
            return new Quaternion((f.x + r.z) / s3, (f.y + u.z) / s3, s3 / 4, (r.y - u.x) / s3);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color black => new Color(0, 0, 0, 1);
        public static Color white => new Color(1, 1, 1, 1);
    }

    public enum Space { World, Self }
    public enum SendMessageOptions { DontRequireReceiver }
    public enum RenderMode { WorldSpace }
    public enum TextAnchor { MiddleCenter }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    public static class Application
    {
        /// <summary>For the host: each URL opened outside it.</summary>
        public static readonly List<string> openedURLs = new List<string>();

        public static void OpenURL(string url)
        {
            // Unity hands the URL to the system to open; here it is only recorded.
            lock (openedURLs) openedURLs.Add(url);
        }
    }

    public class TextMesh : Component
    {
        public string text;
        public int fontSize;
        public float characterSize;
        public Color color;
    }

    public class Canvas : Component
    {
        public RenderMode renderMode;
        public bool pixelPerfect;
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class WaitForSeconds : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSeconds(float seconds) { until = Time.time + seconds; }
        public override bool keepWaiting => Time.time < until;
    }

    public class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    /// <summary>A running coroutine: a yielded IEnumerator runs to its end before the one that yielded it goes on.</summary>
    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        CustomYieldInstruction wait;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Step()
        {
            try
            {
                while (stack.Count > 0)
                {
                    if (wait != null && wait.keepWaiting) return;
                    wait = null;
                    var top = stack.Peek();
                    if (!top.MoveNext()) { stack.Pop(); continue; }
                    // Unlike Unity, a yielded Coroutine or AsyncOperation is not awaited: anything
                    // other than an IEnumerator or a CustomYieldInstruction waits one frame.
                    if (top.Current is IEnumerator inner) stack.Push(inner);
                    else if (top.Current is CustomYieldInstruction y) wait = y;
                    else return;
                }
            }
            catch (Exception e) { Console.Error.WriteLine(e); }
            done = true;
        }
    }

    /// <summary>For the host: the engine's frames.</summary>
    public static class Frames
    {
        public const float Length = 0.02f;
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        /// <summary>True while some coroutine is left waiting.</summary>
        public static bool Waiting => routines.Count > 0;

        // Calls a method by name whatever its access, with the argument if it takes one; an exception is
        // printed, as the engine logs it, and the frame goes on.
        internal static void Call(object target, string method, object arg = null)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == method && x.GetParameters().Length <= 1);
                if (m == null) continue;
                try { m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }); }
                catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); }
                return;
            }
        }

        /// <summary>One frame: Update, then FixedUpdate, on live behaviours; then the coroutines move on.</summary>
        public static void Run()
        {
            // Unity advances time by each frame's measured length; here every frame is exactly
            // 0.02 s.
            Time.time += Length;
            Time.unscaledTime += Length;
            foreach (var b in behaviours.ToArray().Where(b => !b.destroyed && b.gameObject.activeSelf))
            {
                // Unity runs every pending Start before any Update of the frame; here each
                // behaviour's Start comes right before its own Update.
                if (started.Add(b)) Call(b, "Start");
                Call(b, "Update");
            }
            // Unity runs FixedUpdate before Update, zero or more times per frame; here it runs
            // once, after all Updates.
            foreach (var b in behaviours.ToArray().Where(b => !b.destroyed && b.gameObject.activeSelf)) Call(b, "FixedUpdate");
            foreach (var c in routines.ToArray())
            {
                // Unity stops a coroutine when its GameObject is deactivated; here it keeps
                // stepping until its owner is destroyed.
                if (!c.owner.destroyed) c.Step();
                if (c.done || c.owner.destroyed) routines.Remove(c);
            }
        }

        /// <summary>Runs frames until no coroutine is left waiting for two frames in a row, or seconds of frames have run.</summary>
        public static void Settle(float seconds = 5)
        {
            for (int idle = 0, n = 0; idle < 2 && n < seconds / Length; n++)
            {
                Run();
                idle = Waiting ? 0 : idle + 1;
            }
        }
    }
}
