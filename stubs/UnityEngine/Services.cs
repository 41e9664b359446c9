// Stand-in for the Unity engine: Time, Debug, Application, PlayerPrefs, Resources, WWW and SerializeField.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>Game time: follows EngineHost.Step.</summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        internal static int frameCount { get; private set; }
        internal static void Advance(float dt) { deltaTime = dt; time += dt; frameCount++; }
        internal static void Reset() { time = deltaTime = 0f; frameCount = 0; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        internal static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        /// <summary>The folder named by the setting UNITY_PERSISTENT_DATA_PATH, else "persistent" under the current folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static string productName => "Farm";
        public static string version => "1.0";
        public static string bundleIdentifier => "com.example.farm";
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>No browser here: logs the address.</summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
    }

    /// <summary>Keys kept in playerprefs.json in Application.persistentDataPath; Save writes the file.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");
        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return prefs;
                using var doc = JsonDocument.Parse(File.ReadAllText(FilePath));
                foreach (JsonProperty kind in doc.RootElement.EnumerateObject())
                    foreach (JsonProperty p in kind.Value.EnumerateObject())
                        prefs[p.Name] = kind.Name == "ints" ? p.Value.GetInt32() : (object)p.Value.GetString();
                return prefs;
            }
        }
        public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Prefs[key] = value;
        public static void SetString(string key, string value) => Prefs[key] = value ?? "";
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void Save()
        {
            var file = new Dictionary<string, Dictionary<string, object>> { ["ints"] = new(), ["strings"] = new() };
            foreach (var kv in Prefs) file[kv.Value is int ? "ints" : "strings"][kv.Key] = kv.Value;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(file));
        }
        internal static void Reset() => prefs = null;
    }

    /// <summary>Assets by path: what the start registered, else blank art of the asked type. With no type asked, the
    /// folder tells it: Animators/ an animator controller, Materials/ a material, Sounds/ a clip, Textures/ a sprite,
    /// anything else a GameObject prefab.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly Dictionary<(string, Type), Object> blanks = new Dictionary<(string, Type), Object>();

        /// <summary>Stand-in only: the asset Load returns for this path.</summary>
        public static void Register(string path, Object obj) => registered[path] = obj;
        public static Object Load(string path) => Load(path, null);
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            if (registered.TryGetValue(path, out Object o) && o) return type == null || type.IsInstanceOfType(o) ? o : null;
            type ??= path.StartsWith("Animators/") ? typeof(RuntimeAnimatorController) : path.StartsWith("Materials/") ? typeof(Material)
                : path.StartsWith("Sounds/") ? typeof(AudioClip) : path.StartsWith("Textures/") ? typeof(Sprite) : typeof(GameObject);
            if (blanks.TryGetValue((path, type), out o) && o) return o;
            string name = Path.GetFileName(path);
            if (type == typeof(GameObject)) o = EngineHost.CreatePrefab(name);
            else if (typeof(Component).IsAssignableFrom(type)) o = EngineHost.CreatePrefab(name).AddComponent(type);
            else o = EngineHost.Placeholder(type, name, null);
            return blanks[(path, type)] = o;
        }
        internal static void Reset() { registered.Clear(); blanks.Clear(); }
    }

    /// <summary>Fetches a URL (http(s) or file) in the background; a coroutine yielding it waits until isDone.</summary>
    public class WWW
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        volatile bool done;
        public bool isDone => done;
        /// <summary>No image decoding here: a blank 8 x 8 texture (what Unity gives when the data is not an image).</summary>
        public Texture2D texture => new Texture2D(8, 8);

        public WWW(string url)
        {
            Task.Run(async () =>
            {
                try
                {
                    var uri = new Uri(url);
                    if (uri.IsFile) File.ReadAllBytes(uri.LocalPath); else await http.GetByteArrayAsync(uri);
                }
                catch (Exception e) { Console.WriteLine("WWW " + url + ": " + e.Message); }
                done = true;
            });
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
