// Stand-in for the Unity engine (UnityEngine): Application, Screen, Display, Cursor, Debug, SystemInfo and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Application
    {
        static string veri;
        public static bool isEditor => false;
        /// <summary>
        /// version is always "1.0" and isFocused always true here; Unity reports the player's
        /// version setting and the window's real focus.
        /// </summary>
        public static string version => "1.0";
        public static bool isFocused => true;
        public static bool runInBackground { get; set; }
        /// <summary>
        /// runInBackground and targetFrameRate are only stored; Unity uses them to keep running
        /// unfocused and to cap the frame rate.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>The argument `-veri DIR`, else the environment variable OGUTUCU_VERI, else the user's local app data.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (veri != null) return veri;
                string[] a = Environment.GetCommandLineArgs();
                int i = Array.IndexOf(a, "-veri");
                string d = i >= 0 && i + 1 < a.Length ? a[i + 1] : Environment.GetEnvironmentVariable("OGUTUCU_VERI");
                // The default is a fixed folder under local app data; Unity builds the path from
                // the company and product names.
                if (string.IsNullOrEmpty(d)) d = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ogutucu");
                Directory.CreateDirectory(d);
                return veri = Path.GetFullPath(d);
            }
        }

        public static void Quit() => Motor.CikisIstendi = true;
    }

    public enum FullScreenMode { Windowed = 3 }

    public static class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;
        public static bool fullScreen => false; // a window: Windowed is the only mode asked for
        /// <summary>
        /// fullscreenMode is ignored and the new size is only stored; Unity resizes the window.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) { Screen.width = width; Screen.height = height; }
    }

    /// <summary>A desktop display of 1920 × 1080.</summary>
    public class Display
    {
        public static Display main { get; } = new Display();
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    public enum CursorLockMode { None = 0, Locked = 1 }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        /// <summary>
        /// Stored only; Unity applies these to the system cursor.
        /// </summary>
        public static bool visible { get; set; } = true;
    }

    public static class Debug
    {
        static string Metin(object m) => m?.ToString() ?? "Null";
        public static void Log(object message) => Console.WriteLine(Metin(message));
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + Metin(message));
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + Metin(message));
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    public static class SystemInfo
    {
        static string kimlik;
        /// <summary>Made once and kept in persistentDataPath.</summary>
        public static string deviceUniqueIdentifier
        {
            // Unity derives the identifier from the device, but this one is a random GUID saved to
            // a file, so deleting the data folder gives a new one.
            get
            {
                if (kimlik != null) return kimlik;
                string d = Path.Combine(Application.persistentDataPath, "cihaz_kimligi.txt");
                kimlik = File.Exists(d) ? File.ReadAllText(d).Trim() : "";
                if (kimlik.Length == 0) File.WriteAllText(d, kimlik = Guid.NewGuid().ToString("N"));
                return kimlik;
            }
        }
    }

    /// <summary>Kept in memory; Save writes "type TAB key TAB value" lines (escaped) under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> d;
        static string Dosya => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, object> D
        {
            get
            {
                if (d != null) return d;
                d = new Dictionary<string, object>();
                if (File.Exists(Dosya))
                    foreach (string satir in File.ReadAllLines(Dosya, Encoding.UTF8))
                    {
                        string[] p = satir.Split('\t');
                        if (p.Length != 3) continue;
                        string k = Coz(p[1]), v = Coz(p[2]);
                        var c = CultureInfo.InvariantCulture;
                        if (p[0] == "i" && int.TryParse(v, NumberStyles.Integer, c, out int i)) d[k] = i;
                        else if (p[0] == "f" && float.TryParse(v, NumberStyles.Float, c, out float f)) d[k] = f;
                        else if (p[0] == "s") d[k] = v;
                    }
                return d;
            }
        }

        public static string GetString(string key, string defaultValue = "") => D.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => D[key] = value ?? "";
        public static int GetInt(string key, int defaultValue = 0) => D.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => D.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static bool HasKey(string key) => D.ContainsKey(key);
        public static void DeleteKey(string key) => D.Remove(key);

        public static void Save()
        {
            if (d == null) return;
            var b = new StringBuilder();
            foreach (var x in d)
            {
                string t = x.Value is int ? "i" : x.Value is float ? "f" : "s";
                string v = x.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(x.Value, CultureInfo.InvariantCulture);
                b.Append(t).Append('\t').Append(Kacir(x.Key)).Append('\t').Append(Kacir(v)).Append('\n');
            }
            string gecici = Dosya + ".tmp";
            File.WriteAllText(gecici, b.ToString(), new UTF8Encoding(false));
            File.Move(gecici, Dosya, true);
        }

        static string Kacir(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Coz(string s)
        {
            var b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length) { c = s[++i]; c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c; }
                b.Append(c);
            }
            return b.ToString();
        }
    }
}
