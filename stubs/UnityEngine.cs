// Stand-in for the Unity engine (UnityEngine): only the types and members that the game scripts
// call, with Unity's documented behaviour. Player.cs plays the engine's part (the player loop).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public class Object
    {
        private string _name;
        internal bool destroyed;

        public string name
        {
            get => this is Component c ? c.gameObject.name : _name;
            set { if (this is Component c) c.gameObject.name = value; else _name = value; }
        }

        public static T Instantiate<T>(T original) where T : Object => Player.Copy(original);
        public static T FindObjectOfType<T>() where T : Object => Player.Live().OfType<T>().FirstOrDefault();

        // A destroyed object compares equal to null, as in Unity.
        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        // Unity's serialization rule: public fields and [SerializeField] ones, neither static,
        // readonly nor [NonSerialized], of serializable types.
        private static readonly Dictionary<Type, FieldInfo[]> _serialized = new Dictionary<Type, FieldInfo[]>();
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (_serialized.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized && Serializable(f.FieldType)));
            return _serialized[type] = list.ToArray();
        }
        internal static bool Serializable(Type t) => t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || (t.IsArray ? Serializable(t.GetElementType()) : t.IsDefined(typeof(SerializableAttribute)) && !typeof(Delegate).IsAssignableFrom(t));
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _active = true;
        public string tag = "Untagged";
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            Player.objects.Add(this);
            foreach (var t in components.Where(t => t != typeof(RectTransform))) Attach((Component)Activator.CreateInstance(t, true));
        }

        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_active == value) return;
            var before = Player.ActiveTree(this);
            _active = value;
            Player.ActivationChanged(this, before);
        }
        internal void SetActiveSilently(bool value) => _active = value;

        public T AddComponent<T>() where T : Component => (T)Attach((Component)Activator.CreateInstance(typeof(T), true));
        internal Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy) Player.Enable(c);
            return c;
        }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SendMessage(string methodName)
        {
            foreach (var c in components.ToArray()) Player.Send(c, methodName);
        }

        public static GameObject Find(string name) => Player.objects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);

        internal IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform.children.SelectMany(c => c.gameObject.Tree()));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool CompareTag(string tag) => gameObject.tag == tag;
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine) => Player.StartCoroutine(this, routine);
    }

    public class ScriptableObject : Object { }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal System.Collections.IEnumerator routine;
        internal float resumeAt;
        internal int frame;
        internal bool done;
    }

    public class Transform : Component
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        // World position: a child keeps its own position when its parent moves, turns or scales.
        public Vector3 position;
        public Vector3 localScale = Vector3.one;
        public Vector3 eulerAngles;

        public Transform parent => _parent;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform parent)
        {
            var before = Player.ActiveTree(gameObject);
            _parent?.children.Remove(this);
            _parent = parent;
            parent?.children.Add(this);
            Player.ActivationChanged(gameObject, before);
        }

        public void Rotate(Vector3 axis, float angle) => eulerAngles = eulerAngles + axis * angle;
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public sealed class Sprite : Object { }

    public sealed class AudioClip : Object { }

    public class AudioSource : Component
    {
        // The audio device: prints what it plays.
        public void PlayOneShot(AudioClip clip) => Debug.Log("[sound] " + clip.name);
    }

    public class Camera : Component
    {
        public float orthographicSize = 5;

        public static Camera main => Player.Live().OfType<Camera>().FirstOrDefault(c => c.gameObject.tag == "MainCamera");

        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            float halfHeight = orthographicSize, halfWidth = halfHeight * Screen.width / Screen.height;
            return new Vector3(transform.position.x + (2 * p.x - 1) * halfWidth, transform.position.y + (2 * p.y - 1) * halfHeight, p.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z));
    }

    public static class Input
    {
        private static Vector3? _pending;
        private static bool _down;

        public static Vector3 mousePosition { get; private set; }
        public static bool GetMouseButtonDown(int button) => button == 0 && _down;

        /// <summary>Stand-in for the touch screen: a tap at a screen pixel, seen in the next frame.</summary>
        public static void Tap(Vector3 screenPosition) => _pending = screenPosition;

        internal static void BeginFrame()
        {
            _down = _pending.HasValue;
            if (_down) mousePosition = _pending.Value;
            _pending = null;
        }
        internal static void EndFrame() => _down = false;
    }

    public class Collider2D : Component { }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public static class Physics2D
    {
        // No rigid bodies move here (scripts look up what they touch), so the mask has nothing to act on.
        public static void SetLayerCollisionMask(int layer, int layerMask) { }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) => Player.Live().OfType<CircleCollider2D>()
            .Where(c => ((Vector2)c.transform.position - point).magnitude <= radius + c.radius * Math.Abs(c.transform.localScale.x))
            .ToArray<Collider2D>();
    }

    public class ParticleSystem : Component
    {
        public float duration = 1;
        public bool playOnAwake = true;
        // Stands for the stop action "Disable": the object switches off when the system stops.
        public bool disableOnStop;
        private float _stopAt = -1;

        public void Play() => _stopAt = Time.time + duration;

        private void OnEnable() { if (playOnAwake) Play(); }
        private void Update()
        {
            if (_stopAt < 0 || Time.time < _stopAt) return;
            _stopAt = -1;
            if (disableOnStop) gameObject.SetActive(false);
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        public static int width = 1080;
        public static int height = 1920;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
    }

    public static class Random
    {
        private static System.Random _random = new System.Random();
        public static void InitState(int seed) => _random = new System.Random(seed);
        public static float Range(float min, float max) => min + (float)_random.NextDouble() * (max - min);
        public static int Range(int min, int max) => max > min ? _random.Next(min, max) : min;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public Vector2 normalized => magnitude > 1e-5f ? this / magnitude : new Vector2(0, 0);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && v == this;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SpaceAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    public static class Application
    {
        /// <summary>The folder named by PERSISTENT_DATA_PATH, else a folder per user.</summary>
        public static string persistentDataPath => Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") is string p && p != ""
            ? p : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d", "idleemoji");
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;
        private static string File => Path.Combine(Application.persistentDataPath, "playerprefs.json");
        private static Dictionary<string, string> Values => _values ??= System.IO.File.Exists(File)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, string>();

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value.ToString();
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            System.IO.File.WriteAllText(File, JsonSerializer.Serialize(Values));
        }
        internal static void Unload() => _values = null;
    }

    public static class JsonUtility
    {
        internal static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UnityFields } },
        };

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);

        private static void UnityFields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            info.Properties.Clear();
            foreach (var f in Object.SerializedFields(info.Type))
            {
                var p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                p.Get = f.GetValue;
                p.Set = f.SetValue;
                if (typeof(Object).IsAssignableFrom(f.FieldType))
                    p.CustomConverter = (JsonConverter)Activator.CreateInstance(typeof(Reference<>).MakeGenericType(f.FieldType));
                info.Properties.Add(p);
            }
        }

        // A reference to a prefab, a component of one, or a sprite is written as its name.
        private sealed class Reference<T> : JsonConverter<T> where T : Object
        {
            public override T Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions o) => (T)Resources.Find(type, reader.GetString());
            public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions o) => writer.WriteStringValue(value?.name);
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
        private static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
        private static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => Asset<T>(Path.Combine(Root, path + ".json"));

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var folder = Path.Combine(Root, path);
            if (!Directory.Exists(folder)) return new T[0];
            return Directory.GetFiles(folder, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(Asset<T>).Where(a => a != null).ToArray();
        }

        /// <summary>Stand-in for the asset database: the start registers the prefabs that assets name.</summary>
        public static void RegisterPrefab(GameObject prefab) => _prefabs[prefab.name] = prefab;

        // An asset is read as the type it is first asked for, and the same instance is kept.
        private static T Asset<T>(string file) where T : Object
        {
            if (!System.IO.File.Exists(file)) return null;
            if (!_assets.TryGetValue(file, out var asset))
            {
                asset = JsonUtility.FromJson<T>(System.IO.File.ReadAllText(file));
                asset.name = Path.GetFileNameWithoutExtension(file);
                _assets[file] = asset;
            }
            return asset as T;
        }

        // A sprite with no art is a blank placeholder.
        internal static Object Find(Type type, string name)
        {
            if (name == null) return null;
            if (type == typeof(Sprite)) return new Sprite { name = name };
            if (!_prefabs.TryGetValue(name, out var prefab)) return null;
            return type == typeof(GameObject) ? prefab : prefab.components.FirstOrDefault(type.IsInstanceOfType);
        }

        internal static void Unload()
        {
            _assets.Clear();
            _prefabs.Clear();
        }
    }
}
