// Stand-in for the Unity editor and player as a host: loads the Assembly-CSharp build and runs the commands given
// (menu, select, set, inspect, window, click, file, play, stop, pause, step, tree, parent; the user's keyboard, mouse and XR
// devices: press, release, mouse, scroll, xr) the way the editor and the player would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEditor;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.SceneManagement;

namespace UnityHost
{
    public static class HostProgram
    {
        static readonly string[] Commands = { "menu", "select", "set", "inspect", "window", "click", "file", "play", "tree", "parent",
            "stop", "pause", "step", "press", "release", "mouse", "scroll", "xr" };

        public static int Main(string[] args)
        {
            var queue = new Queue<string>(args);
            if (queue.Count > 0 && queue.Peek() == "--project")
            {
                queue.Dequeue();
                var dir = Path.GetFullPath(queue.Dequeue());
                Directory.CreateDirectory(dir);
                Environment.SetEnvironmentVariable("UNITY_PROJECT", dir);
            }
            var project = Environment.GetEnvironmentVariable("UNITY_PROJECT") ?? Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(project);
            Directory.CreateDirectory(Path.Combine(project, "Assets"));
            LinkViews(project);

            PlayLoop.InstallMainThreadContext();
            var scripts = Assembly.Load("Assembly-CSharp");
            ScriptAssemblies.Add(project, scripts);
            EditorHost.RunInitializeOnLoad(scripts);
            try
            {
                while (queue.Count > 0)
                {
                    Run(queue.Dequeue(), queue, scripts);
                    PlayLoop.Pump();
                    EditorHost.Tick();
                }
                // closing the editor in play mode leaves play mode first
                EditorApplication.ExitPlaymode();
            }
            catch (Exception e) when (e is HostError || e is ArgumentException || e is FormatException)
            {
                Console.WriteLine("host: " + e.Message);
                return 2;
            }
            return 0;
        }

        // The project's own views (the INTERACT windows' layouts) stand in the repository's Assets folder; another project
        // folder gets them linked, as a Unity project gets them from the installed package.
        static void LinkViews(string project, [System.Runtime.CompilerServices.CallerFilePath] string thisFile = "")
        {
            string repository = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", ".."));
            foreach (string views in new[] { "UI", "License" })
            {
                string source = Path.Combine(repository, "Assets", "INTERACT", "00_CORE", "Editor", views);
                string link = Path.Combine(project, "Assets", "INTERACT", "00_CORE", "Editor", views);
                if (Directory.Exists(source) && !Directory.Exists(link))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(link));
                    Directory.CreateSymbolicLink(link, source);
                }
            }
            // the physics package as installed (Packages/com.dalralix.xsm2: run_server, the point-cloud encoder, its
            // resources): its folders made and each of its files linked, so what the project adds there stays its own
            string package = Path.Combine(repository, "Packages", "com.dalralix.xsm2");
            if (Directory.Exists(package))
                foreach (string file in Directory.GetFiles(package, "*", SearchOption.AllDirectories))
                {
                    string link = Path.Combine(project, Path.GetRelativePath(repository, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(link));
                    if (!File.Exists(link) && new FileInfo(link).LinkTarget == null)
                        File.CreateSymbolicLink(link, file);
                }
        }

        static string Next(Queue<string> queue, string command)
        {
            if (queue.Count == 0)
                throw new HostError(command + ": an argument is missing");
            return queue.Dequeue();
        }

