// Stand-in for the Unity engine's player loop: lifecycle messages by reflection (respecting
// [DefaultExecutionOrder]), coroutines, end-of-frame destruction and scene loading through a
// registry of scene builders that the host fills in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float due)> destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static List<Component> deferred;
        internal static string pendingScene;

        /// <summary>Exceptions thrown by scripts; like Unity, the loop logs them and goes on.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static void RegisterScene(string name, Action build) => scenes[name] = build;
        public static bool HasScene(string name) => scenes.ContainsKey(name);

        /// <summary>Turns a new object tree into a prefab asset: it takes no part in the loop and survives scene loads.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            go.transform.SetParentRaw(null);
            roots.Remove(go);
            go.isAsset = true;
            return go;
        }

        /// <summary>Destroys every object, kept ones too, and clears the clock: a fresh start for a test.</summary>
        public static void Reset()
        {
            foreach (GameObject go in roots.ToList()) DestroyNow(go);
            roots.Clear(); behaviours.Clear(); destroyQueue.Clear(); Exceptions.Clear();
            pendingScene = null; deferred = null;
            SceneManager.activeScene = default;
            Time.Reset();
            Application.ResetStandIn();
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            var stack = new Stack<GameObject>(roots.Where(r => r != null && !r.isAsset).Reverse());
            while (stack.Count > 0)
            {
                GameObject go = stack.Pop();
                if (go == null) continue;
                yield return go;
                for (int i = go.transform.children.Count - 1; i >= 0; i--) stack.Push(go.transform.children[i].gameObject);
            }
        }

        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        static int Order(MonoBehaviour b)
        {
            Type t = b.GetType();
            if (!orders.TryGetValue(t, out int order)) orders[t] = order = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return order;
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return methods[(type, name)] = m;
        }

        internal static void Call(MonoBehaviour b, string name, params object[] args)
        {
            MethodInfo m = FindMethod(b.GetType(), name);
            if (m == null) return;
            try
            {
                object r = m.Invoke(b, m.GetParameters().Length == 0 ? null : args);
                if (r is IEnumerator routine) b.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Report(e.InnerException); }
        }

        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        internal static void Created(Component c)
        {
            // While a scene builds, a new behaviour's Awake and OnEnable wait until the builder
            // returns, as for objects loaded with a scene; otherwise they run at once if its
            // object is active, as after Unity's AddComponent.
            if (c is MonoBehaviour b && !Register(b) && c.gameObject.activeInHierarchy) Wake(b);
        }

        /// <summary>Adds a behaviour to the loop; true when a scene is being built and waking waits for its end.</summary>
        internal static bool Register(MonoBehaviour b)
        {
            behaviours.Add(b);
            if (deferred == null || b.gameObject.IsAsset) return deferred != null;
            deferred.Add(b);
            return true;
        }

        static void Wake(MonoBehaviour b)
        {
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.enabled && b.gameObject.activeInHierarchy && b != null) Call(b, "OnEnable");
        }

        static IEnumerable<GameObject> ActiveTree(GameObject go)
        {
            if (!go.activeSelf) yield break;
            yield return go;
            foreach (Transform t in go.transform.children.ToList())
                foreach (GameObject g in ActiveTree(t.gameObject)) yield return g;
        }

        internal static void Activate(GameObject go)
        {
            if (deferred != null || !go.activeInHierarchy) return;
            foreach (GameObject g in ActiveTree(go).ToList())
                foreach (MonoBehaviour b in g.GetComponents<MonoBehaviour>()) Wake(b);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (GameObject g in ActiveTree(go).ToList())
                foreach (MonoBehaviour b in g.GetComponents<MonoBehaviour>())
                {
                    b.StopAllCoroutines();
                    if (b.awoken && b.enabled) Call(b, "OnDisable");
                }
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (obj != null) destroyQueue.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is Transform t) obj = t.gameObject;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                bool active = go.activeInHierarchy;
                foreach (Component c in go.components.ToList()) DestroyComponent(c, active);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                roots.Remove(go);
                go.destroyed = true;
            }
            else if (obj is Component c)
            {
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c is MonoBehaviour b)
            {
                b.StopAllCoroutines();
                if (b.awoken && active && b.enabled) Call(b, "OnDisable");
                if (b.awoken) Call(b, "OnDestroy");
                behaviours.Remove(b);
            }
            c.destroyed = true;
        }

        /// <summary>Sends OnApplicationFocus or OnApplicationPause to every active behaviour, as Unity
        /// does when the program gains or loses focus, or goes to and comes back from the background.</summary>
        public static void ApplicationFocus(bool hasFocus) => Broadcast("OnApplicationFocus", hasFocus);
        public static void ApplicationPause(bool paused) => Broadcast("OnApplicationPause", paused);
        static void Broadcast(string message, bool value)
        {
            foreach (MonoBehaviour b in behaviours.ToList()) if (b != null && b.isActiveAndEnabled) Call(b, message, value);
        }

        /// <summary>Runs one frame of deltaTime seconds (before Time.timeScale).</summary>
        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            Application.DeliverQueuedDeepLinks();
            // Physics steps once per frame with the scaled delta and no FixedUpdate message is
            // ever sent, unlike Unity, which runs both on a fixed timestep.
            Physics.Simulate(Time.deltaTime);
            var snapshot = behaviours.OrderBy(Order).ToList();
            foreach (MonoBehaviour b in snapshot)
                if (b != null && !b.started && b.awoken && b.isActiveAndEnabled) { b.started = true; Call(b, "Start"); }
            foreach (MonoBehaviour b in snapshot) if (b != null && b.started && b.isActiveAndEnabled) Call(b, "Update");
            foreach (MonoBehaviour b in snapshot) if (b != null) b.RunCoroutines(false);
            foreach (MonoBehaviour b in snapshot) if (b != null && b.started && b.isActiveAndEnabled) Call(b, "LateUpdate");
            // End-of-frame coroutines resume right after LateUpdate, since nothing is rendered
            // here, whereas Unity resumes them after rendering.
            foreach (MonoBehaviour b in snapshot) if (b != null) b.RunCoroutines(true);
            EndOfFrame();
        }

        static void EndOfFrame()
        {
            DestroyDue();
            if (pendingScene == null) return;
            string name = pendingScene;
            pendingScene = null;
            foreach (GameObject go in roots.Where(r => !r.keepOnLoad).ToList()) DestroyNow(go);
            SceneManager.activeScene = new Scene(name);
            deferred = new List<Component>();
            try { scenes[name](); }
            finally
            {
                var built = deferred;
                deferred = null;
                foreach (Component c in built.OrderBy(c => Order((MonoBehaviour)c)))
                    if (c != null && c.gameObject.activeInHierarchy) Wake((MonoBehaviour)c);
            }
            SceneManager.RaiseLoaded();
            DestroyDue();
        }

        /// <summary>Destroys what is due; what a scene's Awake destroys goes before any Start runs.</summary>
        static void DestroyDue()
        {
            foreach (var item in destroyQueue.Where(d => d.due <= Time.time).ToList())
            {
                destroyQueue.Remove(item);
                DestroyNow(item.obj);
            }
        }
    }
}
