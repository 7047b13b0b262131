// Stand-in for the engine's player loop (UnityEngine): Awake, OnEnable, Start, Update, LateUpdate,
// OnDisable and OnDestroy, coroutines, a single-threaded SynchronizationContext whose continuations run on
// the loop, Time, destruction, cloning and scene loads. Host is the editor's and the player's side: the
// start and the tests call it; the game's scripts never do.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public static class Host
    {
        /// <summary>
        /// Every frame advances unscaled time by exactly this much, 1/60 s, however long the frame
        /// really took; the engine measures each frame's real duration instead.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Component> s_Deferred = new List<Component>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly List<(Object obj, float at)> s_TimedDestroy = new List<(Object, float)>();
        static readonly List<Action> s_NextFrame = new List<Action>();
        static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly HashSet<string> s_Held = new HashSet<string>();
        static readonly Queue<char> s_Typed = new Queue<char>();
        static readonly LoopContext s_Context = new LoopContext();
        static int s_BuildDepth;
        static bool s_InFrame, s_Started;
        static string s_PendingScene;

        /// Stand-in subsystems hook in here (from a ModuleInitializer), in frame order.
        internal static event Action InputPhase, PhysicsPhase, AfterUpdatePhase, ResetPhase;

        public static string ActiveScene { get; private set; } = "";
        /// The selected input field that Type and Paste write into.
        public static TMPro.TMP_InputField Selected { get; set; }
        public static Vector2 MouseDelta { get; set; }

        static string s_PersistentDataPath;
        public static string PersistentDataPath
        {
            // Unity derives this path from the platform, company and product names; here a
            // GAME_DATA_DIR environment variable that is set and not empty takes its place.
            get => s_PersistentDataPath ??= Environment.GetEnvironmentVariable("GAME_DATA_DIR") is string dir && dir != ""
                ? dir : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "Jam", "Game");
            set { s_PersistentDataPath = value; PlayerPrefs.Unload(); }
        }

        internal static string DataFile(string name) => Path.Combine(AppContext.BaseDirectory, "Data", name);

        // ---- start, reset, frames ----

        /// Runs each [RuntimeInitializeOnLoadMethod] of the game once per process.
        public static void Start()
        {
            if (s_Started) return;
            s_Started = true;
            var game = Assembly.Load("Game");
            var methods = game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null).ToList();
            // All these methods run together, in reflection order, when Start is called; the
            // engine instead runs each at the point its load type names, such as before or after
            // the first scene loads.
            Run(() => { foreach (var m in methods) Invoke(m, null, null); });
        }

        /// Clears the world for a new test: every object, time, input and the subsystems' state.
        public static void Reset()
        {
            Run(() =>
            {
                foreach (var go in s_Objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
                s_Objects.Clear();
            });
            s_Deferred.Clear(); s_Coroutines.Clear(); s_PendingDestroy.Clear(); s_TimedDestroy.Clear(); s_NextFrame.Clear();
            s_Context.Clear(); s_Held.Clear(); s_Typed.Clear();
            s_BuildDepth = 0; s_PendingScene = null; ActiveScene = ""; Selected = null; MouseDelta = Vector2.zero;
            Time.deltaTime = Time.unscaledDeltaTime = Time.time = Time.unscaledTime = 0f;
            Time.timeScale = 1f; Time.frameCount = 0;
            // Unity seeds its random generator differently on each run; here every reset gives a
            // System.Random seeded with 1, so a test sees the same numbers each time.
            Random.Rng = new System.Random(1);
            Devices.Reset();
            PlayerPrefs.Unload();
            ResetPhase?.Invoke();
        }

        public static void Frames(int count) { for (int i = 0; i < count; i++) Frame(); }

        /// Runs frames until that many seconds of unscaled time have passed.
        public static void Wait(float seconds)
        {
            float end = Time.unscaledTime + seconds - 1e-4f;
            while (Time.unscaledTime < end) Frame();
        }

        public static void Frame() => Run(() =>
        {
            s_InFrame = true;
            Time.frameCount++;
            Time.unscaledDeltaTime = FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledTime += FrameTime;

            Devices.Update(s_Held, MouseDelta);
            while (s_Typed.Count > 0)
            {
                char c = s_Typed.Dequeue();
                if (Selected) Selected.Append(c);
            }
            InputPhase?.Invoke();
            PhysicsPhase?.Invoke();

            var live = Behaviours().ToList();
            foreach (var c in live.Where(c => !c.m_Started).ToList())
            {
                if (!Running(c)) continue;
                c.m_Started = true;
                if (Message(c, "Start") is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
            foreach (var c in live) if (Running(c) && c.m_Started) Message(c, "Update");

            var next = s_NextFrame.ToList(); s_NextFrame.Clear();
            foreach (var action in next) action();
            RunCoroutines();
            s_Context.RunPending();
            AfterUpdatePhase?.Invoke();
            foreach (var c in Behaviours().ToList()) if (Running(c) && c.m_Started) Message(c, "LateUpdate");

            foreach (var due in s_TimedDestroy.Where(d => Time.time >= d.at - 1e-5f).ToList())
            {
                s_TimedDestroy.Remove(due);
                s_PendingDestroy.Add(due.obj);
            }
            var doomed = s_PendingDestroy.ToList(); s_PendingDestroy.Clear();
            foreach (var obj in doomed) DestroyNow(obj);
            s_InFrame = false;
            // A scene requested during a frame loads here, after that frame's destructions; the
            // engine completes SceneManager.LoadScene only in the next frame.
            if (s_PendingScene != null) { var name = s_PendingScene; s_PendingScene = null; DoLoadScene(name); }
        });

        /// Runs code on the loop's SynchronizationContext, as the engine's main thread would.
        public static void Run(Action action)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            try { action(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        internal static void NextFrame(Action action) => s_NextFrame.Add(action);

        // ---- input ----

        public static void Hold(params string[] keys) { foreach (var k in keys) s_Held.Add(k); }
        public static void Release(params string[] keys) { foreach (var k in keys) s_Held.Remove(k); }
        public static void ReleaseAll() => s_Held.Clear();

        /// The left mouse button goes down for one frame and comes up on the next.
        public static void Click()
        {
            Hold("leftButton"); Frame();
            Release("leftButton"); Frame();
        }

        /// One character a frame into the selected input field.
        public static void Type(string text) { foreach (char c in text) { s_Typed.Enqueue(c); Frame(); } }
        /// Every character in one frame.
        public static void Paste(string text) { foreach (char c in text) s_Typed.Enqueue(c); Frame(); }

        public static Touchscreen AddTouchscreen() => Touchscreen.current = new Touchscreen();

        // ---- scenes ----

        public static void RegisterScene(string name, Action build) => s_Scenes[name] = build;

        internal static void LoadScene(string name)
        {
            // Outside a frame, for instance from a test between Frame calls, the load happens at
            // once.
            if (s_InFrame) s_PendingScene = name;
            else Run(() => DoLoadScene(name));
        }

        static void DoLoadScene(string name)
        {
            foreach (var go in LiveObjects().Where(g => g.transform.parent == null && g.m_Scene != "DontDestroyOnLoad").ToList())
                DestroyNow(go);
            ActiveScene = name;
            if (s_Scenes.TryGetValue(name, out var build)) Build(build);
            SceneManager.RaiseLoaded(new Scene(name));
        }

        /// Objects made inside get Awake and OnEnable after build returns, as a scene's do once its
        /// serialized fields are set.
        public static void Build(Action build)
        {
            s_BuildDepth++;
            try { Run(build); }
            finally { s_BuildDepth--; }
            if (s_BuildDepth > 0) return;
            var deferred = s_Deferred.ToList(); s_Deferred.Clear();
            Run(() => { foreach (var c in deferred) Refresh(c); });
        }

        /// A prefab: an object outside every scene, never updated, for Instantiate to copy.
        public static GameObject Prefab(string name) => new GameObject(name) { m_IsAsset = true };

        // ---- editor-side field access ----

        /// Sets a field (any access, inherited); a name sets an enum field.
        public static T Set<T>(T target, string name, object value)
        {
            var field = Field(target.GetType(), name);
            field.SetValue(target, value is string s && field.FieldType.IsEnum ? Enum.Parse(field.FieldType, s) : value);
            return target;
        }

        public static T Get<T>(object target, string name) => (T)Field(target.GetType(), name).GetValue(target);

        static FieldInfo Field(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            throw new MissingFieldException(type.Name, name);
        }

        /// Delivers one of the engine's messages (OnTriggerEnter, OnControllerColliderHit ...) to
        /// every enabled script on the object.
        internal static void Send(GameObject go, string method, object arg)
        {
            // Unlike the engine, which also sends trigger and collision messages to disabled
            // scripts, this skips any script that is disabled, not yet awake or destroyed.
            foreach (var c in go.m_Components.ToList())
                if (c is MonoBehaviour mb && mb.m_Awoken && mb.enabled && !mb.m_Destroyed) Message(mb, method, arg);
        }

        /// The scene's root objects (persistent ones included), in the order they were made.
        public static Transform[] Roots() => LiveObjects().Where(g => g.transform.parent == null).Select(g => g.transform).ToArray();

        // ---- the object model's side ----

        internal static IEnumerable<GameObject> LiveObjects() =>
            s_Objects.Where(g => !g.m_Destroyed && !g.transform.root.gameObject.m_IsAsset);

        static IEnumerable<Component> Behaviours() =>
            LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.m_Components.ToList());

        static bool Running(Component c) =>
            !c.m_Destroyed && c.m_OnEnabled && c.gameObject.activeInHierarchy && !c.gameObject.transform.root.gameObject.m_IsAsset;

        internal static void Register(GameObject go)
        {
            go.m_Scene = ActiveScene;
            s_Objects.Add(go);
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.m_GameObject = go;
            go.m_Components.Add(c);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            foreach (var req in type.GetCustomAttributes<RequireComponent>(true))
                if (go.GetComponent(req.m_Type0) == null && !req.m_Type0.IsAbstract) AddComponent(go, req.m_Type0);
            if (type == typeof(RectTransform)) return ToRectTransform(go);
            var c = (Component)Activator.CreateInstance(type, true);
            InitSerialized(c);
            Attach(go, c);
            if (s_BuildDepth > 0) s_Deferred.Add(c);
            else Run(() => Refresh(c));
            return c;
        }

        static RectTransform ToRectTransform(GameObject go)
        {
            if (go.m_Transform is RectTransform existing) return existing;
            var old = go.m_Transform;
            var rt = new RectTransform { localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
            rt.m_GameObject = go;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            foreach (var child in old.m_Children) { child.m_Parent = rt; rt.m_Children.Add(child); }
            go.m_Components[go.m_Components.IndexOf(old)] = rt;
            go.m_Transform = rt;
            return rt;
        }

        /// Brings a component's Awake, OnEnable and OnDisable in line with its object's state.
        internal static void Refresh(Component c)
        {
            if (s_BuildDepth > 0) { if (!s_Deferred.Contains(c)) s_Deferred.Add(c); return; }
            bool active = !c.m_Destroyed && c.gameObject.activeInHierarchy && !c.gameObject.transform.root.gameObject.m_IsAsset;
            if (active && !c.m_Awoken)
            {
                c.m_Awoken = true;
                Message(c, "Awake");
                if (c.m_Destroyed) return;
            }
            bool enabled = active && c.m_Awoken && (!(c is Behaviour b) || b.enabled);
            if (enabled && !c.m_OnEnabled) { c.m_OnEnabled = true; Message(c, "OnEnable"); }
            else if (!enabled && c.m_OnEnabled) { c.m_OnEnabled = false; Message(c, "OnDisable"); }
        }

        static IEnumerable<GameObject> Subtree(GameObject go) =>
            new[] { go }.Concat(go.transform.m_Children.ToList().SelectMany(t => Subtree(t.gameObject)));

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.m_Active == value) return;
            go.m_Active = value;
            ParentChanged(go);
        }

        internal static void ParentChanged(GameObject go)
        {
            foreach (var g in Subtree(go).ToList())
            {
                foreach (var c in g.m_Components.ToList()) Refresh(c);
                if (!g.activeInHierarchy)
                    foreach (var co in s_Coroutines.Where(co => co.m_Owner.gameObject == g).ToList()) StopCoroutine(co);
            }
        }

        internal static void KeepOnLoad(Object target)
        {
            if (target is GameObject go) go.transform.root.gameObject.m_Scene = "DontDestroyOnLoad";
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (obj is null) return;
            if (delay > 0f) s_TimedDestroy.Add((obj, Time.time + delay));
            else if (!s_PendingDestroy.Contains(obj)) s_PendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            // Only a GameObject is torn down; a component or other Object that reaches here is
            // left as it is, whereas the engine's Destroy removes a component on its own.
            if (!(obj is GameObject go) || go.m_Destroyed) return;
            var tree = Subtree(go).ToList();
            var comps = tree.SelectMany(g => g.m_Components).ToList();
            foreach (var c in comps) if (c.m_OnEnabled) { c.m_OnEnabled = false; Message(c, "OnDisable"); }
            foreach (var c in comps) if (c.m_Awoken) Message(c, "OnDestroy");
            foreach (var g in tree)
            {
                g.m_Destroyed = true;
                foreach (var c in g.m_Components) c.m_Destroyed = true;
                foreach (var co in s_Coroutines.Where(co => co.m_Owner.gameObject == g).ToList()) StopCoroutine(co);
                s_Objects.Remove(g);
            }
            go.transform.m_Parent?.m_Children.Remove(go.transform);
        }

        // ---- messages ----

        /// Calls a message method (any access, declared on the type or a base) with no argument or one.
        internal static object Message(object target, string name, object arg = null)
        {
            var type = target.GetType();
            if (!s_Methods.TryGetValue((type, name), out var method))
            {
                for (var t = type; method == null && t != null && t != typeof(Object); t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                s_Methods[(type, name)] = method;
            }
            return method == null ? null : Invoke(method, target, method.GetParameters().Length == 0 ? null : new[] { arg });
        }

        static object Invoke(MethodInfo method, object target, object[] args)
        {
            try { return method.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co == null) return;
            co.m_Done = true;
            s_Coroutines.Remove(co);
        }


        static void RunCoroutines()
        {
            foreach (var co in s_Coroutines.ToList())
            {
                if (co.m_Done || co.m_StepFrame == Time.frameCount) continue;
                if (co.m_Wait == null || co.m_Wait()) Step(co);
            }
        }

        /// Runs a coroutine up to its next yield and records what it waits for.
        static void Step(Coroutine co)
        {
            co.m_StepFrame = Time.frameCount;
            while (!co.m_Done)
            {
                var top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); StopCoroutine(co); return; }
                if (co.m_Done) return;
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { co.m_Done = true; s_Coroutines.Remove(co); return; }
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds w:
                        float end = Time.time + w.m_Seconds;
                        co.m_Wait = () => Time.time >= end - 1e-5f;
                        return;
                    case WaitForSecondsRealtime w:
                        float endReal = Time.unscaledTime + w.m_Seconds;
                        co.m_Wait = () => Time.unscaledTime >= endReal - 1e-5f;
                        return;
                    case WaitUntil u:
                        co.m_Wait = u.m_Predicate;
                        return;
                    case IEnumerator nested:
                        co.m_Stack.Push(nested);
                        continue;
                    default:
                        // Any other yielded value resumes the routine in the next frame's
                        // coroutine pass; the engine gives some yield instructions, such as
                        // WaitForEndOfFrame or WaitForFixedUpdate, their own timing.
                        co.m_Wait = null;
                        return;
                }
            }
        }

        // ---- Instantiate ----

        internal static T Clone<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<object, object>();
            GameObject clone = null;
            Build(() =>
            {
                clone = CloneTree(source, map);
                foreach (var pair in map.Where(p => p.Key is Component).ToList()) CopyFields(pair.Key, pair.Value, map);
                clone.name = source.name + "(Clone)";
                clone.transform.position = source.transform.position;
                clone.transform.rotation = source.transform.rotation;
                clone.transform.localScale = source.transform.localScale;
                if (parent != null)
                {
                    clone.transform.SetParent(parent, false);
                    clone.transform.localPosition = source.transform.localPosition;
                    clone.transform.localRotation = source.transform.localRotation;
                }
            });
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer, m_Active = src.m_Active };
            map[src] = go;
            if (src.transform is RectTransform) ToRectTransform(go);
            map[src.transform] = go.transform;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                Attach(go, copy);
                s_Deferred.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.m_Children.ToList())
            {
                if (child.m_Destroyed) continue;
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(childClone.transform);
            }
            return go;
        }

        /// Gives a script's empty serialized fields the values the engine's serializer would: empty
        /// strings, arrays and lists, and new [Serializable] objects.
        internal static void InitSerialized(object target)
        {
            for (var t = target.GetType(); t != null && t.Assembly != typeof(Host).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.GetValue(target) != null) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    var ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(target, "");
                    else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
                    else if (ft.IsSerializable && !ft.IsValueType && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft)
                             && ft.GetConstructor(System.Type.EmptyTypes) != null)
                    {
                        var value = Activator.CreateInstance(ft);
                        f.SetValue(target, value);
                        InitSerialized(value);
                    }
                }
        }

        static readonly HashSet<string> s_EngineFields = new HashSet<string>
            { "m_GameObject", "m_Awoken", "m_Started", "m_OnEnabled", "m_Destroyed", "m_Parent", "m_Children" };

        /// Copies what the engine serializes: every field of a stand-in component; public and
        /// [SerializeField] fields of a game script.
        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Host).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (s_EngineFields.Contains(f.Name) || f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Delegate _: return value;
                case Array array:
                    var copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return copy;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, map));
                    return newList;
            }
            var type = value.GetType();
            // A non-serializable class instance is shared with the original here; the engine does
            // not serialize such a field, so its clone would keep only what its own constructor
            // gave it.
            if (type.IsValueType || !type.IsSerializable) return value;
            // A [Serializable] object met twice in one Instantiate is copied once and the copy is
            // shared, whereas the engine's serializer gives each field its own copy unless the
            // field uses SerializeReference.
            if (map.TryGetValue(value, out var done)) return done;
            var clone = Activator.CreateInstance(type, true);
            map[value] = clone;
            CopyFields(value, clone, map);
            return clone;
        }

        /// Runs posted continuations on the loop, logging what they throw as the engine does for
        /// async void.
        sealed class LoopContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => m_Queue.Enqueue((d, state));
            public override SynchronizationContext CreateCopy() => this;

            public void RunPending()
            {
                for (int n = m_Queue.Count; n > 0 && m_Queue.TryDequeue(out var item); n--)
                {
                    try { item.callback(item.state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }

            public void Clear() { while (m_Queue.TryDequeue(out _)) { } }
        }
    }
}
