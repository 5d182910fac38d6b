/*
 * Writes a Unity mesh to disk as a binary STL file. Export writes a zeroed 80-byte header and the
 * face count. It then calls WriteFacet once per triangle, passing each normal and vertex through
 * the axis conversion first. ExportFromMeshFilter asks for a save path through the editor's save
 * panel, then hands the chosen name and folder to Export.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using WebSocketSharp;
using UnityEditor;

namespace InteractEditor.IO
{
    public static class StlExporter
    {
        /// <summary>
        /// Only submesh 0 is checked for triangle topology. A null p_filePath falls back to the
        /// project's Assets folder.
        /// </summary>
        public static void Export(Mesh p_mesh, string p_meshName = null, string p_filePath = null)
        {
            // Only works for triangles.
            if (p_mesh.GetTopology(0) != MeshTopology.Triangles)
            {
                throw new InvalidOperationException(p_mesh.name + " does not have triangle topology.");
            }
            if (p_filePath == null)
            {
                p_filePath = Application.dataPath;
            }
            // Determine the mesh name.
            if (string.IsNullOrEmpty(p_meshName) && string.IsNullOrEmpty(p_mesh.name))
            {
                p_meshName = "untitled";
            }
            else if (string.IsNullOrEmpty(p_meshName))
            {
                p_meshName = p_mesh.name;
            }
            // The check looks for ".stl" anywhere in the name, so "part.stl.old" is used
            // unchanged.
            string fileName = p_meshName.Contains(".stl") ? p_meshName : p_meshName + ".stl";

            // FileMode.Create overwrites any existing file at that path.
            BinaryWriter writer = new BinaryWriter(new FileStream(Path.Combine(p_filePath, fileName), FileMode.Create));

            // Header
            writer.Write(new byte[80]);
            int[] triangles = p_mesh.triangles;
            // Bytes 80-83 are the number of triangle faces
            uint faces = Convert.ToUInt32(triangles.Length / 3);
            writer.Write(BitConverter.GetBytes(faces));

            Vector3[] normals = p_mesh.normals;
            Vector3[] vertices = p_mesh.vertices;
            // When there are fewer normals than vertices, they are replaced wholesale by a zero
            // array of vertex length.
            if (normals.Length < vertices.Length)
            {
                // Meshes without normals get zero facet normals, which STL readers recompute.
                normals = new Vector3[vertices.Length];
            }
            for (int i = 0; i < faces; i++)
            {
                WriteFacet(writer, triangles, normals, vertices, i);
            }

            writer.Close();
        }

        /// <summary>
        /// Each record is 12 floats (48 bytes) plus a 2-byte attribute, 50 bytes in all. The facet
        /// normal is the normal of the triangle's first vertex only.
        /// </summary>
        private static void WriteFacet(BinaryWriter p_writer, int[] p_triangles, Vector3[] p_normals, Vector3[] p_vertices, int p_trianglesIndex)
        {
            // Normals.
            Vector3 normal = ConvertUnityFrameVectorInStlVector(p_normals[p_triangles[p_trianglesIndex * 3]]);
            byte[] temp = BitConverter.GetBytes(normal.x);
            p_writer.Write(temp);
            temp = BitConverter.GetBytes(normal.y);
            p_writer.Write(temp);
            temp = BitConverter.GetBytes(normal.z);
            p_writer.Write(temp);

            // Position of verticies.
            for (int i = 0; i <= 2; i++)
            {
                Vector3 position = ConvertUnityFrameVectorInStlVector(p_vertices[p_triangles[p_trianglesIndex * 3 + i]]);
                temp = BitConverter.GetBytes(position.x);
                p_writer.Write(temp);
                temp = BitConverter.GetBytes(position.y);
                p_writer.Write(temp);
                temp = BitConverter.GetBytes(position.z);
                p_writer.Write(temp);
            }
            // Write 2 empty bytes;
            ushort twoEmptyBytes = 0;
            // This fills the 2-byte attribute field of the record with zero.
            p_writer.Write(twoEmptyBytes);
        }

        /// <summary>
        /// Converts a vector from the Unity frame into the STL frame.
        /// </summary>
        private static Vector3 ConvertUnityFrameVectorInStlVector(Vector3 p_vectorToConvert)
        {
            // Unity (x, y, z) becomes (x, -z, y). For example, (1, 2, 3) maps to (1, -3, 2).
            return new Vector3(p_vectorToConvert.x, -p_vectorToConvert.z, p_vectorToConvert.y);
        }
        
        internal static void ExportFromMeshFilter(MeshFilter p_filter)
        {
            Mesh meshToExport = p_filter.sharedMesh;
            // A filter with no shared mesh exports nothing.
            if (meshToExport != null)
            {
                string suggestedName = "";
                if (!String.IsNullOrEmpty(meshToExport.name))
                {
                    suggestedName = meshToExport.name;
                    suggestedName += "_";
                }
                // The suggestion is the mesh name, an underscore, the current date as yyyyMMdd,
                // then ".stl".
                suggestedName += DateTime.Now.ToString("yyyyMMdd") + ".stl";

                string path = EditorUtility.SaveFilePanel("Choose Filename", "", suggestedName, "stl");
                // A cancelled panel returns an empty path, so nothing is written.
                if (!string.IsNullOrEmpty(path))
                {
                    // The extension is stripped here because Export appends ".stl" itself.
                    StlExporter.Export(meshToExport, Path.GetFileNameWithoutExtension(path), Path.GetDirectoryName(path));
                }
            }
        }
    }
}
