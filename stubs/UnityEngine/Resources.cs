// Stand-in for Unity's Resources, PlayerPrefs, Application, RuntimePlatform and Debug.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly List<KeyValuePair<string, Object>> s_assets = new List<KeyValuePair<string, Object>>();

        // Host API: registers an asset, or a prefab (a GameObject or one of its components; its hierarchy leaves the scene).
        public static void Add(string path, Object asset)
        {
            var go = asset as GameObject ?? (asset as Component)?.gameObject;
            if (go != null) go.MakeAsset();
            s_assets.Add(new KeyValuePair<string, Object>(Norm(path), asset));
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        static Object Load(string path, Type type)
        {
            path = Norm(path);
            for (int i = s_assets.Count - 1; i >= 0; i--)
                if (s_assets[i].Key == path)
                {
                    var m = Match(s_assets[i].Value, type);
                    if (m) return m;
                }
            return null;
        }

        // Done at the start of the next frame.
        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            var r = new ResourceRequest { m_asset = Load(path, typeof(T)) };
            Player.s_nextFrame.Add(r.Complete);
            return r;
        }

        // Every asset of type T registered at path or below it.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            path = Norm(path);
            var list = new List<T>();
            foreach (var a in s_assets)
                if (path.Length == 0 || a.Key == path || a.Key.StartsWith(path + "/"))
                {
                    var m = Match(a.Value, typeof(T));
                    if (m) list.Add((T)m);
                }
            return list.ToArray();
        }

        static string Norm(string p) => (p ?? "").Replace('\\', '/').Trim('/');

        static Object Match(Object a, Type type)
        {
            if (!a) return null;
            if (type.IsInstanceOfType(a)) return a;
            var go = a as GameObject ?? (a as Component)?.gameObject;
            if (go == null) return null;
            if (type == typeof(GameObject)) return go;
            return typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }

        internal static void Clear() => s_assets.Clear();
    }

    // Held in memory; Save writes <persistentDataPath>/playerprefs.txt, read back on first use. Player.Reset empties them (file untouched).
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");
        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values == null)
                {
                    s_values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                        foreach (var line in File.ReadAllLines(FilePath))
                        {
                            var f = line.Split('\t');
                            if (f.Length != 3) continue;
                            string key = Uri.UnescapeDataString(f[1]), v = Uri.UnescapeDataString(f[2]);
                            s_values[key] = f[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture) : (object)v;
                        }
                }
                return s_values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteAll() => Values.Clear();

        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (var p in Values)
            {
                string v = Convert.ToString(p.Value, CultureInfo.InvariantCulture);
                sb.Append(p.Value is int ? 'i' : 's').Append('\t').Append(Uri.EscapeDataString(p.Key)).Append('\t').Append(Uri.EscapeDataString(v)).Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, sb.ToString());
        }

        internal static void Reset() => s_values = new Dictionary<string, object>();
    }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// This stub always returns LinuxPlayer, whatever the host is; Unity reports the platform
        /// the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        // From GAME_PERSISTENT_DATA_PATH / GAME_STREAMING_ASSETS_PATH, else folders under the working folder.
        public static string persistentDataPath => Setting("GAME_PERSISTENT_DATA_PATH", ".persistent");
        public static string streamingAssetsPath => Setting("GAME_STREAMING_ASSETS_PATH", "StreamingAssets");
        /// <summary>
        /// This stub only writes a log line; Unity opens the URL with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);

        static string Setting(string name, string folder)
        {
            var v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? Path.Combine(Directory.GetCurrentDirectory(), folder) : v;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(Text(message));
        /// <summary>
        /// This stub writes errors to standard output with an "Error: " prefix; Unity logs them to
        /// its console at error severity.
        /// </summary>
        public static void LogError(object message) => Console.Out.WriteLine("Error: " + Text(message));
        static string Text(object m) => m == null ? "Null" : Convert.ToString(m, CultureInfo.InvariantCulture);
    }
}
