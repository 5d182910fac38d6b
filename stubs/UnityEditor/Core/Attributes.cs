// Stand-in for the Unity editor: the attributes the editor looks for (menus, load hooks, custom editors and drawers, build callbacks).
using System;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MenuItem : Attribute
    {
        public string menuItem;
        public bool validate;
        public int priority;

        public MenuItem(string itemName) : this(itemName, false) { }
        public MenuItem(string itemName, bool isValidateFunction) : this(itemName, isValidateFunction, isValidateFunction ? -1 : 1000) { }
        public MenuItem(string itemName, bool isValidateFunction, int priority)
        {
            menuItem = itemName;
            validate = isValidateFunction;
            this.priority = priority;
        }
    }

    // The object a menu item of a context menu ("CONTEXT/Type/...") runs on.
    public sealed class MenuCommand
    {
        public UnityEngine.Object context;

        public MenuCommand(UnityEngine.Object inContext) { context = inContext; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class InitializeOnLoadAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class InitializeOnLoadMethodAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class CustomEditor : Attribute
    {
        internal Type m_InspectedType;
        internal bool m_EditorForChildClasses;

        public CustomEditor(Type inspectedType) : this(inspectedType, false) { }
        public CustomEditor(Type inspectedType, bool editorForChildClasses)
        {
            m_InspectedType = inspectedType;
            m_EditorForChildClasses = editorForChildClasses;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CanEditMultipleObjects : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CustomPropertyDrawer : Attribute
    {
        internal Type m_Type;
        internal bool m_UseForChildren;

        public CustomPropertyDrawer(Type type) : this(type, false) { }
        public CustomPropertyDrawer(Type type, bool useForChildren)
        {
            m_Type = type;
            m_UseForChildren = useForChildren;
        }
    }

    // Where a ScriptableSingleton keeps its file.
    [AttributeUsage(AttributeTargets.Class)]
    public class FilePathAttribute : Attribute
    {
        public enum Location { PreferencesFolder = 0, ProjectFolder = 1 }

        internal string filepath;

        public FilePathAttribute(string relativePath, Location location)
        {
            if (string.IsNullOrEmpty(relativePath)) throw new ArgumentException("Invalid relative path (it is empty)");
            if (relativePath[0] == '/') relativePath = relativePath.Substring(1);
            // PreferencesFolder resolves under the project's Library/Preferences here. Unity
            // instead places such files in the editor's own preferences folder, outside the
            // project.
            filepath = location == Location.PreferencesFolder
                ? System.IO.Path.Combine(EditorReflection.ProjectFolder, "Library", "Preferences", relativePath)
                : System.IO.Path.Combine(EditorReflection.ProjectFolder, relativePath);
        }
    }
}

namespace UnityEditor.Callbacks
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PostProcessBuildAttribute : Attribute
    {
        public int callbackOrder { get; }
        public PostProcessBuildAttribute() { }
        public PostProcessBuildAttribute(int callbackOrder) { this.callbackOrder = callbackOrder; }
    }
}
