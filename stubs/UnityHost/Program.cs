// Stand-in for the Unity editor and player as a host: loads the Assembly-CSharp build and runs the commands given
// (menu, select, set, inspect, window, click, file, play, tree) the way the editor and the player would.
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
        static readonly string[] Commands = { "menu", "select", "set", "inspect", "window", "click", "file", "play", "tree" };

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
                    // the editor keeps running while work a command started goes on (an async editor command waiting on the
                    // server), as the Unity editor does between a user's actions
                    var running = System.Diagnostics.Stopwatch.StartNew();
                    while (!EditorApplication.isPlaying && PlayLoop.Context.PendingCount > 0 && running.ElapsedMilliseconds < 10000)
                    {
                        System.Threading.Thread.Sleep(1);
                        PlayLoop.Pump();
                        EditorHost.Tick();
                    }
                }
            }
            catch (HostError e)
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
                        selected.Add(FindObject(queue.Dequeue()));
                    Selection.objects = selected.ToArray();
                    break;
                case "set":
                    var target = Next(queue, command);
                    var value = Next(queue, command);
                    int slash = target.LastIndexOf('/'), dot = target.IndexOf('.', slash + 1);
                    if (slash < 0 || dot < 0)
                        throw new HostError("set: expected NAME/Component.field, got " + target);
                    EditorHost.SetSerializedField(FindComponent(target.Substring(0, slash), target.Substring(slash + 1, dot - slash - 1)), target.Substring(dot + 1), value);
                    break;
                case "inspect":
                    var inspected = FindComponent(Next(queue, command), Next(queue, command));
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
                        PlayLoop.Frame();
                        EditorHost.Tick();
                    }
                    EditorApplication.ExitPlaymode();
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
