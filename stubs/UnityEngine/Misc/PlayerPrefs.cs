// Stand-in for the Unity engine: PlayerPrefs, kept in a JSON file under the project's Library folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps preferences in a dictionary that is loaded lazily and reloaded if the file path
    /// changes. A missing or unreadable file starts the dictionary empty. Every Set and every
    /// DeleteKey writes the whole file at once, whereas Unity writes preferences to disk only on
    /// Save or on quit.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> s_Values;
        static string s_LoadedFrom;
        static string FilePath => Path.Combine(Path.GetDirectoryName(Application.dataPath), "Library", "PlayerPrefs.json");

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (s_Values != null && s_LoadedFrom == FilePath) return s_Values;
                s_Values = null;
                s_LoadedFrom = FilePath;
                try
                {
                    s_Values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : null;
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: " + e.Message); }
                return s_Values ??= new Dictionary<string, JsonElement>();
            }
        }

        static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? (int)e.GetDouble() : defaultValue;
        public static void SetFloat(string key, float value) => Set(key, value);
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? (float)e.GetDouble() : defaultValue;
        public static void SetString(string key, string value) => Set(key, value);
        public static string GetString(string key) => GetString(key, string.Empty);
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: " + e.Message); }
        }
    }
}
