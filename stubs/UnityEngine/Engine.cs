// Stand-in for the Unity engine's player loop: it calls the scripts' messages in Unity's order, runs
// coroutines and Invoke, advances Time 1/60 s a frame, destroys at the end of the frame and swaps
// scenes, which the host builds. The host and the tests drive it through this class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        static readonly List<GameObject> all = new List<GameObject>();
        internal static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        static readonly HashSet<Object> toDestroy = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<(MonoBehaviour mb, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly Dictionary<(Type, string), Action<MonoBehaviour>> messages = new Dictionary<(Type, string), Action<MonoBehaviour>>();
        static bool loading;
        static int? pendingScene;
        static AsyncOperation pendingOperation;
        static float fixedTime;
        // The object under the pointer: with no colliders here, the host names it instead of casting a ray.
        static GameObject pointed, entered;

        // The host builds scene n: it makes the scene's objects, which wake up once it returns.
        public static Action<int> SceneBuilder;
        // The host fills the fields of a script that a placeholder made, as the missing prefab would have.
        public static Action<Component> Filler;
        // The host names the game's scripts that its objects get only as it runs (a rail's RailJunction).
        public static Type[] Runtime = Type.EmptyTypes;
        public static int ActiveScene { get; private set; } = -1;
        public static bool QuitRequested { get; internal set; }
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static void Reset()
        {
            foreach (GameObject go in all.ToList()) if (go.transform.parent == null) DestroyNow(go);
            all.Clear();
            scripts.Clear();
            toDestroy.Clear();
            routines.Clear();
            invokes.Clear();
            Exceptions.Clear();
            pointed = entered = null;
            pendingScene = null;
            ActiveScene = -1;
            QuitRequested = false;
            Time.Reset();
            Input.Clear();
        }

        public static IEnumerable<GameObject> SceneObjects() => all.Where(g => Object.Alive(g) && !IsAsset(g)).ToList();

        public static GameObject NewPlaceholder(string name, bool asset) => new GameObject(name) { placeholder = true, asset = asset };

        public static bool IsAsset(GameObject go) => go.transform.root.gameObject.asset;

        public static void PressKey(KeyCode key)
        {
            Input.keys.Add(key);
            Input.down.Add(key);
        }

        internal static void Register(GameObject go) => all.Add(go);

        public static void Point(GameObject go) => pointed = go;

        public static void LoadScene(int index)
        {
            foreach (GameObject go in all.ToList())
                if (Object.Alive(go) && go.transform.parent == null && !go.keep && !go.asset) DestroyNow(go);
            all.RemoveAll(g => !Object.Alive(g));
            scripts.RemoveAll(mb => mb.destroyed);
            int first = all.Count;
            ActiveScene = index;
            loading = true;
            try { SceneBuilder?.Invoke(index); }
            finally { loading = false; }
            foreach (GameObject go in all.Skip(first).ToList())
                if (go.transform.parent == null) Activate(go);
        }

        internal static AsyncOperation RequestScene(int index)
        {
            pendingScene = index;
            return pendingOperation = new AsyncOperation();
        }

        // A frame; the host's input events, if any, are handled at its start, as Unity's event system handles them.
        public static void Frame(Action input = null)
        {
            Time.Advance();
            input?.Invoke();
            List<MonoBehaviour> frame = Behaviours();
            // Unity reports fixedDeltaTime as deltaTime inside FixedUpdate, but here deltaTime
            // stays the frame's 1/60 s there. With the 0.02 s step the loop runs FixedUpdate 0 or
            // 1 times a frame, about five times in six frames.
            for (fixedTime += Time.deltaTime; fixedTime >= Time.fixedDeltaTime && Time.deltaTime > 0f; fixedTime -= Time.fixedDeltaTime)
                Run(frame, "FixedUpdate");
            // Start comes after FixedUpdate here, so a script that starts this frame gets its
            // first FixedUpdate only next frame, while Unity calls Start before the frame's first
            // FixedUpdate.
            foreach (MonoBehaviour mb in frame)
                if (!mb.started && mb.isActiveAndEnabled && mb.awoken)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            PointerMessages();
            Run(frame, "Update");
            foreach (var inv in invokes.Where(i => i.at <= Time.time).ToList())
            {
                invokes.Remove(inv);
                if (inv.mb) Call(inv.mb, Find(inv.mb.GetType(), inv.method));
            }
            StepRoutines(false);
            Run(frame, "LateUpdate");
            StepRoutines(true);
            if (toDestroy.Count > 0)
            {
                foreach (Object o in toDestroy.ToList()) DestroyNow(o);
                toDestroy.Clear();
                all.RemoveAll(g => g.destroyed);
                scripts.RemoveAll(mb => mb.destroyed);
            }
            Input.Clear();
            if (pendingScene is int next)
            {
                pendingScene = null;
                LoadScene(next);
                pendingOperation.isDone = true;
            }
        }

        // As Unity does before Update: OnMouseExit to the object the pointer left, OnMouseEnter to the one it
        // came onto, then OnMouseOver to the one it is over.
        static void PointerMessages()
        {
            if (!Object.Alive(pointed) || !pointed.activeInHierarchy) pointed = null;
            if (entered != pointed)
            {
                if (Object.Alive(entered)) SendAll(entered, "OnMouseExit");
                entered = pointed;
                if (entered != null) SendAll(entered, "OnMouseEnter");
            }
            if (entered != null) SendAll(entered, "OnMouseOver");
        }

        // They reach a disabled script too: its enabled flag stops only its frame messages.
        static void SendAll(GameObject go, string message)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
                if (Object.Alive(mb) && go.activeInHierarchy) Send(mb, message);
        }

        // The scripts that take part in this frame: those whose class has a frame message, live and active.
        static List<MonoBehaviour> Behaviours() =>
            scripts.Where(mb => Ticks(mb.GetType()) && !mb.destroyed && mb.gameObject.activeInHierarchy && !IsAsset(mb.gameObject)).ToList();

        static readonly Dictionary<Type, bool> ticks = new Dictionary<Type, bool>();

        static bool Ticks(Type type) => ticks.TryGetValue(type, out bool t) ? t : ticks[type] = new[] { "Start", "Update", "LateUpdate", "FixedUpdate" }.Any(m => Find(type, m) != null);

        // Calls a message on the scripts that have it and run: started, alive, active and enabled.
        static void Run(List<MonoBehaviour> frame, string message)
        {
            foreach (MonoBehaviour mb in frame)
                if (Find(mb.GetType(), message) is Action<MonoBehaviour> m && mb.started && !mb.destroyed && mb.isActiveAndEnabled) Call(mb, m);
        }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour && c.gameObject.placeholder) Filler?.Invoke(c);
            if (c is MonoBehaviour mb && !loading && !IsAsset(c.gameObject) && c.gameObject.activeInHierarchy) Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (Object.Alive(mb) && mb.enabled && !mb.onEnabled && mb.gameObject.activeInHierarchy)
            {
                mb.onEnabled = true;
                Send(mb, "OnEnable");
            }
        }

        internal static void Activate(GameObject go)
        {
            if (loading || IsAsset(go) || !go.activeInHierarchy) return;
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList()) if (Object.Alive(mb)) Wake(mb);
            foreach (Transform child in go.transform.children.ToList()) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            if (IsAsset(go) || !go.activeInHierarchy) return;
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                routines.RemoveAll(r => r.owner == mb);
                if (mb.onEnabled)
                {
                    mb.onEnabled = false;
                    Send(mb, "OnDisable");
                }
            }
            foreach (Transform child in go.transform.children.ToList()) Deactivate(child.gameObject);
        }

        internal static void Destroy(Object obj, bool immediate)
        {
            if (!Object.Alive(obj)) return;
            if (immediate) DestroyNow(obj);
            else toDestroy.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            if (obj is GameObject go)
            {
                Deactivate(go);
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToList()) DestroyNow(c);
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
            }
            else if (obj is Component c && !(c is Transform && !c.gameObject.destroyed))
            {
                if (c is MonoBehaviour mb)
                {
                    routines.RemoveAll(r => r.owner == mb);
                    if (mb.onEnabled)
                    {
                        mb.onEnabled = false;
                        Send(mb, "OnDisable");
                    }
                    if (mb.awoken) Send(mb, "OnDestroy");
                }
                c.destroyed = true;
                if (!(c is Transform)) c.gameObject.components.Remove(c);
            }
            else if (!(obj is Component)) obj.destroyed = true;
        }

        // A script's message as a compiled call, or null where its class has none.
        static Action<MonoBehaviour> Find(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out Action<MonoBehaviour> call)) return call;
            MethodInfo m = null;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (m != null)
            {
                ParameterExpression mb = Expression.Parameter(typeof(MonoBehaviour));
                Expression body = Expression.Call(Expression.Convert(mb, type), m);
                if (typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
                    body = Expression.Call(typeof(Engine).GetMethod(nameof(StartCoroutine), BindingFlags.Static | BindingFlags.NonPublic), mb, body);
                call = Expression.Lambda<Action<MonoBehaviour>>(body, mb).Compile();
            }
            return messages[(type, name)] = call;
        }

        internal static void Send(MonoBehaviour mb, string message) => Call(mb, Find(mb.GetType(), message));

        static void Call(MonoBehaviour mb, Action<MonoBehaviour> m)
        {
            if (m == null) return;
            try { m(mb); }
            catch (Exception e) { Debug.LogException(e); }
        }

        class Routine
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public object wait;
            public float until;
            public int frame;
            public Coroutine handle;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var r = new Routine { owner = owner, handle = new Coroutine() };
            r.stack.Push(routine);
            routines.Add(r);
            Step(r);
            return r.handle;
        }

        internal static void Invoke(MonoBehaviour mb, string method, float delay) => invokes.Add((mb, method, Time.time + delay));

        static void StepRoutines(bool endOfFrame)
        {
            foreach (Routine r in routines.ToList())
            {
                if (!routines.Contains(r) || r.frame == Time.frameCount || (r.wait is WaitForEndOfFrame) != endOfFrame) continue;
                if (!Object.Alive(r.owner) || !r.owner.gameObject.activeInHierarchy)
                {
                    routines.Remove(r);
                    continue;
                }
                bool ready = r.wait switch
                {
                    WaitForSeconds _ => Time.time >= r.until,
                    Coroutine c => c.done,
                    AsyncOperation op => op.isDone,
                    _ => true
                };
                if (ready) Step(r);
            }
        }

        static void Step(Routine r)
        {
            r.frame = Time.frameCount;
            try
            {
                while (r.stack.Count > 0)
                {
                    IEnumerator top = r.stack.Peek();
                    if (!top.MoveNext())
                    {
                        r.stack.Pop();
                        continue;
                    }
                    r.wait = top.Current;
                    if (r.wait is IEnumerator nested)
                    {
                        r.stack.Push(nested);
                        continue;
                    }
                    if (r.wait is Coroutine c && c.done) continue;
                    if (r.wait is WaitForSeconds w) r.until = Time.time + w.seconds;
                    return;
                }
            }
            catch (Exception e) { Debug.LogException(e); }
            r.handle.done = true;
            routines.Remove(r);
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress is 0.9 from the moment the load is requested, while Unity's rises from 0 and
        /// holds at 0.9 only while scene activation waits.
        /// </summary>
        public float progress => isDone ? 1f : 0.9f;
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// This moves in the same 1/60 s steps as unscaledTime and stands still within a frame,
        /// while Unity's reads the real clock.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Advance()
        {
            frameCount++;
            // Each frame is a fixed 1/60 s of unscaled time, and 1/60 s times timeScale of scaled
            // time, whatever the wall clock does. Unity measures the real time between frames.
            unscaledDeltaTime = Engine.FrameTime;
            unscaledTime += unscaledDeltaTime;
            deltaTime = Engine.FrameTime * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
