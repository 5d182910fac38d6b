/*
 * Editor helper that finds the cable node nearest the mouse in the Scene view, measures its
 * bending radius and draws a ring and label over it. The constructor finds the beam mesh renderer
 * under a given object. InspectCurvature picks the node through ClosestPointIndexToPolyLine and
 * computes its radius, and DrawNode draws that node with Handles. The closest-point search reads
 * Event.current and DrawNode reads Camera.current, so both need to run inside Scene view GUI or
 * handle drawing code.
 */
using System.Linq;
using Interact.Simulation;
using UnityEditor;
using UnityEngine;
using UnityEngine.Splines;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;
using Mathf = UnityEngine.Mathf;
using Debug = UnityEngine.Debug;
using static UnityEditor.Handles;
using static UnityEditor.HandleUtility;

namespace InteractEditor.Simulation
{
    /// <summary>
    /// Editor utilities related to tooltips
    /// </summary>
    public class CableUtilities
    {
        public GameObject cableGameObject;
        public RalmeTor.Core.XdeBeamMeshRenderer cableRenderer;
        public const float CURSOR_SNAP_DISTANCE = 50f;

        /// <summary>
        /// Both fields stay null when no object is given or it has no beam mesh renderer in its
        /// children; cableGameObject is the renderer's own object, which may be a child of the one
        /// passed in.
        /// </summary>
        public CableUtilities(GameObject p_cableGameObject)
        {
            if (!p_cableGameObject)
            {
                return;
            }

            this.cableRenderer = p_cableGameObject.GetComponentInChildren<RalmeTor.Core.XdeBeamMeshRenderer>();
            if (!this.cableRenderer) { return; }

            this.cableGameObject = cableRenderer.gameObject;
        }


        public void InspectCurvature(out float p_bendingRadius,
                                     out Vector3 p_normal,
                                     out int p_closestIndex,
                                     out RalmeTor.Core.XdeBeamMeshRenderer.BeamPoint p_pointToDraw,
                                     float p_maximalDistanceInPixels = Mathf.Infinity)
        {
            // Every output gets a sentinel first (-1 radius, -1 index, zero normal), so callers
            // can tell apart the early returns for a missing renderer or a mouse beyond the pixel
            // limit.
            p_bendingRadius = -1;
            p_normal = Vector3.zero;
            p_closestIndex = -1;
            p_pointToDraw = default;

            if (!cableGameObject?.GetComponentInChildren<RalmeTor.Core.XdeBeamMeshRenderer>())
            {
                return;
            }

            // Node positions from the beam's graphical positions form the polyline; the index
            // found there is used straight into cableRenderer.Points, so both lists are taken to
            // share one ordering.
            var polyLine = cableRenderer.CircularBeam.GraphicalPositions.Select(p_disp => p_disp.position).ToArray();
            p_closestIndex = ClosestPointIndexToPolyLine(polyLine, p_maximalDistanceInPixels);
            if (p_closestIndex < 0)
            {
                return;
            }

            p_pointToDraw = cableRenderer.Points[p_closestIndex];
            // bending radius for extremities are set to infinity
            if (p_closestIndex == 0 || p_closestIndex == cableRenderer.Points.Count - 1)
            {
                p_bendingRadius = Mathf.Infinity;
                return;
            }

            // Interior nodes get their radius and bending normal from the osculating circle
            // through that node and its neighbors in the renderer's points.
            p_bendingRadius =
                BendingRadius.CalculateOsculatingCircleRadius(this.cableRenderer.Points, p_closestIndex, out p_normal);
        }


