using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

namespace InteractEditor.IO
{
    /// <summary>
    /// Reads an STL file (binary or ASCII) into a mesh: the reverse of StlExporter.
    /// </summary>
    public static class StlImporter
    {
        private const int HEADER_SIZE = 80;
        private const int FACET_SIZE = 50;

        /// <summary>
        /// Returns the mesh of the file, named after it, or null when the file is missing or holds no facet.
        /// Each facet gets its own three vertices, so the faces keep sharp edges.
        /// </summary>
        public static Mesh Load(string p_path)
        {
            if (string.IsNullOrEmpty(p_path) || !File.Exists(p_path))
            {
                return null;
            }

            byte[] bytes = File.ReadAllBytes(p_path);
            List<Vector3> vertices = IsBinary(bytes) ? ReadBinary(bytes) : ReadAscii(bytes);
            if (vertices.Count == 0)
            {
                return null;
            }

            var triangles = new int[vertices.Count];
            for (int i = 0; i < triangles.Length; i++)
            {
                triangles[i] = i;
            }

            var mesh = new Mesh { name = Path.GetFileNameWithoutExtension(p_path) };
            if (vertices.Count > ushort.MaxValue)
            {
                mesh.indexFormat = IndexFormat.UInt32;
            }
            mesh.SetVertices(vertices);
            mesh.triangles = triangles;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        // A binary file is exactly its header, its facet count and the facets, whatever its first word.
        private static bool IsBinary(byte[] p_bytes)
        {
            if (p_bytes.Length < HEADER_SIZE + 4)
            {
                return false;
            }
            uint facets = BitConverter.ToUInt32(p_bytes, HEADER_SIZE);
            return p_bytes.Length == HEADER_SIZE + 4 + (long)facets * FACET_SIZE;
        }

        private static List<Vector3> ReadBinary(byte[] p_bytes)
        {
            uint facets = BitConverter.ToUInt32(p_bytes, HEADER_SIZE);
            var vertices = new List<Vector3>((int)facets * 3);
            for (int f = 0; f < facets; f++)
            {
                // Skip the facet normal (12 bytes); the normals are recomputed from the faces.
                int offset = HEADER_SIZE + 4 + f * FACET_SIZE + 12;
                for (int v = 0; v < 3; v++)
                {
                    int start = offset + v * 12;
                    vertices.Add(ConvertStlVectorInUnityFrame(new Vector3(
                        BitConverter.ToSingle(p_bytes, start),
                        BitConverter.ToSingle(p_bytes, start + 4),
                        BitConverter.ToSingle(p_bytes, start + 8))));
                }
            }
            return vertices;
        }

        // "solid name / facet normal nx ny nz / outer loop / vertex x y z (x3) / endloop / endfacet / endsolid".
        private static List<Vector3> ReadAscii(byte[] p_bytes)
        {
            var vertices = new List<Vector3>();
            var facet = new List<Vector3>(3);
            using (var reader = new StringReader(System.Text.Encoding.ASCII.GetString(p_bytes)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0)
                    {
                        continue;
                    }

                    if (words[0] == "vertex" && words.Length >= 4)
                    {
                        facet.Add(ConvertStlVectorInUnityFrame(new Vector3(
                            float.Parse(words[1], CultureInfo.InvariantCulture),
                            float.Parse(words[2], CultureInfo.InvariantCulture),
                            float.Parse(words[3], CultureInfo.InvariantCulture))));
                    }
                    else if (words[0] == "endloop")
                    {
                        // Only triangles are kept; a loop of another size is dropped.
                        if (facet.Count == 3)
                        {
                            vertices.AddRange(facet);
                        }
                        facet.Clear();
                    }
                }
            }
            return vertices;
        }

        /// <summary>
        /// Converts a vector from the STL frame (Z up) into the Unity frame (Y up): STL (1, 2, 3) becomes
        /// Unity (1, 3, -2), the reverse of StlExporter's conversion.
        /// </summary>
        private static Vector3 ConvertStlVectorInUnityFrame(Vector3 p_vectorToConvert)
        {
            return new Vector3(p_vectorToConvert.x, p_vectorToConvert.z, -p_vectorToConvert.y);
        }
    }
}
