// Stand-in for the Unity engine's player loop: scene loading, the frame loop with its messages,
// coroutines, Time, Application, Input, Debug and Resources. Engine is this stand-in's own class,
// the host's part: it registers scene builders, presses keys and runs frames. Nothing here is
// Unity's own code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static readonly Queue<KeyValuePair<string, AsyncOperation>> loads = new Queue<KeyValuePair<string, AsyncOperation>>();
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static bool building, inEndOfFrame;
        private static double frameStart;
        internal static bool quit;
        internal static Scene activeScene;
        internal static float time, deltaTime, levelLoadTime;
        internal static int frameCount;

        /// <summary>Registers how the scene of that name is built, standing in for the scene file.</summary>
        public static void AddScene(string name, Action build) => builders[name] = build;

        /// <summary>Holds the key down during the next frame.</summary>
        public static void Press(KeyCode key) => pressed.Add(key);

        public static bool QuitRequested => quit;

        /// <summary>Runs frames until Application.Quit, calling beforeFrame ahead of each.</summary>
        public static void Run(Action beforeFrame = null)
        {
            while (!quit)
            {
                beforeFrame?.Invoke();
                Frame();
            }
        }

        /// <summary>Destroys every object and clears the clocks, the queued loads and the quit request.</summary>
        public static void Reset()
        {
            Unload();
            loads.Clear();
            pressed.Clear();
            quit = false;
            activeScene = default;
            time = deltaTime = levelLoadTime = 0;
            frameCount = 0;
            frameStart = clock.Elapsed.TotalSeconds;
            Debug.Close();
        }

        public static void Frame()
        {
            double now = clock.Elapsed.TotalSeconds;
            deltaTime = (float)(now - frameStart);
            frameStart = now;
            time += deltaTime;
            frameCount++;

            // At most one queued load is taken per frame, and it replaces the whole scene at once
            // before any scripts run; Unity spreads a load over frames.
            if (loads.Count > 0) Load(loads.Dequeue());

            foreach (MonoBehaviour mb in Live<MonoBehaviour>().Where(m => !m.started && m.isActiveAndEnabled).ToArray())
            {
                mb.started = true;
                Call(mb, "Start");
            }
            foreach (MonoBehaviour mb in Live<MonoBehaviour>().Where(m => m.started && m.isActiveAndEnabled).ToArray())
                Call(mb, "Update");
            Resume(false);
            // Clips are sampled at Time.time since the engine started, not from when Play was
            // called as in Unity.
            foreach (Animation anim in Live<Animation>().Where(a => a.isPlaying && a.isActiveAndEnabled).ToArray())
                foreach (AnimationState state in anim)
                    state.clip.SampleAnimation(anim.gameObject, state.clip.length > 0 ? time % state.clip.length : 0);
            foreach (MonoBehaviour mb in Live<MonoBehaviour>().Where(m => m.started && m.isActiveAndEnabled).ToArray())
                Call(mb, "LateUpdate");
            inEndOfFrame = true;
            Resume(true);
            inEndOfFrame = false;
            pressed.Clear();
            Debug.Flush();

            if (Application.targetFrameRate > 0)
            {
                double wait = frameStart + 1.0 / Application.targetFrameRate - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }

        /// <summary>The active scene's components; unloading takes destroyed objects out of the scene.</summary>
        internal static IEnumerable<T> Live<T>() => objects.SelectMany(o => o.components.OfType<T>());

        internal static bool IsPressed(KeyCode key) => pressed.Contains(key);

        internal static AsyncOperation QueueLoad(string sceneName)
        {
            if (!builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            AsyncOperation op = new AsyncOperation();
            loads.Enqueue(new KeyValuePair<string, AsyncOperation>(sceneName, op));
            return op;
        }

        private static void Load(KeyValuePair<string, AsyncOperation> load)
        {
            Unload();
            activeScene = new Scene(load.Key);
            levelLoadTime = time;
            building = true;
            try { builders[load.Key](); }
            finally { building = false; }
            foreach (Component c in objects.SelectMany(o => o.components).ToArray()) Added(c);
            load.Value.isDone = true;
        }

        private static void Unload()
        {
            Component[] components = Live<Component>().ToArray();
            // Only OnDestroy runs on unload; Unity calls OnDisable first on enabled behaviours.
            foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>()) Call(mb, "OnDestroy");
            foreach (Component c in components) c.destroyed = true;
            objects.Clear();
            coroutines.Clear();
        }

        /// <summary>Awake and OnEnable, at once, or after the builder for a scene being loaded.</summary>
        internal static void Added(Component c)
        {
            if (building || !(c is Behaviour b) || b.awoken) return;
            b.awoken = true;
            if (c is MonoBehaviour mb)
            {
                Call(mb, "Awake");
                if (mb.enabled) Call(mb, "OnEnable");
            }
        }

        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        /// <summary>Calls a message method of any access with no argument or one; false when it has none.</summary>
        internal static bool Call(MonoBehaviour mb, string name, object value = null)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(mb.GetType(), name);
            if (!methods.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = mb.GetType(); method == null && t != null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                methods[key] = method;
            }
            if (method == null) return false;
            try
            {
                object result = method.Invoke(mb, method.GetParameters().Length == 0 ? null : new[] { value });
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        internal static void Step(Coroutine c)
        {
            coroutines.Remove(c);
            try
            {
                if (!c.routine.MoveNext()) return;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return;
            }
            c.wait = c.routine.Current;
            c.readyFrame = c.wait is WaitForEndOfFrame && !inEndOfFrame ? frameCount : frameCount + 1;
            if (c.wait is WaitForSeconds w) w.resumeAt = time + w.seconds;
            coroutines.Add(c);
        }

        private static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!coroutines.Contains(c) || c.readyFrame > frameCount || (c.wait is WaitForEndOfFrame) != endOfFrame) continue;
                if (c.owner.destroyed) { coroutines.Remove(c); continue; }
                bool ready = c.wait is WaitForSeconds w ? time >= w.resumeAt
                    : c.wait is AsyncOperation op ? op.isDone : true;
                if (ready) Step(c);
            }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float resumeAt;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }

        /// <summary>
        /// Only 0 or 1 here, whereas Unity reports values in between while a scene loads.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
    }

    public static class Time
    {
        /// <summary>
        /// Nothing reads timeScale here, so Time.time and deltaTime never slow down or stop, unlike
        /// Unity.
        /// </summary>
        public static float timeScale = 1f;
        public static float time => Engine.time;
        public static float deltaTime => Engine.deltaTime;
        public static float timeSinceLevelLoad => Engine.time - Engine.levelLoadTime;
        public static int frameCount => Engine.frameCount;
    }

    public enum SystemLanguage { Chinese, ChineseSimplified, ChineseTraditional, English }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static SystemLanguage systemLanguage = SystemLanguage.English;

        /// <summary>This project's player settings, which name its data folder.</summary>
        public static string companyName = "Galbevio";
        public static string productName = "galbevio3d_bench";

        public static void Quit() => Engine.quit = true;

        /// <summary>As a Linux player: $XDG_CONFIG_HOME (or ~/.config)/unity3d/company/product.</summary>
        public static string persistentDataPath
        {
            get
            {
                string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                if (string.IsNullOrEmpty(config)) config = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? ".", ".config");
                string path = Path.Combine(config, "unity3d", companyName, productName);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>The StreamingAssets folder that the build lays beside the program.</summary>
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    }

    /// <summary>
    /// Only Escape is defined, unlike Unity's full set of key codes.
    /// </summary>
    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        /// <summary>
        /// True only in the frame after Engine.Press, unlike Unity, which reports a key for as long
        /// as it is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => Engine.IsPressed(key);
    }

    public static class Resources
    {
        /// <summary>
        /// Returns only components of the active scene's objects; Unity's version also returns
        /// loaded assets and objects outside the scene.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.Live<T>().ToArray();

        /// <summary>
        /// Done at once, and frees nothing.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() => new StackTrace(1, true).ToString();
    }

    /// <summary>Writes to Player.log in persistentDataPath, as a player does; errors also go to stderr.</summary>
    public static class Debug
    {
        private static StreamWriter log;

        public static void Log(object message) => Write(message?.ToString() ?? "Null");

        public static void LogError(object message)
        {
            Write(message?.ToString() ?? "Null");
            Console.Error.WriteLine(message);
        }

        public static void LogException(Exception exception) => LogError(exception);

        /// <summary>
        /// Draws nothing, unlike Unity.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

        private static void Write(string message)
        {
            if (log == null) log = new StreamWriter(Path.Combine(Application.persistentDataPath, "Player.log"), true);
            log.WriteLine(message);
        }

        internal static void Flush() => log?.Flush();

        internal static void Close()
        {
            log?.Dispose();
            log = null;
        }
    }

    namespace SceneManagement
    {
        public struct Scene
        {
            public string name { get; }

            internal Scene(string name) { this.name = name; }
        }

        public static class SceneManager
        {
            public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.QueueLoad(sceneName);

            public static Scene GetActiveScene() => Engine.activeScene;
        }
    }
}
