// Stand-in for the Unity editor: a renderer's built-in inspector (Mesh, Line, Skinned Mesh Renderer…): its materials, each
// with its main colour as the material's inspector below the components shows it, and the mesh's vertex colours as its
// preview's Vertex Color view shows them (each colour with its vertex count, in vertex order).
using System.Linq;
using UnityEngine;

namespace UnityEditor
{
    [CustomEditor(typeof(Renderer), true)]
    internal sealed class RendererInspector : Editor
    {
        public override void OnInspectorGUI()
        {
            var renderer = (Renderer)target;
            Material[] materials = renderer.sharedMaterials;
            EditorGUI.BeginChangeCheck();
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i] = (Material)EditorGUILayout.ObjectField("Element " + i, materials[i], typeof(Material), false);
                Color color = materials[i] != null ? EditorGUILayout.ColorField("Color", materials[i].color) : default;
                if (materials[i] != null && color != materials[i].color)
                {
                    Undo.RecordObject(materials[i], "Inspector");
                    materials[i].color = color;
                }
            }
            if (EditorGUI.EndChangeCheck())
            {
                Undo.RecordObject(renderer, "Inspector");
                renderer.sharedMaterials = materials;
            }
            Mesh mesh = renderer is SkinnedMeshRenderer skinned ? skinned.sharedMesh : renderer.GetComponent<MeshFilter>()?.sharedMesh;
            if (mesh != null && mesh.colors.Length > 0)
                EditorGUILayout.LabelField("Vertex Color", string.Join(", ", mesh.colors.GroupBy(c => c).Select(g => g.Key + " x" + g.Count())));
        }
    }
}
