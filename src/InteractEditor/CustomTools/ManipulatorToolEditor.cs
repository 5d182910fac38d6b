/*
 * Play-mode tool that lets the user move the selected body through a manipulator object attached
 * to it, with scene-view handles matching its joint type. OnActivated finds the manipulator under
 * the physics manager. InitializeTarget detaches it, then attaches it to the selected body after
 * placing it on the joint center and storing the rotation offset. OnToolGUI draws the handle for
 * the joint and writes the result back to the manipulator's transform on each pass. Any selection
 * change restores the previous tool, and deactivation detaches the manipulator and unsubscribes
 * the events.
 */
using System;
using Interact.Simulation;
using UnityEditor;
using UnityEditor.EditorTools;
using UnityEngine;
using xde.math;
using RalmeTor.Core;
using Object = System.Object;

namespace InteractEditor.CustomTools
{
    [EditorTool("Manipulator", typeof(RalmeTor.Core.XdeRigidBody))]
    public class ManipulatorToolEditor : EditorTool
    {
        private GUIContent m_Icon;
        private XdeRigidBody m_target;
        private XdePositionBasedManipulator m_manipulator;
        private XdeJoint m_joint;

        private void OnEnable()
        {
            m_Icon = EditorGUIUtility.IconContent("StandaloneInputModule Icon");
            // Tool availability is refreshed on the next editor update rather than during OnEnable
            // itself.
            EditorApplication.delayCall += () =>
            {
                ToolManager.RefreshAvailableTools();
            };
        }
        
        private void OnDisable()
        {
            if (!EditorApplication.isPlaying)
            {
                return;
            }
            ToolManager.RefreshAvailableTools();
        }

        void Refresh(PlayModeStateChange playModeStateChange)
        {
            // On leaving play mode the tool stops being available, so the previous persistent tool
            // is restored first. The icon is reloaded and availability re-evaluated on every
            // play-mode change while the tool is active.
            if (playModeStateChange == PlayModeStateChange.ExitingPlayMode)
            {
                ToolManager.RestorePreviousPersistentTool();
            }
            m_Icon = EditorGUIUtility.IconContent("StandaloneInputModule Icon");
            ToolManager.RefreshAvailableTools();
        }

        public override GUIContent toolbarIcon => m_Icon;

        public override void OnActivated()
        {
            base.OnActivated();
            // Subscribed only while the tool is active; OnWillBeDeactivated removes it.
            EditorApplication.playModeStateChanged += Refresh;

            // The manipulator must be a child named Manipulator of the physics manager; without
            // it, activation throws.
            var manipulator = InteractPhysicsManager.Instance.transform.Find("Manipulator")?.gameObject;
    
            if(!manipulator)
            {
                throw new Exception("No manipulator was found in scene");
            }

            m_manipulator = manipulator.GetComponent<XdePositionBasedManipulator>();

            // Any selection change ends this tool, so switching bodies means reactivating it,
            // which runs InitializeTarget again.
            Selection.selectionChanged += ToolManager.RestorePreviousTool;
            InitializeTarget();
        }
        
        public override bool IsAvailable()
        {
            return EditorApplication.isPlaying;
        }

        /// <summary>
        /// The awaited steps run in order, so the previous body is released before a new one is
        /// taken. The method returns to OnActivated at its first pending await and continues on its
        /// own.
        /// </summary>
        private async void InitializeTarget()
        {
            if(m_manipulator)
            {
                // The offset is zeroed and pushed to the device before detaching, which clears any
                // rotation stored by an earlier attachment.
                m_manipulator.offset = new xde.unity.math.Displacement(Vector3.zero, Quaternion.identity);
                await m_manipulator.UpdateDeviceOffsetAsync();
                await m_manipulator.DetachAsync();
                m_target = null;
            }
            else
            {
                return;
            }

            if (Selection.activeGameObject)
            {
                m_target = Selection.activeGameObject.GetComponent<XdeRigidBody>();
            }

            if (m_target)
            {
                m_joint = m_target.gameObject.GetComponent<XdeJoint>();

                // A body without a joint is not attached and gets no handles, because m_joint is
                // then null and OnToolGUI's switch falls to default. Only a missing rigid body
                // logs a warning.
                if (m_joint)
                {
                    m_manipulator.targetRigidBody = m_target;
                    if (m_joint is XdeUnitJoint unitJoint)
                    {
                        await unitJoint.SetVelocityAsync(0);
                    }
                    
                    // Order matters: the manipulator is moved to the joint center first, and the
                    // offset below is computed from its new rotation.
                    AddManipulator.SetManipulatorPositionOnJointCenter(m_manipulator.gameObject, m_target.gameObject);
                    // The offset has no translation and holds the body's rotation relative to the
                    // manipulator, inverse(manipulator) * body. For example, with the manipulator
                    // at identity it equals the body's rotation.
                    m_manipulator.offset = new xde.unity.math.Displacement(Vector3.zero, Quaternion.Inverse(m_manipulator.transform.rotation) * m_manipulator.targetRigidBody.transform.rotation);
                    
                    await m_manipulator.UpdateDeviceOffsetAsync();
                    // The offset is pushed before attaching so the attachment uses it.
                    await m_manipulator.AttachAsync();
                }
            }
            else
            {
                Debug.LogWarning("Target invalid");
            }
        }

