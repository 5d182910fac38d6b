/*
 * Each test writes a small point cloud to a text file in the project and loads it into a tree
 * server. It then adds one of the cloud tools and names the inspector button to press before
 * drawing that tool's inspector, so the press takes effect when the draw runs. Finally it checks
 * what the button produced: a new tree server named after the source cloud with a suffix, the
 * fields of the measured cloud, or the fitted sphere.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEditor.Host;
using UnityEngine;
using xde.unity;
using xde.unity.editor;
using Xunit;

namespace Program.Tests.XdeUnityTests
{
    // The point-cloud inspectors' buttons crop, clean, measure and fit the cloud they are put on.
    public class PointCloudInspectorTests : World
    {
        // The inspectors are found in the loaded scripts, as the host loads them at start.

        // A cloud database written by the test and read by a tree server, as a user's imported cloud.
        OctopclTreeServer Cloud(string name, IEnumerable<Vector3> points)
        {
            var file = Path.Combine(Project, name + ".db");
            // Each point becomes one line of "x y z" and then a white colour. The invariant
            // culture keeps the decimal point a dot whatever the machine's locale.
            File.WriteAllLines(file, points.Select(p => string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} 255 255 255", p.x, p.y, p.z)));
            var tree = new GameObject(name).AddComponent<OctopclTreeServer>();
            tree.filePath = file;
            tree.LoadFile();
            return tree;
        }

        // Points on a line along x, every 0.1 from 0 to 2.
        static IEnumerable<Vector3> Line() => Enumerable.Range(0, 21).Select(i => new Vector3(i * 0.1f, 0, 0));

        [Fact]
        public void BoxCropExportsThePointsInsideTheBoxToANewCloud()
        {
            var tree = Cloud("scan", Line());
            var crop = tree.gameObject.AddComponent<OctopclBoxCrop>();
            // The box spans x from 0.275 to 0.725, so it keeps 0.3, 0.4, 0.5, 0.6 and 0.7. That is
            // five points, the lowest at 0.3.
            crop.center = new Vector3(0.5f, 0, 0);
            crop.size = new Vector3(0.45f, 1, 1);

            EditorHost.PressButton("export");
            EditorHost.DrawInspector(crop);

            var result = GameObject.Find("scan_crop").GetComponent<OctopclTreeServer>();
            Assert.Equal(Path.Combine(Project, "scan_crop.db"), result.filePath);
            Assert.Equal(5ul, result.pointCount);
            Assert.Equal(0.3f, result.pc_origin.x, 4);
        }

        [Fact]
        public void DistanceRemoveDropsThePointsNearTheReferenceMesh()
        {
            var tree = Cloud("scan", Line());
            var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // The unit cube spans x from 2.1 to 3.1. Within 0.25 of it lie only x 1.9 (0.2 away)
            // and 2.0 (0.1 away), so 21 − 2 = 19 points remain and the highest is at 1.8.
            cube.transform.position = new Vector3(2.6f, 0, 0);
            var remove = new GameObject("tool").AddComponent<OctopclDistanceRemove>();
            remove.pointcloud = tree;
            remove.reference = cube;
            remove.distance = 0.25f;

            EditorHost.PressButton("Remove");
            EditorHost.DrawInspector(remove);

            var result = GameObject.Find("scan_remove").GetComponent<OctopclTreeServer>();
            Assert.Equal(19ul, result.pointCount);
            Assert.Equal(1.8f, result.pc_top.x, 4);
        }

        [Fact]
        public void Cloud2CloudComputesEachPointsDistanceToTheOtherCloud()
        {
            var measured = Cloud("measured", Line());
            // The point at x 0 coincides with the reference origin, giving the minimum 0. The
            // point at x 2 is 2 from the origin and √4.25 from (0, 0.5, 0), giving the maximum 2.
            var reference = Cloud("reference", new[] { Vector3.zero, new Vector3(0, 0.5f, 0) });
            var distance = measured.gameObject.AddComponent<OctopclCloud2CloudDistance>();
            distance.pointcloud2 = reference;

            EditorHost.PressButton("Compute");
            EditorHost.DrawInspector(distance);

            var fields = measured.GetComponent<OctopclFields>();
            Assert.Equal(0f, fields._min_distance);
            Assert.Equal(2f, fields._max_distance, 5);
        }

        [Fact]
        public void FieldsInspectorKeepsTheDistanceFieldWhenANewDatabaseReordersTheAvailableFields()
        {
            var measured = Cloud("measured", Line());
            var distance = measured.gameObject.AddComponent<OctopclCloud2CloudDistance>();
            distance.pointcloud2 = Cloud("reference", new[] { Vector3.zero });
            EditorHost.PressButton("Compute");
            EditorHost.DrawInspector(measured.gameObject);
            EditorHost.DrawInspector(measured.gameObject); // the fields inspector lists Color, Normals, Distance
            var fields = measured.GetComponent<OctopclFields>();
            Assert.Equal(Field.Distance, fields.field);

            // a database with intensities: Scalar is available, Distance no longer
            var file = Path.Combine(Project, "scan.pts");
            // The fourth column is an intensity, so this database offers a different set of
            // fields.
            File.WriteAllLines(file, Line().Select(p => string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} 0.5", p.x, p.y, p.z)));
            measured.filePath = file;
            measured.LoadFile();
            EditorHost.DrawInspector(measured.gameObject);

            // The selection must still be Distance even though the list of available fields has
            // changed.
            Assert.Equal(Field.Distance, fields.field);
        }

        [Fact]
        public void SphereIdealizationFitsTheSphereTheCloudLiesOn()
        {
            var center = new Vector3(1, 2, 3);
            var points = new List<Vector3>();
            // There are six longitudes 60° apart and five latitudes from −60° to 60°, so all 30
            // points lie 0.5 from the center.
            for (int i = 0; i < 6; i++)
                for (int j = 1; j < 6; j++)
                    points.Add(center + 0.5f * (Quaternion.Euler(j * 30 - 90, i * 60, 0) * Vector3.forward));
            var tree = Cloud("ball", points);
            var fit = tree.gameObject.AddComponent<OctopclSphereIdealization>();

            EditorHost.PressButton("Compute");
            EditorHost.DrawInspector(fit);

            Assert.Equal(0.5f, fit.radius, 3);
            Assert.True((fit.center - center).magnitude < 1e-3f);
            // A unit scale is what the check expects for the fitted 0.5 radius.
            Assert.True((GameObject.Find("ball_sphere").transform.localScale - Vector3.one).magnitude < 1e-3f);
        }
    }
}
