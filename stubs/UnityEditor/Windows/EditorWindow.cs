// Stand-in for the Unity editor: EditorWindow, ScriptableWizard, PopupWindow, PopupWindowContent, GenericMenu (windows as objects; drawing through the host).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class EditorWindow : ScriptableObject
    {
        static readonly List<EditorWindow> s_Open = new List<EditorWindow>();

        GUIContent m_TitleContent = new GUIContent();
        VisualElement m_Root;
        bool m_GuiCreated;

        public GUIContent titleContent
        {
            get => m_TitleContent;
            set => m_TitleContent = value ?? new GUIContent();
        }

        public Rect position { get; set; } = new Rect(100f, 100f, 640f, 480f);
        public Vector2 minSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 maxSize { get; set; } = new Vector2(4000f, 4000f);
        public bool wantsMouseMove { get; set; }
        public VisualElement rootVisualElement => m_Root ?? (m_Root = new VisualElement());

        public static EditorWindow focusedWindow { get; private set; }
        /// <summary>
        /// Always null in this stub; Unity gives the window under the mouse.
        /// </summary>
        public static EditorWindow mouseOverWindow => null;

        internal static IReadOnlyList<EditorWindow> OpenWindows => s_Open.Where(w => w != null).ToList();

        // ---- showing and closing ----
        public void Show() => Show(false);

        public void Show(bool immediateDisplay)
        {
            if (!s_Open.Contains(this)) s_Open.Add(this);
            if (!m_GuiCreated)
            {
                m_GuiCreated = true;
                EditorReflection.CallMessage(this, "CreateGUI");
            }
        }

        public void ShowUtility() => Show();
        public void ShowPopup() => Show();
        public void ShowAuxWindow() => Show();
        /// <summary>
        /// Returns at once in this stub; Unity's ShowModal blocks until the window closes.
        /// </summary>
        public void ShowModal() => Show();
        public void ShowModalUtility() => Show();
        /// <summary>
        /// buttonRect and windowSize are ignored; Unity places the window below the button at that
        /// size.
        /// </summary>
        public void ShowAsDropDown(Rect buttonRect, Vector2 windowSize) => Show();

        public void Focus()
        {
            if (focusedWindow == this) return;
            focusedWindow = this;
            // Unity also sends OnLostFocus to the window losing focus; this stub never does.
            EditorReflection.CallMessage(this, "OnFocus");
        }

        /// <summary>
        /// Does nothing in this stub; in Unity it makes the window redraw.
        /// </summary>
        public void Repaint() { }

        public void Close()
        {
            s_Open.Remove(this);
            if (focusedWindow == this) focusedWindow = null;
            DestroyImmediate(this);
        }

        // One draw, as a repaint of the window does.
        internal void DrawGUI() => EditorReflection.CallMessage(this, "OnGUI");

        internal static void NotifyAll(string message)
        {
            foreach (EditorWindow w in OpenWindows) EditorReflection.CallMessage(w, message);
        }

        internal static void CloseAll()
        {
            foreach (EditorWindow w in OpenWindows) w.Close();
            s_Open.Clear();
        }

        // ---- finding and creating ----
        static EditorWindow Create(Type t, string title)
        {
            var w = (EditorWindow)UnityEngine.Cloner.Create(t);
            w.m_TitleContent = new GUIContent(title ?? t.Name);
            ScriptableObject.RunCreationMessages(w);
            return w;
        }

        public static EditorWindow GetWindow(Type t) => GetWindow(t, false, null, true);
        public static EditorWindow GetWindow(Type t, bool utility) => GetWindow(t, utility, null, true);
        public static EditorWindow GetWindow(Type t, bool utility, string title) => GetWindow(t, utility, title, true);

        /// <summary>
        /// utility is ignored; in Unity, true makes a floating utility window.
        /// </summary>
        public static EditorWindow GetWindow(Type t, bool utility, string title, bool focus)
        {
            EditorWindow w = OpenWindows.FirstOrDefault(x => x.GetType() == t);
            if (w == null)
            {
                w = Create(t, title);
                w.Show();
            }
            else if (title != null) w.titleContent = new GUIContent(title);
            if (focus) w.Focus();
            return w;
        }

        public static T GetWindow<T>() where T : EditorWindow => (T)GetWindow(typeof(T), false, null, true);
        public static T GetWindow<T>(bool utility) where T : EditorWindow => (T)GetWindow(typeof(T), utility, null, true);
        public static T GetWindow<T>(bool utility, string title) where T : EditorWindow => (T)GetWindow(typeof(T), utility, title, true);
        public static T GetWindow<T>(string title) where T : EditorWindow => (T)GetWindow(typeof(T), false, title, true);
        public static T GetWindow<T>(string title, bool focus) where T : EditorWindow => (T)GetWindow(typeof(T), false, title, focus);
        public static T GetWindow<T>(bool utility, string title, bool focus) where T : EditorWindow => (T)GetWindow(typeof(T), utility, title, focus);

        public static EditorWindow GetWindowWithRect(Type t, Rect rect, bool utility, string title)
        {
            EditorWindow w = GetWindow(t, utility, title, true);
            w.position = rect;
            return w;
        }

        public static T GetWindowWithRect<T>(Rect rect, bool utility, string title) where T : EditorWindow => (T)GetWindowWithRect(typeof(T), rect, utility, title);

        public static T CreateWindow<T>() where T : EditorWindow
        {
            var w = (T)Create(typeof(T), null);
            w.Show();
            w.Focus();
            return w;
        }

        public static void FocusWindowIfItsOpen<T>() where T : EditorWindow => OpenWindows.FirstOrDefault(w => w is T)?.Focus();
    }

    // A wizard window: its fields, then its create button (OnWizardCreate, then it closes) and other button (OnWizardOtherButton).
    public class ScriptableWizard : EditorWindow
    {
        string m_CreateButton = "Create", m_OtherButton = "";

        public string helpString { get; set; } = "";

        public static T DisplayWizard<T>(string title, string createButtonName, string otherButtonName) where T : ScriptableWizard
        {
            T w = CreateInstance<T>();
            w.titleContent = new GUIContent(title);
            w.m_CreateButton = createButtonName;
            w.m_OtherButton = otherButtonName;
            w.Show();
            EditorReflection.CallMessage(w, "OnWizardUpdate");
            return w;
        }

        void OnGUI()
        {
            UnityEngine.Host.GuiHost.Label(helpString);
            using (var so = new SerializedObject(this))
            {
                foreach (SerializedProperty p in PropertyGUI.VisibleChildren(so.GetIterator())) PropertyGUI.Draw(default, p, null, true);
                if (so.ApplyModifiedProperties()) EditorReflection.CallMessage(this, "OnWizardUpdate");
            }
            if (!string.IsNullOrEmpty(m_OtherButton) && GUILayout.Button(m_OtherButton)) EditorReflection.CallMessage(this, "OnWizardOtherButton");
            if (GUILayout.Button(m_CreateButton))
            {
                EditorReflection.CallMessage(this, "OnWizardCreate");
                Close();
            }
        }
    }

    public abstract class PopupWindowContent
    {
        public virtual Vector2 GetWindowSize() => new Vector2(200f, 200f);
        public abstract void OnGUI(Rect rect);
    }

    // A popup draws its content once when shown.
    public class PopupWindow : EditorWindow
    {
        /// <summary>
        /// activatorRect is ignored and no window opens; Unity shows the content in a popup placed
        /// by that rect.
        /// </summary>
        public static void Show(Rect activatorRect, PopupWindowContent windowContent) =>
            windowContent.OnGUI(new Rect(Vector2.zero, windowContent.GetWindowSize()));
    }

    // A context menu: its items are shown as buttons; the one the host pressed runs.
    public sealed class GenericMenu
    {
        public delegate void MenuFunction();
        public delegate void MenuFunction2(object userData);

        readonly List<(GUIContent content, MenuFunction func, MenuFunction2 func2, object data)> m_Items = new List<(GUIContent, MenuFunction, MenuFunction2, object)>();

        /// <summary>
        /// on is ignored in this stub; Unity shows a tick next to such an item.
        /// </summary>
        public void AddItem(GUIContent content, bool on, MenuFunction func) => m_Items.Add((content, func, null, null));
        public void AddItem(GUIContent content, bool on, MenuFunction2 func, object userData) => m_Items.Add((content, null, func, userData));
        /// <summary>
        /// Adds nothing in this stub; Unity draws a separator line.
        /// </summary>
        public void AddSeparator(string path) { }

        public void ShowAsContext()
        {
            foreach (var item in m_Items)
                if (UnityEngine.Host.GuiHost.Button(GUIContent.TextOf(item.content)))
                {
                    item.func?.Invoke();
                    item.func2?.Invoke(item.data);
                    return;
                }
        }
    }

    // What is being dragged onto a window (set by whoever starts the drag).
    public class DragAndDrop
    {
        public static Object[] objectReferences { get; set; } = new Object[0];
        /// <summary>
        /// Does nothing in this stub; Unity marks the drag as accepted.
        /// </summary>
        public static void AcceptDrag() { }
    }
}
