// Stand-in for the Unity editor and player as a host: loads the Assembly-CSharp build and runs the commands given
// (menu, select, set, context, inspect, window, click, file, place, drag, play, stop, pause, step, tree, parent; the scene view's tool, overlay,
// frame, mouse, key; the player's keyboard, mouse and XR devices: press, release, cursor, scroll, xr) the way the editor and the
// player would.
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
        static readonly string[] Commands = { "menu", "select", "set", "inspect", "window", "click", "file", "place", "play", "tree", "parent", "tool", "overlay", "frame", "mouse", "key",
            "stop", "pause", "step", "press", "release", "cursor", "scroll", "xr", "wait", "drag", "context" };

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
            SceneViewInput.Open(); // the default layout's scene view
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
                // closing the editor in play mode leaves play mode first
                EditorApplication.ExitPlaymode();
            }
            catch (Exception e) when (e is HostError || e is ArgumentException || e is FormatException)
            {
                Console.WriteLine("host: " + e.Message);
                return 2;
            }
            AssetDatabase.SaveAssets(); // the editor closing saves the modified assets
            return 0;
        }

        // The project's own views (the INTERACT windows' layouts) stand in the repository's Assets folder; another project
        // folder gets them linked, as a Unity project gets them from the installed package.
        public static void LinkViews(string project)
        {
            string repository = Repository();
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
            // the project's shipped assets (prefabs, materials, placeholder art): each file linked where the project has none
            string assets = Path.Combine(repository, "Assets");
            if (Path.GetFullPath(Path.Combine(project, "Assets")) != assets)
                foreach (string source in Directory.EnumerateFiles(assets, "*", SearchOption.AllDirectories))
                {
                    string link = Path.Combine(project, "Assets", Path.GetRelativePath(assets, source));
                    Directory.CreateDirectory(Path.GetDirectoryName(link));
                    if (!File.Exists(link))
                        File.CreateSymbolicLink(link, source);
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
                    var (target, field) = Field(Next(queue, command), command);
                    EditorHost.SetSerializedField(target, field, Next(queue, command));
                    break;
                case "context":
                    // a right-click on the field in the inspector, then the item of its context menu
                    var (clickedTarget, clickedField) = Field(Next(queue, command), command);
                    var item = Next(queue, command);
                    Console.WriteLine("> context " + clickedTarget.name + " " + clickedTarget.GetType().Name + "." + clickedField + " " + item);
                    EditorHost.PressButton(item);
                    EditorHost.PropertyContextMenu(clickedTarget, clickedField);
                    PrintDrawn();
                    break;
                case "inspect":
                    UnityEngine.Object inspected;
                    if (queue.Count == 0 || Commands.Contains(queue.Peek()))
                    {
                        // no argument: the Inspector window's object, the selection (a scene object, an asset or an object not saved)
                        inspected = Selection.activeObject;
                        if (inspected == null)
                        {
                            Console.WriteLine("> inspect (nothing selected)");
                            break;
                        }
                    }
                    else
                    {
                        var inspectedName = Next(queue, command);
                        // an asset path: the asset selected in the Project window
                        inspected = IsAssetPath(inspectedName) ? FindTarget(inspectedName, null) : FindTarget(inspectedName, Next(queue, command));
                        if (IsAssetPath(inspectedName))
                            Selection.activeObject = inspected;
                    }
                    Console.WriteLine("> inspect " + inspected.name + " " + inspected.GetType().Name);
                    EditorHost.DrawInspector(inspected);
                    PrintDrawn();
                    break;
                case "window":
                    var typeName = Next(queue, command);
                    var type = scripts.GetTypes().Concat(typeof(SceneView).Assembly.GetTypes()).FirstOrDefault(t => (t.FullName == typeName || t.Name == typeName) && typeof(EditorWindow).IsAssignableFrom(t))
                        ?? throw new HostError("window: no type " + typeName);
                    Console.WriteLine("> window " + type.FullName);
                    EditorHost.OpenWindow(type);
                    PrintDrawn();
                    break;
                case "click":
                    var clicked = Next(queue, command);
                    if (!ClickInGame(clicked))
                        EditorHost.PressButton(clicked);
                    break;
                case "file":
                    EditorHost.NextFilePath = Path.GetFullPath(Next(queue, command));
                    break;
                case "place":
                    // a prefab dragged from the Project window into the Hierarchy: an instance in the scene, selected
                    var prefabPath = Next(queue, command);
                    var prefab = AssetDatabase.LoadAssetAtPath<GameObject>(prefabPath) ?? throw new HostError("place: no prefab at " + prefabPath);
                    var placed = (GameObject)PrefabUtility.InstantiatePrefab(prefab);
                    Undo.RegisterCreatedObjectUndo(placed, "Create " + placed.name);
                    Undo.IncrementCurrentGroup(); // the drop is one undo step: what follows starts the next
                    Selection.activeGameObject = placed;
                    Console.WriteLine("> place " + prefabPath);
                    break;
                case "drag":
                    // a script file dragged from the Project window onto an object: the class of the file's name is added to it,
                    // also one that hides itself from the Component menu
                    var script = Next(queue, command);
                    var dropped = FindObject(Next(queue, command));
                    var scriptFile = Path.Combine(Repository(), script);
                    var className = Path.GetFileNameWithoutExtension(script);
                    var scriptType = File.Exists(scriptFile) ? scripts.GetTypes().Where(t => t.Name == className && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract)
                        .OrderByDescending(t => File.ReadAllText(scriptFile).Contains("namespace " + t.Namespace)).FirstOrDefault() : null;
                    if (scriptType == null)
                        throw new HostError("drag: Can't add script behaviour '" + className + "' because the script class cannot be found (" + script + ")");
                    Console.WriteLine("> drag " + script + " " + dropped.name);
                    Undo.AddComponent(dropped, scriptType);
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
                    var keyName = Next(queue, command);
                    var code = InputState.KeyFromName(keyName);
                    if (code == KeyCode.None)
                        throw new HostError(command + ": no key " + keyName);
                    Console.WriteLine("> " + command + " " + code);
                    InputState.SetKey(code, command == "press");
                    break;
                case "cursor":
                    var at = Next(queue, command);
                    if (float.TryParse(at, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var cx))
                        InputState.SetMousePosition(new Vector3(cx, Number(Next(queue, command), command), 0));
                    else
                    {
                        var onto = FindObject(at);
                        var renderer = onto.GetComponent<Renderer>();
                        // the game view shows the main camera, else the deepest one
                        var camera = Camera.main ?? Camera.allCameras.OrderByDescending(c => c.depth).FirstOrDefault() ?? throw new HostError("cursor: no camera to see " + at + " through");
                        InputState.SetMousePosition(camera.WorldToScreenPoint(renderer != null ? renderer.bounds.center : onto.transform.position));
                    }
                    Console.WriteLine(FormattableString.Invariant($"> cursor ({Input.mousePosition.x:0.#}, {Input.mousePosition.y:0.#})"));
                    break;
                case "scroll":
                    Console.WriteLine("> scroll " + queue.Peek());
                    InputState.Scroll(new Vector2(0, Number(Next(queue, command), command)));
                    break;
                case "xr":
                    var device = Next(queue, command);
                    Console.WriteLine("> xr " + device + " " + string.Join(" ", queue.Take(device == "connect" ? 1 : queue.Count > 0 && queue.Peek() == "pose" ? 3 : 2)));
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
                case "wait":
                    // the editor left idle: background work ends, its continuations and the editor's updates run on the main thread
                    // (in play mode, unpaused, the player's frames run meanwhile)
                    if (!double.TryParse(Next(queue, command), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds))
                        throw new HostError("wait: expected seconds");
                    Console.WriteLine("> wait " + seconds);
                    for (var until = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < until; System.Threading.Thread.Sleep(10))
                    {
                        if (EditorApplication.isPlaying && !EditorApplication.isPaused)
                            PlayLoop.Frame();
                        else
                            PlayLoop.Pump();
                        EditorHost.Tick();
                    }
                    break;
                case "tree":
                    Console.WriteLine("> tree");
                    foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
                        PrintTree(root.transform, 0);
                    // the global shader values set, as the frame renders with them (a cut's planes)
                    foreach (var (name, shaderValue) in Shader.Globals())
                        Console.WriteLine("global " + name + " " + (shaderValue is Vector4 v ? FormattableString.Invariant($"({v.x:0.###}, {v.y:0.###}, {v.z:0.###}, {v.w:0.###})") : FormattableString.Invariant($"{shaderValue:0.###}")));
                    // the frame's instanced draws: the mesh, the material and its colour, each instance's position and scale
                    foreach (var (mesh, material, matrices) in Graphics.InstancedDraws)
                        Console.WriteLine("instanced " + (mesh == null ? "no mesh" : mesh.name) + ", " + (material == null ? "no material" : material.name + " " + material.color) + ": "
                            + string.Join("; ", matrices.Select(m => FormattableString.Invariant($"({m.m03:0.###}, {m.m13:0.###}, {m.m23:0.###}) scale ")
                                + (m.lossyScale is var s && s.x == s.y && s.y == s.z ? FormattableString.Invariant($"{s.x:0.###}") : FormattableString.Invariant($"({s.x:0.###}, {s.y:0.###}, {s.z:0.###})")))));
                    break;
                case "tool":
                    var tool = Next(queue, command);
                    Console.WriteLine("> tool " + tool);
                    var refused = SceneViewInput.ChooseTool(tool);
                    Console.WriteLine(refused != null ? "tool: " + refused : "  | active tool: " + (UnityEditor.EditorTools.ToolManager.activeToolType?.Name ?? Tools.current.ToString()));
                    break;
                case "overlay":
                    var overlay = Next(queue, command);
                    var action = Next(queue, command);
                    Console.WriteLine("> overlay " + overlay + " " + action);
                    var answer = SceneViewInput.Overlay(overlay, action, out var shown, out var toggles, out var labels);
                    if (answer != null)
                        Console.WriteLine("overlay: " + answer);
                    else
                        Console.WriteLine("  | " + (shown ? "shown" : "hidden") + (toggles.Count > 0 ? "; " + string.Join(", ", toggles) : ""));
                    labels.ForEach(l => Console.WriteLine("  | " + l));
                    break;
                case "frame":
                    var framed = FindObject(Next(queue, command));
                    SceneViewInput.Frame(framed);
                    Console.WriteLine("> frame " + framed.name + ": pivot " + SceneView.lastActiveSceneView.pivot + ", size " + SceneView.lastActiveSceneView.size);
                    break;
                case "mouse":
                    var pressed = Next(queue, command);
                    var mouseEvent = pressed switch
                    {
                        "down" => EventType.MouseDown,
                        "drag" => EventType.MouseDrag,
                        "up" => EventType.MouseUp,
                        "move" => EventType.MouseMove,
                        var other => throw new HostError("mouse: expected down, drag, up or move, got " + other)
                    };
                    var where = Next(queue, command);
                    var xy = where.Split(',');
                    var point = xy.Length == 2 && float.TryParse(xy[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var x)
                        && float.TryParse(xy[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var y)
                        ? new Vector2(x, y) : SceneViewInput.PointOf(FindObject(where));
                    Console.WriteLine(FormattableString.Invariant($"> mouse {pressed} ({point.x:0.###}, {point.y:0.###})"));
                    SceneViewInput.Mouse(mouseEvent, point);
                    PrintSceneView();
                    break;
                case "key":
                    var keys = Next(queue, command).Split('+');
                    var modifiers = EventModifiers.None;
                    foreach (var m in keys.Take(keys.Length - 1))
                        modifiers |= Enum.TryParse<EventModifiers>(m == "ctrl" ? "Control" : m, true, out var mod) ? mod : throw new HostError("key: no modifier " + m);
                    if (!Enum.TryParse<KeyCode>(keys[^1], true, out var key))
                        throw new HostError("key: no key " + keys[^1]);
                    Console.WriteLine("> key " + string.Join("+", keys));
                    SceneViewInput.Key(key, modifiers);
                    PrintSceneView();
                    break;
                default:
                    // a player's own arguments (-client, -id=..., -server=...) stay on the command line for the code to read
                    if (command.StartsWith("-"))
                        break;
                    throw new HostError("unknown command " + command + " (commands: " + string.Join(", ", Commands) + ")");
            }
        }

        // In play mode, the Game view's UI element of that name, clicked with the mouse: the event system sends pointer enter,
        // down, up and click, each to the nearest object up its parents that handles it. False when no UI element has that name.
        static bool ClickInGame(string name)
        {
            if (!EditorApplication.isPlaying)
                return false;
            // NAME=VALUE: the text typed into that input field, which reports its change as Unity's does; or that dropdown's
            // item picked: the dropdown clicked opens its list, then its item of that text is clicked
            int equals = name.IndexOf('=');
            if (equals > 0)
            {
                string element = name.Substring(0, equals), value = name.Substring(equals + 1);
                var field = UnityEngine.Object.FindObjectsByType<UnityEngine.UI.InputField>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                    .FirstOrDefault(f => f.name == element && f.isActiveAndEnabled);
                var dropdown = UnityEngine.Object.FindObjectsByType<UnityEngine.UI.Dropdown>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                    .FirstOrDefault(d => d.name == element && d.isActiveAndEnabled);
                if (field == null && dropdown == null)
                    return NotShown(element);
                Console.WriteLine("> click " + name + " (game view)");
                if (field != null)
                    field.text = value;
                else
                {
                    Click(dropdown.gameObject);
                    Click(dropdown.GetComponentsInChildren<UnityEngine.UI.Toggle>().FirstOrDefault(t => t.name.EndsWith(": " + value))?.gameObject
                        ?? throw new HostError("click: " + element + " shows no item " + value));
                }
                return true;
            }
            // The element is picked by its name among the active objects, not by a raycast at the
            // cursor as Unity's event system does, so an element that another covers, or that lies
            // outside the view, is still clicked.
            var hit = UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                .FirstOrDefault(g => g.name == name && g.activeInHierarchy && g.GetComponentInParent<UnityEngine.EventSystems.IEventSystemHandler>() != null);
            if (hit == null)
                return NotShown(name);
            Console.WriteLine("> click " + name + " (game view)");
            Click(hit);
            return true;
        }

        // False for a name no UI element has (a button label then); a UI element of that name that isn't shown (it or a
        // parent inactive) can't be clicked: the host ends with that mistake.
        static bool NotShown(string name)
        {
            if (UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.None).Any(g => g.name == name && !g.activeInHierarchy
                && (g.GetComponent<UnityEngine.UI.Selectable>() != null || g.GetComponentInParent<UnityEngine.EventSystems.IEventSystemHandler>(true) != null)))
                throw new HostError("click: no UI element \"" + name + "\" is shown");
            return false;
        }

        static void Click(GameObject hit)
        {
            var events = UnityEngine.EventSystems.EventSystem.current ?? throw new HostError("click: no EventSystem in the scene to send the click to " + hit.name);
            // Unity's input module also fills the raycast result, the press position and a click
            // count of 1 on a first press; here those keep their defaults, so a handler that reads
            // clickCount sees 0.
            var data = new UnityEngine.EventSystems.PointerEventData(events) { position = Input.mousePosition, pointerEnter = hit };
            Send<UnityEngine.EventSystems.IPointerEnterHandler>(hit, h => h.OnPointerEnter(data));
            // When no down handler is found up the parents, Unity's input module takes the nearest
            // click handler up the parents as the pressed object; here the named object itself is
            // taken.
            data.pointerPress = Send<UnityEngine.EventSystems.IPointerDownHandler>(hit, h => h.OnPointerDown(data)) ?? hit;
            // Unity sends pointer up to the pressed object, and sends a click only when the
            // release lands on the same click handler that was pressed. Here up and click each
            // search up the parents from the named object, so a parent's click handler still gets
            // the click when a child below it handled the pointer down, where Unity would send no
            // click.
            Send<UnityEngine.EventSystems.IPointerUpHandler>(hit, h => h.OnPointerUp(data));
            Send<UnityEngine.EventSystems.IPointerClickHandler>(hit, h => h.OnPointerClick(data));
        }

        static string Repository([System.Runtime.CompilerServices.CallerFilePath] string thisFile = "") =>
            Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", ".."));

        static GameObject Send<T>(GameObject hit, Action<T> send) where T : class
        {
            for (var t = hit.transform; t != null; t = t.parent)
            {
                var handlers = t.GetComponents<Component>().OfType<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
                if (handlers.Count == 0)
                    continue;
                handlers.ForEach(send);
                return t.gameObject;
            }
            return null;
        }

        static float Number(string text, string command) =>
            float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : throw new HostError(command + ": expected a number, got " + text);

        static float[] Numbers(string text, string command) => text.Split(',').Select(n => Number(n, command)).ToArray();

        static void PrintDrawn()
        {
            foreach (var line in EditorHost.Drawn)
                Console.WriteLine("  | " + line);
        }

        // What the scene view shows after an input event (its labels and measures).
        static void PrintSceneView()
        {
            foreach (var line in SceneViewInput.Repaint())
                Console.WriteLine("  | " + line);
        }

        static void PrintTree(Transform t, int depth)
        {
            var p = t.position;
            var line = new StringBuilder(new string(' ', depth * 2));
            line.Append(t.name).Append(t.gameObject.activeSelf ? "" : " (inactive)");
            line.Append(FormattableString.Invariant($" ({p.x:0.###}, {p.y:0.###}, {p.z:0.###})"));
            line.Append(" [").Append(string.Join(", ", t.GetComponents<Component>().Select(c => c == null ? "Missing" : c is TextMesh text ? "TextMesh \"" + text.text + "\"" : c is AudioSource { isPlaying: true } audio ? "AudioSource playing \"" + audio.clip.name + "\"" + (audio.loop ? " looped" : "") : c.GetType().Name))).Append(']');
            Console.WriteLine(line);
            for (int i = 0; i < t.childCount; i++)
                PrintTree(t.GetChild(i), depth + 1);
        }

        // By name or hierarchy path, also an inactive object, as the Hierarchy window shows it.
        static GameObject FindObject(string name)
        {
            var found = GameObject.Find(name) ?? UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.None).FirstOrDefault(g => g.name == name || EditorHost.PathOf(g.transform) == name);
            return found ?? throw new HostError("no object named " + name);
        }

        // NAME/Component.field: the component (or asset) and the field's path.
        static (UnityEngine.Object, string) Field(string target, string command)
        {
            int slash = target.LastIndexOf('/'), dot = target.IndexOf('.', slash + 1);
            if (slash < 0 || dot < 0)
                throw new HostError(command + ": expected NAME/Component.field, got " + target);
            return (FindTarget(target.Substring(0, slash), target.Substring(slash + 1, dot - slash - 1)), target.Substring(dot + 1));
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
