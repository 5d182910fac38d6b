/*
 * Shows an editor dialog for attaching a tracking device to an XdeRigidBody's GameObject. The
 * chosen device type drives the layout: its icon, whether the device id field is shown, and
 * whether the role field is shown. A separate check enables the Add button only when a body is
 * chosen and any required id is nonzero. On Add, the GameObject gets an undoable XdeIdentity, then
 * AddManipulator.CreateManipulator receives the object, type, id and role. OnInitView attaches the
 * layout callback to the type field and OnInitData adds the button check, so both run on every
 * type change.
 */
using System.Collections.Generic;
using InteractEditor.UI.Components;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using RalmeTor.Core;
using XdeNetwork;

namespace InteractEditor.UI.Windows
{
    // ReSharper disable once InconsistentNaming
    public class AddManipulatorWindow : BaseWindow
    {
        /// <summary>
        /// Marks which device types need a nonzero id. Every DeviceTypes value used must have an
        /// entry, or indexing throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<AddManipulator.DeviceTypes, bool> m_needsDeviceId =
            new Dictionary<AddManipulator.DeviceTypes, bool>
            {
                { AddManipulator.DeviceTypes.XYZ_TRANSFORM, false },
                { AddManipulator.DeviceTypes.ART_BODY, true },
                { AddManipulator.DeviceTypes.KEYBOARD, false },
                { AddManipulator.DeviceTypes.SPACE_MOUSE, false },
                { AddManipulator.DeviceTypes.VIVE_TRACKER, false },
                { AddManipulator.DeviceTypes.OPTITRACK_BODY, true }
            };

        private EnumField m_deviceType;

        private ObjectField m_trackedGo;

        private Image m_manipulatorImg;

        private IntegerField m_deviceId;

        private EnumField m_deviceRole;

        private ButtonsFooter m_buttonFooter;

        /// <summary>
        /// Maps a device type to its icon under a fixed Assets folder. The lookup table is rebuilt
        /// on each call, and a type without an entry throws.
        /// </summary>
        private static string GetDeviceImagePath(AddManipulator.DeviceTypes p_deviceType)
        {
            Dictionary<AddManipulator.DeviceTypes, string> deviceImgNames = new Dictionary<AddManipulator.DeviceTypes, string>
            {
                { AddManipulator.DeviceTypes.XYZ_TRANSFORM, "Transform_Image.png" },
                { AddManipulator.DeviceTypes.ART_BODY, "ARTTracker_Image.png" },
                { AddManipulator.DeviceTypes.KEYBOARD, "Keyboard_Image.png" },
                { AddManipulator.DeviceTypes.SPACE_MOUSE, "SpaceMouse_Image.png" },
                { AddManipulator.DeviceTypes.VIVE_TRACKER, "ViveTracker_Image.png" },
                { AddManipulator.DeviceTypes.OPTITRACK_BODY, "OptiTrack_Image.png" }
            };

            return $"Assets/INTERACT/00_CORE/MenuIcons/{deviceImgNames[p_deviceType]}";
        }

        public static void Window()
        {
            EditorWindow window = GetWindowWithRect<AddManipulatorWindow>(rect: GetScreenCenteredRect(420, 340), utility: true, title: "Add Tracking Device");
            window.position = GetScreenCenteredRect(420, 340);
            window.Show();
        }

        protected override void OnInitView()
        {
            m_deviceType = Root.Q<EnumField>(name: "deviceType");
            // Keeps icon, field visibility and tooltip in step with the chosen type; the Add
            // button check is registered separately in OnInitData.
            m_deviceType.RegisterValueChangedCallback(p_change => { UpdateLayout((AddManipulator.DeviceTypes) p_change.newValue); });

            m_trackedGo          = Root.Q<ObjectField>(name: "trackedGo");
            m_manipulatorImg     = Root.Q<Image>(name: "manipulatorImg");
            m_buttonFooter       = Root.Q<ButtonsFooter>();
            m_deviceId           = Root.Q<IntegerField>(name: "deviceId");
            m_deviceRole         = Root.Q<EnumField>(name: "deviceRole");
        }

