/*
 * Builds a tube mesh in this object's local space from a sequence of beam frames. Each
 * SetPositions overload converts world frames into local ones and can drop hidden start and end
 * nodes. It can also add interpolated points, then collects the result as BeamPoint entries.
 * UpdateMesh then writes a ring of nbEdges vertices around each point, and rebuilds triangle
 * indices only when the point count changed. InitRendering must have run, either from OnEnable or
 * from SetPositions in edit mode, before any positions are accepted.
 */
using System.Collections.Generic;
using UnityEngine;

using strand_types = xde_types.strands;
using core_types = xde_types.core;
using RalmeTor.Core;
using System;
using xde.unity.utils;
using xde.unity.math;

using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Mesh = UnityEngine.Mesh;
using System.Linq;
using Quaternion = UnityEngine.Quaternion;
using Matrix4x4 = UnityEngine.Matrix4x4;



namespace XdeRendering {
	[AddComponentMenu("XDE/Rendering/Xde Beam Mesh Renderer")]
	[ExecuteInEditMode]
	public class XdeBeamMeshRenderer : XdeFlexibleRenderer
	{


		private MeshFilter meshFilter;

        [SerializeField]
        [ReadOnly]
        float radius = 0.01f;
		[Tooltip("if > 0 will use this radius instead of one provided by a beam")]
		public float radiusOverride = 0.0f;

        /// <summary>
        /// A positive radiusOverride wins. The setter writes only the base radius, so setting
        /// Radius has no visible effect while an override is active.
        /// </summary>
        public override float Radius { 
			get {
				if (radiusOverride > 0.0f) {
					return radiusOverride;
				} else {
					return radius;
				}
			} 
			set{ 
				radius = value;
			}
		}
        /// <summary>
        /// Takes the radius from the beam material when both the beam and its material exist;
        /// otherwise the current value, 0.01 by default, is kept.
        /// </summary>
        public void InitRadius() {
			var xdeBeam = GetComponent<XdeCircularBeam>();
			if (xdeBeam != null && xdeBeam.beamMaterial != null) {
				radius = xdeBeam.beamMaterial.Radius;
			}
		}

		/// <summary>
		/// Vertices per ring. Each segment between consecutive points gets 2*nbEdges triangles.
		/// </summary>
		public int nbEdges = 8;


		/// <summary>
		/// number of spline steps that are included in a segment to smooth it
		/// </summary>
		[Tooltip("number of spline steps that are included in a segment to smooth it")]
		public int subDivisions = 0;

		/// <summary>
		/// each tangent is computed by multiplying this with the distance between points
		/// </summary>
		[Tooltip("each tangent is computed by multiplying this with the distance between points")]
		public float tangentFactor = 2.0f;

		/// <summary>
		/// number of positions sent by server, actually displays more
		/// </summary>
		[ReadOnly]
		[Tooltip("number of positions sent by server, actually displays more")]
		public int nbDisplayedPoints;

		/// <summary>
		/// Runs once per component because of initDone. It gives the MeshFilter a fresh empty mesh
		/// and sets sizeChanged, so the first UpdateMesh builds indices.
		/// </summary>
		private void InitRendering()
		{
			if(initDone)
			{
				return;
			}

			if(meshFilter == null && GetComponent<MeshFilter>() != null)
			{
				meshFilter = GetComponent<MeshFilter>();
			}
		
            meshFilter.sharedMesh = new Mesh();
			

			initDone = true;
			points = new List<BeamPoint>();
            InitRadius();

            sizeChanged = true;
		}

		private void Reset()
		{
		}

		void OnEnable()
		{
			InitRendering();
		}
		
        
		public int ignoredStartNodes;
		public int ignoredEndNodes;
		/// <summary>
		/// theoricalIndex counts the source nodes seen so far. theoricalMax is the total number of
		/// source nodes, including reconstructed ones, and AddPosition uses both to apply the
		/// hidden-node range.
		/// </summary>
		int theoricalIndex;
		int theoricalMax;
		int ignored;
		int ignored_last;
		int lastLength;
		/// <summary>
		/// Set when the point count differs from lastLength. It forces UpdateMesh to clear the mesh
		/// and recompute indices.
		/// </summary>
		bool sizeChanged;


		public override void SetHiddenNodes(int num_hidden_start, int num_hidden_end){

			ignoredStartNodes = num_hidden_start;
			ignoredEndNodes = num_hidden_end;

		}

