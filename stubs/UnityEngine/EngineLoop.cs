// Stand-in for Unity's player loop: the one entry for the host program and the tests.
// Boot, Step (one frame), Run (seconds of 1/60 frames), Reset, and the application messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<(Object obj, float at)> delayedDestroy = new List<(Object, float)>();

        // ---- Public entry ------------------------------------------------------

        /// <summary>Loads the game assembly, runs [RuntimeInitializeOnLoadMethod] methods (BeforeSceneLoad
        /// ones first) and loads the first scene right away (Awake/OnEnable now, Start on the first Step).</summary>
        public static void Boot(string firstScene = "Menu")
        {
            Assembly.Load("Witherlight");
            var methods = new List<(MethodInfo m, RuntimeInitializeLoadType when)>();
            foreach (Assembly a in GameAssemblies())
                foreach (Type t in SafeTypes(a))
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attr != null) methods.Add((m, attr.loadType));
                    }
            // This stub runs every method that is not AfterSceneLoad in reflection discovery
            // order. Unity instead runs them in phases: SubsystemRegistration, then
            // AfterAssembliesLoaded, then BeforeSplashScreen, then BeforeSceneLoad.
            foreach (var (m, when) in methods)
                if (when != RuntimeInitializeLoadType.AfterSceneLoad) Invoke(m);
            LoadSceneNow(firstScene);
            foreach (var (m, when) in methods)
                if (when == RuntimeInitializeLoadType.AfterSceneLoad) Invoke(m);
        }

        /// <summary>One frame: time, Start, Update, coroutines, LateUpdate, destroys, scene loads.</summary>
        public static void Step(float dt = 1f / 60f)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.unscaledTime += dt;
            Time.time += Time.deltaTime;

            for (int i = delayedDestroy.Count - 1; i >= 0; i--)
                if (Time.time >= delayedDestroy[i].at) { pendingDestroy.Add(delayedDestroy[i].obj); delayedDestroy.RemoveAt(i); }

            List<Component> live = LiveComponents(false);
            foreach (Component c in live)
                if (c.enableDelivered && !c.started && !c.destroyed) { c.started = true; Messages.Send(c, "Start"); }
            foreach (Component c in live)
                if (c.enableDelivered && c.started && !c.destroyed) Messages.Send(c, "Update");
            Coroutines.Tick();
            foreach (Component c in live)
                if (c.enableDelivered && c.started && !c.destroyed) Messages.Send(c, "LateUpdate");

            FlushDestroys();
            ProcessSceneLoads();
        }

        /// <summary>Runs frames of 1/60 s for the given seconds.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds * 60f));
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>For tests: destroys every live object (DontDestroyOnLoad ones too), clears the
        /// Resources cache, coroutines and pending loads; timeScale 1, clocks and frame count 0.</summary>
        public static void Reset()
        {
            foreach (GameObject go in roots.ToArray()) DestroyNow(go);
            roots.Clear();
            pendingDestroy.Clear();
            delayedDestroy.Clear();
            Coroutines.Clear();
            Resources.ClearCache();
            SceneManager.pending.Clear();
            Time.timeScale = 1f;
            Time.deltaTime = Time.unscaledDeltaTime = Time.time = Time.unscaledTime = 0f;
            Time.frameCount = 0;
        }

        public static void SendApplicationPause(bool paused)
        {
            foreach (Component c in LiveComponents(false)) Messages.Send(c, "OnApplicationPause", paused);
        }

        public static void SendApplicationQuit()
        {
            foreach (Component c in LiveComponents(false)) Messages.Send(c, "OnApplicationQuit");
        }

        // ---- Registry ----------------------------------------------------------

        internal static void AddRoot(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
        internal static void RemoveRoot(GameObject go) => roots.Remove(go);
        internal static int RootIndex(GameObject go) => roots.IndexOf(go);
        internal static GameObject[] Roots() => roots.ToArray();

        /// <summary>Components of live objects in hierarchy order (active objects only unless includeInactive).</summary>
        internal static List<Component> LiveComponents(bool includeInactive)
        {
            var list = new List<Component>();
            foreach (GameObject root in roots.ToArray()) Collect(root.transform, includeInactive, list);
            return list;
        }

        static void Collect(Transform t, bool includeInactive, List<Component> list)
        {
            GameObject go = t.gameObject;
            if (go.destroyed || (!includeInactive && !go.m_active)) return;
            list.AddRange(go.components);
            foreach (Transform c in t.children) Collect(c, includeInactive, list);
        }

        internal static IEnumerable<Assembly> GameAssemblies()
        {
            Assembly engine = typeof(Object).Assembly;
            return AppDomain.CurrentDomain.GetAssemblies().Where(a =>
                a == engine || a.GetReferencedAssemblies().Any(n => n.Name == engine.GetName().Name));
        }

        internal static Type[] SafeTypes(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }

        static void Invoke(MethodInfo m)
        {
            try { m.Invoke(null, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        // ---- Lifecycle ---------------------------------------------------------

        /// <summary>Brings one component's Awake/OnEnable/OnDisable in line with its object's activity and enabled flag.</summary>
        internal static void Sync(Component c)
        {
            if (GameObject.building || c.destroyed) return;
            GameObject go = c.gameObject;
            if (go.activeInHierarchy && !c.awoken)
            {
                c.awoken = true;
                Messages.Send(c, "Awake");
            }
            bool want = !c.destroyed && go.activeInHierarchy && (!(c is Behaviour b) || b.m_enabled);
            if (want && !c.enableDelivered)
            {
                c.enableDelivered = true;
                Messages.Send(c, "OnEnable");
            }
            else if (!want && c.enableDelivered)
            {
                c.enableDelivered = false;
                // This also runs when only a behaviour's enabled flag is cleared. In Unity,
                // disabling a MonoBehaviour leaves its coroutines running; only deactivating or
                // destroying the object stops them.
                Coroutines.StopAll(c);
                Messages.Send(c, "OnDisable");
            }
        }

        /// <summary>Sync for every component of the object and its descendants, in hierarchy order.</summary>
        internal static void SyncHierarchy(GameObject go)
        {
            if (GameObject.building || go.destroyed) return;
            foreach (Component c in go.components.ToArray()) Sync(c);
            foreach (Transform child in go.transform.children.ToArray()) SyncHierarchy(child.gameObject);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (delay > 0f) delayedDestroy.Add((obj, Time.time + delay));
            else if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        static void FlushDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    var all = new List<GameObject>();
                    Subtree(go, all);
                    foreach (GameObject g in all)
                        foreach (Component c in g.components.ToArray())
                            if (c.enableDelivered) { c.enableDelivered = false; Coroutines.StopAll(c); Messages.Send(c, "OnDisable"); }
                    foreach (GameObject g in all)
                        foreach (Component c in g.components.ToArray())
                            if (c.awoken) Messages.Send(c, "OnDestroy");
                    foreach (GameObject g in all)
                    {
                        foreach (Component c in g.components) { c.destroyed = true; Coroutines.StopAll(c); }
                        g.destroyed = true;
                    }
                    Transform t = go.transform;
                    if (t.m_parent != null) t.m_parent.children.Remove(t);
                    else roots.Remove(go);
                    break;
                case Transform _:
                    // Destroying a transform is silently ignored here, whereas Unity logs an error
                    // and leaves it in place.
                    break;                                  // a transform goes only with its object
                case Component comp:
                    if (comp.enableDelivered) { comp.enableDelivered = false; Coroutines.StopAll(comp); Messages.Send(comp, "OnDisable"); }
                    if (comp.awoken) Messages.Send(comp, "OnDestroy");
                    Coroutines.StopAll(comp);
                    comp.destroyed = true;
                    comp.gameObject.components.Remove(comp);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void Subtree(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform c in go.transform.children) Subtree(c.gameObject, all);
        }

        // ---- Scenes ------------------------------------------------------------

        static void ProcessSceneLoads()
        {
            foreach (AsyncOperation op in SceneManager.pending.ToArray())
            {
                if (!op.allowSceneActivation) { op.progress = 0.9f; continue; }
                SceneManager.pending.Remove(op);
                LoadSceneNow(op.sceneName);
                op.progress = 1f;
                op.isDone = true;
            }
        }

        /// <summary>Destroys the old scene's objects (not DontDestroyOnLoad ones) and builds the new one.</summary>
        static void LoadSceneNow(string name)
        {
            foreach (GameObject go in roots.ToArray())
                if (!go.dontDestroyOnLoad) DestroyNow(go);
            List<GameObject> built = SceneLoader.LoadScene(name);
            foreach (GameObject go in built) AddRoot(go);
            foreach (GameObject go in built) SyncHierarchy(go);
        }
    }
}