        static void Run(string command, Queue<string> queue, Assembly scripts)
        {
            switch (command)
            {
                case "menu":
                    var path = Next(queue, command);
                    Console.WriteLine("> menu " + path);
                    if (!EditorHost.ExecuteMenuItem(path))
                        Console.WriteLine("host: menu item not run: " + path);
                    break;
                case "select":
                    var selected = new List<UnityEngine.Object>();
                    while (queue.Count > 0 && !Commands.Contains(queue.Peek()))
                        selected.Add(IsAssetPath(queue.Peek()) ? FindTarget(queue.Dequeue(), null) : FindObject(queue.Dequeue()));
                    Selection.objects = selected.ToArray();
                    break;
                case "set":
                    var target = Next(queue, command);
                    var value = Next(queue, command);
                    int slash = target.LastIndexOf('/'), dot = target.IndexOf('.', slash + 1);
                    if (slash < 0 || dot < 0)
                        throw new HostError("set: expected NAME/Component.field, got " + target);
                    EditorHost.SetSerializedField(FindTarget(target.Substring(0, slash), target.Substring(slash + 1, dot - slash - 1)), target.Substring(dot + 1), value);
                    break;
                case "inspect":
                    var inspectedName = Next(queue, command);
                    // an asset path: the asset selected in the Project window
                    var inspected = IsAssetPath(inspectedName) ? FindTarget(inspectedName, null) : FindTarget(inspectedName, Next(queue, command));
                    if (IsAssetPath(inspectedName))
                        Selection.activeObject = inspected;
                    Console.WriteLine("> inspect " + inspected.name + " " + inspected.GetType().Name);
                    EditorHost.DrawInspector(inspected);
                    PrintDrawn();
                    break;
                case "window":
                    var typeName = Next(queue, command);
                    var type = scripts.GetTypes().FirstOrDefault(t => t.FullName == typeName || t.Name == typeName)
                        ?? throw new HostError("window: no type " + typeName);
                    Console.WriteLine("> window " + type.FullName);
                    EditorHost.OpenWindow(type);
                    PrintDrawn();
                    break;
                case "click":
                    EditorHost.PressButton(Next(queue, command));
                    break;
                case "file":
                    EditorHost.NextFilePath = Path.GetFullPath(Next(queue, command));
                    break;
                case "play":
                    if (!int.TryParse(Next(queue, command), out var frames))
                        throw new HostError("play: expected a frame count");
                    Console.WriteLine("> play " + frames);
                    EditorApplication.EnterPlaymode();
                    for (int i = 0; i < frames; i++)
                    {
                        if (!EditorApplication.isPaused)
                            PlayLoop.Frame();
                        EditorHost.Tick();
                    }
                    break;
                case "stop":
                    Console.WriteLine("> stop");
                    EditorApplication.ExitPlaymode();
                    break;
                case "pause":
                    EditorApplication.isPaused = !EditorApplication.isPaused;
                    Console.WriteLine("> pause (" + (EditorApplication.isPaused ? "paused" : "playing") + ")");
                    break;
                case "step":
                    Console.WriteLine("> step");
                    EditorApplication.Step();
                    EditorHost.Tick();
                    break;
                case "press":
                case "release":
                    var key = Next(queue, command);
                    var code = InputState.KeyFromName(key);
                    if (code == KeyCode.None)
                        throw new HostError(command + ": no key " + key);
                    InputState.SetKey(code, command == "press");
                    break;
                case "mouse":
                    var at = Next(queue, command);
                    if (float.TryParse(at, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var x))
                        InputState.SetMousePosition(new Vector3(x, Number(Next(queue, command), command), 0));
                    else
                    {
                        var onto = FindObject(at);
                        var renderer = onto.GetComponent<Renderer>();
                        // the game view shows the main camera, else the deepest one
                        var camera = Camera.main ?? Camera.allCameras.OrderByDescending(c => c.depth).FirstOrDefault() ?? throw new HostError("mouse: no camera to see " + at + " through");
                        InputState.SetMousePosition(camera.WorldToScreenPoint(renderer != null ? renderer.bounds.center : onto.transform.position));
                    }
                    Console.WriteLine(FormattableString.Invariant($"> mouse ({Input.mousePosition.x:0.#}, {Input.mousePosition.y:0.#})"));
                    break;
                case "scroll":
                    InputState.Scroll(new Vector2(0, Number(Next(queue, command), command)));
                    break;
                case "xr":
                    var device = Next(queue, command);
                    try
                    {
                        if (device == "connect")
                            HostXr.Connect(Next(queue, command));
                        else if (queue.Count > 0 && queue.Peek() == "pose")
                        {
                            queue.Dequeue();
                            float[] p = Numbers(Next(queue, command), command), e = Numbers(Next(queue, command), command);
                            HostXr.SetPose(device, new Vector3(p[0], p[1], p[2]), Quaternion.Euler(e[0], e[1], e[2]));
                        }
                        else
                            HostXr.SetControl(device, Next(queue, command), Next(queue, command));
                    }
                    catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
                    {
                        throw new HostError("xr: " + e.Message);
                    }
                    break;
                case "parent":
                    // dragging CHILD onto PARENT in the Hierarchy window: the world pose is kept
                    var child = FindObject(Next(queue, command)).transform;
                    Undo.SetTransformParent(child, FindObject(Next(queue, command)).transform, "Parent " + child.name);
                    break;
                case "tree":
                    Console.WriteLine("> tree");
                    foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
                        PrintTree(root.transform, 0);
                    break;
                default:
                    // a player's own arguments (-client, -id=..., -server=...) stay on the command line for the code to read
                    if (command.StartsWith("-"))
                        break;
                    throw new HostError("unknown command " + command + " (commands: " + string.Join(", ", Commands) + ")");
            }
        }

