/*
 * Stand-in for the game engine (namespaces UnityEngine and UnityEngine.Rendering), written from the
 * mod's own calls so it builds and runs here. It keeps a tree of objects and their components,
 * copies trees, destroys objects and plays frames; it renders nothing. Engine.PlayFrame and
 * Engine.NewScene are the stand-in's own: the engine's player loop and scene loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        internal bool destroyed;
        public string name { get; set; }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b) {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object {
            T copy = Copy(original);
            ObjectOf(copy).transform.SetParent(parent, worldPositionStays);
            return copy;
        }
        /// <summary>
        /// The copy keeps the original's name and no Awake runs, unlike Unity, which appends
        /// (Clone) to the name and runs Awake on an active copy at once.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
            T copy = Copy(original);
            ObjectOf(copy).transform.position = position;
            ObjectOf(copy).transform.rotation = rotation;
            return copy;
        }

        /// <summary>
        /// Destroys at once and ignores t, unlike Unity, which destroys at the end of the current
        /// frame or after t seconds.
        /// </summary>
        public static void Destroy(Object obj, float t = 0) {
            obj.destroyed = true;
            if (obj is Component c) {
                c.gameObject.components.Remove(c);
            } else if (obj is GameObject g) {
                g.transform.SetParent(null);
                foreach (GameObject o in Engine.TreeOf(g)) {
                    o.destroyed = true;
                    o.components.ForEach(x => x.destroyed = true);
                    Engine.objects.Remove(o);
                }
            }
        }

        static GameObject ObjectOf(Object o) => o as GameObject ?? ((Component)o).gameObject;

        // Copies the whole tree under the original with all its components. A field that points into
        // the copied tree, also inside arrays, lists and nested plain classes, points at the copy;
        // anything else is shared.
        static T Copy<T>(T original) where T : Object {
            var map = new Dictionary<object, object>();
            List<GameObject> tree = Engine.TreeOf(ObjectOf(original));
            foreach (GameObject o in tree) {
                map[o] = Clone(o);
                foreach (Component c in o.components) map[c] = Clone(c);
            }
            foreach (object copy in map.Values.ToList()) RemapFields(copy, map);
            foreach (GameObject o in tree) Engine.objects.Add((GameObject)map[o]);
            foreach (MonoBehaviour b in map.Values.OfType<MonoBehaviour>()) b.hasStarted = false;
            ObjectOf((T)map[original]).transform.parent = null;
            return (T)map[original];
        }

        static object Clone(object o) => typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);

        static void RemapFields(object o, Dictionary<object, object> map) {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(o, Remap(f.GetValue(o), map));
        }

        static object Remap(object value, Dictionary<object, object> map) {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (map.TryGetValue(value, out object mapped)) return mapped;
            if (value is Object) return value;
            if (value is Array array) {
                var copy = (Array)array.Clone();
                map[value] = copy;
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list) {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                map[value] = copy;
                foreach (object item in list) copy.Add(Remap(item, map));
                return copy;
            }
            object plain = Clone(value);
            map[value] = plain;
            RemapFields(plain, map);
            return plain;
        }
    }

    public static class Engine {
        internal static List<GameObject> objects = new List<GameObject>();

        // Unloads every object, as loading a new scene does.
        public static void NewScene() => objects.Clear();

        // The object and everything under it, parents before children.
        internal static List<GameObject> TreeOf(GameObject g) {
            var tree = new List<GameObject> { g };
            foreach (Transform child in g.transform.children) tree.AddRange(TreeOf(child.gameObject));
            return tree;
        }

        // Plays one frame: each enabled behaviour on an active object runs Start once, the first
        // time, then Update. What the frame creates runs from the next frame.
        public static void PlayFrame() {
            List<MonoBehaviour> behaviours = objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour b in behaviours)
                if (b.Runs && !b.hasStarted) {
                    b.hasStarted = true;
                    // GetMethod with a name and types finds public methods alone, so a private
                    // Start or Update never runs here, unlike Unity, which calls them whatever
                    // their access.
                    b.GetType().GetMethod("Start", Type.EmptyTypes)?.Invoke(b, null);
                }
            foreach (MonoBehaviour b in behaviours)
                if (b.Runs && b.hasStarted) b.GetType().GetMethod("Update", Type.EmptyTypes)?.Invoke(b, null);
        }
    }

    public class GameObject : Object {
        internal List<Component> components = new List<Component>();
        public Transform transform;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name) {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new() {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        // Looks at the object, then its children depth first; inactive ones only when asked to.
        public T GetComponentInChildren<T>(bool includeInactive = false) => Engine.TreeOf(this).Where(o => includeInactive || o.activeInHierarchy).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) {
            component = GetComponent<T>();
            return component != null;
        }
        // Looks at the object, then its parents.
        public T GetComponentInParent<T>() {
            for (Transform t = transform; !(t is null); t = t.parent) {
                T found = t.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }
    }

    public class Transform : Component {
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; internal set; }
        public Vector3 localScale = new Vector3(1, 1, 1);
        /// <summary>
        /// localPosition and position are separate fields that never follow each other, unlike
        /// Unity, where setting one updates the other.
        /// </summary>
        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 position;
        public Quaternion rotation;

        public void SetParent(Transform p) => SetParent(p, true);
        /// <summary>
        /// worldPositionStays is ignored and no position changes, unlike Unity, which adjusts the
        /// local position to keep or reset the world one.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays) {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        public void Rotate(float x, float y, float z) => localEulerAngles += new Vector3(x, y, z);

        /// <summary>
        /// Matches only a direct child's exact name, unlike Unity, where the name may be a path
        /// through children separated by slashes.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.gameObject.name == n);
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {
        internal bool hasStarted;
        internal bool Runs => enabled && !destroyed && gameObject.activeInHierarchy && !gameObject.destroyed;
    }

    public class Collider : Component {
        public bool enabled = true;
    }

    public class Renderer : Component {
        public bool enabled = true;
        public Material material;
        public Rendering.ReflectionProbeUsage reflectionProbeUsage = Rendering.ReflectionProbeUsage.BlendProbes;
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component {
        public Mesh mesh;
    }

    public class Mesh : Object { }

    public class Texture : Object { }

    public class Shader : Object {
        /// <summary>
        /// Always gives a new shader, unlike Unity, which gives null for a name it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    // Keeps every setting by name, so it can be read back.
    public class Material : Object {
        public Shader shader;
        public Texture mainTexture;
        public Color color;
        public int renderQueue;
        public Dictionary<string, object> values = new Dictionary<string, object>();
        public HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) {
            this.shader = shader;
        }
        public Material(Material source) {
            shader = source.shader;
            mainTexture = source.mainTexture;
            color = source.color;
            name = source.name;
            renderQueue = source.renderQueue;
            values = new Dictionary<string, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
        }

        public void SetFloat(string n, float value) => values[n] = value;
        public void SetInt(string n, int value) => values[n] = value;
        public void SetColor(string n, Color value) => values[n] = value;
        public void SetTexture(string n, Texture value) => values[n] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public struct Color {
        public float r, g, b, a;
        public Color(float r, float g, float b) {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1;
        }
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
        public static Color red => new Color(1, 0, 0);
        public static Color grey => new Color(0.5f, 0.5f, 0.5f);
        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    public struct Vector3 {
        public float x, y, z;
        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public struct Quaternion {
        public float x, y, z, w;
    }

    public static class Debug {
        /// <summary>
        /// Writes to standard output, unlike Unity, which writes to its console and log file.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DisallowMultipleComponent : Attribute { }
}

namespace UnityEngine.Rendering {
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1 }
    public enum RenderQueue { Transparent = 3000 }
}
