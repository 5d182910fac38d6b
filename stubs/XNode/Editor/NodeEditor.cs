// Replaces xNode's XNodeEditor.NodeEditor: draws one node (header, then body) and gives its width and context menu.
using System.Collections.Generic;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using XNode;

namespace XNodeEditor
{
    public class NodeEditor
    {
        static readonly Dictionary<Node, NodeEditor> s_editors = new Dictionary<Node, NodeEditor>();

        public Node target;
        public NodeEditorWindow window;

        /// <summary>The editor of the node, made once per node from its [CustomNodeEditor] class.</summary>
        public static NodeEditor GetEditor(Node node, NodeEditorWindow window)
        {
            if (!s_editors.TryGetValue(node, out NodeEditor editor))
            {
                var type = EditorTypes.EditorFor(node.GetType(), typeof(NodeEditor),
                    e => e.GetCustomAttribute<CustomNodeEditorAttribute>(false)?.inspectedType, typeof(NodeEditor));
                editor = (NodeEditor)System.Activator.CreateInstance(type);
                editor.target = node;
                s_editors[node] = editor;
            }
            editor.window = window;
            return editor;
        }

        public virtual void OnHeaderGUI()
        {
            GUILayout.Label(target.name, NodeEditorResources.styles.nodeHeader, GUILayout.Height(30));
        }

        /// <summary>Draws a field per port.</summary>
        public virtual void OnBodyGUI()
        {
            foreach (NodePort port in target.Ports)
                NodeEditorGUILayout.PortField(new GUIContent(EditorTypes.Nicify(port.fieldName)), port);
        }

        /// <summary>The [NodeWidth] of the node's class, else 208.</summary>
        public virtual int GetWidth()
        {
            var attribute = target.GetType().GetCustomAttribute<Node.NodeWidthAttribute>(true);
            return attribute != null ? attribute.width : 208;
        }

        /// <summary>Called after the node has been renamed.</summary>
        public virtual void OnRename()
        {
        }

        /// <summary>Duplicate and Remove, acting on this node through its graph.</summary>
        public virtual void AddContextMenuItems(GenericMenu menu)
        {
            menu.AddItem(new GUIContent("Duplicate"), false, () => target.graph.CopyNode(target));
            menu.AddItem(new GUIContent("Remove"), false, () => target.graph.RemoveNode(target));
        }
    }
}
