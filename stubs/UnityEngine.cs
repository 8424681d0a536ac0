// A plain stand-in for the Unity engine (not the real engine), so the game's scripts run on a console host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    // ---------------------------------------------------------------- host hooks

    /// <summary>The Unity player's part, driven by the host program and the tests.</summary>
    public static class Player
    {
        public static string ProjectRoot { get; set; } = Directory.GetCurrentDirectory();
        public static Action<string> SceneBuilder { get; set; }
        public static HashSet<Type> PlaceholderComponents { get; set; } = new HashSet<Type>();
        public static bool QuitRequested { get; set; }
        public static int FrameCount { get { return Engine.frame; } }

        /// <summary>The live scene root objects (DontDestroyOnLoad ones included), in creation order.</summary>
        public static IEnumerable<GameObject> Roots
        {
            get
            {
                var roots = new List<GameObject>();
                foreach (var go in Engine.objects)
                    if (!go.destroyed && go._transform._parent is null && !go.template) roots.Add(go);
                return roots;
            }
        }

        public static void Later(Action action) { Engine.later.Add(action); }

        public static void Step() { Engine.Step(); }

        public static void Focus(bool hasFocus)
        {
            foreach (var go in Engine.objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.components.ToArray())
                {
                    if (c is Behaviour b && !b.enabled) continue;
                    Engine.Call(c, "OnApplicationFocus", hasFocus);
                }
            }
        }

        /// <summary>An engine restart: forgets every object without callbacks, and all engine state.</summary>
        public static void Reset()
        {
            foreach (var go in Engine.objects)
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            Engine.objects.Clear();
            Engine.routines.Clear();
            Engine.later.Clear();
            Engine.destroyQueue.Clear();
            Engine.sceneLoads.Clear();
            Engine.frame = 0;
            Engine.time = 0;
            Time.timeScale = 1f;
            Input.Clear();
            Resources.cache.Clear();
            Social.Active = null;
            PlayerPrefs.loadedFrom = null;
            QuitRequested = false;
        }
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static List<Action> later = new List<Action>();
        internal static List<Object> destroyQueue = new List<Object>();
        internal static readonly List<KeyValuePair<string, AsyncOperation>> sceneLoads = new List<KeyValuePair<string, AsyncOperation>>();
        internal static int frame;
        internal static double time;
        static bool inEndOfFrame;
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        internal static void Step()
        {
            frame++;
            // Each frame advances the clock by the fixed Time.deltaTime. At timeScale 1, a
            // WaitForSeconds(1) therefore resumes after 60 steps; Unity advances by the real frame
            // duration.
            time += Time.deltaTime;
            Input.BeginFrame();

            var actions = later;
            later = new List<Action>();
            foreach (var a in actions)
            {
                try { a(); }
                catch (Exception e) { LogException(e); }
            }

            foreach (var c in Live())
            {
                if (c.started || c.createdFrame >= frame || !Runs(c)) continue;
                c.started = true;
                if (Call(c, "Start") is IEnumerator e) ((MonoBehaviour)c).StartCoroutine(e);
            }
            RunMessage("Update");
            // FixedUpdate runs exactly once per frame here, after Update. Unity runs it before
            // Update, zero or more times per frame, on its own fixed timestep.
            RunMessage("FixedUpdate");

            foreach (var co in routines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.Stop(); continue; }
                if (Ready(co)) Resume(co);
            }

            RunMessage("LateUpdate");

            inEndOfFrame = true;
            foreach (var co in routines.ToArray())
                if (!co.done && co.wait is WaitForEndOfFrame && co.endOfFrame <= frame) Resume(co);
            inEndOfFrame = false;

            ProcessDestroys();
            while (sceneLoads.Count > 0)
            {
                var load = sceneLoads[0];
                sceneLoads.RemoveAt(0);
                foreach (var go in objects.ToArray())
                    if (!go.destroyed && go._transform._parent is null && !go.keep && !go.template) DestroyNow(go);
                if (Player.SceneBuilder != null)
                {
                    // As when Unity loads a scene, every object exists before the first Awake.
                    loading = new List<Component>();
                    Player.SceneBuilder(load.Key);
                    var built = loading;
                    loading = null;
                    foreach (var c in built)
                        if (!c.destroyed && c._go.activeInHierarchy) AwakeAndEnable(c);
                }
                load.Value.done = true;
                ProcessDestroys();
            }
            routines.RemoveAll(co => co.done);
            Input.EndFrame();
        }

        static List<Component> Live()
        {
            var list = new List<Component>();
            foreach (var go in objects)
                if (!go.destroyed && go.activeInHierarchy) list.AddRange(go.components);
            return list;
        }

        static bool Runs(Component c)
        {
            return c is MonoBehaviour b && !b.destroyed && b._enabled && b.awoken && b._go.activeInHierarchy;
        }

        static void RunMessage(string name)
        {
            foreach (var c in Live())
                if (c.started && Runs(c)) Call(c, name);
        }

        static bool Ready(Coroutine co)
        {
            if (co.waitFrame >= frame) return false;
            object w = co.wait;
            if (w is WaitForSeconds) return time >= co.until - 1e-6;
            if (w is WaitForEndOfFrame) return false;
            if (w is WWW www) return www.isDone;
            if (w is AsyncOperation op) return op.isDone;
            if (w is Coroutine inner) return inner.done;
            return true;
        }

        /// <summary>Runs a coroutine until its next yield (into nested enumerators at once).</summary>
        internal static void Resume(Coroutine co)
        {
            while (!co.done)
            {
                var e = co.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { LogException(ex); co.Stop(); return; }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.Stop(); return; }
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = y;
                co.waitFrame = frame;
                if (y is WaitForSeconds ws) co.until = time + ws.seconds;
                if (y is WaitForEndOfFrame) co.endOfFrame = inEndOfFrame ? frame + 1 : frame;
                return;
            }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            Dictionary<string, MethodInfo> byName;
            if (!methods.TryGetValue(type, out byName)) methods[type] = byName = new Dictionary<string, MethodInfo>();
            MethodInfo found;
            if (byName.TryGetValue(name, out found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) { found = m; break; }
            byName[name] = found;
            return found;
        }

        /// <summary>Sends a Unity message found by reflection; an exception is logged, as Unity does.</summary>
        internal static object Call(Component c, string name, object arg = null)
        {
            var m = FindMethod(c.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(c, m.GetParameters().Length == 0 ? null : new object[] { arg }); }
            catch (TargetInvocationException e) { LogException(e.InnerException); return null; }
        }

        internal static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }

        // ---- lifecycle

        internal static List<Component> loading;

        internal static void AwakeAndEnable(Component c)
        {
            if (loading != null) { if (!loading.Contains(c)) loading.Add(c); return; }
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
            }
            if (c is Behaviour b && !b.destroyed && b._enabled && !b.enabledCalled && b._go.activeInHierarchy)
            {
                b.enabledCalled = true;
                Call(c, "OnEnable");
            }
        }

        /// <summary>The subtree under go has just become active in the hierarchy.</summary>
        internal static void Activate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c.destroyed || !go.activeInHierarchy) continue;
                AwakeAndEnable(c);
            }
            foreach (var child in go._transform.children.ToArray())
                if (child._go._activeSelf && go.activeInHierarchy) Activate(child._go);
        }

        /// <summary>The subtree under go has just stopped being active in the hierarchy.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c is Behaviour b && b.enabledCalled)
                {
                    b.enabledCalled = false;
                    Call(c, "OnDisable");
                }
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            foreach (var child in go._transform.children.ToArray())
                if (child._go._activeSelf) Deactivate(child._go);
        }

        internal static void ProcessDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                var list = destroyQueue;
                destroyQueue = new List<Object>();
                foreach (var o in list) DestroyNow(o);
            }
            objects.RemoveAll(go => go.destroyed);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                if (go._transform._parent is object) go._transform._parent.children.Remove(go._transform);
                go._transform._parent = null;
                DestroyTree(go);
            }
            else if (o is Component c && !(c is Transform))
            {
                if (c is Behaviour b && b.enabledCalled) { b.enabledCalled = false; Call(c, "OnDisable"); }
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                if (c.awoken) Call(c, "OnDestroy");
                c.destroyed = true;
                c._go.components.Remove(c);
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                if (c.awoken) Call(c, "OnDestroy");
                c.destroyed = true;
            }
            go.destroyed = true;
            foreach (var child in go._transform.children.ToArray()) DestroyTree(child._go);
        }

        // ---- lookups

        internal static bool InScene(GameObject go)
        {
            Transform t = go._transform;
            while (t._parent is object) t = t._parent;
            return !t._go.template && !go.destroyed;
        }

        internal static GameObject Placeholder(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.isPlaceholder = true;
            if (parent is object) go._transform.SetParent(parent, false);
            return go;
        }

        internal static Transform Child(Transform t, string name)
        {
            foreach (var c in t.children)
                if (c._go.name == name) return c;
            return null;
        }

        /// <summary>Follows a path of child names, active or not; null where a part is missing.</summary>
        internal static Transform Follow(Transform t, string[] parts, int from)
        {
            for (int i = from; i < parts.Length && t is object; i++) t = Child(t, parts[i]);
            return t;
        }

        /// <summary>Follows a path of child names, creating missing parts as placeholders.</summary>
        internal static Transform FollowOrCreate(Transform t, string[] parts, int from)
        {
            for (int i = from; i < parts.Length; i++)
                t = Child(t, parts[i]) ?? Placeholder(parts[i], t)._transform;
            return t;
        }

        internal static GameObject Find(string path)
        {
            bool rooted = path.StartsWith("/");
            var parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            string first = parts[0];

            var candidates = new List<GameObject>();
            foreach (var go in objects)
                if (go.name == first && go._transform._parent is null && InScene(go)) candidates.Add(go);
            if (!rooted)
                foreach (var go in objects)
                    if (go.name == first && go._transform._parent is object && InScene(go)) candidates.Add(go);

            // A first name that matches no scene object makes a placeholder root, with placeholder
            // children for the rest of the path, where Unity returns null. Matches that are all
            // inactive still give null.
            if (candidates.Count == 0) return FollowOrCreate(Placeholder(first, null)._transform, parts, 1)._go;
            var active = candidates.FindAll(go => go.activeInHierarchy);
            if (active.Count == 0) return null;
            if (parts.Length == 1) return active[0];
            foreach (var go in active)
            {
                var t = Follow(go._transform, parts, 1);
                if (t is object) return t._go;
            }
            return FollowOrCreate(active[0]._transform, parts, 1)._go;
        }

        // ---- Instantiate

        internal static Object Clone(Object original, Transform parent)
        {
            GameObject source = original is Component oc ? oc._go : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            var newComps = new List<Component>();
            var root = CloneTree(source, map, newComps);
            root.name = source.name + "(Clone)";
            if (source.template) root._activeSelf = true; // a prefab template stands for an active prefab asset
            foreach (var c in newComps) RemapFields(c, map);
            if (parent is object) root._transform.SetParentQuiet(parent);
            else root._transform.localPosition = source._transform.position;
            if (root.activeInHierarchy) Activate(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<Component> newComps)
        {
            var go = new GameObject(src.name);
            go.isPlaceholder = src.isPlaceholder;
            go._activeSelf = src._activeSelf;
            map[src] = go;
            map[src._transform] = go._transform;
            var st = src._transform;
            var t = go._transform;
            t.localPosition = st.localPosition;
            t.localScale = st.localScale;
            t.localRotation = st.localRotation;
            ((RectTransform)t).sizeDelta = ((RectTransform)st).sizeDelta;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                // A clone copies every field of the source component, private runtime state
                // included, and RemapFields then redirects references. Unity's Instantiate copies
                // serialized fields only, so the clone's non-serialized fields keep their
                // initializer values.
                var copy = (Component)c.Copy();
                copy._go = go;
                copy.awoken = copy.started = false;
                copy.createdFrame = frame;
                if (copy is Behaviour b) b.enabledCalled = false;
                if (copy is MonoBehaviour mb) mb.running = new List<Coroutine>();
                go.components.Add(copy);
                map[c] = copy;
                newComps.Add(copy);
            }
            foreach (var child in st.children)
            {
                var cc = CloneTree(child._go, map, newComps);
                cc._transform._parent = t;
                t.children.Add(cc._transform);
            }
            return go;
        }

        static void RemapFields(Component c, Dictionary<Object, Object> map)
        {
            for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType.IsValueType || f.Name == "running") continue;
                    var v = f.GetValue(c);
                    if (v == null) continue;
                    var nv = Remap(v, map);
                    if (!ReferenceEquals(nv, v)) f.SetValue(c, nv);
                }
        }

        /// <summary>References into the copied hierarchy go to the copies; events start empty;
        /// arrays, lists and dictionaries are copied so the copy does not share them.</summary>
        static object Remap(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) { Object m; return map.TryGetValue(o, out m) ? m : v; }
            if (v is UnityEventBase) return Activator.CreateInstance(v.GetType());
            if (v is Array a)
            {
                var copy = (Array)a.Clone();
                if (!a.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < copy.Length; i++)
                        if (copy.GetValue(i) != null) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            var type = v.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) copy.Add(item == null ? null : Remap(item, map));
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                return type.GetConstructor(new[] { typeof(IDictionary<,>).MakeGenericType(type.GetGenericArguments()) }).Invoke(new[] { v });
            return v;
        }
    }

    // ---------------------------------------------------------------- objects

    public class Object
    {
        internal bool destroyed;
        string _name = "";

        public virtual string name { get { return _name; } set { _name = value; } }

        internal object Copy() { return MemberwiseClone(); }

        static bool Dead(Object o) { return o is null || o.destroyed; }

        /// <summary>As in Unity: a destroyed object equals null; two objects are equal only if the same.</summary>
        public static bool operator ==(Object a, Object b)
        {
            if (a is null) return Dead(b);
            if (b is null) return Dead(a);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !Dead(o); }

        public override bool Equals(object other) { return other is Object ? ReferenceEquals(this, other) : other == null && destroyed; }

        public override int GetHashCode() { return base.GetHashCode(); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static Object Instantiate(Object original) { return Engine.Clone(original, null); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Engine.Clone(original, parent); }

        /// <summary>Destroyed at the end of the frame, with OnDisable and OnDestroy.</summary>
        public static void Destroy(Object obj)
        {
            if (!Dead(obj)) Engine.destroyQueue.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target is Component c ? c._go : target as GameObject;
            if (go is null) return;
            Transform t = go._transform;
            while (t._parent is object) t = t._parent;
            // This marks the root of the hierarchy, so a call on a child keeps the child's whole
            // tree. Unity's DontDestroyOnLoad works only for root objects.
            t._go.keep = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly RectTransform _transform;
        internal bool _activeSelf = true;
        internal bool keep;      // DontDestroyOnLoad
        internal bool template;  // a Resources prefab template: not part of the scene

        /// <summary>Made up by the stand-in (or the host) for scene or prefab content that is not written.</summary>
        public bool isPlaceholder;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            // Every GameObject here gets a RectTransform, so a cast to RectTransform succeeds on
            // any object. In Unity only UI objects have one; the others have a plain Transform.
            _transform = new RectTransform();
            _transform._go = this;
            _transform.createdFrame = Engine.frame;
            components.Add(_transform);
            Engine.objects.Add(this);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get { return _activeSelf && (_transform._parent is null || _transform._parent._go.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            bool now = activeInHierarchy;
            if (was == now) return;
            if (now) Engine.Activate(this);
            else Engine.Deactivate(this);
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T found) return found;
            var type = typeof(T);
            // On a placeholder object, asking for an absent component of an engine type or of a
            // host-listed type adds that component and returns it. Unity's GetComponent returns
            // null when the component is absent.
            if (isPlaceholder && !type.IsAbstract && !type.IsInterface && typeof(Component).IsAssignableFrom(type)
                && (type.Assembly == typeof(GameObject).Assembly || Player.PlaceholderComponents.Contains(type)))
                return (T)(object)AddComponent(type);
            return default(T);
        }

        /// <summary>(For the iTween stand-in.)</summary>
        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (var c in components)
                if (c is T t) found.Add(t);
            return found.ToArray();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return _transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c._go = this;
            c.createdFrame = Engine.frame;
            components.Add(c);
            if (activeInHierarchy) Engine.AwakeAndEnable(c);
            return c;
        }

        /// <summary>An active scene object by name, or a path from an active object; a name that does not
        /// exist at all becomes a placeholder.</summary>
        public static GameObject Find(string name) { return Engine.Find(name); }
    }

    public class Component : Object
    {
        internal GameObject _go;
        internal bool awoken, started;
        internal int createdFrame;

        public GameObject gameObject { get { return _go; } }
        public Transform transform { get { return _go._transform; } }
        public override string name { get { return _go.name; } set { _go.name = value; } }
        public T GetComponent<T>() { return _go.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        internal bool enabledCalled;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (!awoken || destroyed || !_go.activeInHierarchy) return;
                if (value && !enabledCalled) { enabledCalled = true; Engine.Call(this, "OnEnable"); }
                else if (!value && enabledCalled) { enabledCalled = false; Engine.Call(this, "OnDisable"); }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> running = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) { return Start(routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.FindMethod(GetType(), methodName);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return Start(routine, methodName);
        }

        Coroutine Start(IEnumerator routine, string methodName)
        {
            if (!_go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = this, methodName = methodName };
            co.stack.Push(routine);
            running.Add(co);
            Engine.routines.Add(co);
            Engine.Resume(co);
            return co;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var co in running.ToArray())
                if (co.methodName == methodName) co.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (var co in running.ToArray()) co.Stop();
        }
    }

    public class Transform : Component
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        /// <summary>World position: the local positions summed up the parent chain.</summary>
        public Vector3 position
        {
            // Only positions are summed here; Unity also applies the parent's rotation and scale.
            // A child at local (1,0,0) under a parent scaled by 2 sits at parent + (1,0,0) here
            // but at parent + (2,0,0) in Unity.
            get { return _parent is null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent is null ? value : value - _parent.position; }
        }

        public Transform parent { get { return _parent; } set { SetParent(value, true); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        /// <summary>Follows child names ("a/b"), active or not; missing parts become placeholders.</summary>
        public Transform Find(string name)
        {
            // A missing part of the path becomes a placeholder child, so a result always comes
            // back. Unity's Transform.Find returns null when any part is absent.
            return Engine.FollowOrCreate(this, name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries), 0);
        }

        public Transform FindChild(string name) { return Find(name); }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            bool was = _go.activeInHierarchy;
            var world = position;
            SetParentQuiet(parent);
            if (worldPositionStays) position = world;
            bool now = _go.activeInHierarchy;
            if (was && !now) Engine.Deactivate(_go);
            else if (!was && now) Engine.Activate(_go);
        }

        internal void SetParentQuiet(Transform parent)
        {
            if (_parent is object) _parent.children.Remove(this);
            _parent = parent;
            if (parent is object) parent.children.Add(this);
        }

        public void SetAsLastSibling()
        {
            if (_parent is null) return;
            _parent.children.Remove(this);
            _parent.children.Add(this);
        }

        /// <summary>
        /// Like position, these only add or subtract the world position, where Unity also applies
        /// rotation and scale.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 point) { return point - position; }
        public Vector3 TransformPoint(Vector3 point) { return position + point; }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }

        public Rect rect { get { return new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y); } }
    }

    // ---------------------------------------------------------------- coroutines and yields

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object wait;
        internal int waitFrame, endOfFrame;
        internal double until;

        internal void Stop()
        {
            done = true;
            owner.running.Remove(this);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public bool isDone { get { return done; } }
        /// <summary>
        /// Progress jumps from 0 to 1 when the load completes at the end of the frame, where Unity
        /// reports intermediate values.
        /// </summary>
        public float progress { get { return done ? 1f : 0f; } }
    }

    // ---------------------------------------------------------------- time, input, platform

    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// The value is fixed at timeScale/60, which is about 0.0167 s at timeScale 1 and 0 at
        /// timeScale 0. In Unity it is the measured frame time scaled by timeScale.
        /// </summary>
        public static float deltaTime { get { return timeScale / 60f; } }
        /// <summary>
        /// Unity smooths this over recent frames; here it is simply deltaTime.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
    }

    public enum KeyCode { None = 0, Escape = 27, A = 97, T = 116 }

    public static class Input
    {
        static HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
        static HashSet<KeyCode> pressNext = new HashSet<KeyCode>(), releaseNext = new HashSet<KeyCode>();
        static HashSet<int> mouseDown = new HashSet<int>(), mouseUp = new HashSet<int>();
        static HashSet<int> mouseDownNext = new HashSet<int>(), mouseUpNext = new HashSet<int>();

        public static Vector3 mousePosition { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return mouseDown.Contains(button); }
        public static bool GetMouseButtonUp(int button) { return mouseUp.Contains(button); }

        /// <summary>Host: the key is down during the coming frame and up during the frame after.</summary>
        public static void PressKey(KeyCode key) { pressNext.Add(key); }

        /// <summary>Host: the button goes down (or up) during the coming frame.</summary>
        public static void PressMouseButton(int button, bool down) { (down ? mouseDownNext : mouseUpNext).Add(button); }

        internal static void BeginFrame()
        {
            keysDown = pressNext;
            keysUp = releaseNext;
            pressNext = new HashSet<KeyCode>();
            releaseNext = new HashSet<KeyCode>(keysDown);
            mouseDown = mouseDownNext;
            mouseUp = mouseUpNext;
            mouseDownNext = new HashSet<int>();
            mouseUpNext = new HashSet<int>();
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
            keysUp.Clear();
            mouseDown.Clear();
            mouseUp.Clear();
        }

        internal static void Clear()
        {
            EndFrame();
            pressNext.Clear();
            releaseNext.Clear();
            mouseDownNext.Clear();
            mouseUpNext.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

    public enum SystemLanguage { ChineseSimplified = 40, ChineseTraditional = 41, English = 10, Japanese = 22, Korean = 23 }

    public static class Application
    {
        static string _persistentDataPath;

        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// The value is always Android here, where Unity reports the platform the player runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static string bundleIdentifier { get; set; } = "com.example.balloon";
        public static string version { get; set; } = "1.0";

        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                // Only Korean, Japanese and the two Chinese scripts are told apart. Any other host
                // language reads as English, where Unity gives that language its own value.
                switch (culture.TwoLetterISOLanguageName)
                {
                    case "ko": return SystemLanguage.Korean;
                    case "ja": return SystemLanguage.Japanese;
                    case "zh":
                        string n = culture.Name;
                        return n.Contains("Hant") || n.EndsWith("TW") || n.EndsWith("HK") || n.EndsWith("MO")
                            ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                    default: return SystemLanguage.English;
                }
            }
        }

        public static string streamingAssetsPath { get { return Path.Combine(Player.ProjectRoot, "Assets", "StreamingAssets"); } }

        /// <summary>The save folder (created when asked for); defaults to &lt;ProjectRoot&gt;/Saves.</summary>
        public static string persistentDataPath
        {
            get
            {
                // Unity's path is read-only and fixed by the platform; here the host can set it,
                // and the folder is created on each read.
                string path = _persistentDataPath ?? Path.Combine(Player.ProjectRoot, "Saves");
                Directory.CreateDirectory(path);
                return path;
            }
            set { _persistentDataPath = value; }
        }

        /// <summary>
        /// The address is printed instead of being opened as Unity does.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

        public static void Quit()
        {
            // Quit only prints and raises Player.QuitRequested, where Unity's Quit ends the
            // player.
            Console.WriteLine("Application.Quit");
            Player.QuitRequested = true;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1080×1920 portrait, where Unity reports the real display size.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return "device-" + Environment.MachineName; } }
    }

    public static class Debug
    {
        /// <summary>The host runs as a development build, where the menu's editor key works.</summary>
        public static bool isDebugBuild { get { return true; } }
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
    }

    /// <summary>Kept as JSON in Application.persistentDataPath/PlayerPrefs.json, written on each change.</summary>
    public static class PlayerPrefs
    {
        internal static string loadedFrom;
        static Dictionary<string, JsonElement> values = new Dictionary<string, JsonElement>();

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                string path = FilePath;
                if (loadedFrom != path)
                {
                    loadedFrom = path;
                    values = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        /// <summary>
        /// Each change rewrites the whole file at once. Unity keeps changes in memory until
        /// PlayerPrefs.Save or a normal quit.
        /// </summary>
        static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            JsonElement v;
            return Values.TryGetValue(key, out v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            JsonElement v;
            return Values.TryGetValue(key, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }

        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
    }

    // ---------------------------------------------------------------- assets

    public class TextAsset : Object
    {
        public string text { get; internal set; } = "";
    }

    public class Sprite : Object { }
    public class Font : Object { }
    public class AudioClip : Object { }

    public sealed class AnimationClip : Object
    {
        public float length { get { return 0f; } }
    }

    public class AnimationCurve { }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static T GetBuiltinResource<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        /// <summary>A file under Assets/Resources gives a TextAsset; otherwise a blank of the asked type
        /// (a prefab is an inactive template outside the scene), cached per path.</summary>
        static Object Load(string path, Type type)
        {
            if (type == typeof(Object) || type == typeof(TextAsset))
            {
                string dir = Path.Combine(Player.ProjectRoot, "Assets", "Resources", Path.GetDirectoryName(path) ?? "");
                string file = Path.GetFileName(path);
                if (Directory.Exists(dir))
                    foreach (var f in Directory.GetFiles(dir))
                        if (Path.GetFileNameWithoutExtension(f) == file && Path.GetExtension(f) != ".meta")
                            return new TextAsset { name = file, text = File.ReadAllText(f) };
                if (type == typeof(TextAsset)) return null;
            }
            // A missing asset gives a blank object of the asked type, the same cached instance
            // each time for that path and type. Unity's Resources.Load returns null when nothing
            // is at the path.
            if (type == typeof(Object)) type = typeof(GameObject);
            string key = type.FullName + ":" + path;
            Object blank;
            if (cache.TryGetValue(key, out blank)) return blank;
            string last = path.Substring(path.LastIndexOf('/') + 1);
            if (type == typeof(GameObject))
            {
                var go = new GameObject(last);
                go.isPlaceholder = true;
                go._activeSelf = false;
                go.template = true;
                blank = go;
            }
            else
            {
                blank = (Object)Activator.CreateInstance(type, true);
                blank.name = last;
            }
            cache[key] = blank;
            return blank;
        }
    }

    // ---------------------------------------------------------------- components

    public sealed class AnimationState
    {
        public string name;
        public float speed = 1f;
        public AnimationClip clip;
    }

    /// <summary>Legacy Animation: records what was asked; blank clips last 0 s.</summary>
    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        public AnimationClip clip { get; set; }
        internal string playing;

        public AnimationState this[string name]
        {
            get
            {
                AnimationState s;
                if (!states.TryGetValue(name, out s))
                    states[name] = s = new AnimationState { name = name, clip = GetClip(name) };
                return s;
            }
        }

        /// <summary>
        /// Any name gives a fresh clip of length 0 here, where Unity returns null for a clip the
        /// component does not have.
        /// </summary>
        public AnimationClip GetClip(string name) { return new AnimationClip { name = name }; }
        /// <summary>
        /// Both Play overloads always return true, even when there is no clip or no clip of that
        /// name; Unity returns false then.
        /// </summary>
        public bool Play() { playing = clip is null ? null : clip.name; return true; }
        public bool Play(string animation) { playing = animation; return true; }
        public void Stop() { playing = null; }
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// IsAlive always returns false here, where Unity reports whether the system still has live
        /// particles or is emitting.
        /// </summary>
        public bool IsAlive() { return false; }
    }

    public class Canvas : Behaviour { }

    public class Camera : Behaviour
    {
        /// <summary>The Camera on the "Main Camera" object.</summary>
        public static Camera main
        {
            get
            {
                // The object is found by the name "Main Camera" (a placeholder if none exists),
                // and a Camera is added if it lacks one; an existing but inactive object gives
                // null. Unity returns the first enabled camera tagged MainCamera.
                var go = GameObject.Find("Main Camera");
                if (go is null) return null;
                return go.GetComponent<Camera>() ?? go.AddComponent<Camera>();
            }
        }

        /// <summary>
        /// The point comes back unchanged, where Unity projects it through the camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            // The point is divided by the fixed screen size, so (540, 960, z) gives (0.5, 0.5, z),
            // where Unity projects it through the camera.
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }
    }

    /// <summary>A plain sound channel that records its state.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop, mute;
        bool playing;
        public bool isPlaying { get { return playing; } }
        /// <summary>
        /// Play only sets a flag and nothing is heard. isPlaying stays true until Stop or Pause,
        /// even without a clip, and PlayOneShot leaves it unchanged. In Unity, isPlaying goes false
        /// when a non-looping clip ends.
        /// </summary>
        public void Play() { playing = true; }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { playing = false; }
        public void Pause() { playing = false; }
        public void UnPause() { playing = clip is object; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    // ---------------------------------------------------------------- value types

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static bool operator ==(Vector2 a, Vector2 b) { return (a - b).sqrMagnitude < 1e-10f; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }

        public float sqrMagnitude { get { return x * x + y * y; } }
        public override bool Equals(object other) { return other is Vector2 v && x == v.x && y == v.y; }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y); }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) { this.x = x; this.y = y; z = 0f; }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 1e-10f; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        public float sqrMagnitude { get { return x * x + y * y + z * z; } }
        public override bool Equals(object other) { return other is Vector3 v && x == v.x && y == v.y && z == v.z; }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z); }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        public static Quaternion Euler(float x, float y, float z)
        {
            double rx = x * Math.PI / 360.0, ry = y * Math.PI / 360.0, rz = z * Math.PI / 360.0;
            double cx = Math.Cos(rx), sx = Math.Sin(rx), cy = Math.Cos(ry), sy = Math.Sin(ry), cz = Math.Cos(rz), sz = Math.Sin(rz);
            return new Quaternion(
                (float)(sx * cy * cz + cx * sy * sz),
                (float)(cx * sy * cz - sx * cy * sz),
                (float)(cx * cy * sz - sx * sy * cz),
                (float)(cx * cy * cz + sx * sy * sz));
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
        public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
        public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
        public static Color yellow { get { return new Color(1f, 0.92156863f, 0.015686275f, 1f); } }
        public static Color magenta { get { return new Color(1f, 0f, 1f, 1f); } }

        public static Color operator +(Color x, Color y) { return new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a); }

        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Clamp01(float value) { return value < 0f ? 0f : value > 1f ? 1f : value; }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public const float PI = (float)Math.PI;                       // (for the iTween stand-in)
        public static float Sin(float f) { return (float)Math.Sin(f); } // (for the iTween stand-in)
    }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();

        /// <summary>Min and max both included.</summary>
        public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }

        /// <summary>Max excluded.</summary>
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
    }

    // ---------------------------------------------------------------- network

    /// <summary>http(s): a real request in the background (10 s timeout); file://: reads the file.</summary>
    public class WWW
    {
        /// <summary>
        /// Requests time out after 10 s here, leaving error set to the exception's message; Unity's
        /// WWW has no timeout of its own.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        volatile bool done;
        string _error;
        byte[] _bytes;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            if (url.StartsWith("file://"))
            {
                string path = "/" + Uri.UnescapeDataString(url.Substring(7)).TrimStart('/');
                if (File.Exists(path)) _bytes = File.ReadAllBytes(path);
                else _error = "Couldn't open file " + path;
                done = true;
                return;
            }
            Task.Run(() => Fetch(url, postData, headers));
        }

        async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null) request.Content = new ByteArrayContent(postData);
                if (headers != null)
                    foreach (var h in headers)
                    {
                        if (h.Key == "Content-Length") continue;
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                using (var response = await client.SendAsync(request))
                {
                    _bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                _error = e.Message;
            }
            done = true;
        }

        public bool isDone { get { return done; } }
        public string error { get { return done ? _error : null; } }

        public string text
        {
            get
            {
                if (!done || _bytes == null) return "";
                using (var reader = new StreamReader(new MemoryStream(_bytes), Encoding.UTF8)) return reader.ReadToEnd();
            }
        }
    }

    // ---------------------------------------------------------------- social

    public static class Social
    {
        static ISocialPlatform _active;

        /// <summary>The platform Social's calls go to; by default a local one that is never signed in.</summary>
        public static ISocialPlatform Active
        {
            get { return _active ?? (_active = new LocalPlatform()); }
            set { _active = value; }
        }

        public static ILocalUser localUser { get { return Active.localUser; } }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Active.ReportProgress(achievementID, progress, callback);
        }

        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
    }

    internal sealed class LocalPlatform : ISocialPlatform, ILocalUser
    {
        public ILocalUser localUser { get { return this; } }
        public bool authenticated { get { return false; } }
        public string id { get { return "0"; } }
        /// <summary>
        /// Sign-in and ReportProgress always report false here, whereas Unity's built-in local
        /// platform signs the user in at once.
        /// </summary>
        public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
        public void ShowAchievementsUI() { }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string id { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ShowAchievementsUI();
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>At the end of the frame: every object not kept by DontDestroyOnLoad is destroyed and
        /// the host's Player.SceneBuilder builds the scene.</summary>
        public static void LoadScene(string sceneName) { LoadSceneAsync(sceneName); }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            Engine.sceneLoads.Add(new KeyValuePair<string, AsyncOperation>(sceneName, op));
            return op;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveListener(UnityAction call) { calls.RemoveAll(c => c == call); }
        public void RemoveAllListeners() { calls.Clear(); }
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { calls.RemoveAll(c => c == call); }
        public void RemoveAllListeners() { calls.Clear(); }
        public void Invoke(T0 arg0) { foreach (var c in calls.ToArray()) c(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
    }

    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }

    public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, BeginDrag = 13, EndDrag = 14 }

    /// <summary>Its entries are fired by the host's pointer commands.</summary>
    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
        /// <summary>
        /// Both methods do nothing here, so alpha and size stay as they were. In Unity,
        /// CrossFadeAlpha fades the rendered alpha and SetNativeSize resizes to the sprite.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
        public virtual void SetNativeSize() { }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        float _fillAmount = 1f;
        // Kept between 0 and 1, as the engine does.
        public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); } }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool _isOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>Setting a different value invokes onValueChanged.</summary>
        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
    }

    /// <summary>A vertical scroll view: a drag moves the content within its height and reports
    /// the normalized position (1 at the top), as it does once at start.</summary>
    public class ScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public void StopMovement() { }

        void Start() { Scroll(0f); }

        public void OnBeginDrag(PointerEventData eventData) { }
        public void OnEndDrag(PointerEventData eventData) { }

        public void OnDrag(PointerEventData eventData)
        {
            if (enabled) Scroll(eventData.delta.y);
        }

        void Scroll(float dy)
        {
            if (content is null) return;
            // The position is clamped to [0, range] with no inertia or overshoot, where Unity's
            // default elastic movement lets content overshoot and spring back. For example,
            // content 1000 tall in the default 100-tall viewport gives a range of 900, and y 450
            // reports 0.5.
            float range = Math.Max(0f, content.sizeDelta.y - (viewport is null ? 0f : viewport.rect.height));
            float y = Math.Min(Math.Max(content.anchoredPosition.y + dy, 0f), range);
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, y);
            onValueChanged.Invoke(new Vector2(0f, range > 0f ? 1f - y / range : 1f));
        }
    }

    public class CanvasScaler : MonoBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
    }
}