        private void UpdateLayout(AddManipulator.DeviceTypes p_deviceType)
        {
            m_manipulatorImg.style.backgroundImage = new StyleBackground(AssetDatabase.LoadAssetAtPath<Texture2D>(GetDeviceImagePath(p_deviceType)));
            // Only ART_BODY and OPTITRACK_BODY show the id field, following m_needsDeviceId.
            m_deviceId.style.display = m_needsDeviceId[p_deviceType] ? DisplayStyle.Flex : DisplayStyle.None;
            // The role field appears only for VIVE_TRACKER, though its value is still passed to
            // CreateManipulator for every type.
            m_deviceRole.style.display = p_deviceType == AddManipulator.DeviceTypes.VIVE_TRACKER ? DisplayStyle.Flex : DisplayStyle.None;
            UpdateIdentifierTooltip(p_deviceType);
        }

        private void UpdateIdentifierTooltip(AddManipulator.DeviceTypes p_deviceType) { m_deviceId.tooltip = p_deviceType == AddManipulator.DeviceTypes.VIVE_TRACKER ? "SteamVR device index" : "Tracker ID in DTrack or Motive software"; }

        private void UpdateAddButton()
        {
            // An id is valid if the type does not need one or it is nonzero: ART_BODY with id 0
            // disables Add, while KEYBOARD with id 0 stays valid.
            bool validDeviceId = !m_needsDeviceId[(AddManipulator.DeviceTypes) m_deviceType.value] || m_deviceId.value != 0;
            bool validGo       = m_trackedGo.value != null;
            m_buttonFooter.GetButtonAtIndex(index: 0).SetEnabled(validDeviceId && validGo);
        }

        protected override void OnInitData()
        {
            // Init sets both the enum type and the starting value, and XYZ_TRANSFORM needs no id.
            m_deviceType.Init(AddManipulator.DeviceTypes.XYZ_TRANSFORM);
            m_deviceType.RegisterValueChangedCallback(p_event =>
            {
                UpdateAddButton();
            });

            m_trackedGo.objectType = typeof(XdeRigidBody);
            // Prefills from the selection's XdeRigidBody, or null if nothing is selected or it has
            // none.
            m_trackedGo.value = Selection.activeGameObject ? Selection.activeGameObject.GetComponent<XdeRigidBody>() : null;
            m_trackedGo.RegisterValueChangedCallback(p_event =>
            {
                UpdateAddButton();
            });

            m_deviceId.RegisterValueChangedCallback(p_event =>
            {
                UpdateAddButton();
            });

            // CAMERA is the default role and stays unless the user changes it while the
            // VIVE_TRACKER role field is visible.
            m_deviceRole.Init(AddManipulator.DeviceRoles.CAMERA);
            m_deviceRole.RegisterValueChangedCallback(p_event =>
            {
                UpdateAddButton();
            });

            m_manipulatorImg.style.backgroundImage = new StyleBackground(AssetDatabase.LoadAssetAtPath<Texture2D>(GetDeviceImagePath((AddManipulator.DeviceTypes) m_deviceType.value)));

            m_buttonFooter.AddOnClickActionTo(button: m_buttonFooter.GetButtonAtIndex(index: 0), onClick: AddTracker);
            m_buttonFooter.AddOnClickActionTo(button: m_buttonFooter.GetButtonAtIndex(index: 1), onClick: CloseWindow);
            m_buttonFooter.onPressEnter += p_index =>
            {
                switch (p_index)
                {
                    case 0:
                        AddTracker();
                        break;

                    case 1:
                        CloseWindow();
                        break;
                }
            };

            // Applies visibility and tooltip for the initial type, because the change callbacks do
            // not fire for the value set by Init.
            UpdateLayout((AddManipulator.DeviceTypes) m_deviceType.value);
            UpdateAddButton();
        }

        private void AddTracker()
        {
            // Undo.AddComponent records the new XdeIdentity so it can be undone, and it is added
            // before CreateManipulator runs on the same GameObject.
            Undo.AddComponent<XdeIdentity>(gameObject: ((XdeRigidBody) m_trackedGo.value).gameObject);
            // The id field's value is passed even for types that hide it.
            AddManipulator.CreateManipulator(((XdeRigidBody) m_trackedGo.value).gameObject, (AddManipulator.DeviceTypes) m_deviceType.value, m_deviceId.value, (AddManipulator.DeviceRoles) m_deviceRole.value);
            CloseWindow();
        }
    }
}
