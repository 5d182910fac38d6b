using System;
using System.Collections.Generic;
using Interact.XdeExtension;
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Device;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.XR;
using UnityEditor.SceneManagement;


namespace InteractEditor
{
    public static class AddManipulator
    {
        //Possible device types (sources) that are available, device "types"
        public enum DeviceTypes
        {
            /// <summary>
            /// InspectorName changes only the label shown in the editor; the enum member names are
            /// still the values used in code.
            /// </summary>
            [InspectorName("ART")]
            ART_BODY, [InspectorName("Optitrack")] OPTITRACK_BODY, [InspectorName("Space Mouse")] SPACE_MOUSE,[InspectorName("Vive Tracker")] VIVE_TRACKER,
            [InspectorName("Unity Transform")]XYZ_TRANSFORM, [InspectorName("Keyboard")] KEYBOARD
        }

        //Possible device roles, to determine the linked target body
        public enum DeviceRoles
        {
            [InspectorName("Left Shoulder")] LEFT_SHOULDER,
            [InspectorName("Right Shoulder")] RIGHT_SHOULDER,
            [InspectorName("Left Elbow")] LEFT_ELBOW,
            [InspectorName("Right Elbow")] RIGHT_ELBOW,
            [InspectorName("Left Knee")] LEFT_KNEE,
            [InspectorName("Right Knee")] RIGHT_KNEE,
            [InspectorName("Left Foot")] LEFT_FOOT,
            [InspectorName("Right Foot")] RIGHT_FOOT,
            [InspectorName("Waist")] WAIST,
            [InspectorName("Chest")] CHEST,
            [InspectorName("Camera")] CAMERA,
            [InspectorName("Keyboard")] KEYBOARD
        }

        //Struct (pseudo-class) to define properties of a device, including a lambda function to setup extra info after creation
        private struct TrackerProps
        {
            public string Name { get; set; }
            public Type Manipulator { get; set; }
            public Type DeviceComponent { get; set; }
            public Action<GameObject> Init { get; set; }
        }

