// Stand-in for the Unity engine: objects, components, messages, the frame loop, scenes, time,
// input, logging and player prefs. The host's part (the example) drives it through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public static float step = 0.05f;
        public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static List<GameObject> objects = new List<GameObject>();
        internal static bool loading;
        internal static double now;
        static List<Timer> _timers = new List<Timer>();
        static List<Routine> _routines = new List<Routine>();
        static List<GameObject> _doomed = new List<GameObject>();
        static string _pendingScene;
        static Action _afterLoad;
        static Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        class Timer { public double at; public Behaviour owner; public Action action; }
        internal class Routine { public MonoBehaviour owner; public IEnumerator it; public double wake; public bool stopped; }

        public static IEnumerable<GameObject> Objects { get { return objects.Where(o => !o._destroyed); } }

        public static void LoadScene(string name, Action afterLoad = null)
        {
            _pendingScene = name;
            _afterLoad = afterLoad;
        }

        public static void Later(Action action, float seconds = 0f, Behaviour owner = null)
        {
            _timers.Add(new Timer { at = now + Math.Max(seconds, step / 2), owner = owner, action = action });
        }

        public static void Frame()
        {
            now += step;
            Time.time = (float)now;
            Time.deltaTime = step;
            Each<Behaviour>(b => { if (!b._started) { b._started = true; b.Send("Start"); } });
            // FixedUpdate runs once per frame of step seconds here, whereas Unity calls it at its
            // own fixed timestep, which can mean several calls or none in one frame.
            Each<Behaviour>(b => b.Send("FixedUpdate"));
            Each<Rigidbody>(r => r.Move(step));
            Each<Behaviour>(b => b.Send("Update"));
            foreach (Timer t in _timers.Where(t => t.at <= now + 1e-6).ToList())
            {
                _timers.Remove(t);
                if ((object)t.owner == null || !t.owner._destroyed) Safe(t.action);
            }
            foreach (Routine r in _routines.ToList())
            {
                if (r.stopped || r.owner._destroyed || !r.owner.gameObject.activeInHierarchy) _routines.Remove(r);
                else if (r.wake <= now + 1e-6) Advance(r);
            }
            GUI.labels.Clear();
            Each<Behaviour>(b => b.Send("OnGUI"));
            Networking.NetworkServer.SyncHooks();
            foreach (GameObject go in _doomed.ToList()) DestroyNow(go);
            _doomed.Clear();
            Input.EndFrame();
            if (_pendingScene != null) Load();
        }

        public static void Run(float seconds)
        {
            for (double end = now + seconds - 1e-6; now < end;) Frame();
        }

        /// Calls a message on every live behaviour, as the editor's gizmo pass and quitting do.
        public static void Broadcast(string message)
        {
            Each<Behaviour>(b => b.Send(message));
        }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToList()) DestroyNow(go);
            _timers.Clear();
            _routines.Clear();
            _doomed.Clear();
            _pendingScene = null;
            now = 0;
            Input.EndFrame();
            Input.axes.Clear();
            Networking.NetworkServer.active = Networking.NetworkClient.active = false;
            Networking.NetworkServer._nextId = 1;
            Networking.Match.NetworkMatch.rooms.Clear();
        }

        static void Load()
        {
            string name = _pendingScene;
            Action after = _afterLoad;
            _pendingScene = null;
            foreach (GameObject go in objects.ToList())
                if (go.transform.parent == null && !go._persistent) DestroyNow(go);
            Application.loadedLevelName = name;
            loading = true;
            try { scenes[name](); }
            finally { loading = false; }
            foreach (GameObject go in objects.ToList()) go.Refresh(false);
            if (after != null) after();
        }

        static void Each<T>(Action<T> action) where T : Component
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go._destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go._components.ToArray())
                    if (c is T t && !c._destroyed && (!(c is Behaviour b) || b._on)) action(t);
            }
        }

        internal static void Safe(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
            }
        }

        internal static MethodInfo Method(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out MethodInfo found)) return found;
            MethodInfo m = null;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name);
            return _methods[(type, name)] = m;
        }

        internal static void Start(Routine r)
        {
            _routines.Add(r);
            Advance(r);
        }

        static void Advance(Routine r)
        {
            bool more = false;
            Safe(() => more = r.it.MoveNext());
            if (!more) { _routines.Remove(r); return; }
            WaitForSeconds wait = r.it.Current as WaitForSeconds;
            r.wake = now + (wait != null ? wait.seconds : step / 2);
        }

        internal static void Doom(GameObject go)
        {
            if (!_doomed.Contains(go)) _doomed.Add(go);
        }

        internal static void DestroyNow(GameObject go)
        {
            if (go._destroyed) return;
            foreach (Transform child in go.transform._children.ToList()) DestroyNow(child.gameObject);
            go.Refresh(true);
            foreach (Component c in go._components) c._destroyed = true;
            go._destroyed = true;
            go.transform.SetParent(null, false);
            objects.Remove(go);
        }
    }

    public class Object
    {
        internal bool _destroyed;
        string _name = "";

        public string name
        {
            get { return this is Component c ? c.gameObject.name : _name; }
            set { if (this is Component c) c.gameObject.name = value; else _name = value ?? ""; }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a._destroyed, bNull = (object)b == null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        public static void DontDestroyOnLoad(Object target)
        {
            ((target as Component)?.gameObject ?? (GameObject)target).transform.root.gameObject._persistent = true;
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj == null) return;
            GameObject go = obj as GameObject;
            if (go == null)
            {
                Component c = (Component)obj;
                Engine.Later(() => { if (c is Behaviour b) { b._enabled = false; b.Refresh(); } c._destroyed = true; c.gameObject._components.Remove(c); }, t);
            }
            else if (t > 0f) Engine.Later(() => { if (go != null) Engine.Doom(go); }, t);
            else Engine.Doom(go);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = Clone(source, null, map);
            copy.name = source.name + "(Clone)";
            // The copy's root is always made active here, whereas Unity gives a copy the
            // original's active state, so an inactive original yields an inactive copy.
            copy._active = true;
            foreach (KeyValuePair<object, object> pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            copy.Refresh(false);
            return (T)map[original];
        }

        /// <summary>
        /// Awake and OnEnable have already run inside the call above, at the original's position;
        /// Unity places the object before Awake runs.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original);
            Transform t = ((copy as GameObject)?.transform ?? ((Component)(Object)copy).transform);
            t.position = position;
            t.rotation = rotation;
            return copy;
        }

        static GameObject Clone(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, _active = source._active };
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source._components)
                if (!(c is Transform)) map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (Transform child in source.transform._children) Clone(child.gameObject, go.transform, map);
            return go;
        }

        static void CopyFields(object source, object copy, Dictionary<object, object> map)
        {
            for (Type t = source.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized)
                        f.SetValue(copy, Map(f.GetValue(source), map));
        }

        static object Map(object value, Dictionary<object, object> map)
        {
            if (value is Array a)
            {
                Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Map(a.GetValue(i), map), i);
                return copy;
            }
            return value != null && map.TryGetValue(value, out object mapped) ? mapped : value;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> _components = new List<Component>();
        internal bool _active = true, _persistent;
        public string tag = "Untagged";
        public Transform transform { get; private set; }

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
            Engine.objects.Add(this);
        }

        public bool activeSelf { get { return _active; } }

        public bool activeInHierarchy
        {
            get { return _active && !_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (_active == value) return;
            _active = value;
            Refresh(false);
        }

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            _components.Add(c);
            return c;
        }

        internal void Refresh(bool dying)
        {
            foreach (Component c in _components.ToArray())
                if (c is Behaviour b) b.Refresh(dying);
            foreach (Transform child in transform._children.ToArray()) child.gameObject.Refresh(dying);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = (T)Attach(new T());
            if (c is Behaviour b) b.Refresh();
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return _components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c._destroyed);
        }

        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            foreach (Transform child in transform._children)
                if (found == null) found = child.gameObject.GetComponentInChildren<T>();
            return found;
        }

        public static GameObject Find(string name)
        {
            return Engine.Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        /// <summary>
        /// In this stub an undefined tag just yields an empty array, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.Objects.Where(o => o.tag == tag && o.activeInHierarchy).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool _enabled = true;
        internal bool _awake, _on, _started;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; Refresh(); }
        }

        internal void Refresh(bool dying = false)
        {
            bool live = !dying && !_destroyed && !Engine.loading && gameObject.activeInHierarchy;
            if (live && !_awake) { _awake = true; Send("Awake"); }
            if (live && _enabled && !_on) { _on = true; Send("OnEnable"); }
            else if (!(live && _enabled) && _on) { _on = false; Send("OnDisable"); }
            if (dying && _awake) Send("OnDestroy");
        }

        internal void Send(string message)
        {
            MethodInfo m = Engine.Method(GetType(), message);
            if (m != null && m.GetParameters().Length == 0) Engine.Safe(() => m.Invoke(this, null));
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public void Invoke(string methodName, float time)
        {
            Engine.Later(() => Send(methodName), time, this);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var r = new Engine.Routine { owner = this, it = routine };
            Engine.Start(r);
            return new Coroutine { routine = r };
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            coroutine.routine.stopped = true;
        }
    }

    public class Coroutine
    {
        internal Engine.Routine routine;
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Transform : Component, IEnumerable
    {
        Transform _parent;
        internal List<Transform> _children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value); }
        }

        public Transform root { get { return _parent == null ? this : _parent.root; } }

        /// <summary>
        /// These world position sums ignore localScale, unlike Unity, where a parent's scale also
        /// scales its children's offsets.
        /// </summary>
        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition; }
            set { localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            if (_parent != null) _parent._children.Remove(this);
            _parent = parent;
            if (parent != null) parent._children.Add(this);
            if (worldPositionStays) { position = p; rotation = r; }
        }

        public void SetAsFirstSibling()
        {
            if (_parent == null) return;
            _parent._children.Remove(this);
            _parent._children.Insert(0, this);
        }

        /// <summary>
        /// Only a direct child with exactly this name matches; Unity also accepts paths with
        /// slashes to search deeper.
        /// </summary>
        public Transform Find(string name)
        {
            return _children.FirstOrDefault(c => c.name == name);
        }

        public IEnumerator GetEnumerator() { return _children.ToList().GetEnumerator(); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The required type is ignored, so AddComponent does not add it as Unity does.
        /// </summary>
        public RequireComponent(Type type) { }
    }

    public static class Time
    {
        public static float deltaTime, time;
    }

    public static class Input
    {
        static HashSet<string> _down = new HashSet<string>();
        internal static Dictionary<string, float> axes = new Dictionary<string, float>();

        public static void Press(string button) { _down.Add(button); }
        public static void SetAxis(string name, float value) { axes[name] = value; }
        public static bool GetButtonDown(string button) { return _down.Contains(button); }
        /// <summary>
        /// The set value is returned unchanged until it is set again, whereas Unity's GetAxis
        /// smooths keyboard input toward its target.
        /// </summary>
        public static float GetAxis(string name) { return axes.TryGetValue(name, out float v) ? v : 0f; }
        internal static void EndFrame() { _down.Clear(); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public static class Application
    {
        public static string loadedLevelName = "";
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Prefs are kept in a tab-separated text file that is read on every call, rather than in
        /// Unity's platform store.
        /// </summary>
        public static string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "arena", "PlayerPrefs.txt");

        static Dictionary<string, string> Read()
        {
            return File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Split('\t')).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();
        }

        public static void SetString(string key, string value)
        {
            Dictionary<string, string> prefs = Read();
            prefs[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, prefs.Select(p => p.Key + "\t" + p.Value));
        }

        public static string GetString(string key) { return Read().TryGetValue(key, out string v) ? v : ""; }
        public static bool HasKey(string key) { return Read().ContainsKey(key); }
        public static float GetFloat(string key) { return float.TryParse(GetString(key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : 0f; }
    }
}
