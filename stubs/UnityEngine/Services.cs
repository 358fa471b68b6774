// Stand-in for Unity (UnityEngine): Application, Screen, Input (set by the host for each frame),
// PlayerPrefs (saved to a file under persistentDataPath), Resources (a registry the host fills, plus
// TextAssets read from the files the game ships), QualitySettings, RenderSettings, Debug (to stderr).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode
    {
        None = 0, Escape = 27, A = 97, D = 100, G = 103, O = 111, X = 120, Z = 122,
        RightArrow = 275, LeftArrow = 276
    }

    public static class Application
    {
        public static bool isEditor { get; internal set; }
        public static bool isShowingSplashScreen { get; internal set; }
        public static int targetFrameRate = -1;
        public static string productName { get; internal set; }
        public static string dataPath { get; internal set; }
        public static string persistentDataPath { get; internal set; }
        public static NetworkReachability internetReachability { get; internal set; }
        internal static List<string> openedUrls = new List<string>();
        internal static bool quitRequested;
        internal static string levelToLoad;

        public static void OpenURL(string url)
        {
            openedUrls.Add(url);
            Console.WriteLine("OpenURL: " + url);
        }

        public static void Quit()
        {
            // Only sets a flag, unlike a Unity player, which shuts down.
            quitRequested = true;
        }

        public static void CaptureScreenshot(string filename, int superSize)
        {
            // No file is written: the call only logs the file name and the size the capture would
            // have. Unity saves a PNG image instead.
            var tex = Screen.Capture();
            Debug.Log("CaptureScreenshot " + filename + " " + tex.width * superSize + "x" + tex.height * superSize);
        }

        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            levelToLoad = levelName;
            loading = new AsyncOperation();
            return loading;
        }

        internal static AsyncOperation loading;
    }

    public static class Screen
    {
        public static int width { get; internal set; }
        public static int height { get; internal set; }
        public static ScreenOrientation orientation = ScreenOrientation.Portrait;

        // there are no pixels: a capture is a blank texture of Screen size
        internal static Texture2D Capture()
        {
            return new Texture2D(width, height);
        }
    }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        internal static Vector3 mouse;
        internal static bool button, buttonBefore;
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysBefore = new HashSet<KeyCode>();
        internal static Touch[] touchList = new Touch[0];

        public static Vector3 mousePosition
        {
            get { return mouse; }
        }

        public static bool touchSupported
        {
            // Always false here, whatever the host puts in touchList. Unity reports whether the
            // device supports touch.
            get { return false; }
        }

        public static int touchCount
        {
            get { return touchList.Length; }
        }

        public static Touch[] touches
        {
            get { return (Touch[])touchList.Clone(); }
        }

        /// <summary>
        /// Only button 0 is tracked, so buttons 1 and 2 always give false. In Unity those are the
        /// right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int b) { return b == 0 && button; }
        public static bool GetMouseButtonDown(int b) { return b == 0 && button && !buttonBefore; }
        public static bool GetMouseButtonUp(int b) { return b == 0 && !button && buttonBefore; }
        public static bool GetKey(KeyCode k) { return keys.Contains(k); }
        public static bool GetKeyDown(KeyCode k) { return keys.Contains(k) && !keysBefore.Contains(k); }

        internal static void BeginFrame() { }

        internal static void EndFrame()
        {
            buttonBefore = button;
            keysBefore = new HashSet<KeyCode>(keys);
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        const string FileName = "playerprefs.txt";

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null) Load();
                return values;
            }
        }

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, FileName); }
        }

        // one "key<TAB>type<TAB>value" line per key, values escaped
        static void Load()
        {
            values = new Dictionary<string, string>();
            if (!File.Exists(FilePath)) return;
            foreach (var line in File.ReadAllLines(FilePath, Encoding.UTF8))
            {
                int tab = line.IndexOf('\t');
                if (tab <= 0) continue;
                values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
            }
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            var lines = new List<string>();
            foreach (var kv in Values) lines.Add(Escape(kv.Key) + "\t" + Escape(kv.Value));
            File.WriteAllLines(FilePath, lines, Encoding.UTF8);
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }

        public static void SetInt(string key, int value) { Values[key] = "i" + value; }
        public static void SetString(string key, string value) { Values[key] = "s" + value; }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string v;
            int r;
            return Values.TryGetValue(key, out v) && v[0] == 'i' && int.TryParse(v.Substring(1), out r) ? r : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string v;
            return Values.TryGetValue(key, out v) && v[0] == 's' ? v.Substring(1) : defaultValue;
        }
    }

    public static class Resources
    {
        internal static Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            Object o;
            if (assets.TryGetValue(path, out o))
            {
                var go = o as GameObject;
                if (go != null && typeof(Component).IsAssignableFrom(typeof(T))) return go.GetComponent<T>();
                return o as T;
            }
            if (typeof(T) == typeof(TextAsset) || typeof(T) == typeof(Object))
            {
                return LoadShipped(path) as T;
            }
            return null;
        }

        public static T[] LoadAll<T>(string folder) where T : Object
        {
            var list = new List<T>();
            var keys = new List<string>(assets.Keys);
            keys.Sort(StringComparer.Ordinal);
            foreach (var key in keys)
            {
                if (!key.StartsWith(folder.TrimEnd('/') + "/")) continue;
                var one = Load<T>(key);
                if (one != null) list.Add(one);
            }
            return list.ToArray();
        }

        // a text file shipped under src/Assets/Resources (copied beside the game's assembly)
        static TextAsset LoadShipped(string path)
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (!Directory.Exists(dir)) return null;
            var folder = Path.Combine(dir, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(folder)) return null;
            foreach (var file in Directory.GetFiles(folder, Path.GetFileName(path) + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(file) == Path.GetFileName(path))
                {
                    var t = new TextAsset { name = Path.GetFileName(path) };
                    t.data = File.ReadAllBytes(file);
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing here, unlike Unity, which frees the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object asset) { }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Finished at once with nothing freed. In Unity the operation runs over later frames
            // and unloads assets that are no longer referenced.
            return new AsyncOperation { isDone = true };
        }
    }

    public static class QualitySettings
    {
        internal static int level;

        public static void SetQualityLevel(int index)
        {
            // Only stores the index, unlike Unity, which applies that level's settings.
            level = index;
        }
    }

    public static class RenderSettings
    {
        public static Color ambientSkyColor = Color.black;
        public static float ambientIntensity = 1f;
    }

    public static class Debug
    {
        public static void Log(object message) { Write("Log", message); }
        /// <summary>
        /// The context object is ignored. Unity uses it to highlight that object when the message
        /// is selected in the console.
        /// </summary>
        public static void Log(object message, Object context) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogWarning(object message, Object context) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        public static void LogError(object message, Object context) { Write("Error", message); }

        static void Write(string kind, object message)
        {
            Console.Error.WriteLine(kind + ": " + message);
        }

        // gizmos and the editor's pause have no effect outside the editor
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
        public static void Break() { }
    }
}