        //Creates the XdeManipulator (hierarchy object with the XdeManipulator script)
        private static XdeManipulator CreateTrackerByOption(GameObject p_gameObject, DeviceTypes p_deviceType, int p_deviceId, DeviceRoles p_deviceRole)
        {
            //The contents are just a set of data defined according to the selected device for easily spawning different devices
            
            #region DefineProperties
            GameObject l_manipulatorGo = new GameObject();
            // Registering the creation with Undo lets a single undo remove the new manipulator
            // object and the components added to it through Undo.
            Undo.RegisterCreatedObjectUndo(l_manipulatorGo, "Add Manipulator");
            Dictionary<DeviceTypes, TrackerProps> l_options = new Dictionary<DeviceTypes, TrackerProps>
            {
                {
                    DeviceTypes.ART_BODY, new TrackerProps()
                    {
                        Name = "ARTTracker",
                        Manipulator = typeof(XdePositionBasedManipulator),
                        DeviceComponent = typeof(ArtTransform),
                        Init = (p_manipulator) =>
                            p_manipulator.GetComponent<ArtTransform>().bodyId = p_deviceId
                    }
                },
                {
                    DeviceTypes.OPTITRACK_BODY, new TrackerProps()
                    {
                        Name = "OptitrackTracker",
                        Manipulator = typeof(XdePositionBasedManipulator),
                        DeviceComponent = typeof(XdeOptitrackDevice),
                        Init = (p_manipulator) =>
                            p_manipulator.GetComponent<XdeOptitrackDevice>().bodyId = p_deviceId
                    }
                },
                {
                    DeviceTypes.SPACE_MOUSE, new TrackerProps()
                    {
                        Name = "SpaceMouse",
                        Manipulator = typeof(XdeVelocityBasedManipulator),
                        DeviceComponent = typeof(XdeSpaceMouse),
                        Init = (p_manipulator) =>
                        {
                            //Automatically add the extra script to move the target body for SpaceMouse, since it uses velocity (the original one moving the target manipulator)
                            Undo.AddComponent<XdeSpaceMouseMatcher>(p_manipulator);
                        }
                    }
                },
                {
                    DeviceTypes.KEYBOARD, new TrackerProps()
                    {
                        Name = "Keyboard Manipulator",
                        Manipulator = typeof(XdeVelocityBasedManipulator),
                        DeviceComponent = typeof(XdeCustomKeyboard),
                        Init = (p_manipulator) =>
                        {
                            //Bind the manipulator to the main camera if it exists, since Keyboard uses this observation frame for orientation
                            if (Camera.main != null) l_manipulatorGo.GetComponent<XdeVelocityBasedManipulator>().observationFrame = Camera.main.transform;
                        }
                    }
                },
                { 
                    DeviceTypes.VIVE_TRACKER, new TrackerProps()
                    {
                        Name = "ViveTracker",
                        Manipulator = typeof(XdePositionBasedManipulator),
                        DeviceComponent = null,
                        Init = (p_manipulator) =>
                        {
                            // The tracked pose driver writes the absolute tracked pose, so no
                            // offset is captured between the device and the body on attach.
                            l_manipulatorGo.GetComponent<XdePositionBasedManipulator>().computeOffsetOnAttach = false;

                            //Add Unity's companion script for setting up tracked poses for positioning and orientation
                            TrackedPoseDriver l_tpd = Undo.AddComponent<TrackedPoseDriver>(p_manipulator);
                            l_tpd.trackingType = TrackedPoseDriver.TrackingType.RotationAndPosition;
                            // Updating again before render reduces the visible lag of the tracked
                            // pose relative to the camera.
                            l_tpd.updateType = TrackedPoseDriver.UpdateType.UpdateAndBeforeRender;

                            //Load from the XDE input actions and assign the first ones that match the role selected (not a very careful way, but works)
                            InputActionAsset l_vivesInputActionAsset = AssetDatabase.LoadAssetAtPath<InputActionAsset>("Assets/INTERACT/00_CORE/Content/Input/BodyTracking.inputactions");
                            // The role name is turned into an action-name prefix, for example
                            // LEFT_ELBOW becomes "left_elbow", then "Left_Elbow", then
                            // "LeftElbow", which matches actions named "LeftElbowPosition" and
                            // "LeftElbowRotation".
                            var l_roleToBodyPart = System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(p_deviceRole.ToString().ToLowerInvariant()).Replace("_", "");
                            var l_assets = AssetDatabase.LoadAllAssetsAtPath(AssetDatabase.GetAssetPath(l_vivesInputActionAsset));
                            foreach (var asset in l_assets)
                            {
                                if (asset is InputActionReference l_actionRef)
                                {
                                    // Every sub-asset of the input actions file is scanned; only
                                    // InputActionReference entries are compared, and a later match
                                    // for the same name overwrites an earlier one.
                                    if (l_actionRef.action.name == l_roleToBodyPart + "Position") l_tpd.positionInput = new InputActionProperty(l_actionRef);
                                    else if (l_actionRef.action.name == l_roleToBodyPart + "Rotation") l_tpd.rotationInput = new InputActionProperty(l_actionRef);;
                                }
                            }
                        }
                    }
                },
                {
                    DeviceTypes.XYZ_TRANSFORM, new TrackerProps()
                    {
                        Name = "XYZManipulator",
                        Manipulator = typeof(XdePositionBasedManipulator),
                        DeviceComponent = null,
                        Init = (p_manipulator) =>
                        {
                            // The transform device starts at the object's own pose, so the body is
                            // not pulled anywhere when coupling begins.
                            p_manipulator.transform.position = p_gameObject.transform.position;
                            p_manipulator.transform.rotation = p_gameObject.transform.rotation;

                            //Set for convenience some saturation setup by default (relative to the original transform)
                            //Due to the soft coupling, dragging far can set the body towards far away (might be too fast)
                            XdePositionBasedManipulator l_positionManipulator = l_manipulatorGo.GetComponent<XdePositionBasedManipulator>();
                            // The saturation limits cap how far the target is chased in one step,
                            // 0.25 for translation and 0.5 for rotation, since dragging the
                            // transform far away would otherwise yank the body quickly.
                            l_positionManipulator.enableSaturation = true;
                            l_positionManipulator.saturationTranslation = 0.25;
                            l_positionManipulator.saturationRotation = 0.5;
                        }
                    }
                }
            };
            
            //Set the chosen setup according to the definitions above
            TrackerProps l_selectedOption = l_options[p_deviceType];

            // The name joins the object name and the device label, for example "Arm_SpaceMouse".
            l_manipulatorGo.name = p_gameObject.name + "_" + l_selectedOption.Name;
            l_manipulatorGo.AddComponent<XdeTransform>();

            //Add the respective scripts and other components from the Device Data
            XdeManipulator l_xdeManipulator = (l_manipulatorGo.AddComponent(l_selectedOption.Manipulator) as XdeManipulator);
            // The tracker and transform devices have no device component, because the pose comes
            // from the tracked pose driver or from moving the object directly.
            if (l_selectedOption.DeviceComponent != null) l_manipulatorGo.AddComponent(l_selectedOption.DeviceComponent);

            //Custom initialization step with lambda passed in the data
            l_selectedOption.Init(l_manipulatorGo);
            
            //Set positioning on center of joint (if any)
            SetManipulatorPositionOnJointCenter(l_manipulatorGo, p_gameObject);
            #endregion
            
            //Select the Manipulator for showing it in the inspector
            Selection.activeGameObject = l_manipulatorGo;

            return l_xdeManipulator;
        }

