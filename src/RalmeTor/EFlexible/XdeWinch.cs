/*
 * Sets up a winch from a drum rigid body, a hinge joint and a circular beam, with angle thresholds
 * for welding beam nodes to the drum and with the number of nodes that start welded. Zenject
 * injects a UCWinch and then calls Register, which hands this behaviour to it. While the game is
 * not playing, selecting the object draws the beam's start position and the weld and unweld
 * directions around the hinge axis. Saved winch states, given as objects or as bytes, overwrite
 * firstWeldedNode and customZeroDirection.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.EFlexible.Component;
using xde_types.core;
using Zenject;

namespace RalmeTor.EFlexible {
    [AddComponentMenu("XDE/EFlexible/Xde Winch")]
    public class XdeWinch : XdeBehaviour, IXdeStateLoader {
        [ReadOnly]
        public int weldIndex = -1;

        [Inject]
        private UCWinch m_component;

        public override IUnityComponent UnityComponent { get { return m_component; } }

        public XdeRigidBody drum;
        public XdeHingeJoint hinge;
        public XdeCircularBeam beam;

        [Tooltip("A beam node going over this angle will be welded to the drum")]
        public float weldAngle    = 90.0f;

        [Tooltip("Angle under which a beam node is unwelded from the drum, it should be < to weldAngle")]
        public float unweldAngle  = 45.0f;

        [Tooltip("all beam nodes beneath this one will start welded, must be zero if all cable is uncoiled")]
        public int firstWeldedNode  = 0;

        [ReadOnly]
        [Tooltip("custom direction of angle origin, should be 0 unless used in custom saved states")]
        public Vector3 customZeroDirection = Vector3.zero;

        
        [Inject]
        private void Register() {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        /// <summary>
        /// Unity calls this when the component is added or reset in the editor; it fills only empty
        /// references from the same GameObject and keeps ones already set.
        /// </summary>
        public void Reset() {
            if (drum == null) {drum    = GetComponent<XdeRigidBody>();}
            if (hinge == null) {hinge  = GetComponent<XdeHingeJoint>();}
            if (beam == null) {beam    = GetComponent<XdeCircularBeam>();}
        }

        private void OnDrawGizmosSelected() {
            if (Application.isPlaying)
                return;

            Vector3 customDirection = Vector3.zero;
            Vector3 referencePosition = Vector3.zero;

            if (beam == null || hinge == null)
                return;

            // A custom start configuration is local to the beam, so it is moved to world space;
            // the other two sources are used as stored.
            if (beam.customStartConfiguration) {
                referencePosition = beam.transform.TransformPoint(beam.startConfiguration[0].position);
            }
            else {
                if (beam.configurationType == beam_configuration.NonOriented) {
                    referencePosition = beam.referenceConfiguration[0].position;
                }
                else {
                    referencePosition = beam.referenceStartPosition.position;
                }
            }

            // Draw the original bean start position
            Gizmos.color = Color.red;
            Gizmos.DrawCube(referencePosition, new Vector3(0.01f, 0.01f, 0.01f));

            // Draw the "angle zero" direction
            Vector3 hingeCenter = hinge.center;
            Vector3 hingeAxis = hinge.axis;
            Transform hingeTransform = null;
            // The hinge frame is the configuration transform, else the parent body's transform;
            // with neither, center and axis are used as they are.
            hingeTransform = hinge.configurationTransform;
            if (hingeTransform == null) {
                if (hinge.parentBody != null) {
                    hingeTransform = hinge.parentBody.transform;
                }
            }
            if (hingeTransform != null) {
                hingeCenter = hingeTransform.TransformPoint(hingeCenter);
                hingeAxis = hingeTransform.TransformVector(hingeAxis);
            }

            // A vector shorter than 0.1 counts as unset, and the zero direction falls back to the
            // ray from the hinge center to the beam start.
            if (customZeroDirection.magnitude > 0.1) {
                if (hinge.parentBody != null) {
                    customDirection = hinge.parentBody.transform.TransformVector(customZeroDirection);
                }
                else {
                    customDirection = customZeroDirection;
                }
            }
            else {
                customDirection = referencePosition - hingeCenter;
            }

            float length = (referencePosition - hingeCenter).magnitude;

            Gizmos.DrawLine(hingeCenter, referencePosition);

            // These two vectors form a basis in the plane normal to the axis. For example, axis
            // (0,0,1) and direction (1,0,0) give toAxis (0,1,0) and projected (1,0,0), so
            // weldAngle 90 gives (0,1,0) and unweldAngle 45 gives about (0.707,0.707,0).
            Vector3 customDirectionToAxis = Vector3.Cross(hingeAxis, customDirection).normalized;
            Vector3 customDirectionProjected = Vector3.Cross(customDirectionToAxis, hingeAxis);
            Vector3 weldedDirection = Mathf.Cos(Mathf.Deg2Rad * weldAngle) * customDirectionProjected + Mathf.Sin(Mathf.Deg2Rad * weldAngle) * customDirectionToAxis;
            Vector3 unweldedDirection = Mathf.Cos(Mathf.Deg2Rad * unweldAngle) * customDirectionProjected + Mathf.Sin(Mathf.Deg2Rad * unweldAngle) * customDirectionToAxis;
            // Tangents to each ray within the rotation plane, used to draw the small arrowheads.
            Vector3 ldir = Vector3.Cross(hingeAxis, unweldedDirection);
            Vector3 wdir = Vector3.Cross(hingeAxis, weldedDirection);

            Gizmos.color = Color.green;
            // The unweld ray is as long as the hinge-to-start distance, and its arrow is drawn at
            // 80% of that length on the negative tangent side.
            Gizmos.DrawLine(hingeCenter, hingeCenter + length * unweldedDirection);

            Vector3 a_or_ldir = hingeCenter + 0.8f * length * unweldedDirection;
            Vector3 a = a_or_ldir - 0.1f * length * ldir;
            
            Gizmos.DrawLine(a_or_ldir, a);
            Gizmos.DrawLine(a, a + 0.05f * length * (unweldedDirection + ldir));
            Gizmos.DrawLine(a, a + 0.05f * length * (-unweldedDirection + ldir));

            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(hingeCenter, hingeCenter + length * weldedDirection);

            Vector3 a_or_wdir = hingeCenter + 0.8f * length * weldedDirection;
            // The weld arrow sits on the positive tangent side, so the two markers point opposite
            // ways around the axis.
            a = a_or_wdir + 0.1f * length * wdir;

            Gizmos.DrawLine(a_or_wdir, a);
            Gizmos.DrawLine(a, a + 0.05f * length * (weldedDirection - wdir));
            Gizmos.DrawLine(a, a + 0.05f * length * (-weldedDirection - wdir));
        }

        public bool ApplyState(object o, bool apply_velocity) {
            // Only an exact winch_state type is accepted; any other type returns false and leaves
            // the fields unchanged.
            if (o.GetType() != typeof(xde_types.eflexible.winch_state))
                return false;
            
            var state = (xde_types.eflexible.winch_state)o;
            firstWeldedNode     = state.welded_elements;
            customZeroDirection = (Vector3)state.zero_vector;
            return true;
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity) {
            var state   = new xde_types.eflexible.winch_state();
            // The returned offset is where this state ends, so the caller can read the next record
            // from the same buffer.
            int new_off = xde_types.eflexible.xde_winch_state.deserialize(src, ref state, offset);
            ApplyState(state, apply_velocity);
            return new_off;
        }
    }
}