        static float Number(string text, string command) =>
            float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : throw new HostError(command + ": expected a number, got " + text);

        static float[] Numbers(string text, string command) => text.Split(',').Select(n => Number(n, command)).ToArray();

        static void PrintDrawn()
        {
            foreach (var line in EditorHost.Drawn)
                Console.WriteLine("  | " + line);
        }

        static void PrintTree(Transform t, int depth)
        {
            var p = t.position;
            var line = new StringBuilder(new string(' ', depth * 2));
            line.Append(t.name).Append(t.gameObject.activeSelf ? "" : " (inactive)");
            line.Append(FormattableString.Invariant($" ({p.x:0.###}, {p.y:0.###}, {p.z:0.###})"));
            line.Append(" [").Append(string.Join(", ", t.GetComponents<Component>().Select(c => c == null ? "Missing" : c.GetType().Name))).Append(']');
            Console.WriteLine(line);
            for (int i = 0; i < t.childCount; i++)
                PrintTree(t.GetChild(i), depth + 1);
        }

        static GameObject FindObject(string name)
        {
            var found = GameObject.Find(name) ?? UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.None).FirstOrDefault(g => g.name == name);
            return found ?? throw new HostError("no object named " + name);
        }

        static bool IsAssetPath(string name) => name.StartsWith("Assets/", StringComparison.Ordinal) || name.StartsWith("ProjectSettings/", StringComparison.Ordinal) || name.StartsWith("Packages/", StringComparison.Ordinal);

        // The component of that type on the named object, the object itself ("GameObject"), or the asset at that path.
        static UnityEngine.Object FindTarget(string objectName, string componentName)
        {
            if (IsAssetPath(objectName))
            {
                var asset = AssetDatabase.LoadAssetAtPath<UnityEngine.Object>(objectName) ?? throw new HostError("no asset at " + objectName);
                if (componentName == null || asset.GetType().Name == componentName || asset.GetType().FullName == componentName)
                    return asset;
                throw new HostError(objectName + " is a " + asset.GetType().Name + ", not a " + componentName);
            }
            return componentName == "GameObject" ? FindObject(objectName) : FindComponent(objectName, componentName);
        }

        static Component FindComponent(string objectName, string componentName)
        {
            return FindObject(objectName).GetComponents<Component>().FirstOrDefault(c => c != null && (c.GetType().Name == componentName || c.GetType().FullName == componentName))
                ?? throw new HostError(objectName + " has no component " + componentName);
        }

        class HostError : Exception
        {
            public HostError(string message) : base(message) { }
        }
    }
}
