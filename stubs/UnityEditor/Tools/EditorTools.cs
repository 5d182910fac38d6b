// Stand-in for the Unity editor: editor tools (EditorTool, ToolManager), overlays (Overlay, ToolbarOverlay, OverlayToolbar) and toolbar elements.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace UnityEditor.EditorTools
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EditorToolAttribute : Attribute
    {
        public string displayName { get; }
        public Type targetType { get; }
        public Type group { get; set; }
        public int toolPriority { get; set; }

        public EditorToolAttribute(string displayName, Type componentToolTarget = null)
        {
            this.displayName = displayName;
            targetType = componentToolTarget;
        }
    }

    /// <summary>
    /// Unity's EditorTool also exposes target and targets, the objects being edited, which this
    /// stub leaves out.
    /// </summary>
    public abstract class EditorTool : ScriptableObject
    {
        public virtual GUIContent toolbarIcon => new GUIContent(GetType().Name);
        public virtual void OnToolGUI(EditorWindow window) { }
        public virtual bool IsAvailable() => true;
        public virtual void OnActivated() { }
        public virtual void OnWillBeDeactivated() { }
    }

    // The active editor tool: one at a time, the previous one restored on request.
    public static class ToolManager
    {
        static EditorTool s_Active;
        static readonly Stack<Type> s_Previous = new Stack<Type>();

        public static event Action activeToolChanged;

        public static Type activeToolType => s_Active != null ? s_Active.GetType() : null;
        internal static EditorTool activeTool => s_Active;

        public static void SetActiveTool<T>() where T : EditorTool => SetActiveTool(typeof(T));

        public static void SetActiveTool(Type type)
        {
            if (activeToolType == type) return;
            s_Previous.Push(activeToolType);
            Activate(type);
        }

        static void Activate(Type type)
        {
            if (s_Active != null)
            {
                s_Active.OnWillBeDeactivated();
                UnityEngine.Object.DestroyImmediate(s_Active);
            }
            s_Active = type != null ? (EditorTool)ScriptableObject.CreateInstance(type) : null;
            s_Active?.OnActivated();
            if (type != null) Tools.current = Tool.Custom;
            activeToolChanged?.Invoke();
        }

        // A built-in tool (Move, Rotate...) chosen in the Tools overlay: the custom tool goes.
        internal static void SetBuiltInTool(Tool tool)
        {
            if (s_Active != null) s_Previous.Push(activeToolType);
            Activate(null);
            Tools.current = tool;
        }

        public static void RestorePreviousTool() => Activate(s_Previous.Count > 0 ? s_Previous.Pop() : null);

        /// <summary>
        /// This always falls back to Move and clears the history, whereas Unity returns to the last
        /// built-in tool that was in use.
        /// </summary>
        public static void RestorePreviousPersistentTool()
        {
            s_Previous.Clear();
            Activate(null);
            Tools.current = Tool.Move;
        }

        public static void RefreshAvailableTools()
        {
            if (s_Active != null && !s_Active.IsAvailable()) RestorePreviousTool();
        }

        // No tool active, none to restore, the Move tool current (between test cases).
        internal static void Reset()
        {
            if (s_Active != null) UnityEngine.Object.DestroyImmediate(s_Active);
            s_Active = null;
            s_Previous.Clear();
            Tools.current = Tool.Move;
            activeToolChanged = null; // the closed scene views' overlays (MeasureToolbar)
            // no tool's hook left on the selection (ManipulatorToolEditor drops it after an await the test's end can cut short)
            Selection.selectionChanged = (Action)Delegate.RemoveAll(Selection.selectionChanged, (Action)RestorePreviousTool);
        }
    }
}

namespace UnityEditor.Overlays
{
    public enum Layout { Horizontal = 1, Vertical = 2, Panel = 4 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class OverlayAttribute : Attribute
    {
        public Type editorWindowType { get; set; }
        public string id { get; set; }
        public string displayName { get; set; }
        public bool defaultDisplay { get; set; }

        public OverlayAttribute(Type editorWindowType, string id, string displayName, bool defaultDisplay = false)
        {
            this.editorWindowType = editorWindowType;
            this.id = id;
            this.displayName = displayName;
            this.defaultDisplay = defaultDisplay;
        }
    }

    public interface ICreateHorizontalToolbar { OverlayToolbar CreateHorizontalToolbarContent(); }
    public interface ICreateVerticalToolbar { OverlayToolbar CreateVerticalToolbarContent(); }

    /// <summary>
    /// Unity's Overlay also has displayName, collapsed, floating and layout members, which this
    /// stub does not carry.
    /// </summary>
    public abstract class Overlay
    {
        bool m_Displayed;
        VisualElement m_Content;

        public event Action<bool> displayedChanged;

        // Shown, its panel content is built anew and enters the scene view's panel (hidden, it leaves it; shown again, it shows what
        // CreatePanelContent makes then).
        public bool displayed
        {
            get => m_Displayed;
            set
            {
                if (m_Displayed == value) return;
                m_Displayed = value;
                m_Content?.SetPanel(false);
                if (value) (m_Content = CreatePanelContent())?.SetPanel(true);
                displayedChanged?.Invoke(value);
            }
        }

        internal VisualElement content => m_Content;

        public abstract VisualElement CreatePanelContent();
    }

    public abstract class ToolbarOverlay : Overlay
    {
        /// <summary>
        /// The element ids are ignored here and the panel is an empty OverlayToolbar, whereas Unity
        /// builds one toolbar element for each registered id.
        /// </summary>
        protected ToolbarOverlay(params string[] toolbarElementIds) { }

        public override VisualElement CreatePanelContent() => new OverlayToolbar();
    }

    public class OverlayToolbar : VisualElement { }
}

namespace UnityEditor.Toolbars
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EditorToolbarElementAttribute : Attribute
    {
        public string id { get; }
        public Type[] targetWindows { get; }

        public EditorToolbarElementAttribute(string id, params Type[] targetWindows)
        {
            this.id = id;
            this.targetWindows = targetWindows;
        }
    }

    public class EditorToolbarToggle : Toggle
    {
        public Texture2D icon { get; set; }
    }
}
