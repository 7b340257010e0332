// Stand-in for Unity's Debug (writes to the console), Application, PlayerPrefs (kept in a file under
// persistentDataPath), Screen, SystemInfo, Input and their enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityStandIn;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

    public static class Debug
    {
        public static bool isDebugBuild { get { return Engine.isDebugBuild; } }
        static void Write(LogType type, object message, string stackTrace = null)
        {
            var text = message == null ? "Null" : message.ToString();
            stackTrace = stackTrace ?? CallerTrace();
            var prefix = type == LogType.Log ? "" : type + ": ";
            var line = prefix + text + (type == LogType.Exception ? "\n" + stackTrace : "");
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) Console.Error.WriteLine(line); else Console.WriteLine(line);
            Application.Raise(text, stackTrace, type);
        }
        /// <summary>The stack from the caller of Debug on, as Unity hands its log listeners.</summary>
        static string CallerTrace()
        {
            int own = new System.Diagnostics.StackTrace().GetFrames().TakeWhile(f => f.GetMethod().DeclaringType == typeof(Debug)).Count();
            return new System.Diagnostics.StackTrace(own, true).ToString();
        }
        public static void Log(object message) { Write(LogType.Log, message); }
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { LogFormat(format, args); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { LogWarningFormat(format, args); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { LogErrorFormat(format, args); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message); }
        public static void Break() { }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }
        internal static void Reset()
        {
            logMessageReceived = null;
            logMessageReceivedThreaded = null;
            openedURLs.Clear();
            Input.touches.Clear();
        }

        public static string persistentDataPath { get { Directory.CreateDirectory(Engine.persistentDataPath); return Engine.persistentDataPath; } }
        public static string temporaryCachePath { get { var p = Path.Combine(persistentDataPath, "Cache"); Directory.CreateDirectory(p); return p; } }
        public static string dataPath { get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        /// <summary>
        /// This is always LinuxPlayer here, whatever the host, unlike Unity, which reports the
        /// platform actually running; isEditor and isPlaying are likewise fixed.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static string version { get; set; } = "1.0";
        public static string bundleIdentifier { get; set; } = "com.soltavex.player";
        public static string identifier { get { return bundleIdentifier; } }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate
        {
            get { return s_targetFrameRate; }
            set { s_targetFrameRate = value; if (value > 0) Engine.frameDeltaTime = 1f / value; }
        }
        static int s_targetFrameRate = -1;
        /// <summary>URLs the game asked to open, latest last (no browser here).</summary>
        public static readonly List<string> openedURLs = new List<string>();
        /// <summary>
        /// No browser is opened here, unlike Unity. The URL is appended to openedURLs and logged,
        /// so code can check what was requested.
        /// </summary>
        public static void OpenURL(string url) { openedURLs.Add(url); Debug.Log("Application.OpenURL: " + url); }
        public static void Quit() { Engine.Quit(); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_prefs;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
        static Dictionary<string, object> Prefs
        {
            get
            {
                if (s_prefs == null)
                {
                    s_prefs = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : null;
                    s_prefs = s_prefs ?? new Dictionary<string, object>();
                }
                return s_prefs;
            }
        }
        internal static void Reload() { s_prefs = null; }
        /// <summary>
        /// Every set writes the whole file at once, unlike Unity, which keeps changes in memory
        /// until Save or quit.
        /// </summary>
        static void Set(string key, object value) { Prefs[key] = value; Save(); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Prefs.TryGetValue(key, out var v) && (v is long || v is int) ? Convert.ToInt32(v) : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Prefs.TryGetValue(key, out var v) && (v is double || v is float || v is long) ? Convert.ToSingle(v) : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Prefs)); }
    }

    public static class Screen
    {
        public static int width { get; set; } = 750;
        public static int height { get; set; } = 1334;
        public static float dpi { get; set; } = 326f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// This is always "PC" here, unlike Unity, which reports the device's model.
        /// </summary>
        public static string deviceModel { get { return "PC"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        public static readonly List<Touch> touches = new List<Touch>();
        public static int touchCount { get { return touches.Count; } }
        public static Touch GetTouch(int index) { return touches[index]; }
    }

}
