// Replaces xNode's CustomNodeEditor and CustomNodeGraphEditor attributes, and its editor lookup.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace XNodeEditor
{
    /// <summary>Makes the class the NodeEditor of that node type and of its subclasses without an editor of their own.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomNodeEditorAttribute : Attribute
    {
        public Type inspectedType;

        public CustomNodeEditorAttribute(Type inspectedType)
        {
            this.inspectedType = inspectedType;
        }
    }

    /// <summary>Makes the class the NodeGraphEditor of that graph type; editorPrefsKey names its settings.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomNodeGraphEditorAttribute : Attribute
    {
        public Type inspectedType;
        public string editorPrefsKey;

        public CustomNodeGraphEditorAttribute(Type inspectedType, string editorPrefsKey = "xNode.Settings")
        {
            this.inspectedType = inspectedType;
            this.editorPrefsKey = editorPrefsKey;
        }
    }

    static class EditorTypes
    {
        /// <summary>The loaded subclasses of baseType that aren't abstract.</summary>
        public static IEnumerable<Type> Concrete(Type baseType)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type type in types)
                    if (!type.IsAbstract && baseType.IsAssignableFrom(type))
                        yield return type;
            }
        }

        /// <summary>The editor class whose inspected type is the nearest base of target (target included), else fallback.</summary>
        public static Type EditorFor(Type target, Type editorBase, Func<Type, Type> inspected, Type fallback)
        {
            var editors = Concrete(editorBase).Where(e => inspected(e) != null).ToList();
            for (Type t = target; t != null; t = t.BaseType)
            {
                Type editor = editors.FirstOrDefault(e => inspected(e) == t);
                if (editor != null)
                    return editor;
            }
            return fallback;
        }

        /// <summary>"XdeAsbNodeStep" gives "Xde Asb Node Step".</summary>
        public static string Nicify(string name)
        {
            return System.Text.RegularExpressions.Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])", " ");
        }
    }
}
