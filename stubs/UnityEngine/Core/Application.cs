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

    public enum SystemLanguage { English = 10, French = 14, German = 15, Unknown = 42 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum ApplicationInstallMode { Unknown = 0, Store = 1, DeveloperBuild = 2, Adhoc = 3, Enterprise = 4, Editor = 5 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        static bool s_Playing;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;
        public static event Action unloading;

        public static bool isPlaying => s_Playing;
        internal static void SetPlaying(bool playing) { s_Playing = playing; }
        public static bool isEditor => true;
        public static bool isBatchMode => Environment.GetEnvironmentVariable("UNITY_BATCHMODE") == "1";
        public static bool isFocused => true;
        public static bool isMobilePlatform => false;
        public static bool isConsolePlatform => false;
        public static bool isLoadingLevel => false;
        public static bool genuine => true;
        public static bool genuineCheckAvailable => false;
        public static RuntimePlatform platform => RuntimePlatform.LinuxEditor;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static ApplicationInstallMode installMode => ApplicationInstallMode.Editor;

        public static string productName { get; set; } = "Project";
        public static string companyName { get; set; } = "DefaultCompany";
        public static string identifier { get; set; } = "com.DefaultCompany.Project";
        public static string version { get; set; } = "1.0";
        public static string unityVersion => "6000.0.0f1";
        public static string buildGUID => string.Empty;
        public static string cloudProjectId => string.Empty;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        static string ProjectFolder
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("UNITY_PROJECT");
                return Path.GetFullPath(string.IsNullOrEmpty(p) ? Directory.GetCurrentDirectory() : p).Replace('\\', '/').TrimEnd('/');
            }
        }
        public static string dataPath => ProjectFolder + "/Assets";
        public static string persistentDataPath => ProjectFolder + "/Library/PersistentData";
        public static string temporaryCachePath => ProjectFolder + "/Temp";
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";
        public static string consoleLogPath => ProjectFolder + "/Library/Editor.log";
        public static string absoluteURL => string.Empty;

        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            Console.WriteLine("Application.Quit(" + exitCode + ")");
            if (wantsToQuit != null)
                foreach (Func<bool> f in wantsToQuit.GetInvocationList())
                    if (!f()) return;
            if (isPlaying) Host.PlayLoop.ExitPlayMode();
        }
        public static bool CanStreamedLevelBeLoaded(string levelName) => true;
        public static bool CanStreamedLevelBeLoaded(int levelIndex) => levelIndex >= 0;
        public static bool HasUserAuthorization(UserAuthorization mode) => true;
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        internal static void RaiseQuitting() => quitting?.Invoke();
        internal static void RaiseFocus(bool focus) => focusChanged?.Invoke(focus);
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }
    }

    public enum UserAuthorization { WebCam = 1, Microphone = 2 }
}
