// Stand-in for the Unity editor: EditorPrefs (kept in <project>/Library/EditorPrefs.json) and SessionState (kept for this run).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEditor
{
    /// <summary>
    /// This stub keeps the values as strings in a JSON file in the project's Library folder,
    /// written again on each change, while Unity keeps EditorPrefs per user and shares them across
    /// all projects.
    /// </summary>
    public class EditorPrefs
    {
        static Dictionary<string, string> s_Values;

        static string FilePath => Path.Combine(EditorReflection.ProjectFolder, "Library", "EditorPrefs.json");

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, string>();
                try
                {
                    if (File.Exists(FilePath))
                        s_Values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? s_Values;
                }
                catch (Exception e) { Console.WriteLine("EditorPrefs: cannot read " + FilePath + ": " + e.Message); }
                return s_Values;
            }
        }

        static void Set(string key, string value)
        {
            Values[key] = value;
            Save();
        }

        static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
        }

        static bool TryGet(string key, out string value) => Values.TryGetValue(key, out value);

        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetBool(string key, bool value) => Set(key, value ? "1" : "0");
        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => TryGet(key, out string s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => TryGet(key, out string s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : defaultValue;
        public static bool GetBool(string key) => GetBool(key, false);
        public static bool GetBool(string key, bool defaultValue) => TryGet(key, out string s) ? s == "1" : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => TryGet(key, out string s) ? s : defaultValue;

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) Save();
        }

        // Drops the cache: the next read loads the file again.
        internal static void Reload() => s_Values = null;
    }

    /// <summary>
    /// Only bools are kept here, in memory, while Unity's SessionState also keeps ints, floats,
    /// strings and vectors.
    /// </summary>
    public class SessionState
    {
        static readonly Dictionary<string, bool> s_Bools = new Dictionary<string, bool>();

        public static bool GetBool(string key, bool defaultValue) => s_Bools.TryGetValue(key, out bool v) ? v : defaultValue;
        public static void SetBool(string key, bool value) => s_Bools[key] = value;

        internal static void Reset() => s_Bools.Clear();
    }
}
