// Stand-in for UnityEngine's object model and lifecycle: Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform and Time. Messages (Awake, Start, Update ...) are found by reflection; the frame loop
// that drives them is StandIn.Engine below. Plain C#, no real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;
        internal bool _destroyed;
        internal float _destroyAt = -1f;
        private string _name = "";

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public int GetInstanceID() => _id;

        public override string ToString() => name;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => _id;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, null, null, parent);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, position, rotation, null);
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            float at = Time.time + t;
            obj._destroyAt = obj._destroyAt < 0f ? at : Math.Min(obj._destroyAt, at);
            StandIn.Engine.PendingDestroys.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects: " + go.name);
                return;
            }
            go._dontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : class => FindObjectsOfType<T>().FirstOrDefault();

        public static Object FindObjectOfType(Type type) => FindAll(type).FirstOrDefault() as Object;

        public static T[] FindObjectsOfType<T>() where T : class => FindAll(typeof(T)).Cast<T>().ToArray();

        private static IEnumerable<object> FindAll(Type type)
        {
            foreach (GameObject go in GameObject.All.ToList())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                foreach (Component c in go._components)
                {
                    if (type.IsInstanceOfType(c) && !c._destroyed && (!(c is Behaviour b) || b.enabled)) yield return c;
                }
            }
        }

        private static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            GameObject source = original is Component comp ? comp.gameObject : original as GameObject;
            if (source == null) throw new ArgumentException("The Object you want to instantiate is null.");

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneHierarchy(source, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            }

            copy.name = source.name + "(Clone)";
            copy.transform._parent = null; // CopyFields copied the original's parent; a clone starts as a root.
            // With a parent and no position, worldPositionStays is true, so the clone's world
            // position equals the source's local position values. Unity's Instantiate(original,
            // parent) instead places the clone relative to the parent.
            if (parent != null) copy.transform.SetParent(parent, position == null);
            if (position != null) copy.transform.position = position.Value;
            if (rotation != null) copy.transform.rotation = rotation.Value;
            copy.ActivateTree();
            return original is Component ? (Object)map[original] : copy;
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            copy._activeSelf = source._activeSelf;
            copy._suspendLifecycle = true;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source._components)
            {
                if (c == source.transform || c._destroyed) continue;
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                clone._gameObject = copy;
                copy._components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform)
            {
                CloneHierarchy(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            bool engineType = from.GetType().Assembly == typeof(Object).Assembly;
            if (to is Behaviour b) b._enabled = ((Behaviour)from)._enabled;
            for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Fields of game scripts are copied when they are public or marked
                    // [SerializeField], with none of the engine serializer's other limits. A
                    // public readonly field is copied, and a Dictionary field is shared with the
                    // original, because Remap returns the same object. Unity skips readonly fields
                    // and does not serialize dictionaries, so its clone keeps the values the
                    // constructor gave.
                    bool serialized = f.IsPublic ? !f.IsNotSerialized : f.IsDefined(typeof(SerializeField));
                    if (!engineType && !serialized) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map, !engineType));
                }
            }
        }

        /// <summary>
        /// References into the copied hierarchy are redirected; arrays and lists are copied. With copySerializable
        /// (a game script's field), objects of [Serializable] game classes are copied too, as the engine's serializer
        /// gives every clone its own.
        /// </summary>
        private static object Remap(object value, Dictionary<object, object> map, bool copySerializable = false)
        {
            if (value == null) return null;
            if (map.TryGetValue(value, out object mapped)) return mapped;
            if (value is Array array && !(value is string))
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map, copySerializable), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Remap(item, map, copySerializable));
                return copy;
            }
            Type type = value.GetType();
            if (copySerializable && type.IsClass && !(value is Object) && (type.Attributes & TypeAttributes.Serializable) != 0
                && !(type.Namespace ?? "").StartsWith("System"))
            {
                object copy = MemberwiseCloneMethod.Invoke(value, null);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        f.SetValue(copy, Remap(f.GetValue(value), map, true));
                    }
                }
                return copy;
            }
            return value;
        }

        private static readonly MethodInfo MemberwiseCloneMethod =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject.transform;

        public override string name
        {
            get => _gameObject != null ? _gameObject.name : base.name;
            set
            {
                if (_gameObject != null) _gameObject.name = value;
            }
        }

        public bool CompareTag(string tag) => _gameObject.CompareTag(tag);

        public T GetComponent<T>() => _gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();

        internal virtual void OnEnableInternal()
        {
        }

        internal virtual void OnDisableInternal()
        {
        }

        internal virtual void OnDestroyInternal()
        {
        }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                bool wasLive = isActiveAndEnabled;
                _enabled = value;
                if (_awoken && wasLive != isActiveAndEnabled)
                {
                    if (value) Enabled();
                    else Disabled();
                }
            }
        }

        public bool isActiveAndEnabled => _enabled && _gameObject != null && _gameObject.activeInHierarchy;

        internal bool _awoken;
        internal bool _started;

        private bool _live;

        internal void Enabled()
        {
            if (_live) return;
            _live = true;
            OnEnableInternal();
            StandIn.Messages.Call(this, "OnEnable");
        }

        internal void Disabled()
        {
            if (!_live) return;
            _live = false;
            OnDisableInternal();
            StandIn.Messages.Call(this, "OnDisable");
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> _all = new List<GameObject>();
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _dontDestroyOnLoad;
        internal bool _suspendLifecycle;

        /// <summary>A prefab asset (Resources): never active, never searched, kept across scene loads.</summary>
        internal bool isTemplate;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var t = new Transform { _gameObject = this };
            _components.Add(t);
            transform = t;
            _suspendLifecycle = StandIn.Engine.Building;
            _all.Add(this);
            foreach (Type type in components) AddComponent(type);
        }

        internal static IEnumerable<GameObject> All => _all;

        public Transform transform { get; }

        public GameObject gameObject => this;

        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    GameObject go = t.gameObject;
                    if (!go._activeSelf || go.isTemplate || go._suspendLifecycle || go._destroyed) return false;
                }
                return true;
            }
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            List<GameObject> before = SelfAndDescendants().Where(g => g.activeInHierarchy).ToList();
            _activeSelf = value;
            if (value)
            {
                ActivateTree();
            }
            else
            {
                foreach (GameObject g in before) g.DisableBehaviours();
            }
        }

        internal void ActivateTree()
        {
            _suspendLifecycle = false;
            foreach (GameObject g in SelfAndDescendants().ToList())
            {
                g._suspendLifecycle = false;
                if (!g.activeInHierarchy) continue;
                foreach (Component c in g._components.ToList())
                {
                    if (c._destroyed || !g.activeInHierarchy) continue;
                    if (c is Behaviour b)
                    {
                        g.Wake(b);
                    }
                    else
                    {
                        c.OnEnableInternal();
                    }
                }
            }
        }

        private void Wake(Behaviour b)
        {
            if (!b._awoken)
            {
                b._awoken = true;
                StandIn.Messages.Call(b, "Awake");
            }
            else if (!b._enabled)
            {
                return;
            }
            if (b._enabled && !b._destroyed && activeInHierarchy) b.Enabled();
        }

        private void DisableBehaviours()
        {
            foreach (Component c in _components.ToList())
            {
                if (c is Behaviour b)
                {
                    if (b._awoken && b._enabled) b.Disabled();
                }
                else
                {
                    c.OnDisableInternal();
                }
            }
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in transform._children.ToList())
            {
                foreach (GameObject g in child.gameObject.SelfAndDescendants()) yield return g;
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            _components.Add(c);
            if (activeInHierarchy)
            {
                if (c is Behaviour b) Wake(b);
                else c.OnEnableInternal();
            }
            return c;
        }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();

        public Component GetComponent(Type type) => _components.FirstOrDefault(c => !c._destroyed && type.IsInstanceOfType(c));

        public T[] GetComponents<T>() => _components.Where(c => !c._destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return SelfAndDescendants()
                .Where(g => includeInactive || g.activeInHierarchy || g == this)
                .SelectMany(g => g.GetComponents<T>())
                .ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (MonoBehaviour m in _components.OfType<MonoBehaviour>().ToList())
            {
                if (!m._destroyed) received |= StandIn.Messages.Call(m, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
            }
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.TrimStart('/').Split('/');
                foreach (GameObject root in _all.Where(g => g.transform.parent == null && g.activeInHierarchy && g.name == parts[0]).ToList())
                {
                    Transform found = root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (parts.Length == 1) return root;
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            return _all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        /// <summary>
        /// A tag that was never defined gives null here, and an empty array from
        /// FindGameObjectsWithTag, unlike Unity, which throws for an undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => _all.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);

        public static GameObject[] FindGameObjectsWithTag(string tag) => _all.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();

        internal void DestroyNow()
        {
            if (_destroyed) return;
            foreach (GameObject g in SelfAndDescendants().Reverse().ToList())
            {
                bool wasActive = g.activeInHierarchy;
                foreach (Component c in g._components.ToList())
                {
                    DestroyComponentNow(c, wasActive);
                }
                g._destroyed = true;
                _all.Remove(g);
            }
            if (transform._parent != null) transform._parent._children.Remove(transform);
        }

        internal static void DestroyComponentNow(Component c, bool wasActive)
        {
            if (c._destroyed) return;
            if (c is Behaviour b)
            {
                if (wasActive && b._awoken && b._enabled) b.Disabled();
                c.OnDestroyInternal();
                if (b._awoken) StandIn.Messages.Call(b, "OnDestroy");
            }
            else
            {
                if (wasActive) c.OnDisableInternal();
                c.OnDestroyInternal();
            }
            c._destroyed = true;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = new Vector3(1f, 1f, 1f);

        public Transform parent
        {
            get => _parent;
            set => SetParent(value, true);
        }

        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 position = this.position;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            _parent?._children.Remove(this);
            _parent = newParent;
            _parent?._children.Add(this);
            // Only world position and scale are kept; the local rotation is left unchanged, so the
            // world rotation shifts under a rotated parent. Unity keeps the world rotation as well
            // when worldPositionStays is true.
            if (worldPositionStays)
            {
                this.position = position;
                Vector3 parentScale = _parent == null ? new Vector3(1f, 1f, 1f) : _parent.lossyScale;
                _localScale = new Vector3(Div(scale.x, parentScale.x), Div(scale.y, parentScale.y), Div(scale.z, parentScale.z));
            }
            if (newParent != null) gameObject._dontDestroyOnLoad = false;
            bool isActive = gameObject.activeInHierarchy;
            if (!wasActive && isActive) gameObject.ActivateTree();
        }

        private static float Div(float a, float b) => b == 0f ? a : a / b;

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current._children.FirstOrDefault(c => c.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public Vector3 localPosition
        {
            get => _localPosition;
            set => _localPosition = value;
        }

        public Vector3 localScale
        {
            get => _localScale;
            set => _localScale = value;
        }

        public Quaternion localRotation
        {
            get => _localRotation;
            set => _localRotation = value;
        }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = _localScale;
                if (_parent == null) return s;
                Vector3 p = _parent.lossyScale;
                return new Vector3(s.x * p.x, s.y * p.y, s.z * p.z);
            }
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Vector3 TransformPoint(Vector3 local)
        {
            Vector3 scaled = new Vector3(local.x * _localScale.x, local.y * _localScale.y, local.z * _localScale.z);
            Vector3 world = _localRotation * scaled + _localPosition;
            return _parent == null ? world : _parent.TransformPoint(world);
        }

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 local = _parent == null ? world : _parent.InverseTransformPoint(world);
            Vector3 unrotated = Quaternion.Inverse(_localRotation) * (local - _localPosition);
            return new Vector3(Div(unrotated.x, _localScale.x), Div(unrotated.y, _localScale.y), Div(unrotated.z, _localScale.z));
        }

        public Vector3 right
        {
            get => rotation * new Vector3(1f, 0f, 0f);
            set => rotation = Quaternion.FromToRotation(new Vector3(1f, 0f, 0f), value);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }
    }

    public static class Time
    {
        internal static bool _inFixedStep;

        public static float time { get; internal set; }

        public static float timeScale { get; set; } = 1f;

        public static float unscaledDeltaTime { get; internal set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static int frameCount { get; internal set; }

        internal static float _deltaTime;

        public static float deltaTime => _inFixedStep ? fixedDeltaTime : _deltaTime;
    }
}

namespace StandIn
{
    using UnityEngine;
    using UnityEngine.SceneManagement;

    /// <summary>
    /// The host's frame loop: one Step is one frame of 1/60 s. Scene builders are registered by name.
    /// </summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        private static float _fixedAccumulator;
        internal static readonly List<Object> PendingDestroys = new List<Object>();
        internal static string PendingScene;

        public static bool QuitRequested { get; set; }

        /// <summary>Exceptions thrown by game callbacks; each is logged and the loop goes on.</summary>
        public static List<Exception> Exceptions { get; } = new List<Exception>();

        public static void RegisterScene(string name, Action builder) => _scenes[name] = builder;

        internal static bool HasScene(string name) => _scenes.ContainsKey(name);

        internal static bool Building { get; private set; }

        /// <summary>
        /// Runs a builder the way the engine loads a scene: the objects it makes wake (Awake, OnEnable) only
        /// when it has finished, so the serialized fields it sets are in place first.
        /// </summary>
        public static void Build(Action builder)
        {
            bool outer = Building;
            Building = true;
            try
            {
                builder();
            }
            finally
            {
                Building = outer;
            }
            if (outer) return;
            List<GameObject> built = GameObject.All.Where(g => g._suspendLifecycle).ToList();
            foreach (GameObject go in built) go._suspendLifecycle = false;
            foreach (GameObject go in built.Where(g => g.transform.parent == null || !built.Contains(g.transform.parent.gameObject)))
            {
                go.ActivateTree();
            }
        }

        /// <summary>Destroys every object and resets time and the registered scenes: a fresh engine for a test.</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.All.Where(g => g.transform.parent == null).ToList()) go.DestroyNow();
            _scenes.Clear();
            PendingDestroys.Clear();
            PendingScene = null;
            SceneManager.Reset();
            Exceptions.Clear();
            QuitRequested = false;
            _fixedAccumulator = 0f;
            Time.time = 0f;
            Time._deltaTime = Time.unscaledDeltaTime = 0f;
            Time.timeScale = 1f;
            Time.frameCount = 0;
            HostInput.Reset();
            FMODUnity.RuntimeManager.Reset();
            ResetHooks?.Invoke();
        }

        /// <summary>Other stand-ins clear their static state here on Reset.</summary>
        public static event Action ResetHooks;

        /// <summary>Runs the host's frames.</summary>
        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        public static void Step()
        {
            Time.frameCount++;
            // Every frame counts as exactly FrameTime, however much real time passes, unlike
            // Unity, which measures each frame's actual duration.
            Time.unscaledDeltaTime = FrameTime;
            Time._deltaTime = FrameTime * Time.timeScale;
            Time.time += Time._deltaTime;
            HostInput.BeginFrame();

            if (PendingScene != null) LoadPendingScene();
            RunStarts();

            _fixedAccumulator += Time._deltaTime;
            while (_fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time._inFixedStep = true;
                try
                {
                    Broadcast("FixedUpdate");
                    Guard(() => Physics2D.Simulate(Time.fixedDeltaTime));
                }
                finally
                {
                    Time._inFixedStep = false;
                }
            }
            Guard(Physics2D.DispatchTriggers);

            RunStarts();
            Broadcast("Update");
            Guard(() => Animator.UpdateAll(Time.deltaTime));
            Broadcast("LateUpdate");
            RunDestroys();
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            Exceptions.Add(e);
            Debug.LogError(e.ToString());
        }

        private static List<MonoBehaviour> LiveBehaviours()
        {
            return GameObject.All.ToList()
                .Where(g => g.activeInHierarchy)
                .SelectMany(g => g._components.OfType<MonoBehaviour>())
                .ToList();
        }

        private static void RunStarts()
        {
            List<MonoBehaviour> waiting;
            while ((waiting = LiveBehaviours().Where(m => !m._started && m._awoken && m.isActiveAndEnabled && !m._destroyed).ToList()).Count > 0)
            {
                foreach (MonoBehaviour m in waiting)
                {
                    if (m._started || !m.isActiveAndEnabled || m._destroyed) continue;
                    m._started = true;
                    Messages.Call(m, "Start");
                }
            }
        }

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour m in LiveBehaviours())
            {
                if (m._started && m.isActiveAndEnabled && !m._destroyed) Messages.Call(m, message);
            }
        }

        private static void RunDestroys()
        {
            foreach (Object obj in PendingDestroys.Where(o => o._destroyAt <= Time.time + 1e-5f).ToList())
            {
                PendingDestroys.Remove(obj);
                if (obj._destroyed) continue;
                if (obj is GameObject go) go.DestroyNow();
                else if (obj is Component c)
                {
                    GameObject.DestroyComponentNow(c, c.gameObject.activeInHierarchy);
                    c.gameObject._components.Remove(c);
                }
                else obj._destroyed = true;
            }
        }

        private static void LoadPendingScene()
        {
            string name = PendingScene;
            PendingScene = null;
            foreach (GameObject go in GameObject.All.Where(g => g.transform.parent == null && !g._dontDestroyOnLoad && !g.isTemplate).ToList())
            {
                go.DestroyNow();
            }
            SceneManager.SetActive(name);
            Build(_scenes[name]);
            Guard(SceneManager.RaiseLoaded);
            // What the load destroyed (a duplicate removing itself in Awake) is gone before Start and the frame.
            RunDestroys();
        }
    }

    /// <summary>Calls a message method (public or private, with or without its one argument) by name.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo[]> _cache = new Dictionary<(Type, string), MethodInfo[]>();

        public static bool Call(Component target, string method, object arg = null)
        {
            Type type = target.GetType();
            if (!_cache.TryGetValue((type, method), out MethodInfo[] found))
            {
                var list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == method && m.GetParameters().Length <= 1 && !m.IsGenericMethod));
                }
                found = list.ToArray();
                _cache[(type, method)] = found;
            }
            if (found.Length == 0) return false;
            MethodInfo chosen = found.FirstOrDefault(m => m.GetParameters().Length == 1 && (arg == null
                    ? !m.GetParameters()[0].ParameterType.IsValueType
                    : m.GetParameters()[0].ParameterType.IsInstanceOfType(arg)))
                ?? found.FirstOrDefault(m => m.GetParameters().Length == 0)
                ?? found[0];
            object[] args = chosen.GetParameters().Length == 0 ? null : new[] { Convert(arg, chosen.GetParameters()[0].ParameterType) };
            try
            {
                chosen.Invoke(target, args);
            }
            catch (Exception e)
            {
                Engine.Report(e);
            }
            return true;
        }

        private static object Convert(object arg, Type type)
        {
            if (arg == null || type.IsInstanceOfType(arg)) return arg ?? (type.IsValueType ? Activator.CreateInstance(type) : null);
            if (type.IsEnum) return arg is string s ? Enum.Parse(type, s) : Enum.ToObject(type, arg);
            return System.Convert.ChangeType(arg, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
