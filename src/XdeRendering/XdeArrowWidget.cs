/*
 * Draws an arrow along a vector using one mesh loaded from resources and shared by every widget,
 * tinted by a material each widget owns. DisplayVector scales the vector, optionally caps its
 * length, and places the arrow's pivot at the scaled tip with the arrow facing back toward the
 * origin. The arrow is scaled uniformly by that length. Graphics.DrawMesh shows the arrow for one
 * frame only, so DisplayVector must be called again each frame.
 */
using UnityEngine;

namespace XdeRendering {
	public class XdeArrowWidget {

	/// <summary>
	/// Static, so the mesh is loaded on first use and then reused by every instance; arrowMesh only
	/// keeps a reference to it.
	/// </summary>
	static Mesh s_arrowMesh;
		Mesh arrowMesh;
		Mesh ArrowMesh {
		get {
			if (s_arrowMesh == null) {

				var arrow = Resources.Load("ContactArrow") as GameObject;
                // sharedMesh is a reference to the asset's mesh, not a copy, so every widget draws
                // the same mesh.
                s_arrowMesh = arrow.GetComponent<MeshFilter>().sharedMesh;
			}
			return s_arrowMesh;
		}}

		Material arrowMaterial;

		// Use this for initialization
		public XdeArrowWidget (Color c, string shaderName = "Standard") {
			arrowMesh = ArrowMesh;
			arrowMaterial = new Material (Shader.Find(shaderName));
			// The color is set both as the main color and as _BaseColor, so the tint applies
			// whichever of the two the chosen shader reads.
			arrowMaterial.color = c;
			arrowMaterial.SetColor ("_BaseColor", c);
        }
		public XdeArrowWidget (Color c, Material mat) {
			arrowMesh = ArrowMesh;
			// The given material is copied, so tinting this widget leaves the caller's material
			// unchanged.
			arrowMaterial = new Material(mat);
			arrowMaterial.color = c;
			arrowMaterial.SetColor ("_BaseColor", c);
        }

        /// <summary>
        /// The test is on the squared length, so vectors shorter than about 0.00316 are skipped.
        /// This also keeps LookRotation from getting a zero direction.
        /// </summary>
        const float minSqMagnitude = 1e-5f;
       

		public void DisplayVector(Vector3 origin, Vector3 vector, float scale, float maxSize = 0.0f){
			
			if (vector.sqrMagnitude < minSqMagnitude) {
				return;
			}
			Quaternion rotation = Quaternion.LookRotation(-vector);
			Vector3 sc = scale * vector;

			var mag = sc.magnitude;
			// Example: vector (0,2,0), scale 0.5 and maxSize 0.8 give sc = (0,1,0) and mag = 1.
			// That length is capped, so sc becomes (0,0.8,0) and mag becomes 0.8. A maxSize of 0
			// or less disables the cap.
			if(maxSize > 0.0f && mag > maxSize){
				sc = maxSize/mag * sc;
				mag = maxSize;
			} 

			Matrix4x4 mat = Matrix4x4.TRS (origin + sc, rotation, new Vector3(mag,mag,mag));
			Graphics.DrawMesh (arrowMesh, mat, arrowMaterial, 0);
		}
	}
}
