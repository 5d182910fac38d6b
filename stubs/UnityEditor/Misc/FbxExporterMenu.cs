// Stand-in for the Unity FBX Exporter package's (com.unity.formats.fbx) GameObject/Export To FBX... menu item: the selected
// objects and their children written to the path the file panel answers, in FBX 7.4's ASCII form: each object a Model (the
// selected ones at their world pose, the others at their local one), its MeshFilter's mesh a Geometry (vertices, triangles,
// normals), the hierarchy as connections; in FBX's right-handed axes (x mirrored, the triangles' order turned), a unit a metre.
// Materials, textures and the exporter's options window are left out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace UnityEditor.Formats.Fbx.Exporter
{
    static class ModelExporter
    {
        [MenuItem("GameObject/Export To FBX...", true)]
        static bool CanExport() => Selection.transforms.Length > 0;

        [MenuItem("GameObject/Export To FBX...", false, 30)]
        static void ExportSelection()
        {
            Transform[] roots = Selection.transforms;
            string path = EditorUtility.SaveFilePanel("Export To FBX", "", roots[0].name + ".fbx", "fbx");
            if (path.Length > 0) File.WriteAllText(path, Fbx(roots));
        }

        static string Fbx(Transform[] roots)
        {
            var objects = new StringBuilder();
            var connections = new StringBuilder();
            long id = 1000000;
            int models = 0, geometries = 0;
            void Add(Transform t, long parent, bool root)
            {
                long model = ++id;
                var filter = t.GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                Vector3 p = root ? t.position : t.localPosition, s = root ? t.lossyScale : t.localScale;
                Quaternion r = root ? t.rotation : t.localRotation;
                objects.Append($"\tModel: {model}, \"Model::{t.name}\", \"{(mesh != null ? "Mesh" : "Null")}\" {{\n\t\tVersion: 232\n\t\tProperties70:  {{\n")
                    .Append($"\t\t\tP: \"Lcl Translation\", \"Lcl Translation\", \"\", \"A\",{Numbers(-p.x, p.y, p.z)}\n")
                    .Append($"\t\t\tP: \"Lcl Rotation\", \"Lcl Rotation\", \"\", \"A\",{Numbers(EulerXyz(new Quaternion(r.x, -r.y, -r.z, r.w)))}\n")
                    .Append($"\t\t\tP: \"Lcl Scaling\", \"Lcl Scaling\", \"\", \"A\",{Numbers(s.x, s.y, s.z)}\n")
                    .Append("\t\t}\n\t\tShading: T\n\t\tCulling: \"CullingOff\"\n\t}\n");
                connections.Append($"\tC: \"OO\",{model},{parent}\n");
                models++;
                if (mesh != null)
                {
                    long geometry = ++id;
                    int[] triangles = mesh.triangles;
                    var polygons = new List<int>();
                    for (int i = 0; i + 2 < triangles.Length; i += 3)
                        polygons.AddRange(new[] { triangles[i], triangles[i + 2], ~triangles[i + 1] }); // a polygon's last index is written as -(index + 1)
                    objects.Append($"\tGeometry: {geometry}, \"Geometry::{mesh.name}\", \"Mesh\" {{\n")
                        .Append(Values("Vertices", mesh.vertices.SelectMany(v => new[] { -v.x, v.y, v.z }).Select(Number).ToList()))
                        .Append(Values("PolygonVertexIndex", polygons.Select(i => i.ToString(CultureInfo.InvariantCulture)).ToList()))
                        .Append("\t\tGeometryVersion: 124\n");
                    if (mesh.normals.Length == mesh.vertexCount && mesh.vertexCount > 0)
                        objects.Append("\t\tLayerElementNormal: 0 {\n\t\t\tVersion: 101\n\t\t\tName: \"\"\n\t\t\tMappingInformationType: \"ByVertice\"\n\t\t\tReferenceInformationType: \"Direct\"\n")
                            .Append(Values("Normals", mesh.normals.SelectMany(n => new[] { -n.x, n.y, n.z }).Select(Number).ToList(), "\t\t\t"))
                            .Append("\t\t}\n\t\tLayer: 0 {\n\t\t\tVersion: 100\n\t\t\tLayerElement:  {\n\t\t\t\tType: \"LayerElementNormal\"\n\t\t\t\tTypedIndex: 0\n\t\t\t}\n\t\t}\n");
                    objects.Append("\t}\n");
                    connections.Append($"\tC: \"OO\",{geometry},{model}\n");
                    geometries++;
                }
                for (int i = 0; i < t.childCount; i++) Add(t.GetChild(i), model, false);
            }
            foreach (Transform root in roots) Add(root, 0, true);
            return "; FBX 7.4.0 project file\n; Exported by the FBX Exporter stand-in of the Unity editor\n\n"
                + "FBXHeaderExtension:  {\n\tFBXHeaderVersion: 1003\n\tFBXVersion: 7400\n\tCreator: \"Unity FBX Exporter (stand-in)\"\n}\n"
                + "GlobalSettings:  {\n\tVersion: 1000\n\tProperties70:  {\n"
                + "\t\tP: \"UpAxis\", \"int\", \"Integer\", \"\",1\n\t\tP: \"UpAxisSign\", \"int\", \"Integer\", \"\",1\n"
                + "\t\tP: \"FrontAxis\", \"int\", \"Integer\", \"\",2\n\t\tP: \"FrontAxisSign\", \"int\", \"Integer\", \"\",1\n"
                + "\t\tP: \"CoordAxis\", \"int\", \"Integer\", \"\",0\n\t\tP: \"CoordAxisSign\", \"int\", \"Integer\", \"\",1\n"
                + "\t\tP: \"UnitScaleFactor\", \"double\", \"Number\", \"\",100\n\t}\n}\n"
                + $"Definitions:  {{\n\tVersion: 100\n\tCount: {1 + models + geometries}\n\tObjectType: \"GlobalSettings\" {{\n\t\tCount: 1\n\t}}\n"
                + $"\tObjectType: \"Model\" {{\n\t\tCount: {models}\n\t}}\n\tObjectType: \"Geometry\" {{\n\t\tCount: {geometries}\n\t}}\n}}\n"
                + "Objects:  {\n" + objects + "}\n"
                + "Connections:  {\n" + connections + "}\n";
        }

        static string Number(float value) => value.ToString("R", CultureInfo.InvariantCulture);

        static string Numbers(params float[] values) => string.Join(",", values.Select(Number));

        static string Values(string name, List<string> values, string indent = "\t\t") => $"{indent}{name}: *{values.Count} {{\n{indent}\ta: {string.Join(",", values)}\n{indent}}}\n";

        // FBX's Euler angles in degrees (X, then Y, then Z about fixed axes) of a rotation.
        static float[] EulerXyz(Quaternion q)
        {
            double x = q.x, y = q.y, z = q.z, w = q.w;
            double m00 = 1 - 2 * (y * y + z * z), m10 = 2 * (x * y + z * w), m20 = 2 * (x * z - y * w);
            double m21 = 2 * (y * z + x * w), m22 = 1 - 2 * (x * x + y * y);
            const double degrees = 180 / Math.PI;
            return new[] { (float)(Math.Atan2(m21, m22) * degrees), (float)(Math.Asin(Math.Clamp(-m20, -1, 1)) * degrees), (float)(Math.Atan2(m10, m00) * degrees) };
        }
    }
}
