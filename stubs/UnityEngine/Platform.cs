// Stand-in for the engine's Input, Screen, Application, QualitySettings, Cursor, PlayerPrefs and
// JsonUtility. Input, Screen and Application hold values the host sets; PlayerPrefs are kept in a
// file under Application.persistentDataPath; JsonUtility covers public and [SerializeField] fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Slash = 47,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    /// Keys the host presses and releases; Down and Up last the one frame after the change.
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pendingDown = new HashSet<KeyCode>(), pendingUp = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        public static Vector3 mousePosition;

        static Input()
        {
            EngineHost.FrameStarted += () =>
            {
                down = new HashSet<KeyCode>(pendingDown); up = new HashSet<KeyCode>(pendingUp);
                pendingDown.Clear(); pendingUp.Clear();
            };
            EngineHost.FrameEnded += () => { down.Clear(); up.Clear(); };
            EngineHost.Resetting += () => { held.Clear(); pendingDown.Clear(); pendingUp.Clear(); down.Clear(); up.Clear(); };
        }

        public static void Press(KeyCode key) { if (held.Add(key)) pendingDown.Add(key); }
        public static void Release(KeyCode key) { if (held.Remove(key)) pendingUp.Add(key); }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => down.Count > 0;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class Screen
    {
        public static int width = 1920, height = 1080, sleepTimeout;
        public static FullScreenMode fullScreenMode = FullScreenMode.FullScreenWindow;
        public static Resolution currentResolution = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        /// <summary>
        /// A fixed list of three sizes, all at 60 Hz, unlike the engine, where this lists the modes
        /// the monitor supports.
        /// </summary>
        public static Resolution[] resolutions =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        static Screen() { EngineHost.Resetting += () => SetResolution(1920, 1080, FullScreenMode.FullScreenWindow); }
        public static bool fullScreen => fullScreenMode != FullScreenMode.Windowed;
        /// <summary>
        /// The new size and mode take effect at once here, so width and height read back the new
        /// values straight after the call, whereas the engine applies a resolution switch only when
        /// the current frame finishes.
        /// </summary>
        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            width = w; height = h; fullScreenMode = mode;
        }
        public static void SetResolution(int w, int h, bool full) => SetResolution(w, h, full ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }

    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static bool isPlaying = true, runInBackground, isFocused = true;
        public static int targetFrameRate = -1;
        public static string dataPath = AppContext.BaseDirectory;
        public static string version = "1.0";
        public static bool quitRequested;
        /// The host may point this at another folder (tests use a temporary one).
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "game-persistent");
        /// <summary>
        /// This only raises quitRequested for the host to read, unlike the engine's player, which
        /// shuts down.
        /// </summary>
        public static void Quit() => quitRequested = true;
        /// <summary>
        /// This has an empty body, so nothing is opened, unlike the engine, which hands the URL to
        /// the system.
        /// </summary>
        public static void OpenURL(string url) { }
    }

    public static class QualitySettings { public static int vSyncCount = 1; public static int antiAliasing; }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor { public static bool visible = true; public static CursorLockMode lockState; }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null && loadedFrom == FilePath) return values;
                loadedFrom = FilePath;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                    }
                return values;
            }
        }

        /// <summary>
        /// Every write goes straight to the file through Save, as DeleteKey and DeleteAll do. The
        /// engine keeps changes in memory until Save is called or the application quits.
        /// </summary>
        static void Set(string key, string value)
        {
            Values[key] = value;
            Save();
        }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
        }

        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0)
            => Values.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f)
            => Values.TryGetValue(key, out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string v) ? v : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
            => obj == null ? "" : Write(obj).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            object target = Activator.CreateInstance(type, true);
            Fill(target, JsonNode.Parse(json) as JsonObject);
            return target;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => Fill(objectToOverwrite, JsonNode.Parse(json) as JsonObject);

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new Stack<Type>();
            for (Type b = t; b != null && b != typeof(object) && b != typeof(Object) && b != typeof(ValueType); b = b.BaseType) chain.Push(b);
            foreach (Type b in chain)
                foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly)
                        yield return f;
        }

        static JsonNode Write(object v)
        {
            switch (v)
            {
                case null: return null;
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case Enum e: return JsonValue.Create(Convert.ToInt64(e));
                case float f: return JsonValue.Create(f);
                case double d: return JsonValue.Create(d);
                case IConvertible c when v.GetType().IsPrimitive: return JsonValue.Create(Convert.ToInt64(c));
                case IList list:
                    var arr = new JsonArray();
                    foreach (object e in list) arr.Add(Write(e));
                    return arr;
            }
            var o = new JsonObject();
            foreach (FieldInfo f in Fields(v.GetType())) o[f.Name] = Write(f.GetValue(v));
            return o;
        }

        static void Fill(object target, JsonObject o)
        {
            if (o == null) return;
            foreach (FieldInfo f in Fields(target.GetType()))
                if (o.TryGetPropertyValue(f.Name, out JsonNode n)) f.SetValue(target, Read(n, f.FieldType, f.GetValue(target)));
        }

        static object Read(JsonNode n, Type t, object existing)
        {
            if (n == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return n.GetValue<string>();
            if (t.IsEnum) return Enum.ToObject(t, n.GetValue<long>());
            if (t.IsPrimitive) return Convert.ChangeType(n.GetValue<double>(), t, CultureInfo.InvariantCulture);
            if (t.IsArray)
            {
                var a = (JsonArray)n;
                Array arr = Array.CreateInstance(t.GetElementType(), a.Count);
                for (int i = 0; i < a.Count; i++) arr.SetValue(Read(a[i], t.GetElementType(), null), i);
                return arr;
            }
            if (typeof(IList).IsAssignableFrom(t) && t.IsGenericType)
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (JsonNode e in (JsonArray)n) list.Add(Read(e, t.GetGenericArguments()[0], null));
                return list;
            }
            object obj = existing ?? Activator.CreateInstance(t, true);
            Fill(obj, n as JsonObject);
            return obj;
        }
    }
}