        //Removes other device tags in the GameObject manipulated (so that there is only one manipulator)
        private static void CleanPreviousDevices(GameObject p_gameObject)
        {
            // Only the first component of each type in the hierarchy is destroyed, so a second
            // instance of a type further down stays in place. DestroyImmediate is used because
            // this runs in the editor, outside play mode.
            Type[] l_listTypesToDelete = {typeof(XdeART), typeof(XdeOptitrackDevice), typeof(XdeVelocityProvider), typeof(XdeSpaceMouse), typeof(XdeSpaceMouseMatcher), typeof(XdeCustomKeyboard), typeof(XdePositionBasedManipulator), typeof(TrackedPoseDriver)};
            foreach (var l_type in l_listTypesToDelete)
            {
                Component l_component = p_gameObject.GetComponentInChildren(l_type);
                if (l_component != null) UnityEngine.Object.DestroyImmediate(l_component);
            }
        }

        //Sets the wished target rigid body to be manipulated
        private static bool SetTrackerProperties(GameObject p_gameObject, XdeManipulator p_manipulatorXde)
        {
            //For users: this method will not add a rigid body automatically, an informative message is shown
            if (p_gameObject.GetComponentInChildren<XdeRigidBody>() == null)
            {
                // The message is logged with the object as context so that clicking it in the
                // console highlights the object; the manipulator still exists but has no target.
                Debug.LogError("Manipulated object must be physicalized before adding a tracker. Please physicalize it.", p_gameObject);
                return false;
            }

            // The first rigid body found in the hierarchy becomes the target, searching the object
            // itself first and then its children.
            XdeRigidBody l_rigidBody = p_gameObject.GetComponentInChildren<XdeRigidBody>();
            p_manipulatorXde.SetTargetRigidBody(l_rigidBody);
            // Gravity is switched off both now and for play start, so the body follows the device
            // instead of falling away from it.
            l_rigidBody.weightEnabledOnStart = false;
            l_rigidBody.EnableWeight(false);
            
            return true;
        }

        //Public method to set the position of the manipulator according to existing joints (if existing) that are part of the Rigid Body manipulated
        public static void SetManipulatorPositionOnJointCenter(GameObject p_manipulator, GameObject p_joint)
        {
            Type[] l_listTypesJoints = {typeof(XdeHingeJoint), typeof(XdePrismaticJoint), typeof(XdeBallJoint), typeof(XdeHelicalJoint), typeof(XdeMappedJoint), typeof(XdeCylindricalJoint),  typeof(XdePointOnLineJoint)};
            // Each listed joint type is checked in turn; a missing type snaps the manipulator to
            // the object's pivot and rotation, and the first joint type found overrides that and
            // ends the loop. With no joint at all, the pivot placement from the last pass is what
            // remains.
            foreach (Type l_jointType in l_listTypesJoints)
            {
                // dynamic is used because the joint types share no common type exposing center,
                // configurationTransform and parentBody here; a type lacking one of these members
                // fails at runtime, not at compile time.
                dynamic l_component = p_joint.GetComponent(l_jointType);
                if (l_component == null)
                {
                    p_manipulator.transform.position = p_joint.transform.position;
                    p_manipulator.transform.rotation = p_joint.transform.rotation;
                }
                else
                {
                    #region Unclear Things
                    // The joint centre is treated as a local position: it is written as
                    // localPosition under a temporary parent, so its frame is the configuration
                    // transform, else the parent body, else the object itself.
                    Vector3 l_worldPosition = l_component.center;
                    Transform l_parent = p_manipulator.transform.parent;
                    if (l_component.configurationTransform != null)
                    {
                        p_manipulator.transform.parent = l_component.configurationTransform;
                        p_manipulator.transform.localPosition = l_worldPosition;
                    }
                    else if (l_component.parentBody != null)
                    {
                        p_manipulator.transform.parent = l_component.parentBody.transform;
                        p_manipulator.transform.localPosition = l_worldPosition;
                    }
                    else
                    {
                        p_manipulator.transform.parent = p_joint.transform;
                        p_manipulator.transform.localPosition = l_worldPosition;
                    }
                    // The original parent is restored after the temporary reparent. The transform
                    // keeps the world pose computed under the joint frame, so only the placement
                    // survives.
                    p_manipulator.transform.parent = l_parent;
                    #endregion
                    return;
                }
            }
        }

        //Create a manipulator given a certain gameobject, by default it uses a camera attached to the head (no deviceId by default for artificial devices)
        public static GameObject CreateManipulator(GameObject p_gameObject, DeviceTypes p_deviceType, int p_deviceId = -1, DeviceRoles p_deviceRole = DeviceRoles.CAMERA)
        {
            // Previous devices are removed before the new one is created, so that only one
            // manipulator drives the object.
            CleanPreviousDevices(p_gameObject);
            var l_xdeManipulator = CreateTrackerByOption(p_gameObject, p_deviceType, p_deviceId, p_deviceRole);
            if (l_xdeManipulator)
            {
                SetTrackerProperties(p_gameObject, l_xdeManipulator);
            }

            // The truthiness check above uses Unity's overloaded bool on the component, but this
            // line dereferences the manipulator whether or not that check passed.
            return l_xdeManipulator.gameObject;
        }
    }
}
