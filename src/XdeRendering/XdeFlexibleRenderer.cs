/*
 * Abstract base for components that turn beam node frames into a mesh. It requires a MeshFilter
 * and a MeshRenderer on the same object, and allows only one such component per object.
 */
using strand_types = xde_types.strands;
using core_types = xde_types.core;

using xde.unity.math;

using UnityEngine;

namespace XdeRendering
{
    [RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(MeshRenderer))]
	[DisallowMultipleComponent]
    public abstract class XdeFlexibleRenderer : MonoBehaviour
    {

		public abstract float Radius {
			get; 
			set;
		}


		/// <summary>
		/// Frames arrive either as a plain array of displacements or as a beam_positions message.
		/// </summary>
		public abstract void SetPositions(Displacement[] pos);
		public abstract void SetPositions(core_types.beam_positions pos);

		public abstract void SetHiddenNodes(int hidden_start, int hidden_end); //display only positions and segments between those indices
    }
}
