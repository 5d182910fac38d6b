/*
 * Draws, in the editor, a red, green and blue axis triad at each graphical node frame of the
 * XdeCircularBeam on the same object. The beam reference is looked up once and cached. Nothing is
 * drawn without a beam or with fewer than two nodes.
 */
using UnityEngine;
using RalmeTor.Core;
using xde.unity.math;

namespace XdeRendering {
	[RequireComponent(typeof(XdeCircularBeam))]
	public class XdeBeamGizmo : MonoBehaviour {
		
		public float frameSize = 0.1f;


		XdeCircularBeam beam;


		public void OnDrawGizmos() {

			if (beam == null){
				beam = GetComponent<XdeCircularBeam> ();
			}

			if (beam == null) {
				return;
            }

            var nodeDisplacements = beam.GraphicalPositions; //visual position of beam

            if(nodeDisplacements == null || nodeDisplacements.Length < 2){
				return;
            }

            // Each axis end point is found by applying the node's displacement to these offsets,
            // so each line runs frameSize along that node's local axis.
            var X = frameSize * Vector3.right;
            var Y = frameSize * Vector3.up;
            var Z = frameSize * Vector3.forward;

            for(int i = 0; i < nodeDisplacements.Length; i++){
                var d = nodeDisplacements[i];
                var P = d.position;
                var PX = d * X;
                var PY = d * Y;
                var PZ = d * Z;

                Gizmos.color = Color.red;
                Gizmos.DrawLine(P, PX);
                Gizmos.color = Color.green;
                Gizmos.DrawLine(P, PY);
                Gizmos.color = Color.blue;
                Gizmos.DrawLine(P, PZ);
            }


			
		}
	}

	}
