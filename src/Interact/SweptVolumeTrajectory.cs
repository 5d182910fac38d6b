using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;

namespace Interact
{
    /// <summary>
    /// This script gets xde body record data as positions and rotations, and displays them as a trajectory using a linerenderer
    /// </summary>
    public class SweptVolumeTrajectory : MonoBehaviour
    {
        /// <summary>
        /// in milliseconds
        /// </summary>
        [Tooltip("In milliseconds")]
        public int timeStep = 100; //record data every 100 ms

        #region AttributesPrivate
        private XdeBody m_target;
        private List<Vector3> m_rbPositions; //rigidBodyPositions in world space
        private List<Quaternion> m_rbRotations;
        private List<Vector3> m_roughRbPositions; //rough rigidBodyPositions in world space with no center of gravity

        [SerializeField]
        private LineRenderer m_rigidBodyLineRenderer; //renderer for the xde body trajectory 

        private List<Vector3> m_node0Positions; //records positions of node0 (of the beam)
        private List<Vector3> m_nodeNPositions; //records positions of node N (of the beam)

        [SerializeField]
        private LineRenderer m_node0LineRenderer; //renderer for the xde beam first node 
        [SerializeField]
        private LineRenderer m_nodeNLineRenderer; //renderer for the xde beam last node 

        private bool m_recording;
        private int m_recordingId;
        #endregion

        #region AttributesPublic
        /// <summary>
        /// Rigidbody recorded positions in world space,
        /// without the center of gravity offset
        /// </summary>
        public IReadOnlyList<Vector3> RigidBodyPositions
        {
            // This list holds the raw transform positions; the centre-of-gravity-corrected list is
            // what gets drawn.
            get => m_roughRbPositions;
        }

        /// <summary>
        /// Rigidbody recorded rotations in world space
        /// </summary>
        public IReadOnlyList<Quaternion> RigidBodyRotations
        {
            get => m_rbRotations;
        }
        #endregion

        private void Awake()
        {
            m_roughRbPositions = new List<Vector3>();
            m_rbPositions = new List<Vector3>();
            m_rbRotations = new List<Quaternion>();

            m_node0Positions = new List<Vector3>();
            m_nodeNPositions = new List<Vector3>();
        }

        public void StartRecording(XdeBody p_target)
        {
            // Earlier samples and drawn lines are cleared first, so two recordings never mix in
            // one line.
            ClearTrajectories();
            m_target = p_target;
            // Only rigid bodies and circular beams are recorded; any other target records nothing
            // and displays nothing.
            if (m_target is XdeRigidBody)
                RecordRigidBodyTrajectory(m_target as XdeRigidBody);
            else if (m_target is XdeCircularBeam)
                RecordBeamTrajectory(m_target as XdeCircularBeam);
        }
        public void StopRecording()
        {
            m_recording = false;
            DisplayTrajectory();
        }

        private async void RecordRigidBodyTrajectory(XdeRigidBody p_rb)
        {
            m_recording = true;
            int recordingId = ++m_recordingId;

            // The loop ends on the first delay after StopRecording; a sample taken during that
            // wait is added to a list that has already been drawn.
            while (m_recording && recordingId == m_recordingId)
            {
                m_roughRbPositions.Add(p_rb.transform.position);

                // The centre of gravity is a local offset, so it is rotated into world space.
                // Example: an offset of (0,0,1) under a 90° yaw becomes (1,0,0).
                m_rbPositions.Add(p_rb.transform.position + m_target.transform.rotation* p_rb.centerOfGravity);
                m_rbRotations.Add(p_rb.transform.rotation);
                // Sampling is timed in wall-clock milliseconds, not simulation steps, so the
                // number of samples depends on real time.
                await Task.Delay(timeStep);
            }
        }

        private async void RecordBeamTrajectory(XdeCircularBeam p_beam)
        {
            m_recording = true;
            int recordingId = ++m_recordingId;

            while (m_recording && recordingId == m_recordingId)
            {
                m_node0Positions.Add(p_beam.GraphicalPositions[0].position);
                // The first and last beam nodes are sampled to trace both ends of the beam.
                m_nodeNPositions.Add(p_beam.GraphicalPositions[p_beam.NbNodes-1].position);

                await Task.Delay(timeStep);
            }
        }

        private void DisplayTrajectory()
        {
            if (m_target is XdeRigidBody)
            {
                m_rigidBodyLineRenderer.positionCount = m_rbPositions.Count;
                m_rigidBodyLineRenderer.SetPositions(m_rbPositions.ToArray());
                // Simplify removes points that deviate less than 0.01 world units from the line,
                // so the drawn line may have fewer points than were recorded.
                m_rigidBodyLineRenderer.Simplify(.01f);
            }
            else if (m_target is XdeCircularBeam)
            {
                m_node0LineRenderer.positionCount = m_node0Positions.Count;
                m_nodeNLineRenderer.positionCount = m_nodeNPositions.Count;

                m_node0LineRenderer.SetPositions(m_node0Positions.ToArray());
                m_nodeNLineRenderer.SetPositions(m_nodeNPositions.ToArray());
            }
        }

        private void ClearTrajectories()
        {
            //Rigidbody
            m_roughRbPositions.Clear();

            m_rbPositions.Clear();
            m_rbRotations.Clear();

            // Setting the count to zero clears every line renderer, including the ones for the
            // other body type.
            m_rigidBodyLineRenderer.positionCount = m_rbPositions.Count;
            m_rigidBodyLineRenderer.SetPositions(m_rbPositions.ToArray());

            //Beam
            m_node0Positions.Clear();
            m_nodeNPositions.Clear();

            m_node0LineRenderer.positionCount = m_node0Positions.Count;
            m_node0LineRenderer.SetPositions(m_node0Positions.ToArray());

            m_nodeNLineRenderer.positionCount = m_nodeNPositions.Count;
            m_nodeNLineRenderer.SetPositions(m_nodeNPositions.ToArray());
        }
    }
}
