// Stand-in for the Unity engine's object model (UnityEngine): scene objects, components,
// Instantiate/Destroy, and the frame loop that calls the scripts' lifecycle methods by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661
    public class Object
    {
        public virtual string name { get; set; }
        internal bool destroyed;
        internal virtual bool Alive => !destroyed;

        /// <summary>As in Unity, a destroyed object equals null.</summary>
        public static bool operator ==(Object a, Object b) =>
            a is null ? b is null || !b.Alive : b is null ? !a.Alive : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static GameObject Instantiate(GameObject original) => Engine.Clone(original);
        /// <summary>
        /// In this stub a GameObject and its children are destroyed at once. Unity waits until the
        /// end of the frame, so code right after Destroy still sees the object alive in Unity but
        /// already equal to null here.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go) Engine.Destroy(go);
            else if (obj is not null) obj.destroyed = true;
        }
        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        /// <summary>Stand-in only: a prefab and its children are kept out of the running scene.</summary>
        public bool isPrefab;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }
        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only sets the flag here; Unity also calls OnEnable or OnDisable on the object's scripts,
        /// and this stub never calls OnEnable.
        /// </summary>
        public void SetActive(bool value) => active = value;
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            // In this stub Awake waits for the next Engine.Frame, whereas Unity calls Awake at
            // once when a script is added to an active object.
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            return c;
        }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        internal GameObject Root => transform.parent == null ? this : transform.parent.gameObject.Root;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal override bool Alive => gameObject.Alive;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public override string ToString() => $"{name} ({GetType().Name})";
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        /// <summary>Runs the routine to its first yield now, then on each frame after Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            if (c.Step()) Engine.coroutines.Add(c);
            return c;
        }
    }

    public class ScriptableObject : Object { }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
        internal bool Step() => routine.Current is CustomYieldInstruction y && y.keepWaiting || routine.MoveNext();
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    /// <summary>
    /// Does nothing here; Unity adds the required component when the script is added.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    /// <summary>Stand-in only: the running scene and the frame loop the engine runs.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Every object of the running scene, active or not; prefabs left out.</summary>
        public static IEnumerable<GameObject> Scene => objects.Where(o => !o.Root.isPrefab).ToList();
        public static GameObject Find(string name) => Scene.FirstOrDefault(o => o.name == name);

        /// <summary>Awake, Start, FixedUpdate, physics, Update, coroutines and LateUpdate, as one frame.</summary>
        public static void Frame()
        {
            var live = Scene.Where(o => o.activeInHierarchy).SelectMany(o => o.components).ToList();
            var scripts = live.OfType<MonoBehaviour>().ToList();
            IEnumerable<MonoBehaviour> Running() => scripts.Where(b => b.enabled && b.Alive && b.gameObject.activeInHierarchy);
            foreach (var b in scripts.Where(b => !b.awoken)) { b.awoken = true; Call(b, "Awake"); }
            foreach (var b in Running().Where(b => !b.started)) { b.started = true; Call(b, "Start"); }
            // Exactly one FixedUpdate per frame here; Unity runs it zero or more times per frame
            // as time accumulates.
            foreach (var b in Running()) Call(b, "FixedUpdate");
            foreach (var r in live.OfType<Rigidbody>().Where(r => r.Alive)) r.Step();
            foreach (var b in Running()) Call(b, "Update");
            // Here a coroutine stops only when its owner is destroyed; Unity also stops an
            // object's coroutines when that object is deactivated.
            foreach (var c in coroutines.ToList())
                if (c.owner == null || !c.Step()) coroutines.Remove(c);
            foreach (var b in Running()) Call(b, "LateUpdate");
            Input.EndFrame();
        }

        /// <summary>Stand-in only: an empty scene and fresh engine and service state, as at a new start.</summary>
        public static void Reset()
        {
            objects.Clear();
            coroutines.Clear();
            Input.EndFrame();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Screen.Reset();
            QualitySettings.SetQualityLevel(0);
            PlayerPrefs.Reload();
            Unity.Netcode.NetworkManager.Singleton = null;
            Unity.Services.Relay.RelayService.Instance = new Unity.Services.Relay.RelayService();
            Unity.Services.Vivox.VivoxService.Instance = new Unity.Services.Vivox.VivoxService();
        }

        static void Call(object target, string method)
        {
            var type = target.GetType();
            if (!methods.TryGetValue((type, method), out var m))
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (var t = type; m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(method, flags, null, Type.EmptyTypes, null);
                methods[(type, method)] = m;
            }
            try
            {
                m?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        /// <summary>Copies the tree: new components, serialized fields copied, references into the tree pointed at the copies.</summary>
        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(original, null, map);
            foreach (var pair in map.Where(p => p.Key is Component))
                CopyFields(pair.Key, pair.Value, map);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(original.name);
            go.SetActive(original.activeSelf);
            go.transform.SetParent(parent);
            map[original] = go;
            map[original.transform] = go.transform;
            foreach (var c in original.components.Skip(1))
                map[c] = go.AddComponent(c.GetType());
            foreach (var child in original.transform.children)
                CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        /// <summary>
        /// Copies only value types, strings and engine objects. Unity's Instantiate also copies
        /// serialized lists, arrays and serializable classes, which the clone here leaves at its
        /// constructor defaults.
        /// </summary>
        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = from.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(flags))
                {
                    var type = f.FieldType;
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) &&
                        (type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type)))
                    {
                        var value = f.GetValue(from);
                        f.SetValue(to, value is Object o && map.TryGetValue(o, out var mapped) ? mapped : value);
                    }
                }
        }

        /// <summary>Calls OnDestroy and destroys the children too.</summary>
        internal static void Destroy(GameObject go)
        {
            if (go.destroyed) return;
            foreach (var child in go.transform.children.ToList()) Destroy(child.gameObject);
            foreach (var b in go.components.OfType<MonoBehaviour>()) Call(b, "OnDestroy");
            go.destroyed = true;
            go.transform.SetParent(null);
            objects.Remove(go);
        }
    }
}
