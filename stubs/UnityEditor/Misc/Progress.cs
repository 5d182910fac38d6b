// Stand-in for the Unity editor: background task progress (UnityEditor.Progress), printed to the console.
using System;
using System.Collections.Generic;

namespace UnityEditor
{
    /// <summary>
    /// Task names are kept by id and printed at start and finish, and Report drops the progress
    /// that Unity records per task.
    /// </summary>
    public static class Progress
    {
        [Flags]
        public enum Options { None = 0, Indefinite = 1 << 3 }

        static readonly Dictionary<int, string> s_Tasks = new Dictionary<int, string>();
        static int s_NextId;

        public static int Start(string name, string description = null, Options options = Options.None, int parentId = -1)
        {
            int id = ++s_NextId;
            s_Tasks[id] = name;
            Console.WriteLine("[Progress] " + name + (string.IsNullOrEmpty(description) ? "" : ": " + description));
            return id;
        }

        public static void Report(int id, float progress) { }

        public static void Finish(int id)
        {
            if (s_Tasks.Remove(id, out string name))
                Console.WriteLine("[Progress] " + name + " done");
        }
    }
}
