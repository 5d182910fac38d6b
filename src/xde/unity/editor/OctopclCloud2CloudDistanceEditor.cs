/*
 * Inspector for OctopclCloud2CloudDistance that refreshes defaults each repaint and, on Compute,
 * imports both point clouds before computing the distance.
 */
using UnityEditor;
using UnityEngine;
using xde.unity.editor;

namespace xde.unity.editor
{
    [CustomEditor(typeof(OctopclCloud2CloudDistance))]
    public class OctopclCloud2CloudDistanceEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            OctopclCloud2CloudDistance self = this.target as OctopclCloud2CloudDistance;

            self.InitDefaultValues();

            if (GUILayout.Button("Compute"))
            {
                // Each import returning false aborts the click, so cloud 2 is not imported when
                // cloud 1 fails, and Compute runs only after both succeed.
                if (!self.ImportPointCloud1())
                    return;
                if (!self.ImportPointCloud2())
                    return;
                self.Compute();
            }
        }
    }
}
