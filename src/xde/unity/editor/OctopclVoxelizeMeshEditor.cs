/*
 * Inspector for OctopclVoxelizeMesh that calls InitDefaultValues on every GUI pass after drawing
 * the default fields; the Voxelize button runs Compute.
 */
using UnityEngine;
using UnityEditor;
using UnityEngine.Rendering;

namespace xde.unity.editor{

[CustomEditor (typeof(OctopclVoxelizeMesh))]
public class OctopclVoxelizeMeshEditor : Editor
{

    public override void OnInspectorGUI()
    {
        DrawDefaultInspector();

        OctopclVoxelizeMesh comp = target as OctopclVoxelizeMesh;
        comp.InitDefaultValues();

        if (GUILayout.Button("Voxelize"))
        {
            comp.Compute();
        }

    }


}

}