        public void DrawNode(int p_closestIndex,
                             RalmeTor.Core.XdeBeamMeshRenderer.BeamPoint p_point,
                             bool p_showTooltip = true, float? p_osculatingCircleRadius = null)
        {
            Vector3 position = p_point.pos;
            // The 90 degree turn about Z, applied after the object and node rotations, sets which
            // local axis becomes the disc normal through rotation * Vector3.up.
            Quaternion rotation = this.cableGameObject.transform.rotation * p_point.q * Quaternion.Euler(0, 0, 90);
            // For a straight beam configuration the node position is used as a world point; for
            // any other configuration it is treated as local to the cable object and transformed
            // to world space.
            Vector3 center =
                cableGameObject.GetComponent<RalmeTor.Core.XdeCircularBeam>().configurationType ==
                xde_types.core.beam_configuration.Straight
                    ? position
                    : cableGameObject.transform.TransformPoint(position);

            float cableRadius = this.cableRenderer.Radius;
            var normal = rotation * Vector3.up;

            color = Color.white;

            // The ring is drawn 10 percent wider than the cable radius so it stays visible around
            // the cable mesh.
            DrawWireDisc(center, normal, cableRadius * 1.1f, 3f);

            
            GUI.color = Color.white;
            GUIStyle style = new GUIStyle(GUI.skin.textArea);
            string message = "cable node index = " + p_closestIndex;
            if (p_osculatingCircleRadius != null)
            {
                message += "\nbending radius = " + p_osculatingCircleRadius.Value.ToString("F2") + " m";
            }

            var camera = Camera.current;
            float maxY = camera.pixelRect.yMax;
            Vector2 guiEventPos = camera.WorldToViewportPoint(center);
            const float yOffset = 60;
            // The 60 pixel lift is turned into viewport units by dividing by the camera rect's top
            // edge, for example 60 / 600 = 0.1 of the view height.
            Vector2 offsetGuiEventPos = new Vector2(guiEventPos.x, guiEventPos.y + yOffset / maxY);
            float d = (center - camera.transform.position).magnitude;
            // Converting back at the node's distance d from the camera keeps the label at roughly
            // the node's depth, only shifted upward on screen.
            Vector3 labelPosition = Camera.current.ViewportToWorldPoint(new Vector3(offsetGuiEventPos.x,
                                                                                  offsetGuiEventPos.y,
                                                                                  d));

            if (p_showTooltip)
            {
                Label(labelPosition, message, style);
            }
        }


        /// Return the index p_i such that p_vertices[p_i] is the closest point of p_vertices to the mouse.
        /// p_vertices is a polyline.
        public static int ClosestPointIndexToPolyLine(Vector3[] p_vertices,
                                                      float p_maximalDistanceInPixels = Mathf.Infinity)
        {
            Debug.Assert(p_maximalDistanceInPixels > 0, "Maximal distance must be positive.");

            // DistanceToLine gives the mouse's screen distance in pixels to each segment; the
            // polyline needs at least two vertices, and the starting index is the first vertex of
            // the nearest segment.
            var minDist = DistanceToLine(p_vertices[0], p_vertices[1]);
            var index = 0;

            for (var i = 2; i < p_vertices.Length; i++)
            {
                var dist = DistanceToLine(p_vertices[i - 1], p_vertices[i]);
                if (dist < minDist)
                {
                    minDist = dist;
                    index = i - 1;
                }
            }

            // When even the nearest segment is farther than the pixel limit, -1 signals that no
            // node is under the cursor.
            if (minDist > p_maximalDistanceInPixels)
            {
                return -1;
            }

            Vector3 lastPointReal = p_vertices[index];
            Vector3 nextPointReal = p_vertices[index + 1];

            Vector2 mousePos = Event.current.mousePosition;
            Vector2 lastPoint = WorldToGUIPoint(lastPointReal);
            Vector2 nextPoint = WorldToGUIPoint(nextPointReal);


            // The mouse is projected onto the nearest segment in GUI space: dot(side, hypotenuse)
            // / |side|² is the fraction along the segment, for example mouse (7,3) on segment
            // (0,0)-(10,0) gives 70 / 100 = 0.7.
            Vector2 hypotenuse = mousePos - lastPoint;
            Vector2 side = nextPoint - lastPoint;
            float norm = side.magnitude;
            float cos = Vector3.Dot(side, hypotenuse);

            // For a segment that collapses to under a millionth of a pixel on screen the division
            // is skipped, and clamping then decides from the raw dot product.
            if (norm > 0.000001f)
            {
                cos = cos / (norm * norm);
            }

            cos = Mathf.Clamp01(cos);

            // From the halfway point on, the segment's end vertex is nearer and wins, so 0.7
            // returns index + 1 and 0.3 returns index.
            if (cos >= 0.5) return index + 1;

            return index;
        }
    }
}