		public override void SetPositions(Displacement[] disp) {

			if(!Application.isPlaying)
			{
				InitRendering();
			}

			if(!initDone)
			{
				return;
			}

			points.Clear();

			theoricalIndex = 0;
			theoricalMax = disp.Length;

			if(disp.Length < 2){
				return;
			}

			// The inverse of this transform's world displacement maps world frames into local
			// space, so the mesh follows the GameObject's transform when rendered.
			var d2l = Displacement.FromTransformWorld(transform).inverse;
			var previous = d2l * disp[0];

			// On the first pass previous equals d_i, so any interpolated points added for node 0
			// all sit at node 0's position.
			for(int i = 0; i < disp.Length; i++){
				var d_i = d2l * disp[i];


				//this takes care of inlined indices
				AddPositionSpline(d_i, previous);

				previous = d_i;
			}

			// With an unchanged count, the existing index buffer is reused and only vertices are
			// rewritten.
			if(lastLength != points.Count){
				sizeChanged = true;
				lastLength = points.Count;

			}

			UpdateMesh();

        }

		public override void SetPositions(core_types.beam_positions pos){
			if(!Application.isPlaying){
				InitRendering();
			}

			if(!initDone){
				return;
			}
            
			points.Clear();

            theoricalIndex = 0;
            theoricalMax = 0; //this handles the case when pos changes with a different count
            //because json packets are sent and processed independently by unity and the js client

            ignored = ignoredStartNodes > 0 ? ignoredStartNodes : 0;
			ignored_last = ignoredEndNodes > 0 ? ignoredEndNodes : 0; 

            bool useSplines = subDivisions > 0;

            // In compressed form, skipped[i] is the number of nodes left out between kept
            // positions i and i+1. Example: skipped [2,0,3] gives 1+3+1+4 = 9 source nodes for 4
            // kept positions.
            if(pos.compressed){
                theoricalMax = 1;
                for(int i = 0; i < pos.skipped.Count; i++){
                    theoricalMax += 1 + pos.skipped[i];
                }
            } else {
                theoricalMax = pos.positions.Count;
            }

            int countVertices = pos.positions.Count;

            nbDisplayedPoints = countVertices;
            if (countVertices < 2)
            {
                return;
            }

			var d2l = Displacement.FromTransformWorld(transform).inverse;
			// Missing nodes are rebuilt only when there is exactly one skipped count per gap. The
			// rebuilt nodes are counted, so hidden-node indices refer to the full 9-node sequence
			// of the example above.
			if(pos.compressed && pos.skipped.Count == countVertices - 1)
			{ //interpolation
                var previous = d2l * pos.positions[0].displacement;
                AddPosition(previous.position, previous.rotation, true);
                for(int i = 1; i < countVertices; i++){
					var d_i = d2l * pos.positions[i].displacement;
					var num_skipped = pos.skipped[i-1];

					//this takes care of inlined indices
                    AddPositionSpline(d_i, previous, num_skipped, true);

                    previous = d_i;

                }
            } else {
				foreach(var np in pos.positions) {
					var p = d2l*np.displacement;
					AddPosition(p.position, p.rotation);
				}
            }

			// Subdivision runs after hidden nodes have been filtered, and only refines the points
			// that remain.
			if(useSplines){
				SubDivise ();
			}

			if(lastLength != points.Count){
				sizeChanged = true;
				lastLength = points.Count;
			
			}

			UpdateMesh();
		}

		/// <summary>
		/// interpolate between input points using spline interpolation
		/// </summary>
		private void SubDivise()
		{
			// Replaces points with a denser list and adds subDivisions points inside each gap.
			// Example: 3 points with subDivisions 2 become 1 + 2*3 = 7 points. The countStep
			// argument is false, so the hidden-node filter is not applied a second time.
			var simplePoints = points;


			points = new List<BeamPoint>(simplePoints.Count*(subDivisions+1));

			var previous = new Displacement(simplePoints[0].pos,simplePoints[0].q);

			AddPosition(previous.position, previous.rotation, false);

			for(int i = 1; i < simplePoints.Count; i++){

				var current = new Displacement(simplePoints[i].pos, simplePoints[i].q);

				AddPositionSpline (current, previous, subDivisions);

				previous = current;

			}
		}

