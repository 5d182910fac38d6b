/*
 * Shows a swept-volume mesh through the sibling MeshFilter and MeshRenderer. Awake, and the
 * editor's Reset, cache those components, and a half-transparent blue unlit material is assigned
 * whenever the renderer has none.
 */
using UnityEngine;
using xde.unity.utils;

namespace RalmeTor.Core
{
    [AddComponentMenu("")]
    [RequireComponent(typeof(XdeBeamSweptVolume), typeof(MeshFilter), typeof(MeshRenderer))]
    public class XdeBeamSweptVolumeRenderer : MonoBehaviour
    {
        public XdeBeamSweptVolume BeamSweptVolume { get; private set; }
        public MeshFilter MeshFilter { get; private set; }
        public MeshRenderer MeshRenderer { get; private set; }

        private void Reset()
        {
            BeamSweptVolume = GetComponent<XdeBeamSweptVolume>();
            MeshFilter = GetComponent<MeshFilter>();
            MeshRenderer = GetComponent<MeshRenderer>();
            CheckMaterial();
        }

        private void Awake()
        {
            BeamSweptVolume = GetComponent<XdeBeamSweptVolume>();
            MeshFilter = GetComponent<MeshFilter>();
            MeshRenderer = GetComponent<MeshRenderer>();
            CheckMaterial();
        }

        public void SetSweptVolume(Mesh mesh, bool isMeshWorld)
        {
            // A mesh given in world space is transformed by the renderer's worldToLocalMatrix, so
            // drawing it with the transform puts its vertices back at their world positions.
            if (isMeshWorld)
                MeshBuilder.ApplyTransform(mesh, MeshRenderer.transform.worldToLocalMatrix);

            MeshFilter.sharedMesh = mesh;
            // Called again so a material removed after Awake is recreated before the mesh is
            // shown.
            CheckMaterial();
        }

        private void CheckMaterial()
        {
            var material = MeshRenderer.sharedMaterial;
            // A material already on the renderer is kept as is.
            if (material != null)
                return;

            material = XdeShaderCompat.CreateTransparentUnlit(new Color(0, 0, 1, 0.5f));
            MeshRenderer.sharedMaterial = material;
        }
    }
}
