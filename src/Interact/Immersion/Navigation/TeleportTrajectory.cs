/*
 * Computes and draws a teleport arc. UpdateCurve derives a launch velocity from this object's
 * forward axis, limits it by MaxDistance and MaxHeight, and samples the gravity parabola over
 * Duration seconds into m_points. It then builds a two-sided ribbon mesh from those points and
 * draws it with Graphics.DrawMesh, which shows it for one frame only, so the curve must be updated
 * every frame to stay visible. Each curve update also places the valid pad at m_destination and
 * the invalid pad at the last sampled point. IsValid and IsInPOI together decide which pad shows
 * and the arc's colour. Start must run first, because it creates the mesh and pads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Interact.Immersion.Navigation
{
    public class TeleportTrajectory : MonoBehaviour
    {
        [SerializeField] private Material m_material;
        [SerializeField] private GameObject m_validPadPrefab;
        [SerializeField] private GameObject m_invalidPadPrefab;
        [SerializeField] private Color m_validColor;
        [SerializeField] private Color m_invalidColor;

        /// <summary>
        /// World point where the valid pad is placed. The curve computation never writes it.
        /// </summary>
        public Vector3 m_destination;

        [SerializeField] private float m_thickness = .02f;
        [SerializeField] private float m_timestep = .01f;
        [SerializeField] private float m_maxDistance = 7;
        [SerializeField] private float m_maxHeight = 2;

        /// <summary>
        /// Gravity only on the world y axis. Both the sampled curve and the height and time limits
        /// in ComputeVelocity use it.
        /// </summary>
        public static Vector3 Acceleration => Vector3.up * (-9.8f);

        private List<Vector3> m_points;

        private Mesh m_mesh;

        private GameObject m_validPad;
        private GameObject m_invalidPad;

        private Vector3 m_padOrientation;

        /// <summary>
        /// Multiplies Time.time into the UV offset. Since v grows by 1 per point, the texture
        /// scrolls along the ribbon by about 6 points per second.
        /// </summary>
        private float ParabolaSpeed = 6;

        private float m_duration;
        private bool m_isInPoi;
        private bool m_isValid;

        public float MaxHeight
        {
            get { return m_maxHeight; }
            set { m_maxHeight = value; }
        }

        public float MaxDistance
        {
            get { return m_maxDistance; }
            set { m_maxDistance = value; }
        }

        public float Angle
        {
            // Yaw of the valid pad in degrees, as returned by eulerAngles. It needs the pad that
            // Start creates.
            get { return m_validPad.transform.eulerAngles.y; }
        }

        /// <summary>
        /// Thickness of the trajectory display.
        /// </summary>
        public float Thickness
        {
            get { return m_thickness; }
            set { m_thickness = value; }
        }

        /// <summary>
        /// How frequently to compute new trajectory points, over time.
        /// </summary>
        public float Timestep
        {
            get { return m_timestep; }
            set
            {
                // The lower bound keeps the sampling loop in ComputeParabolicCurve finite, since a
                // zero or negative step would never advance time.
                m_timestep = Mathf.Max(value, 0.0001f);
            }
        }

        public float Duration
        {
            get { return m_duration; }
            set { m_duration = value; }
        }

        public Vector3 Velocity
        {
            get
            {
                // Speed along local forward is 8 times 90 divided by the angle between forward and
                // world up. Aiming level gives 8, aiming 45° up gives 16, and aiming 45° down
                // gives about 5.3, so higher aim throws farther.
                Vector3 l_directionForce = Vector3.forward * 8.0f * (90 / Vector3.Angle(transform.forward, Vector3.up)) ;
                return transform.TransformDirection(l_directionForce);
            }
        }

        public bool IsValid
        {
            get { return m_isValid; }
            set
            {
                m_isValid = value;
                m_material.color = m_isValid ? m_validColor : m_invalidColor;
                // The valid pad shows only when the target is valid and not in a POI, and the
                // invalid pad only when it is invalid. The two therefore never show together, and
                // both are hidden when valid and in a POI.
                m_validPad.SetActive(m_isValid && !m_isInPoi);
                m_invalidPad.SetActive(!m_isValid);
            }
        }
        
        public bool IsInPOI
        {
            get { return m_isInPoi; }
            set
            {
                m_isInPoi = value;
                // Only the valid pad depends on the POI flag, so the invalid pad is left as
                // IsValid set it.
                m_validPad.SetActive(m_isValid && !m_isInPoi);
            }
        }

        public Color ValidColor
        {
            get { return m_validColor; }
            set { m_validColor = value; }
        }
        
        public Color InvalidColor
        {
            get { return m_invalidColor; }
            set { m_invalidColor = value; }
        }

        public Vector3 PadOrientation
        {
            get { return m_padOrientation; }
            set
            {
                m_padOrientation = value;
                // Both pads are repositioned, whichever one is currently shown.
                ValidOrientation = m_padOrientation;
                InvalidOrientation = m_padOrientation;
            }
        }

        private Vector3 ValidOrientation
        {
            set
            {
                m_validPad.transform.position = m_points.Last();
                m_validPad.transform.position = m_destination;
                // Turns the pad to face away from this object horizontally: it looks at a point
                // level with itself, then turns 180° about Y.
                Vector3 l_horizontalVector = transform.position;
                l_horizontalVector.y = m_validPad.transform.position.y;
                m_validPad.transform.LookAt(l_horizontalVector);
                m_validPad.transform.Rotate(0, 180, 0);
                // Then tilts it about the axis perpendicular to its up and to value, by the angle
                // between them, so its up matches value while the yaw is kept. With the Vector3.up
                // passed from ComputeParabolicCurve, the angle is 0 and no tilt happens.
                Vector3 l_padUp = m_validPad.transform.up;
                Vector3 l_rotation = Vector3.Cross(l_padUp, value);
                float l_angleY = Vector3.Angle(l_padUp, value);
                m_validPad.transform.Rotate(l_rotation, l_angleY, Space.World);
            }
        }

        private Vector3 InvalidOrientation
        {
            set
            {
                m_invalidPad.transform.position = m_points.Last();
                m_invalidPad.transform.rotation = Quaternion.LookRotation(value);
                // LookRotation points forward along value, and the 90° turn about local X then
                // brings the pad's up onto value. With Vector3.up, the pad lies flat.
                m_invalidPad.transform.Rotate(90, 0, 0);
            }
        }

        private void OnEnable()
        {
            // Runs on every enable and overrides any inspector colours. Duration 1 means the arc
            // always samples one second of flight, whatever the computed time to the ground.
            m_duration = 1;
            m_isValid = true;
            m_validColor = new Color(0.12f, 0.42f, 0.61f, 1f);
            m_invalidColor = new Color(0.6f, 0.12f, 0.12f, 1f);
            m_points = new List<Vector3>();
        }

        private void OnDisable()
        {
            // The pads are null if the component is disabled before Start has run.
            if (m_validPad != null)
            {
                m_validPad.SetActive(false);
            }

            if (m_invalidPad != null)
            {
                m_invalidPad.SetActive(false);
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            m_mesh = new Mesh();
            // Marked dynamic because GenerateParabolaMesh rebuilds the vertices on every curve
            // update.
            m_mesh.MarkDynamic();
            m_mesh.name = "Parabolic Pointer";

            m_mesh.vertices = new Vector3[0];
            m_mesh.triangles = new int[0];

            // Pads are children of this object, so they are enabled and disabled with it.
            m_validPad = Instantiate(m_validPadPrefab, transform);
            m_validPad.SetActive(false);

            m_invalidPad = Instantiate(m_invalidPadPrefab, transform);
            m_invalidPad.SetActive(false);

            UpdateCurve();
        }

        // Update is called once per frame
        private void Update()
        {
            // Raised every frame. Update itself does not recompute or draw the curve.
            TrajectoryChanged?.Invoke(this);
        }

        public void UpdateCurve()
        {
            Vector3 l_velocity = ComputeVelocity();
            // Must run before the mesh is built, because it refills m_points, which both the mesh
            // and the pad placement read.
            ComputeParabolicCurve(l_velocity);

            // The launch velocity is passed as the tangent, so the ribbon's width runs
            // horizontally across the throw direction.
            GenerateParabolaMesh(l_velocity, Time.time * ParabolaSpeed);

            Graphics.DrawMesh(m_mesh, Matrix4x4.identity, m_material, 0);
        }

        public event Action<TeleportTrajectory> TrajectoryChanged;

        /// <summary>
        /// Calculates the mesh for the parabolic curve.
        /// </summary>
        /// <param name="fwd">The tangent vector in world space.</param>
        /// <param name="uvoffset">The offset applied to the mesh UV along the curve.</param>
        private void GenerateParabolaMesh(Vector3 fwd, float uvoffset)
        {
            int l_nVertices = m_points.Count * 2;
            Vector3[] l_vertices = new Vector3[l_nVertices];
            Vector2[] l_uvCoordinates = new Vector2[l_nVertices];

            // Half the thickness on each side, so the vertex pairs are exactly Thickness apart.
            Vector3 l_orthogonal = Vector3.Cross(fwd, Vector3.up).normalized;
            l_orthogonal *= m_thickness / 2.0f;

            for (int i = 0; i < m_points.Count; i++)
            {
                l_vertices[2 * i] = m_points[i] - l_orthogonal;
                l_vertices[2 * i + 1] = m_points[i] + l_orthogonal;
                float uv = uvoffset;
                // The last segment can differ in length from the one before it. Its v is shifted
                // so the texture does not stretch: if it is half as long, uv grows by 0.5 and the
                // last v ends 0.5 past the previous one. At least three points are needed for
                // this.
                if (i == m_points.Count - 1 && i > 1)
                {
                    float st = (m_points[i - 2] - m_points[i - 1]).magnitude;
                    float en = (m_points[i] - m_points[i - 1]).magnitude;
                    uv += 1 - en / st;
                }

                l_uvCoordinates[2 * i] = new Vector2(0, i - uv);
                l_uvCoordinates[2 * i + 1] = new Vector2(1, i - uv);
            }

            // Each quad between two point pairs takes 12 indices (two triangles, each wound both
            // ways). That is 6 × (vertices − 2) in total; for example, 3 points give 6 vertices, 2
            // quads and 24 indices.
            int[] l_triangleIndices = new int[6 * (l_vertices.Length - 2)];
            for (int i = 0; i < l_vertices.Length / 2 - 1; i++)
            {
                int ka = 2 * i;
                int kb = 2 * i + 1;
                int kc = 2 * i + 2;
                int kd = 2 * i + 3;

                /*
                 * Points on each quad
                 *     c---d
                 *     |   |
                 *     a---b
                 * Triangles abc and cbd, then the same triangles with reversed winding
                 */
                l_triangleIndices[12 * i] = ka;
                l_triangleIndices[12 * i + 1] = kb;
                l_triangleIndices[12 * i + 2] = kc;
                l_triangleIndices[12 * i + 3] = kc;
                l_triangleIndices[12 * i + 4] = kb;
                l_triangleIndices[12 * i + 5] = kd;
                l_triangleIndices[12 * i + 6] = kc;
                l_triangleIndices[12 * i + 7] = kb;
                l_triangleIndices[12 * i + 8] = ka;
                l_triangleIndices[12 * i + 9] = kd;
                l_triangleIndices[12 * i + 10] = kb;
                l_triangleIndices[12 * i + 11] = kc;
            }

            // Clearing first stops the old triangles from indexing past the end of a shorter new
            // vertex array when the vertices are assigned.
            m_mesh.Clear();

            m_mesh.vertices = l_vertices;
            m_mesh.uv = l_uvCoordinates;
            m_mesh.triangles = l_triangleIndices;
            m_mesh.RecalculateBounds();
            m_mesh.RecalculateNormals();
        }

        /// <summary>
        /// Compute parabolic curve points
        /// </summary>
        private void ComputeParabolicCurve(Vector3 p_velocity)
        {
            Vector3 l_start = transform.position;
            // The start point is added, and the loop's sample at time 0 equals it again, so the
            // first two points coincide. With Duration 1 and Timestep 0.01 there are about 101
            // points.
            m_points.Clear();

            m_points.Add(l_start);

            float l_time = 0f;
            while (l_time < m_duration)
            {
                m_points.Add(ParabolicCurve(l_start, p_velocity, Acceleration, l_time));
                l_time += m_timestep;
            }

            // Reapplying the orientation moves both pads on every curve update.
            PadOrientation = Vector3.up;
        }

        public Vector3 ComputeVelocity()
        {
            Vector3 l_init_velocity = Velocity;

            float l_duration = GetTimeToDestination(l_init_velocity);

            Vector2 l_plane_velocity = new Vector2(l_init_velocity.x, l_init_velocity.z);

            // Horizontal distance covered before reaching world height 0, using the unclamped
            // velocity.
            l_plane_velocity *= l_duration;

            if (l_plane_velocity.magnitude > m_maxDistance)
            {
                // Scales the horizontal speed to MaxDistance divided by the time to the ground, so
                // that flight time lands exactly at MaxDistance. For example, a horizontal speed
                // of 8 over 1.5 s covers 12 m, which exceeds 7, so the speed drops to about 4.67.
                l_init_velocity.x = (l_init_velocity.x * m_maxDistance) / l_plane_velocity.magnitude;
                l_init_velocity.z = (l_init_velocity.z * m_maxDistance) / l_plane_velocity.magnitude;
            }
            // This is v² = 2gh with h = MaxHeight − current y, treating MaxHeight as a world
            // height. For example, y = 1 and MaxHeight = 2 give 19.6, a ceiling of about 4.43 m/s
            // and an apex at height 2. Above MaxHeight the ceiling is 0, which removes any upward
            // launch.
            float l_deltaV = Mathf.Max(2 * Acceleration.y * (transform.position.y - m_maxHeight), 0);
            float l_maxCeiling = Mathf.Sqrt(l_deltaV);
            if (l_init_velocity.y > l_maxCeiling)
            {
                l_init_velocity.y = l_maxCeiling;
            }

            return l_init_velocity;
        }

        private float GetTimeToDestination(Vector3 p_velocity)
        {

            Vector3 l_distance = transform.position;
            // Solves y0 + vy·t + ½·a·t² = 0, taking the ground as world y = 0. Since a is
            // negative, the minus root is the later, positive one. For example, y0 = 1.5 and vy =
            // 0 give √29.4 ≈ 5.42 and t ≈ 0.55 s.
            return (-p_velocity.y - (float)Math.Sqrt(p_velocity.y * p_velocity.y - 4f * l_distance.y * 0.5f * Acceleration.y)) / (1 * Acceleration.y);
        }


        /// <summary>
        /// Position under constant acceleration: x0 + v·t + ½·a·t².
        /// </summary>
        public static float ParabolicCurve(float p_start, float p_velocity, float p_acceleration, float p_time)
        {
            return p_start + p_velocity * p_time + 0.5f * p_acceleration * p_time * p_time;
        }

        /// <summary>
        /// Velocity at time t, the derivative of ParabolicCurve.
        /// </summary>
        public static float ParabolicCurveDeriv(float p_velocity, float p_acceleration, float p_time)
        {
            return p_velocity + p_acceleration * p_time;
        }

        /// <summary>
        /// Applies the scalar formula to each axis independently.
        /// </summary>
        public static Vector3 ParabolicCurve(Vector3 p_start, Vector3 p_velocity, Vector3 p_acceleration, float p_time)
        {
            return new Vector3
            {
                x = ParabolicCurve(p_start.x, p_velocity.x, p_acceleration.x, p_time),
                y = ParabolicCurve(p_start.y, p_velocity.y, p_acceleration.y, p_time),
                z = ParabolicCurve(p_start.z, p_velocity.z, p_acceleration.z, p_time)
            };
        }

        public static Vector3 ParabolicCurveDeriv(Vector3 p_velocity, Vector3 p_acceleration, float p_time)
        {
            return new Vector3
            {
                x = ParabolicCurveDeriv(p_velocity.x, p_acceleration.x, p_time),
                y = ParabolicCurveDeriv(p_velocity.y, p_acceleration.y, p_time),
                z = ParabolicCurveDeriv(p_velocity.z, p_acceleration.z, p_time)
            };
        }

        public static TeleportTrajectory InstanciateTrajectory(GameObject p_parent)
        {
            // The new object is parented to p_parent. AddComponent runs OnEnable immediately, and
            // Start runs before the component's first Update.
            GameObject l_trajectoryGameObject = new GameObject("Trajectory");
            l_trajectoryGameObject.transform.SetParent(p_parent.transform);
            return l_trajectoryGameObject.AddComponent<TeleportTrajectory>();
        }
    }
}
