// Stand-in for the Unity engine's runtime services: Time, Debug (to Player.log), Application,
// Screen, Input, SceneManager, Resources and the inspector attributes.
using System;
using System.Collections.Concurrent;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            // Unity clamps each frame's deltaTime to Time.maximumDeltaTime. Here the step is used
            // as given, however long it is.
            deltaTime = dt * timeScale;
            time += deltaTime;
            frameCount++;
        }
        internal static void Reset() { timeScale = 1f; deltaTime = unscaledDeltaTime = time = unscaledTime = 0f; frameCount = 0; }
    }

    public static class Debug
    {
        static StreamWriter log;
        static string logPath;
        static readonly object gate = new object();

        static void Write(string level, object message)
        {
            lock (gate)
            {
                string path = Path.Combine(Application.persistentDataPath, "Player.log");
                if (path != logPath)
                {
                    log?.Dispose();
                    Directory.CreateDirectory(Application.persistentDataPath);
                    log = new StreamWriter(path, true) { AutoFlush = true };
                    logPath = path;
                }
                log.WriteLine(level + message);
            }
        }
        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception e) => Write("Exception: ", e);
        public static void DrawLine(Vector3 a, Vector3 b, Color c, float duration = 0f) { }
    }

    public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer, WindowsPlayer, OSXPlayer }

    public static class Application
    {
        static readonly ConcurrentQueue<string> deepLinks = new ConcurrentQueue<string>();
        public static event Action<string> deepLinkActivated;
        public static string absoluteURL { get; private set; } = "";
        public static bool isQuitting { get; private set; }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// The version and platform are fixed values here. Unity reports those of the running
        /// build.
        /// </summary>
        public static string version => "1.0.0";
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;

        public static string persistentDataPath
        {
            get
            {
                // Unity reads no such environment variable. Its default path on Linux also has a
                // company folder and a product folder under ~/.config/unity3d, not just one
                // folder.
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "EndlessCycle");
                Directory.CreateDirectory(path);
                return path;
            }
        }
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string dataPath => AppContext.BaseDirectory;

        /// <summary>Set by the host: what Quit does (the host ends its loop).</summary>
        public static Action quitHandler;
        public static void Quit() { isQuitting = true; quitHandler?.Invoke(); }
        public static void OpenURL(string url) => Networking.StandInBrowser.Open(url);
        public static bool CanStreamedLevelBeLoaded(string levelName) => EngineLoop.HasScene(levelName);

        /// <summary>Stand-in only: hands a deep link to the game on the next frame (any thread may call it).</summary>
        public static void DeliverDeepLink(string url) => deepLinks.Enqueue(url);

        internal static void DeliverQueuedDeepLinks()
        {
            while (deepLinks.TryDequeue(out string url))
            {
                absoluteURL = url;
                try { deepLinkActivated?.Invoke(url); }
                catch (Exception e) { EngineLoop.Report(e); }
            }
        }
        internal static void ResetStandIn()
        {
            deepLinkActivated = null;
            absoluteURL = "";
            isQuitting = false;
            while (deepLinks.TryDequeue(out _)) { }
        }
    }

    public class AudioListener : Behaviour { public static bool pause { get; set; } }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class Screen
    {
        /// <summary>
        /// Screen sizes are plain settable values here that stay at 1920 by 1080 unless changed. In
        /// Unity they are read-only and follow the real window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static Rect safeArea { get; set; } = new Rect(0, 0, 1920, 1080);
        public static int sleepTimeout { get; set; }
    }

    public enum KeyCode { None, Space, Escape, Return, UpArrow, DownArrow, LeftArrow, RightArrow, W, A, S, D }

    /// <summary>No keyboard or joystick here: axes rest at zero and keys are up.</summary>
    public static class Input
    {
        /// <summary>
        /// Unity throws an ArgumentException for an axis name that is not set up. Here every name
        /// gives zero.
        /// </summary>
        public static float GetAxis(string axisName) => 0f;
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public byte[] bytes { get; }
        public TextAsset(string text) { this.text = text; bytes = System.Text.Encoding.UTF8.GetBytes(text); }
    }

    public static class Resources
    {
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        /// <summary>
        /// Only requests for exactly TextAsset or Sprite find anything here. Unity's Resources.Load
        /// also returns subclasses of the requested type and other kinds of asset.
        /// </summary>
        public static Object Load(string path, Type type)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            if (!Directory.Exists(dir)) return null;
            foreach (string file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
            {
                if (type == typeof(TextAsset) && !file.EndsWith(".png"))
                    return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
                if (type == typeof(Sprite) && file.EndsWith(".png"))
                {
                    byte[] png = File.ReadAllBytes(file);
                    int w = png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19], h = png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23];
                    Sprite s = Sprite.Create(new Texture2D(w, h), new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f));
                    s.name = Path.GetFileName(path);
                    return s;
                }
            }
            return null;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class DefaultExecutionOrder : Attribute
    {
        public int order { get; }
        public DefaultExecutionOrder(int order) { this.order = order; }
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; }
        public Scene(string name) { this.name = name; }
        public bool IsValid() => name != null;
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        internal static Scene activeScene;
        public static event System.Action<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => activeScene;
        public static void LoadScene(string sceneName)
        {
            if (!EngineLoop.HasScene(sceneName)) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings"); return; }
            EngineLoop.pendingScene = sceneName;
        }
        /// <summary>
        /// Unity loads the scene at this build index. Here the call only logs an error and loads
        /// nothing.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) => Debug.LogError("Scenes load by name here: " + sceneBuildIndex);
        internal static void RaiseLoaded() => sceneLoaded?.Invoke(activeScene, LoadSceneMode.Single);
    }
}
