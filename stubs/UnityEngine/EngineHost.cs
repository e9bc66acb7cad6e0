// The host's part of the engine stand-in: the live objects, the scenes the host registers, the
// engine messages found by name, and the frame loop behind one call, RunFrames. Not the engine:
// no rendering, no rigid-body simulation, no editor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal const int DontDestroySceneHandle = -1;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly HashSet<GameObject> registered = new HashSet<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static readonly List<string> sceneNames = new List<string>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        internal static readonly List<AsyncOperation> loads = new List<AsyncOperation>();

        /// Exceptions that engine messages threw; the engine logs them and goes on, and so does this.
        public static readonly List<Exception> Exceptions = new List<Exception>();
        /// Raised at the start and the end of each frame (the input stand-ins advance on them).
        public static event Action FrameStarted, FrameEnded;
        /// Raised by Reset, for the plug-in stand-ins to forget what the host set.
        public static event Action Resetting;
        internal static int ActiveSceneHandle { get; set; }
        /// True while a scene's objects are being built: they wake together when it ends.
        internal static bool Loading { get; private set; }

        /// Builds objects as a scene file would load them: nothing is sent while build runs; then
        /// every new active object gets Awake and OnEnable, as when a scene loads.
        public static void BuildScene(Action build)
        {
            var before = new HashSet<GameObject>(objects);
            bool outer = !Loading;
            Loading = true;
            try { build(); }
            finally { if (outer) Loading = false; }
            if (!outer) return;
            foreach (GameObject go in objects.ToArray())
                if (!before.Contains(go) && !go.destroyed && go.transform.parent == null && go.activeSelf) go.Activate();
        }

        /// Registers a scene under the next build index; build, if given, makes its objects when it loads.
        public static int RegisterScene(string name, Action build = null)
        {
            if (!sceneNames.Contains(name)) sceneNames.Add(name);
            if (build != null) sceneBuilders[name] = build;
            return sceneNames.IndexOf(name);
        }

        /// Destroys every object, forgets the scenes and starts time again, for a fresh run.
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            objects.Clear(); registered.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroy.Clear();
            sceneNames.Clear(); sceneBuilders.Clear(); loads.Clear(); Exceptions.Clear();
            ActiveSceneHandle = 0;
            Time.Reset();
            Resetting?.Invoke();
        }

        /// Runs count frames, each frameSeconds of unscaled time long.
        public static void RunFrames(int count, float frameSeconds = 1f / 60f)
        {
            for (int i = 0; i < count; i++) RunFrame(frameSeconds);
        }

        static void RunFrame(float dt)
        {
            Time.BeginFrame(dt);
            FrameStarted?.Invoke();
            StepLoads();
            RunStarts();
            // A frame with a positive timeScale runs exactly one fixed step, whatever frameSeconds
            // is; the engine runs as many fixed steps as fixedDeltaTime fits into the elapsed
            // time, which may be none or several.
            if (Time.timeScale > 0)
            {
                Time.inFixedStep = true;
                Broadcast("FixedUpdate");
                StepCoroutines(Coroutine.Phase.FixedUpdate);
                Time.inFixedStep = false;
                // The 2D physics step here comes after the coroutines waiting on
                // WaitForFixedUpdate, while the engine resumes those coroutines only after its
                // physics step.
                Physics2D.StepTriggers();
            }
            RunStarts();
            Broadcast("Update");
            StepInvokes();
            StepCoroutines(Coroutine.Phase.Update);
            Broadcast("LateUpdate");
            StepVisibility();
            StepCoroutines(Coroutine.Phase.EndOfFrame);
            FrameEnded?.Invoke();
            StepDestroy();
        }

        /// Rendering: a renderer that an enabled camera starts or stops seeing sends OnBecameVisible
        /// or OnBecameInvisible to the scripts on its object.
        static void StepVisibility()
        {
            GameObject[] live = LiveObjects().Where(g => g.activeInHierarchy).ToArray();
            Camera[] cameras = live.SelectMany(g => g.components.OfType<Camera>()).Where(c => c.enabled).ToArray();
            foreach (GameObject go in live)
                foreach (Renderer r in go.components.OfType<Renderer>().ToArray())
                {
                    bool seen = r.enabled && cameras.Any(c => c.Sees(r.bounds));
                    if (seen == r.isVisible) continue;
                    r.isVisible = seen;
                    foreach (Component c in go.components.ToArray())
                        if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Send(mb, seen ? "OnBecameVisible" : "OnBecameInvisible");
                }
        }

        internal static void Register(GameObject go)
        {
            if (registered.Add(go)) objects.Add(go);
        }

        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(g => !g.destroyed).ToArray();

        static IEnumerable<Behaviour> LiveBehaviours()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (c is Behaviour b && b.enabledField && !b.destroyed && b.awoken) yield return b;
            }
        }

        static void RunStarts()
        {
            foreach (Behaviour b in LiveBehaviours())
            {
                if (b.started || !b.isActiveAndEnabled || b.destroyed) continue;
                b.started = true;
                object r = Send(b, "Start");
                if (r is IEnumerator e && b is MonoBehaviour mb) StartCoroutine(mb, e, "Start");
            }
        }

        static void Broadcast(string message)
        {
            foreach (Behaviour b in LiveBehaviours())
                if (b.started && b.isActiveAndEnabled && !b.destroyed) Send(b, message);
        }

        /// Sends an engine message: the most derived method of that name, private ones included.
        internal static object Send(Object target, string name, object[] args = null)
        {
            MethodInfo m = FindMethod(target.GetType(), name, args?.Length ?? 0);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : args, null);
            }
            catch (Exception e)
            {
                LogException(e);
                return null;
            }
        }

        internal static bool Handles(Object target, string name, int argCount) => FindMethod(target.GetType(), name, argCount) != null;

        static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(mi => mi.Name == name && !mi.IsGenericMethodDefinition)
                    .OrderBy(mi => mi.GetParameters().Length == argCount ? 0 : 1)
                    .FirstOrDefault(mi => mi.GetParameters().Length == argCount || mi.GetParameters().Length == 0);
                if (found != null) break;
            }
            methods[key] = found;
            return found;
        }

        internal static void LogException(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine, methodName);
            coroutines.Add(c);
            c.Advance();
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (c.owner == (object)owner && (which == null || which(c))) { c.finished = true; coroutines.Remove(c); }
        }

        static void StepCoroutines(Coroutine.Phase phase)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.finished || c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.finished = true; coroutines.Remove(c); continue; }
                c.Step(phase);
                if (c.finished) coroutines.Remove(c);
            }
        }

        class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public float at, repeat;
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
            => invokes.Add(new Invocation { target = target, method = method, at = Time.time + time, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour target, string method)
            => invokes.RemoveAll(i => i.target == (object)target && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour target, string method)
            => invokes.Any(i => i.target == (object)target && (method == null || i.method == method));

        static void StepInvokes()
        {
            foreach (Invocation i in invokes.OrderBy(i => i.at).ToArray())
            {
                if (!invokes.Contains(i) || Time.time < i.at) continue;
                if (i.target.destroyed) { invokes.Remove(i); continue; }
                if (i.repeat > 0) i.at += i.repeat; else invokes.Remove(i);
                if (i.target.gameObject.activeInHierarchy) Send(i.target, i.method);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay) => pendingDestroy.Add((obj, Time.time + delay));

        static void StepDestroy()
        {
            foreach (var p in pendingDestroy.ToArray())
            {
                if (Time.time < p.at) continue;
                pendingDestroy.Remove(p);
                DestroyNow(p.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                bool active = go.activeInHierarchy;
                foreach (Component c in go.components.ToArray()) DestroyComponent(c, active);
                go.transform.SetParent(null, false);
                go.destroyed = true;
                objects.Remove(go);
                registered.Remove(go);
            }
            else if (obj is Component c && !(obj is Transform)) DestroyComponent(c, c.gameObject.activeInHierarchy);
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c.destroyed) return;
            if (c is Behaviour b && active) b.SendDisable();
            if (c is MonoBehaviour mb) { StopCoroutines(mb, null); CancelInvoke(mb, null); }
            if (c.awoken) Send(c, "OnDestroy");
            c.destroyed = true;
            if (!(c is Transform)) c.gameObject.components.Remove(c);
        }

        /// Unloads the active scene's objects (what DontDestroyOnLoad kept stays), makes the scene
        /// with that index active, builds it and sends OnLevelWasLoaded and sceneLoaded.
        /// The game's start: the first scene loads without OnLevelWasLoaded, as at the engine's start.
        public static void StartFirstScene(int index = 0) => LoadScene(index, false);

        internal static void LoadScene(int index) => LoadScene(index, true);

        static void LoadScene(int index, bool levelWasLoaded)
        {
            Scene old = SceneManager.GetActiveScene();
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null && go.sceneHandle != DontDestroySceneHandle) DestroyNow(go);
            ActiveSceneHandle = index;
            SceneManager.RaiseUnloaded(old);
            if (index >= 0 && index < sceneNames.Count && sceneBuilders.TryGetValue(sceneNames[index], out Action build)) BuildScene(build);
            foreach (GameObject go in levelWasLoaded ? objects.ToArray() : new GameObject[0])
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Send(mb, "OnLevelWasLoaded", new object[] { index });
            }
            SceneManager.RaiseLoaded(SceneManager.GetActiveScene());
        }

        static void StepLoads()
        {
            foreach (AsyncOperation op in loads.ToArray())
            {
                // A load with activation allowed finishes at the start of the next frame run, its
                // progress going straight to 0.9 and then 1, where the engine's progress rises as
                // the scene loads.
                op.progressValue = 0.9f;
                if (!op.allowSceneActivation) continue;
                loads.Remove(op);
                LoadScene(op.sceneIndex);
                op.progressValue = 1f;
                op.isDoneValue = true;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal int sceneIndex;
        internal float progressValue;
        internal bool isDoneValue;
        public bool allowSceneActivation = true;
        public float progress => progressValue;
        public bool isDone => isDoneValue;
        public int priority;
    }
}

namespace UnityEngine
{
    /// The inspector's part: sets a serialized field (private ones included) the way a scene or
    /// prefab file would, for the host that builds objects in code.
    public static class Inspector
    {
        public static T Set<T>(this T target, string field, object value)
        {
            for (System.Type t = target.GetType(); t != null; t = t.BaseType)
            {
                System.Reflection.FieldInfo f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (f == null) continue;
                f.SetValue(target, value);
                return target;
            }
            throw new System.MissingFieldException(target.GetType().Name, field);
        }

        public static object Get(this object target, string field)
        {
            for (System.Type t = target.GetType(); t != null; t = t.BaseType)
            {
                System.Reflection.FieldInfo f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (f != null) return f.GetValue(target);
            }
            throw new System.MissingFieldException(target.GetType().Name, field);
        }
    }
}
