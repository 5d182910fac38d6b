using UnityEditor;
using UnityEngine;

namespace cysario.unity
{
    [CustomEditor(typeof(OctopclMeshing))]
    public class OctopclMeshingEditor : Editor
    {
        /// <summary>
        /// Fields are written back only when the clamped value differs, so an unchanged inspector
        /// leaves the component untouched.
        /// </summary>
        public override void OnInspectorGUI()
        {
            // Reference to the target object
            OctopclMeshing octoMesher = target as OctopclMeshing;

            // Draw the fields with default settings
            DrawDefaultInspector();

            // The extra fields are drawn by hand only for the chosen method, after the default
            // inspector.
            if (octoMesher.Method == OctopclMeshing.MeshingMethod.PoissonSurfaceReconstruction)
            {
                // Manual drawing for FloatField
                float stepAngleORScale = EditorGUILayout.FloatField("Step Angle (deg) or Scale", octoMesher._StepAngleORScale);

                // Assuring StepAngle is a zero or a positive float.
                if (stepAngleORScale < 0)
                    stepAngleORScale = 0;

                // Assigning back to the original
                if (octoMesher._StepAngleORScale != stepAngleORScale)
                {
                    Undo.RecordObject(octoMesher, "Change Step Angle or Scale");
                    octoMesher._StepAngleORScale = stepAngleORScale;
                    EditorUtility.SetDirty(octoMesher);
                }
            }

            // Depth is kept at 1 or more; entering 0 or a negative stores 1.
            if (octoMesher.Method == OctopclMeshing.MeshingMethod.OctopclMesher)
            {
                // Manual drawing for IntField and FloatField
                int depth = EditorGUILayout.IntField("Octree Depth", octoMesher._Depth);
                // Density is clamped to the range 0 to 1 below, so typing 1.5 stores 1 and typing
                // -0.2 stores 0.
                float relativeDensity = EditorGUILayout.FloatField("Relative Density", octoMesher._RelativeDensity);

                // Assuring input values are within limits, positive ints and floats from 0 to 1 respectively.
                if (depth < 1)
                    depth = 1;

                if (relativeDensity < 0)
                    relativeDensity = 0;

                if (relativeDensity > 1)
                    relativeDensity = 1;

                // Assigning back to the original
                if (octoMesher._Depth != depth)
                {
                    Undo.RecordObject(octoMesher, "Change Octree Depth");
                    octoMesher._Depth = depth;
                    EditorUtility.SetDirty(octoMesher);
                }

                if (octoMesher._RelativeDensity != relativeDensity)
                {
                    Undo.RecordObject(octoMesher, "Change Relative Density");
                    octoMesher._RelativeDensity = relativeDensity;
                    EditorUtility.SetDirty(octoMesher);
                }
            }

            // Compute runs only after ImportPointCloud returns true; on false the handler returns
            // at once, so the mesh is never built from an import that failed.
            if (GUILayout.Button("Compute"))
            {
                // First we check if the import had happened before computing
                if (octoMesher.ImportPointCloud() == false)
                    return;

                // Then we execute the computation
                octoMesher.Compute();
            }
        }
    }
}