        /// <summary>
        /// Adds steps interior points at u = i/(steps+1), then the end frame. Positions come from
        /// Interpolate, with tangents along each frame's X axis scaled by distance times
        /// tangentFactor. Rotations are blended with Quaternion.Lerp. When steps or theoricalMax is
        /// 0, only the end frame is added.
        /// </summary>
        private void AddPositionSpline(Displacement d, Displacement o, int steps, bool countSteps = false)
        {

            if (steps > 0 && theoricalMax > 0)
            {
                int nbInterpoints = steps+1;
                var B = o.position;
                var A = d.position;
                var dist = (B-A).magnitude;
                var Ta = dist * tangentFactor * -(o.rotation*X);
                var Tb = dist * tangentFactor * (d.rotation*X);
                float inv = 1.0f / nbInterpoints;
                for (int i = 1; i < nbInterpoints; i++)
                {
					float u = i * inv;

					// The previous frame B is passed as Interpolate's first point, so u = 0 is at
					// o and u = 1 is at d.
					Vector3 interpPos = Interpolate(B, A, Ta, Tb, u);
					Quaternion interpRot = Quaternion.Lerp(o.rotation, d.rotation, u);

                    AddPosition(interpPos, interpRot, countSteps);
                }
                

            }
			AddPosition(d.position, d.rotation, countSteps); //add point x0
        }

        /// <summary>
        /// Unlike the four-argument form, this splits the gap into subDivisions parts: subDivisions
        /// 4 inserts points at u = 0.25, 0.5 and 0.75, and subDivisions 1 inserts none. Only the
        /// end frame counts as a source node.
        /// </summary>
        private void AddPositionSpline(Displacement d, Displacement o)
        {

            if (subDivisions > 1 && theoricalMax > 0)
            {
                var B = o.position;
                var A = d.position;
                var dist = (B - A).magnitude;
                var Ta = dist * tangentFactor * -(o.rotation * X);
                var Tb = dist * tangentFactor * (d.rotation * X);
                float inv = 1.0f / subDivisions;
                for (int i = 1; i < subDivisions; i++)
                {
					float u = i * inv;

					Vector3 interpPos = Interpolate(B, A, Ta, Tb, u);
					Quaternion interpRot = Quaternion.Lerp(o.rotation, d.rotation, u);

                    AddPosition(interpPos, interpRot,false);
                }
            }

            AddPosition(d.position, d.rotation,true); //add point x0

        }
        /// <summary>
        /// X, the local left axis, is the direction the beam runs along in each frame. Y and Z span
        /// the circular cross-section.
        /// </summary>
        private Vector3 X = Vector3.left, Y = Vector3.up, Z = Vector3.forward;


        //an actual point stored in the beam object's local frame
        public struct BeamPoint {
			/// <summary>
			/// coY and coZ are the frame's Y and Z axes in local space, computed once per point for
			/// building the ring.
			/// </summary>
			public Vector3 pos, coY, coZ;
            public Quaternion q;
		}

		List<BeamPoint> points = new List<BeamPoint>();


		void AddPosition(Vector3 p, Quaternion q, bool countStep = true)
		{
			// A counted point is kept only if its index lies in [ignored, theoricalMax -
			// ignored_last); the index advances whether or not the point is kept. Example:
			// theoricalMax 10, ignored 2 and ignored_last 1 keep indices 2 to 8. Uncounted points
			// are always kept.
			if (!countStep || ((theoricalIndex >= ignored) && (theoricalIndex < theoricalMax - ignored_last)))
			{
				BeamPoint pt;
				pt = new BeamPoint();
				pt.pos = p;
				pt.coY = q*Y;
				pt.coZ = q*Z;
                pt.q = q;
				points.Add (pt);
			}

			if (countStep)
			{
				theoricalIndex++;
			}
		}

		static Vector2[] GenerateCircle(int nPoints)
		{
			// There are nPoints+1 entries, and the last repeats the first. Example: nPoints 4
			// gives angles 0, 90, 180 and 270 degrees, then 0 again. BuildGeometry reads only the
			// first nbEdges entries.
			Vector2[] pts2d = new Vector2[nPoints+1];
            float inv = 1.0f / nPoints;
			for (int i = 0; i < nPoints; i++)
			{
				var theta = Mathf.PI * 2 * i * inv;
				var p = new Vector2 (Mathf.Cos (theta), Mathf.Sin (theta));
				pts2d [i] = p;
			}
			pts2d [nPoints] = pts2d [0];

			return pts2d;
		}
		/// <summary>
		/// These lists are reused between updates, so their storage is not reallocated each frame.
		/// </summary>
		List<Vector3> positions = new List<Vector3>();
		List<Vector3> normals = new List<Vector3>();

