/*
 * Inspector for OctopclTree that repaints the last active scene view when enabled and adds buttons
 * under the default fields to call CenterOrigin and AlignFloor.
 */
using UnityEngine;
using UnityEditor;

namespace xde.unity.editor{

[CustomEditor( typeof (OctopclTree))  ]
public class OctoplcTreeEditor: Editor
{
	void OnEnable ()
	{
        if (SceneView.lastActiveSceneView != null) {
            SceneView.lastActiveSceneView.Repaint();
        }
	}

    public override void OnInspectorGUI()
    {
        OctopclTree comp = target as OctopclTree;
        DrawDefaultInspector();
        if (GUILayout.Button ("Center Octree Origin"))
        {
            comp.CenterOrigin();
        }
        if (GUILayout.Button ("Align To Floor"))
        {
            comp.AlignFloor();
        }
    }
}

}
