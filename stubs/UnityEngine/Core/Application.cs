// Stand-in for the Unity engine: UnityEngine.Application (paths under the project folder, see HOSTLOOP.md).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20,
        PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32, Lumin = 33, Stadia = 34, GameCoreXboxSeries = 36, GameCoreXboxOne = 37,
        PS5 = 38, EmbeddedLinuxArm64 = 39, LinuxServer = 43, WindowsServer = 44, OSXServer = 45, VisionOS = 47
    }

    public static class Application
    {
        static bool s_Playing;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        public static bool isPlaying => s_Playing;
        internal static void SetPlaying(bool playing) { s_Playing = playing; }
        public static bool isEditor => true;
        public static bool isBatchMode => Environment.GetEnvironmentVariable("UNITY_BATCHMODE") == "1";
        /// <summary>
        /// Fixed at LinuxEditor in this stub; Unity reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxEditor;

        public static string productName { get; set; } = "Project";
        public static string companyName { get; set; } = "DefaultCompany";
        public static string version { get; set; } = "1.0";
        public static string unityVersion => "6000.0.0f1";
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;

        static string ProjectFolder
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("UNITY_PROJECT");
                return Path.GetFullPath(string.IsNullOrEmpty(p) ? Directory.GetCurrentDirectory() : p).Replace('\\', '/').TrimEnd('/');
            }
        }
        public static string dataPath => ProjectFolder + "/Assets";
        /// <summary>
        /// Under the project folder in this stub; Unity uses a per-user folder outside it.
        /// </summary>
        public static string persistentDataPath => ProjectFolder + "/Library/PersistentData";
        public static string temporaryCachePath => ProjectFolder + "/Temp";
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";

        /// <summary>
        /// Unity opens the URL; this stub only prints it.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
        public static void Quit() => Quit(0);
        /// <summary>
        /// Unity ignores Quit in the editor; this stub prints the call and leaves play mode.
        /// </summary>
        public static void Quit(int exitCode)
        {
            Console.WriteLine("Application.Quit(" + exitCode + ")");
            if (isPlaying) Host.PlayLoop.ExitPlayMode();
        }

        internal static void RaiseQuitting() => quitting?.Invoke();
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}
