// Stand-in for the Unity editor: the host-facing glue (not a Unity API) the host program and the tests use to drive the editor code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEditor.SceneManagement;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace UnityEditor.Host
{
    public static class EditorHost
    {
        // ---- load hooks ----
        // As after a domain reload: static constructors of [InitializeOnLoad] classes, then the [InitializeOnLoadMethod] methods.
        public static void RunInitializeOnLoad(Assembly asm)
        {
            Type[] types = EditorReflection.TypesOf(asm).ToArray();
            foreach (Type t in types.Where(t => t.IsDefined(typeof(InitializeOnLoadAttribute), false)))
            {
                try { RuntimeHelpers.RunClassConstructor(t.TypeHandle); }
                catch (TypeInitializationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            foreach (Type t in types)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.IsDefined(typeof(InitializeOnLoadMethodAttribute), false)) EditorReflection.Invoke(m, null, null);
        }

        // ---- menus ----
        public static bool ExecuteMenuItem(string path)
        {
            Undo.IncrementCurrentGroup();
            bool ok = EditorApplication.ExecuteMenuItem(path);
            Tick();
            return ok;
        }

        public static IEnumerable<string> MenuPaths() =>
            EditorApplication.MenuItems().Where(m => !m.attribute.validate).Select(m => m.attribute.menuItem).Distinct().ToList();

        // ---- what the next draw answers ----
        public static void PressButton(string label) => GuiHost.Press(label);

        // Types a value into the field of this label on the next draw: the field returns it and GUI.changed is set
        // (the host's `click "LABEL=VALUE"` does the same).
        public static void EnterValue(string label, string value) => GuiHost.Press(label + "=" + value);

        // The value entered into the field of this label, if any (consumed).
        internal static bool TryEntered(string label, out string text)
        {
            string entry = string.IsNullOrWhiteSpace(label) ? null : GuiHost.Pending.FirstOrDefault(p => p.StartsWith(label.Trim() + "=", StringComparison.Ordinal));
            text = entry?.Substring(label.Trim().Length + 1);
            if (entry != null && !GUI.enabled && GuiHost.TryPress(entry)) // an IMGUI field drawn disabled takes nothing
            {
                Console.WriteLine("click: \"" + label.Trim() + "\" is disabled");
                return false;
            }
            return entry != null && GuiHost.TryPress(entry);
        }

        public static string NextFilePath
        {
            get => EditorUtility.NextFilePath;
            set => EditorUtility.NextFilePath = value;
        }

        public static bool OpenFoldouts
        {
            get => GuiHost.OpenFoldouts;
            set => GuiHost.OpenFoldouts = value;
        }

        public static List<string> Drawn => GuiHost.Drawn;

        // The names of the undo steps, oldest first.
        public static IReadOnlyList<string> UndoSteps => Undo.Groups.Select(g => g.DisplayName).ToList();

        // ---- drawing ----
        static void BeginDraw()
        {
            Undo.IncrementCurrentGroup();
            GuiHost.Drawn.Clear();
            Event.current = new Event { type = EventType.Repaint };
            GUI.changed = false;
            GUI.enabled = true;
            EditorGUI.indentLevel = 0;
        }

        static void EndDraw()
        {
            foreach (string label in GuiHost.Pending) Console.WriteLine("click: no button \"" + label + "\" was drawn");
            GuiHost.ClearPressed();
            Tick();
        }

        static void Guard(Action draw)
        {
            try { draw(); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e); }
        }

        // The inspector's editors (with their UI Toolkit trees), kept across draws of the same object as Unity's Inspector keeps
        // them: made (OnEnable) on the first draw, dropped (OnDisable) when another object is inspected, the selection changes,
        // their component is removed, or on Reset.
        static Object s_Inspected, s_InspectedSelection;
        static readonly List<(Editor editor, VisualElement root)> s_Editors = new List<(Editor, VisualElement)>();

        static void DropEditors(Func<Editor, bool> which)
        {
            foreach (var e in s_Editors.Where(e => which(e.editor)).ToList())
            {
                s_Editors.Remove(e);
                if (e.editor != null) Object.DestroyImmediate(e.editor);
            }
        }

        // The [CustomEditor] of the target (a GameObject: each of its components) drawn: OnInspectorGUI (or the tree of
        // CreateInspectorGUI, clicking the pressed button in it), then OnSceneGUI.
        public static void DrawInspector(Object target)
        {
            BeginDraw();
            if (target != s_Inspected || Selection.activeObject != s_InspectedSelection) DropEditors(e => true);
            s_Inspected = target;
            s_InspectedSelection = Selection.activeObject;
            // the header of a GameObject or an asset (its name, then finishedDefaultHeaderGUI), above the components' editors
            if (target is GameObject || AssetDatabase.Contains(target))
                Guard(() =>
                {
                    Editor header = Editor.CreateEditor(target, typeof(Editor));
                    try { header.DrawHeader(); }
                    finally { Object.DestroyImmediate(header); }
                });
            List<Object> targets = target is GameObject go ? go.GetComponents<Component>().ToList<Object>() : new List<Object> { target };
            DropEditors(e => e == null || !targets.Contains(e.target));
            foreach (Object t in targets)
            {
                int kept = s_Editors.FindIndex(e => e.editor.target == t);
                if (kept < 0)
                {
                    Editor made = Editor.CreateEditor(t);
                    if (made == null) continue;
                    VisualElement tree = null;
                    Guard(() => tree = made.CreateInspectorGUI());
                    s_Editors.Add((made, tree));
                    kept = s_Editors.Count - 1;
                }
                (Editor editor, VisualElement root) = s_Editors[kept];
                Guard(() =>
                {
                    if (root != null) VisitTree(root);
                    else editor.OnInspectorGUI();
                });
                if (editor.GetType().GetMethod("OnSceneGUI", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null)
                    Guard(() => EditorWindow.GetWindow<SceneView>().Pass(() => EditorReflection.CallMessage(editor, "OnSceneGUI")));
            }
            EndDraw();
        }

        // A right-click on a serialized field of the target: its context menu (contextualPropertyMenu's entries) shown, clicking the pressed entry.
        public static void PropertyContextMenu(Object target, string propertyPath)
        {
            SerializedProperty property = new SerializedObject(target).FindProperty(propertyPath)
                ?? throw new ArgumentException("No serialized field '" + propertyPath + "' on " + target.GetType().Name + " of '" + target.name + "'");
            BeginDraw();
            var menu = new GenericMenu();
            Guard(() => EditorApplication.RaisePropertyMenu(menu, property));
            menu.ShowAsContext();
            EndDraw();
        }

        // The window opened (GetWindow: OnEnable, CreateGUI) and drawn once (OnGUI, then the pressed button of its visual tree).
        public static EditorWindow OpenWindow(Type windowType)
        {
            BeginDraw();
            EditorWindow w = null;
            Guard(() => w = EditorWindow.GetWindow(windowType));
            if (w != null)
            {
                Guard(w.DrawGUI);
                Guard(() => VisitTree(w.rootVisualElement));
            }
            EndDraw();
            return w;
        }

        // Records the tree's labels, buttons and fields; enters the values typed into its fields (found by label or element name),
        // then clicks the pressed buttons (by text, tooltip or element name) and flips pressed toggles. A disabled or hidden element
        // takes nothing: the click is reported and dropped.
        static void VisitTree(VisualElement root)
        {
            var all = new List<VisualElement>();
            void Walk(VisualElement e)
            {
                all.Add(e);
                foreach (VisualElement c in e.hierarchy.Children()) Walk(c);
            }
            Walk(root);
            foreach (VisualElement e in all)
            {
                switch (e)
                {
                    case Button _:
                        break;
                    case Label l:
                        GuiHost.Label(l.text);
                        break;
                    case PropertyField pf when pf.m_Property != null:
                        string pl = pf.label ?? pf.m_Property.displayName;
                        if (Usable(pf, pl) && (TryEntered(pl, out string typed) || pf.m_Property.propertyType == SerializedPropertyType.Boolean && GuiHost.TryPress(pl)))
                        {
                            if (typed != null) SetFromText(pf.m_Property, typed);
                            else pf.m_Property.boolValue = !pf.m_Property.boolValue;
                            pf.m_Property.serializedObject.ApplyModifiedProperties();
                        }
                        GuiHost.Field(pl, PropertyGUI.ValueText(pf.m_Property));
                        break;
                    default:
                        PropertyInfo label = e.GetType().GetProperty("label"), value = e.GetType().GetProperty("value");
                        if (label == null || value == null || label.PropertyType != typeof(string)) break;
                        string fl = (string)label.GetValue(e);
                        if (e is Toggle t && string.IsNullOrEmpty(fl)) fl = t.text;
                        foreach (string key in new[] { fl, e.name })
                        {
                            if (!Usable(e, key)) break;
                            if (TryEntered(key, out string text)) EnterInto(e, value, text);
                            else if (e is Toggle toggle && !string.IsNullOrEmpty(key) && GuiHost.TryPress(key)) toggle.value = !toggle.value;
                            else continue;
                            break;
                        }
                        GuiHost.Field(fl, value.GetValue(e));
                        break;
                }
            }
            foreach (Button b in all.OfType<Button>())
            {
                string shown = !string.IsNullOrEmpty(b.text) ? b.text : !string.IsNullOrEmpty(b.tooltip) ? b.tooltip : b.name;
                GuiHost.Drawn.Add("[" + shown + "]" + (b.enabledInHierarchy ? "" : " (disabled)"));
                foreach (string key in new[] { b.text, b.tooltip, b.name })
                    if (!string.IsNullOrEmpty(key) && Usable(b, key) && GuiHost.TryPress(key))
                    {
                        b.clickable?.SimulateClick();
                        break;
                    }
            }
        }

        // False (and the click on it dropped with a message) when the host pressed or typed into this element while it is
        // disabled or not displayed, as the user can't reach it.
        static bool Usable(VisualElement e, string key)
        {
            bool shown = e.displayedInHierarchy;
            for (VisualElement p = e; p != null && shown; p = p.hierarchy.parent) shown = p.visible;
            if (e.enabledInHierarchy && shown) return true;
            if (string.IsNullOrWhiteSpace(key)) return false;
            string k = key.Trim(), pressed = GuiHost.Pending.FirstOrDefault(p => p.Trim() == k || p.StartsWith(k + "=", StringComparison.Ordinal));
            if (pressed != null && GuiHost.TryPress(pressed))
                Console.WriteLine("click: \"" + k + "\" is " + (e.enabledInHierarchy ? "not shown" : "disabled"));
            return false;
        }

        // The text typed into a UI Toolkit field: the field's value as the field parses it (a choice by its text, an enum value
        // by name, an object by name or asset path); its change event follows.
        static void EnterInto(VisualElement field, PropertyInfo value, string text)
        {
            try
            {
                object v;
                if (field is ObjectField of) v = FindObject(text.Trim(), of.objectType ?? typeof(Object));
                else if (field is EnumField ef)
                    v = ef.value != null ? Enum.Parse(ef.value.GetType(), text.Trim(), true) : throw new ArgumentException("the field has no enum type");
                else if (field.GetType().GetProperty("choices")?.GetValue(field) is System.Collections.IList choices)
                    v = choices.Cast<object>().FirstOrDefault(c => string.Equals(c is Object o ? o.name : c?.ToString(), text.Trim(), StringComparison.OrdinalIgnoreCase))
                        ?? choices.Cast<object>().FirstOrDefault(c => string.Equals(Regex.Replace(c?.ToString() ?? "", @"\s[%#&_]+\w+$", ""), text.Trim(), StringComparison.OrdinalIgnoreCase)) // shown without its menu shortcut
                        ?? throw new ArgumentException("'" + text + "' is not a choice (" + string.Join(", ", choices.Cast<object>()) + ")");
                else v = FromText(value.PropertyType, text);
                value.SetValue(field, v);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                Console.WriteLine("click: " + e.Message);
            }
        }

        // ---- editing a field as the inspector does ----
        public static void SetSerializedField(Object target, string fieldPath, string value)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            Undo.IncrementCurrentGroup();
            var so = new SerializedObject(target);
            SerializedProperty p = so.FindProperty(fieldPath)
                ?? throw new ArgumentException("No serialized field '" + fieldPath + "' on " + target.GetType().Name + " of '" + target.name + "'");
            SetFromText(p, value);
            so.ApplyModifiedProperties();
            Tick();
        }

        // The property given its value as text, as typed into its field.
        internal static void SetFromText(SerializedProperty p, string value)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            string v = value?.Trim() ?? "";
            switch (p.propertyType)
            {
                case SerializedPropertyType.Integer:
                case SerializedPropertyType.ArraySize:
                case SerializedPropertyType.LayerMask:
                    p.longValue = long.Parse(v, NumberStyles.Integer, inv);
                    break;
                case SerializedPropertyType.Boolean:
                    p.boolValue = v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase) || v.Equals("on", StringComparison.OrdinalIgnoreCase);
                    break;
                case SerializedPropertyType.Float:
                    p.doubleValue = double.Parse(v, NumberStyles.Float, inv);
                    break;
                case SerializedPropertyType.String:
                    p.stringValue = value ?? "";
                    break;
                case SerializedPropertyType.Character:
                    p.intValue = v.Length > 0 ? v[0] : 0;
                    break;
                case SerializedPropertyType.Enum:
                    int index = Array.FindIndex(p.enumNames, n => n.Equals(v, StringComparison.OrdinalIgnoreCase));
                    if (index < 0) index = Array.FindIndex(p.enumDisplayNames, n => n.Equals(v, StringComparison.OrdinalIgnoreCase));
                    if (index < 0 && int.TryParse(v, NumberStyles.Integer, inv, out int number)) { p.intValue = number; break; }
                    if (index < 0) throw new ArgumentException("'" + v + "' is not a value of " + p.ValueType.Name + " (" + string.Join(", ", p.enumNames) + ")");
                    p.enumValueIndex = index;
                    break;
                case SerializedPropertyType.Vector2:
                case SerializedPropertyType.Vector3:
                case SerializedPropertyType.Vector4:
                case SerializedPropertyType.Quaternion:
                case SerializedPropertyType.Color:
                    p.SetValue(ParseFloats(p.ValueType, v));
                    break;
                case SerializedPropertyType.ObjectReference:
                    p.objectReferenceValue = FindObject(v, p.ValueType);
                    break;
                default:
                    throw new ArgumentException("The field '" + p.propertyPath + "' (" + p.ValueType.Name + ") cannot be set from text");
            }
        }

        // A plain field's value of type t from text (an object by name or asset path).
        internal static object FromText(Type t, string text)
        {
            if (t == typeof(string)) return text ?? "";
            if (typeof(Object).IsAssignableFrom(t)) return FindObject(text.Trim(), t);
            if (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Quaternion) || t == typeof(Color)) return ParseFloats(t, text);
            return Convert.ChangeType(text.Trim(), t, CultureInfo.InvariantCulture);
        }

        // "x,y,z" (with or without parentheses) into a Vector2/3/4, Quaternion (x,y,z,w; or euler angles x,y,z) or Color.
        static object ParseFloats(Type t, string text)
        {
            float[] f = text.Trim('(', ')', ' ').Split(',').Select(s => float.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
            float At(int i, float d) => i < f.Length ? f[i] : d;
            if (t == typeof(Vector2)) return new Vector2(At(0, 0f), At(1, 0f));
            if (t == typeof(Vector3)) return new Vector3(At(0, 0f), At(1, 0f), At(2, 0f));
            if (t == typeof(Vector4)) return new Vector4(At(0, 0f), At(1, 0f), At(2, 0f), At(3, 0f));
            if (t == typeof(Quaternion)) return f.Length == 3 ? Quaternion.Euler(f[0], f[1], f[2]) : new Quaternion(At(0, 0f), At(1, 0f), At(2, 0f), At(3, 1f));
            return new Color(At(0, 0f), At(1, 0f), At(2, 0f), At(3, 1f));
        }

        // "None"/"null", an asset path (a sub-asset after its file's path), a scene object by name or hierarchy path, or one of its components as "NAME/Type".
        static Object FindObject(string text, Type type)
        {
            if (text.Length == 0 || text.Equals("none", StringComparison.OrdinalIgnoreCase) || text.Equals("null", StringComparison.OrdinalIgnoreCase)) return null;
            if (text.StartsWith("Assets/", StringComparison.Ordinal))
            {
                // a sub-asset as the object picker lists it, after its file: "Assets/X.inputactions/Map/Action"
                Match sub = Regex.Match(text, @"^(Assets/.+?\.\w+)/(.+)$");
                return AssetDatabase.LoadAssetAtPath(text, type) ?? (sub.Success
                    ? AssetDatabase.LoadAllAssetsAtPath(sub.Groups[1].Value).FirstOrDefault(o => o.name == sub.Groups[2].Value && type.IsInstanceOfType(o)) : null);
            }
            GameObject go = Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID)
                .FirstOrDefault(g => g.name == text || PathOf(g.transform) == text);
            int slash = text.LastIndexOf('/');
            if (go == null && slash > 0) // a component dragged by its header: "NAME/ComponentType"
            {
                Component c = (FindObject(text.Substring(0, slash), typeof(GameObject)) as GameObject)?.GetComponents<Component>()
                    .FirstOrDefault(x => x.GetType().Name == text.Substring(slash + 1) && type.IsInstanceOfType(x));
                if (c != null) return c;
            }
            if (go == null) throw new ArgumentException("No scene object named '" + text + "'");
            if (type.IsInstanceOfType(go)) return go;
            if (typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type) ?? throw new ArgumentException("'" + text + "' has no " + type.Name);
            throw new ArgumentException("'" + text + "' is not a " + type.Name);
        }

        // The object's hierarchy path ("Parent/Child"), as the Hierarchy window shows it.
        public static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        // The editor closing: EditorApplication.quitting.
        public static void Quit() => EditorApplication.RaiseQuitting();

        // ---- ticks and resets ----
        // One editor tick: delayCall, change events, hierarchyChanged, update (the host calls it after commands and frames).
        public static void Tick() => EditorApplication.Tick();

        // Clears the inspector's editors, the active tool, Selection, Undo, the prefs cache, the pressed buttons and drawn labels, the
        // file panel answer, open windows (and their scene GUI handlers) and the objects kept as assets, prefabs and saved scenes (between test cases).
        public static void Reset()
        {
            DropEditors(e => true);
            s_Inspected = s_InspectedSelection = null;
            EditorTools.ToolManager.Reset();
            EditorWindow.CloseAll();
            SceneView.Reset();
            SceneViewInput.Reset();
            Selection.Reset();
            Undo.Reset();
            EditorPrefs.Reload();
            SessionState.Reset();
            GuiHost.Reset();
            EditorUtility.Reset();
            EditorApplication.ClearDelayCalls();
            ObjectChangeEvents.Reset();
            PropertyGUI.Reset();
            Prefabs.Reset();
            EditorSceneManager.Reset();
            AssetDatabase.Reset();
        }
    }
}
