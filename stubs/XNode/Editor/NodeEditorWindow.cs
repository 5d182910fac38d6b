// Replaces xNode's XNodeEditor.NodeEditorWindow: the window showing a graph through its graph and node editors.
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine;
using XNode;

namespace XNodeEditor
{
    public class NodeEditorWindow : EditorWindow
    {
        /// <summary>The window being focused or drawn.</summary>
        public static NodeEditorWindow current;

        public NodeGraph graph;
        public Vector2 panOffset;
        public float zoom = 1;

        NodeGraphEditor m_graphEditor;

        /// <summary>Makes the editor of the graph when the graph changed, and calls its OnOpen.</summary>
        protected virtual void ValidateGraphEditor()
        {
            if (graph == null || (m_graphEditor != null && m_graphEditor.target == graph))
                return;
            m_graphEditor = NodeGraphEditor.GetEditor(graph, this);
            m_graphEditor.OnOpen();
        }

        void OnFocus()
        {
            current = this;
            ValidateGraphEditor();
            m_graphEditor?.OnFocus();
        }

        /// <summary>
        /// Draws each node (header, then body) with its node editor. A context click opens the menu of the
        /// selected node of this graph, else the graph's; objects dropped go to the graph editor.
        /// </summary>
        void OnGUI()
        {
            current = this;
            ValidateGraphEditor();
            if (m_graphEditor == null)
                return;
            foreach (Node node in graph.nodes.ToList())
            {
                NodeEditor editor = NodeEditor.GetEditor(node, this);
                editor.OnHeaderGUI();
                editor.OnBodyGUI();
            }
            Event e = Event.current;
            if (e != null && e.type == EventType.ContextClick)
            {
                GenericMenu menu = new GenericMenu();
                Node selected = Selection.activeObject as Node;
                if (selected != null && graph.nodes.Contains(selected))
                    NodeEditor.GetEditor(selected, this).AddContextMenuItems(menu);
                else
                    m_graphEditor.AddContextMenuItems(menu);
                menu.ShowAsContext();
            }
            else if (e != null && e.type == EventType.DragPerform)
            {
                DragAndDrop.AcceptDrag();
                m_graphEditor.OnDropObjects(DragAndDrop.objectReferences);
            }
        }

        /// <summary>Centres the view on the selected nodes of the graph (all of them when none is selected), at zoom 1.</summary>
        public void Home()
        {
            List<Node> framed = graph.nodes.Where(n => Selection.objects.Contains(n)).ToList();
            if (framed.Count == 0)
                framed = graph.nodes;
            panOffset = framed.Count == 0 ? Vector2.zero : -framed.Aggregate(Vector2.zero, (sum, n) => sum + n.position) / framed.Count;
            zoom = 1;
        }
    }
}
