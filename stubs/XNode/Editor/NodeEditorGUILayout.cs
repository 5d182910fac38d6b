// Replaces xNode's XNodeEditor.NodeEditorGUILayout and NodeEditorResources: port fields, the dot texture and the node styles.
using UnityEngine;
using XNode;

namespace XNodeEditor
{
    public static class NodeEditorGUILayout
    {
        /// <summary>Draws the port's label (the port handle itself is not drawn).</summary>
        public static void PortField(GUIContent label, NodePort port, params GUILayoutOption[] options)
        {
            GUILayout.Label(label, options);
        }
    }

    public static class NodeEditorResources
    {
        static Texture2D s_dot;
        static Styles s_styles;

        public static Texture2D dot
        {
            get { return s_dot ?? (s_dot = new Texture2D(16, 16)); }
        }

        public static Styles styles
        {
            get { return s_styles ?? (s_styles = new Styles()); }
        }

        public class Styles
        {
            public GUIStyle nodeHeader = new GUIStyle { alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold };
        }
    }
}
