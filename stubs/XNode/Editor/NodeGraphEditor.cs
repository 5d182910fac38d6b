// Replaces xNode's XNodeEditor.NodeGraphEditor: the graph's create menu, type colours and connection gradients.
using System;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using XNode;

namespace XNodeEditor
{
    public class NodeGraphEditor
    {
        public NodeGraph target;
        public NodeEditorWindow window;

        /// <summary>A new editor of the graph from its [CustomNodeGraphEditor] class.</summary>
        public static NodeGraphEditor GetEditor(NodeGraph graph, NodeEditorWindow window)
        {
            var type = EditorTypes.EditorFor(graph.GetType(), typeof(NodeGraphEditor),
                e => e.GetCustomAttribute<CustomNodeGraphEditorAttribute>(false)?.inspectedType, typeof(NodeGraphEditor));
            var editor = (NodeGraphEditor)Activator.CreateInstance(type);
            editor.target = graph;
            editor.window = window;
            return editor;
        }

        /// <summary>Called when the window starts showing this graph.</summary>
        public virtual void OnOpen()
        {
        }

        /// <summary>Called when the window gets the focus.</summary>
        public virtual void OnFocus()
        {
        }

        /// <summary>Called with the objects dragged onto the graph.</summary>
        public virtual void OnDropObjects(UnityEngine.Object[] objects)
        {
        }

        /// <summary>The [CreateNodeMenu] path of the node type, else its nicified full name; null hides it from the menu.</summary>
        public virtual string GetNodeMenuName(Type type)
        {
            var attribute = type.GetCustomAttribute<Node.CreateNodeMenuAttribute>(false);
            return attribute != null ? attribute.menuName : EditorTypes.Nicify(type.ToString().Replace('.', '/'));
        }

        /// <summary>A colour of its own for each type, the same on every run.</summary>
        public virtual Color GetTypeColor(Type type)
        {
            if (type == null)
                return Color.gray;
            int hash = type.FullName.Aggregate(17, (h, c) => h * 31 + c);
            return new Color(0.4f + (hash & 0xFF) / 425f, 0.4f + ((hash >> 8) & 0xFF) / 425f, 0.4f + ((hash >> 16) & 0xFF) / 425f);
        }

        /// <summary>Goes from the output's type colour to the input's (the output's while no input is given).</summary>
        public virtual Gradient GetNoodleGradient(NodePort output, NodePort input)
        {
            Color from = GetTypeColor(output.ValueType);
            Color to = input != null ? GetTypeColor(input.ValueType) : from;
            Gradient gradient = new Gradient();
            gradient.SetKeys(new[] { new GradientColorKey(from, 0f), new GradientColorKey(to, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
            return gradient;
        }

        /// <summary>An item per node type of the loaded assemblies with a menu name; it adds that node to the graph.</summary>
        public virtual void AddContextMenuItems(GenericMenu menu)
        {
            foreach (Type type in EditorTypes.Concrete(typeof(Node)))
            {
                string path = GetNodeMenuName(type);
                if (string.IsNullOrEmpty(path))
                    continue;
                menu.AddItem(new GUIContent(path), false, () =>
                {
                    Node node = target.AddNode(type, Vector2.zero);
                    if (node != null && string.IsNullOrEmpty(node.name))
                        node.name = EditorTypes.Nicify(type.Name);
                });
            }
        }
    }
}