        public override async void OnWillBeDeactivated()
        {
            base.OnWillBeDeactivated();
            // Everything after the await, including the unsubscriptions, runs only once
            // DetachAsync completes; the caller carries on before that.
            if (m_manipulator)
            {
                await m_manipulator.DetachAsync();
                m_manipulator.targetRigidBody = null;
                m_target = null;
            }
            EditorApplication.playModeStateChanged -= Refresh;
            Selection.selectionChanged -= ToolManager.RestorePreviousTool;
        }

        public override void OnToolGUI(EditorWindow p_window)
        {
            EditorGUI.BeginChangeCheck();
            
            Event currentEvent = Event.current;

            // Holding Alt skips the handles, which leaves the drag to scene-view navigation.
            if (m_manipulator && !currentEvent.alt)
            {
                // The handlers start from the manipulator's current pose and write the handle
                // result back to its transform on each pass.
                Vector3 position = m_manipulator.transform.position;
                Quaternion rotation = m_manipulator.transform.rotation;
                
                // Type patterns are tested in order; fixed joints and any unlisted type get no
                // handle.
                switch (m_joint)
                {
                    case XdeFreeJoint _:
                    case XdeWeldableJoint _:
                    case XdeBallJoint _:
                        FreeJointHandler(position, rotation);
                        break;
                    case XdePrismaticJoint joint:
                        TranslateJointHandler(joint, position, rotation);
                        break;
                    case XdeHingeJoint joint:
                        AxisJointHandler(joint, position, rotation);
                        break;
                    case XdeHelicalJoint joint:
                        AxisJointHandler(joint, position, rotation);
                        break;
                    case XdeCylindricalJoint joint:
                        AxisTranslateJointHandler(joint, position, rotation);
                        break;
                    case XdeFixedJoint _:
                    default:
                        break;
                }
            }

            if (currentEvent.type == EventType.Layout)
            {
                // This keeps clicks no handle claims from changing the selection, which would end
                // this tool through the selectionChanged subscription.
                HandleUtility.AddDefaultControl(GUIUtility.GetControlID(GetHashCode(), FocusType.Passive));
            }

            EditorGUI.EndChangeCheck();
        }

        private void FreeJointHandler(Vector3 p_position, Quaternion p_rotation)
        {
            // Position and rotation both follow the combined transform handle.
            Handles.TransformHandle(ref p_position, ref p_rotation);
            m_manipulator.transform.position = p_position;
            m_manipulator.transform.rotation = p_rotation;
        }

        private void AxisJointHandler(XdeHingeJoint p_joint, Vector3 p_position, Quaternion p_rotation)
        {
            // The disc turns about the joint axis expressed in the configuration transform's
            // frame, or in the parent body's frame when there is none. Its size follows the
            // handle's screen size, its snap value is 0.001, and the position is written back
            // unchanged.
            Quaternion disc = Handles.Disc(p_rotation, p_position, (p_joint.configurationTransform ? p_joint.configurationTransform.rotation : p_joint.parentBody.transform.rotation) 
                    * p_joint.axis, HandleUtility.GetHandleSize(p_position), false,
                0.001f); 
            m_manipulator.transform.position = p_position;
            m_manipulator.transform.rotation = disc;
        }
        
        private void AxisJointHandler(XdeHelicalJoint p_joint, Vector3 p_position, Quaternion p_rotation)
        {
            // Same disc as the hinge overload, used for helical joints.
            Quaternion disc = Handles.Disc(p_rotation, p_position, (p_joint.configurationTransform ? p_joint.configurationTransform.rotation : p_joint.parentBody.transform.rotation) 
                    * p_joint.axis, HandleUtility.GetHandleSize(p_position), false,
                0.001f);
            m_manipulator.transform.position = p_position;
            m_manipulator.transform.rotation = disc;
        }
        
        private void AxisTranslateJointHandler(XdeCylindricalJoint p_joint, Vector3 p_position, Quaternion p_rotation)
        {
            // The slide axis is the joint axis rotated by the manipulator's own rotation, while
            // the disc uses the configuration frame as in AxisJointHandler. Unlike the hinge, this
            // disc passes true for its cutoffPlane argument.
            Vector3 worldAxis = p_rotation * p_joint.axis;
            Quaternion disc = Handles.Disc(p_rotation, p_position, (p_joint.configurationTransform ? p_joint.configurationTransform.rotation : p_joint.parentBody.transform.rotation) 
                    * p_joint.axis, HandleUtility.GetHandleSize(p_position), true,
                0.001f); 
            m_manipulator.transform.position = Handles.Slider(p_position, worldAxis);
            m_manipulator.transform.rotation = disc;
        }

        private void TranslateJointHandler(XdePrismaticJoint p_joint, Vector3 p_position, Quaternion p_rotation)
        {
            Vector3 worldAxis = p_rotation * p_joint.axis;
            // Only the position changes; the rotation is left as it was.
            m_manipulator.transform.position = Handles.Slider(p_position, worldAxis);
        }
    }
}
