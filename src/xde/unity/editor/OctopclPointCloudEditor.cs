/*
 * Inspector for OctopclPointCloud that only repaints the last active scene view, if there is one,
 * when enabled.
 */
using UnityEngine;
using UnityEditor;

namespace xde.unity.editor{

[CustomEditor (typeof(OctopclPointCloud))]
public class OctopclPointCloudEditor : Editor
{
	void OnEnable ()
	{
        if (SceneView.lastActiveSceneView != null) {
            SceneView.lastActiveSceneView.Repaint();
        }
	}
}

}
