/*
 * Two inspectors for cloud-to-mesh distance work. The first imports meshes and a point cloud,
 * computes distances, then produces a report. The second, for the report component, keeps the
 * interpolation grid no finer than the voxel size. It recomputes the report after a successful
 * import and writes text or HTML report files to paths picked in a save dialog, remembering those
 * paths on the component.
 */
using UnityEditor;
using UnityEngine;
using xde.unity.editor;

namespace xde.unity.editor
{
    [CustomEditor(typeof(OctopclCloud2MeshDistance))]
    public class OctopclCloud2MeshDistanceEditor : Editor
    {
        /// <summary>
        /// The order is meshes, then point cloud, then distance, then report, and no return values
        /// are inspected between steps.
        /// </summary>
        public void Compute()
        {
            OctopclCloud2MeshDistance self = this.target as OctopclCloud2MeshDistance;
            self.ImportMeshes();
            self.ImportPointCloud();

            self.ComputeDistance();

            self.Report();
        }

        public override void OnInspectorGUI()
        {
            OctopclCloud2MeshDistance self = this.target as OctopclCloud2MeshDistance;            

            DrawDefaultInspector();

            // Defaults are refreshed on every repaint, after the default fields are drawn.
            self.InitDefaultValues();

            if (GUILayout.Button("Compute distance"))
            {
                Compute();
            }
        }
    }

    /// <summary>
    /// Inspector for the report component with buttons to compute the report and export it as text
    /// or HTML.
    /// </summary>
    [CustomEditor(typeof(OctopclCloud2MeshDistanceReport))]
    public class OctopclCloud2MeshDistanceReportEditor : Editor
    {

        public override void OnInspectorGUI()
        {
            OctopclCloud2MeshDistanceReport self = this.target as OctopclCloud2MeshDistanceReport;

            DrawDefaultInspector();

            self.InitDefaultValues();

            // Keeps the interpolation grid at least as coarse as the voxel size, e.g. voxel 0.05
            // with grid 0.01 becomes grid 0.05.
            if (self.GridSizeMeshVoxelizedInterpolate < self.VoxelSize)
                self.GridSizeMeshVoxelizedInterpolate = self.VoxelSize;

            if (GUILayout.Button("Compute report"))
            {
                // The report is computed only when the point cloud import reports success.
                if (self.ImportPointCloud())
                {
                    self.ComputeReport();
                }
            }

            if (GUILayout.Button("Generate Text Report File"))
            {
                // The stored path is offered as the default name. SaveFilePanel returns an empty
                // string on cancel, which skips the export and keeps the old path.
                string path = EditorUtility.SaveFilePanel("Choose Txt Report File", "", self.txt_report_file_path, "txt");
                if (path != "")
                {
                    self.txt_report_file_path = path;
                    self.ExportTxtReport(path);
                }
            }

            if (GUILayout.Button("Generate Html Report File"))
            {
                // Same flow as the text report, using the separate html path and extension.
                string path = EditorUtility.SaveFilePanel("Choose Html Report File", "", self.html_report_file_path, "html");
                if (path != "")
                {
                    self.html_report_file_path = path;
                    self.ExportHtmlReport(path);
                }
            }
        }
    }
}
