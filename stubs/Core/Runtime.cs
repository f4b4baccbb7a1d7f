// Stand-in for the Unity engine's runtime services the scripts call: Time, Random, Debug, Application,
// PlayerPrefs, Input, Screen, Camera, SceneManager and the attributes on the scripts' fields and methods.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The loop's clock.
    /// </summary>
    public static class Time
    {
        static float _time, _unscaled, _delta;
        public static float time => _time;
        public static float unscaledTime => _unscaled;
        public static float deltaTime => EngineLoop.InFixedStep ? fixedDeltaTime : _delta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            _unscaled += dt;
            _delta = dt * timeScale; _time += _delta;
        }

        internal static void ResetClock() { _time = _unscaled = _delta = 0f; frameCount = 0; timeScale = 1f; }
    }

    /// <summary>
    /// Seedable random numbers.
    /// </summary>
    public static class Random
    {
        static System.Random _rng = new System.Random();
        public static void InitState(int seed) => _rng = new System.Random(seed);
        /// <summary>
        /// NextDouble never returns 1, so value lies in [0, 1) here; Unity's Random.value can also
        /// return 1.
        /// </summary>
        public static float value => (float)_rng.NextDouble();
        /// <summary>
        /// Max is excluded here as well, while Unity's float Range includes max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)_rng.NextDouble() * (max - min);
        public static int Range(int min, int max) => max <= min ? min : _rng.Next(min, max);
        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = Range(0f, Mathf.PI * 2f), r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
            }
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    /// <summary>
    /// The engine's log: written to the console (or wherever the host points it) and kept.
    /// </summary>
    public static class Debug
    {
        public static TextWriter Output = Console.Out;
        public static event Action<string, LogType> LogMessage;
        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            LogMessage?.Invoke(text, type);
            Output?.WriteLine(type == LogType.Log ? text : type + ": " + text);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception e) => Write(LogType.Exception, e);
        public static void DrawLine(Vector3 a, Vector3 b, Color color = default, float duration = 0f) { }
    }

    /// <summary>
    /// The running program: data folder, links opened, quit.
    /// </summary>
    public static class Application
    {
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-standin");
        /// <summary>
        /// Always true here; Unity reports false when scripts run in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static string version { get; set; } = "1.0";
        /// <summary>
        /// Only logs the link here; Unity opens the URL with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
        public static void Quit() => EngineLoop.Quit();
    }

    /// <summary>
    /// Key-value preferences, kept in a file in the data folder.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> _values;
        static string _loadedFrom;
        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (_values != null && _loadedFrom == File) return _values;
                _loadedFrom = File;
                _values = new Dictionary<string, string>();
                if (System.IO.File.Exists(File))
                    foreach (string line in System.IO.File.ReadAllLines(File))
                    {
                        int eq = line.IndexOf('=');
                        if (eq > 0) _values[line.Substring(0, eq)] = line.Substring(eq + 1);
                    }
                return _values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string v) ? v : defaultValue;
        /// <summary>
        /// This class writes the file only in Save; Unity also saves preferences when the
        /// application quits.
        /// </summary>
        public static void SetString(string key, string value) => Values[key] = value;
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            System.IO.File.WriteAllLines(File, Values.Select(p => p.Key + "=" + p.Value));
        }
    }

    public enum KeyCode { None, Tab, Escape, LeftAlt, RightAlt, LeftControl, RightControl, LeftShift, Space, F1 }

    /// <summary>
    /// Keyboard and mouse state, set by the host between frames.
    /// </summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> _downFrame = new Dictionary<KeyCode, int>();
        public static Vector3 mousePosition { get; set; }
        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _downFrame.TryGetValue(key, out int f) && f == Time.frameCount;

        /// <summary>Presses a key: down in the next frame, held until released.</summary>
        public static void Press(KeyCode key) { _held.Add(key); _downFrame[key] = Time.frameCount + 1; }
        /// <summary>Releases a key.</summary>
        public static void Release(KeyCode key) => _held.Remove(key);
        internal static void Clear() { _held.Clear(); _downFrame.Clear(); mousePosition = default; }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    [Serializable]
    public struct Resolution
    {
        public int width, height;
        public override string ToString() => width + " x " + height;
    }

    /// <summary>
    /// The window: a fixed 1920x1080 display.
    /// </summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// Always 1920x1080 here, even after SetResolution; Unity reports the display's actual
        /// resolution.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };
        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            // The new size applies at once here; Unity applies a resolution switch only when the
            // current frame finishes.
            width = w; height = h; fullScreen = mode != FullScreenMode.Windowed;
        }
    }

    /// <summary>
    /// An orthographic 2D camera.
    /// </summary>
    public partial class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float depth;
        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main
            => FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        /// <summary>
        /// Camera rotation is ignored here, and the view is treated as orthographic and looking
        /// along +z, with p.z added to the camera's z; Unity uses the camera's full transform and
        /// projection.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float h = orthographicSize, w = h * aspect;
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x / Screen.width * 2f - 1f) * w, c.y + (p.y / Screen.height * 2f - 1f) * h, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            float h = orthographicSize, w = h * aspect;
            Vector3 c = transform.position;
            return new Vector3(((p.x - c.x) / w + 1f) / 2f * Screen.width, ((p.y - c.y) / h + 1f) / 2f * Screen.height, p.z - c.z);
        }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public readonly RuntimeInitializeLoadType loadType;
        public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    public abstract class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public int order { get; set; }
    }

    /// <summary>
    /// Adds the named components when this one is added.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }

    /// <summary>
    /// Every loaded object of a type, prefabs and assets included.
    /// </summary>
    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => EngineLoop.AllObjects().OfType<T>().ToArray();
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// A loaded scene.
    /// </summary>
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool IsValid() => name != null;
    }

    /// <summary>
    /// Loads scenes through the host's loader (EngineLoop.SceneLoader), at the end of the frame.
    /// </summary>
    public static class SceneManager
    {
        public static readonly List<string> Scenes = new List<string> { "Main" };
        static Scene _active = new Scene { name = "Main", buildIndex = 0 };
        public static Scene GetActiveScene() => _active;
        public static void LoadScene(int buildIndex) => LoadScene(Scenes[buildIndex]);
        public static void LoadScene(string sceneName) => EngineLoop.RequestScene(sceneName);
        internal static void SetActive(string name) => _active = new Scene { name = name, buildIndex = Math.Max(0, Scenes.IndexOf(name)) };
    }
}
