/*
 * Gives wire line renderers one shared material asset, loading it from a fixed project path or
 * creating and saving it there on first use.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.EFlexible;

namespace InteractEditor.Simulation {
    public static class CreateWire {
        private const string WIRE_MATERIAL_PATH = "Assets/INTERACT_DATA/GeneratedCableMaterials/WireMaterial.mat";

        public static Material GenerateWireMaterial(Color p_color) {
            Material wireMaterial = AssetDatabase.LoadAssetAtPath<Material>(WIRE_MATERIAL_PATH);
            // The color is set only when the asset is created; an existing asset is returned
            // unchanged, so later wires keep the first wire's color.
            if (wireMaterial ==  null) {
                wireMaterial = new Material(Shader.Find("LS/Standard Triplanar with Cut"));
                wireMaterial.name = "WireMaterial";
                wireMaterial.color = p_color;
                string wirePath = WIRE_MATERIAL_PATH;
                PersistentDataUtility.CreateDirectoryOfPath(wirePath);
                AssetDatabase.CreateAsset(wireMaterial, wirePath);
                EditorUtility.SetDirty(wireMaterial);
                AssetDatabase.SaveAssetIfDirty(wireMaterial);
            }
            return wireMaterial;
        }

        public static void ApplyMaterialToWire(XdeWireInteraction p_wire) {
            var lineRenderer = p_wire.GetComponent<LineRenderer>();
            if (lineRenderer == null) {
                return;
            }
            var wireMaterial = GenerateWireMaterial(p_wire.displayColor);
            // Assigning sharedMaterial links the saved asset itself, so every wire using it shows
            // the same material.
            lineRenderer.sharedMaterial = wireMaterial;
        }
    }
}
