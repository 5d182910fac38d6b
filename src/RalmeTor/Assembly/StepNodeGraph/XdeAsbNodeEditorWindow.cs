/*
 * xNode editor window for the assembly scenario graph. It makes sure a graph exists before
 * validation, and Open shows the window bound to a given graph.
 */
using UnityEditor;
using UnityEngine;
using XNode;
using XNodeEditor;

namespace RalmeTor.Assembly.StepNodeGraph
{
    public class XdeAsbNodeEditorWindow : NodeEditorWindow
    {
        protected override void ValidateGraphEditor()
        {
            // With no graph assigned, a new empty XdeAsbNodeGraph is created so the base
            // validation has one to work on.
            if (graph == null)
                graph = CreateInstance(typeof(XdeAsbNodeGraph)) as XdeAsbNodeGraph;

            base.ValidateGraphEditor();
        }

        public static XdeAsbNodeEditorWindow Open(NodeGraph graph)
        {
            if (!graph) return null;
            // GetWindow reuses an open window of this type if there is one, and focuses it.
            XdeAsbNodeEditorWindow w = GetWindow(typeof(XdeAsbNodeEditorWindow), false, "Scenario graph", true) as XdeAsbNodeEditorWindow;
            if (w)
            {
                w.wantsMouseMove = true;
                w.graph = graph;
            }
            return w;
        }

    }
}
