/*
 * Builds a conveyor out of ordinary simulation bodies, in the editor or at run time.
 * CreateConveyor removes any earlier build and asks Path for a dense polyline. Resample then
 * places a point and heading every cylinderDistance along it, and CreateConveyor creates one fixed
 * roller body per point and, if asked, guide boxes between consecutive rollers. MakeBody creates
 * each body under the hidden m_bodies object and AddMesh adds a render copy under m_meshes. Those
 * two serialized fields are the only record of a build, and DestroyConveyor uses them to undo it.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core.Analytic;
using RalmeTor.Core.Collision;

namespace RalmeTor.Core.Utils
{
    /// <summary>
    /// Builds a roller conveyor along a path (a polyline, a quadratic or cubic bezier curve, or a
    /// circle arc): a fixed cylinder every cylinderDistance, across the path, whose surface slides
    /// at the conveyor speed along the path, and optionally two guides along its sides. The bodies
    /// go under xdeRoot, their meshes under root (both default to this object).
    /// </summary>
    [AddComponentMenu("XDE/Utils/Xde Conveyor Creator")]
    public class XdeConveyorCreator : MonoBehaviour
    {
        public enum ConveyorType { LINEAR, QUADRATIC, CUBIC, CIRCLE }

        public Transform root;
        public Transform xdeRoot;
        /// <summary>
        /// Applied as the sliding velocity along each roller's local z, that is, along the path.
        /// </summary>
        public float desiredVelocity = 0.5f;
        public float cylinderDiameter = 0.05f;
        /// <summary>
        /// Arc length between consecutive rollers along the polyline; a value of zero or less makes
        /// Resample return nothing.
        /// </summary>
        public float cylinderDistance = 0.1f;
        public float cylinderWidth = 0.5f;
        public ConveyorType conveyorType;
        public XdeContactMaterial conveyorContactMaterial;
        public XdeCollisionGroup conveyorCollisionGroup;
        public bool createGuides;
        public XdeContactMaterial guidesContactMaterial;
        public XdeCollisionGroup guidesCollisionGroup;
        public Transform[] linearKeypoints = new Transform[0];
        /// <summary>
        /// Bezier treats a three-element array as quadratic and any other length as cubic, reading
        /// k[3], so each array needs exactly its listed size.
        /// </summary>
        public Transform[] quadraticKeypoints = new Transform[3];
        public Transform[] cubicKeypoints = new Transform[4];
        public Transform circleP0;
        /// <summary>
        /// In degrees, as Quaternion.AngleAxis takes them.
        /// </summary>
        [Range(0, 180)] public float circleAngle = 90;
        public float circleRadius = 1;
        public bool circleClockwise;

        /// <summary>
        /// Serialized so references to a build made in edit mode survive saving and reloading,
        /// letting a later CreateConveyor or DestroyConveyor remove it.
        /// </summary>
        [SerializeField, HideInInspector] private GameObject m_bodies;
        [SerializeField, HideInInspector] private GameObject m_meshes;

        /// <summary>
        /// Curves and arcs are sampled in 200 segments, giving 201 points.
        /// </summary>
        const int curveSteps = 200;
        const float guideThickness = 0.01f;

        /// <summary>
        /// The path as a dense polyline, and its up direction.
        /// </summary>
        private List<Vector3> Path(out Vector3 up)
        {
            var points = new List<Vector3>();
            up = Vector3.up;
            switch (conveyorType)
            {
                case ConveyorType.LINEAR:
                    // Null keypoints are skipped, so the polyline joins the remaining ones; up
                    // comes from the first keypoint only, and stays world up when that one is
                    // null.
                    foreach (Transform t in linearKeypoints)
                        if (t != null)
                            points.Add(t.position);
                    if (linearKeypoints.Length > 0 && linearKeypoints[0] != null)
                        up = linearKeypoints[0].up;
                    break;
                case ConveyorType.QUADRATIC:
                case ConveyorType.CUBIC:
                    Transform[] k = conveyorType == ConveyorType.QUADRATIC ? quadraticKeypoints : cubicKeypoints;
                    // A single missing control point leaves the path empty; CreateConveyor then
                    // finds no rollers and warns.
                    if (k == null || System.Array.Exists(k, t => t == null))
                        break;
                    up = k[0].up;
                    for (int i = 0; i <= curveSteps; i++)
                        points.Add(Bezier(k, (float)i / curveSteps));
                    break;
                case ConveyorType.CIRCLE:
                    if (circleP0 == null)
                        break;
                    up = circleP0.up;
                    // right-hand side when heading along the point's x axis, seen from above
                    Vector3 side = Vector3.Cross(up, circleP0.right).normalized;
                    // the arc starts along the x axis and turns right when clockwise
                    Vector3 toCenter = circleClockwise ? side : -side;
                    // Example: P0 at the origin with right (1,0,0) and up (0,1,0) gives side
                    // (0,0,-1). Clockwise with radius 1, the center is at (0,0,-1), and a 90
                    // degree arc ends at (1,0,-1).
                    Vector3 center = circleP0.position + circleRadius * toCenter;
                    for (int i = 0; i <= curveSteps; i++)
                    {
                        // Positive angles about up turn clockwise seen from above, so the sign
                        // makes the arc bend toward the center on either side.
                        float a = (circleClockwise ? 1 : -1) * circleAngle * i / curveSteps;
                        points.Add(center + Quaternion.AngleAxis(a, up) * (circleP0.position - center));
                    }
                    break;
            }
            return points;
        }

        /// <summary>
        /// Bernstein form: t = 0 gives the first keypoint and t = 1 the last, while the middle
        /// keypoints only pull the curve.
        /// </summary>
        private static Vector3 Bezier(Transform[] k, float t)
        {
            float u = 1 - t;
            if (k.Length == 3)
                return u * u * k[0].position + 2 * u * t * k[1].position + t * t * k[2].position;
            return u * u * u * k[0].position + 3 * u * u * t * k[1].position + 3 * u * t * t * k[2].position + t * t * t * k[3].position;
        }

        /// <summary>
        /// Points every step along the polyline, with the direction of the path there.
        /// </summary>
        private static List<KeyValuePair<Vector3, Vector3>> Resample(List<Vector3> path, float step)
        {
            var result = new List<KeyValuePair<Vector3, Vector3>>();
            // Fewer than two points give no segment, and a step of zero or less would never
            // advance next, so both cases return an empty list.
            if (path.Count < 2 || step <= 0)
                return result;
            // next is the arc length of the next point to emit and walked is the length of the
            // segments already passed, so spacing stays even across vertices. Example: one segment
            // of length 0.25 with step 0.1 emits points at 0, 0.1 and 0.2; 0.3 lies past the end,
            // leaving the last 0.05 without a roller.
            float next = 0, walked = 0;
            for (int i = 0; i + 1 < path.Count; i++)
            {
                Vector3 a = path[i], b = path[i + 1];
                float length = Vector3.Distance(a, b);
                // Zero-length segments, such as repeated keypoints, are skipped before their
                // length is used as a divisor.
                if (length <= 0)
                    continue;
                Vector3 dir = (b - a) / length;
                // The 1e-4 margin keeps a point that falls exactly on the end of the path from
                // being dropped by float rounding; such a point lands at most just past b.
                while (next <= walked + length + 1e-4f)
                {
                    result.Add(new KeyValuePair<Vector3, Vector3>(a + (next - walked) * dir, dir));
                    next += step;
                }
                walked += length;
            }
            return result;
        }

        public void CreateConveyor()
        {
            // Clearing first means repeated calls replace the conveyor instead of stacking copies;
            // on an undefined path, the old conveyor is still gone.
            DestroyConveyor();
            List<Vector3> path = Path(out Vector3 up);
            var rollers = Resample(path, cylinderDistance);
            if (rollers.Count == 0)
            {
                Debug.LogWarning(name + ": the conveyor path is not defined", this);
                return;
            }

            m_bodies = new GameObject(name + " conveyor");
            // SetParent with false keeps the new object's identity local pose, placing it at the
            // parent's origin; the bodies are then placed in world space.
            m_bodies.transform.SetParent(xdeRoot != null ? xdeRoot : transform, false);
            m_meshes = new GameObject(name + " conveyor meshes");
            m_meshes.transform.SetParent(root != null ? root : transform, false);

            for (int i = 0; i < rollers.Count; i++)
            {
                Vector3 p = rollers[i].Key, dir = rollers[i].Value;
                // across is perpendicular to both the path and up, which is the direction of the
                // roller axis.
                Vector3 across = Vector3.Cross(up, dir).normalized;
                // the cylinder axis (local y) goes across the path, local z along it
                Quaternion rotation = Quaternion.LookRotation(dir, across);
                GameObject roller = MakeBody("Roller " + i, p, rotation, conveyorContactMaterial, conveyorCollisionGroup, out Cylinder shape);
                shape.radius = cylinderDiameter / 2;
                shape.height = cylinderWidth;
                shape.ComputeMesh();
                // Local z is the path heading at this roller, so the surface moves along the path
                // at desiredVelocity.
                roller.AddComponent<XdeRigidBodySlidingVelocity>().velocity = desiredVelocity * Vector3.forward;
                // AddMesh reads the body's MeshFilter, so it comes after ComputeMesh.
                AddMesh(roller);
            }

            if (createGuides)
            {
                // One pair of guides per gap between rollers: n rollers give n-1 pairs, and a
                // single roller gives none.
                for (int i = 0; i + 1 < rollers.Count; i++)
                {
                    Vector3 a = rollers[i].Key, b = rollers[i + 1].Key;
                    Vector3 dir = (b - a).normalized;
                    Vector3 across = Vector3.Cross(up, dir).normalized;
                    for (int side = -1; side <= 1; side += 2)
                    {
                        // The offset puts each guide's inner face at the roller ends. With
                        // diameter 0.05 and width 0.5, the center sits 0.255 to the side and 0.025
                        // above the roller axes, so its height of 0.05 spans from axis level to
                        // one radius above the roller tops.
                        Vector3 c = (a + b) / 2 + side * (cylinderWidth / 2 + guideThickness / 2) * across + cylinderDiameter / 2 * up;
                        GameObject guide = MakeBody("Guide " + i + (side < 0 ? " L" : " R"), c, Quaternion.LookRotation(dir, up), guidesContactMaterial, guidesCollisionGroup, out Box box);
                        // x is the thickness and y the height; z is the distance between the two
                        // rollers, along the local z that LookRotation aligned with dir.
                        box.size = new Vector3(guideThickness, cylinderDiameter, Vector3.Distance(a, b));
                        box.ComputeMesh();
                        AddMesh(guide);
                    }
                }
            }
        }

        /// <summary>
        /// A rigid body fixed to the world, with a mesh collider made by the shape.
        /// </summary>
        private GameObject MakeBody<T>(string bodyName, Vector3 position, Quaternion rotation, XdeContactMaterial material, XdeCollisionGroup group, out T shape) where T : AnalyticShape
        {
            var go = new GameObject(bodyName);
            go.transform.SetParent(m_bodies.transform, false);
            go.transform.SetPositionAndRotation(position, rotation);
            XdeRigidBody body = go.AddComponent<XdeRigidBody>();
            body.contactMaterial = material;
            // A collision group is added only when one is set, while the contact material is
            // assigned even when null.
            if (group != null)
                body.collisionGroups.Add(group);
            go.AddComponent<XdeMeshCollider>();
            // The fixed joint names the body itself as its child, which holds the body where it
            // was placed.
            go.AddComponent<XdeFixedJoint>().childBody = body;
            shape = go.AddComponent<T>();
            return go;
        }

        private void AddMesh(GameObject body)
        {
            // A render-only copy at the body's world pose that shares the body's mesh through
            // sharedMesh instead of copying it.
            var go = new GameObject(body.name);
            go.transform.SetParent(m_meshes.transform, false);
            go.transform.SetPositionAndRotation(body.transform.position, body.transform.rotation);
            go.AddComponent<MeshFilter>().sharedMesh = body.GetComponent<MeshFilter>().sharedMesh;
            go.AddComponent<MeshRenderer>();
        }

        public void DestroyConveyor()
        {
            foreach (GameObject go in new[] { m_bodies, m_meshes })
            {
                // Either object may already be gone, for instance deleted by hand, so nulls are
                // skipped.
                if (go == null)
                    continue;
                // Destroy is deferred and meant for play mode; in the editor, DestroyImmediate is
                // required.
                if (Application.isPlaying)
                    Destroy(go);
                else
                    DestroyImmediate(go);
            }
            // Clearing the fields makes a second call do nothing.
            m_bodies = null;
            m_meshes = null;
        }
    }
}