        void BuildGeometry(Mesh mesh, bool computeIndices)
        {

            int nVertices = points.Count;
            int vcount = nVertices * nbEdges;

            positions.Clear();
            normals.Clear();

			if (normals.Capacity < vcount) normals.Capacity = vcount;
			if (positions.Capacity < vcount) positions.Capacity = vcount;


			var r = Radius;
            
            Vector2[] circle = GenerateCircle(nbEdges);


            var first = 0;

			//compute local shape
            for (int i = first; i < points.Count; i++)
            {
				var p = points[i];
				var u = p.coY;
				var v = p.coZ;

				for (int j = 0; j < nbEdges; j++) {
				
					// The vertex of point i and edge j lands at index i*nbEdges + j. With a unit
					// rotation, coY and coZ are orthonormal, so the normal has unit length.
					var normal = circle [j].x * u + circle [j].y * v;
					var newpos = p.pos + r * normal;

					positions.Add (newpos);
					normals.Add (normal);

				}

            }

			mesh.SetVertices (positions);
			mesh.SetNormals (normals);        
			mesh.normals = normals.ToArray();


            if (computeIndices)
            {
                //set mesh
				var ntri = 6*nbEdges*(nVertices-1);
				var ind = new int[ntri];
				int count = 0;// max number of indices for triangle list => number of faces (nbEdges*(uv.Length-1) * 2) * 3
				for (int ii = 0; ii < nVertices - 1; ii++)
				{
					int offset = ii * nbEdges;
					for (int j = 0; j < nbEdges-1; j++)
					{
                        // First triangle
                        // left bottom
                        ind[count++] = offset + j;
                        // right up
                        ind[count++] = offset + j + 1;
                        // right bottom
                        ind[count++] = offset + j + nbEdges+1;

                        // Second triangle
                        // left bottom
                        ind[count++] = offset + j;
                        // left up
                        ind[count++] = offset + j + nbEdges + 1;
                        // right up
                        ind[count++] = offset + j + nbEdges;
                    }
                    // last strip
                    ind[count++] = (offset + nbEdges - 1);
                    // This quad closes the ring between the last edge and edge 0, which the inner
                    // loop does not cover.
                    ind[count++] = offset;                  // - 0
                    ind[count++] = offset + nbEdges;

                    ind[count++] = (offset + nbEdges - 1);           // - 1
                    ind[count++] = offset + nbEdges;
                    ind[count++] = offset + nbEdges + nbEdges - 1;   // - 2

                }

             mesh.SetIndices(ind, MeshTopology.Triangles, 0);
            }
        }

        bool initDone = false;

        void UpdateMesh()
		{
			Mesh mesh = meshFilter.sharedMesh;
			if(mesh == null)
			{
				mesh = new Mesh();
				meshFilter.sharedMesh = mesh;
				sizeChanged = true;
			}
			// Indices depend only on the point count, so they are rebuilt only when that count
			// changed.
			bool computeIndices = sizeChanged;

			if(sizeChanged){
				// Clearing first keeps the old indices from referring to vertices that no longer
				// exist once the vertex count changes.
				mesh.Clear();
			}

			BuildGeometry(mesh, computeIndices);

			mesh.RecalculateBounds();

			sizeChanged=false;
		}



		#region Math

		/// <summary>
		/// A Catmull-Rom segment from A to B, with A - Ta and B - Tb as its outer control points.
		/// At u = 0 it returns 0.5*2A = A, and at u = 1 the terms reduce to B.
		/// </summary>
		internal static Vector3 Interpolate(Vector3 A, Vector3 B, Vector3 Ta, Vector3 Tb, float u)	
		{
			var da = -Ta+A;
			var a = A;
			var b = B;
			var db = -Tb+B;
			
			return 0.5f * ( (-da+3.0f*a-3.0f*b+db)*(u*u*u) + (2.0f*da-5.0f*a+4.0f*b-db)*(u*u) + (-da+b)*u + 2.0f*a );
		}
		#endregion

	}

}
