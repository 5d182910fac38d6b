/*
 * Physicalizes each selected GameObject through PhysicsEditorUtility.Physicalize, using a chosen
 * joint type, LOD index, collision group and contact material. The joint dropdown is built from
 * the JointTypes enum and shows a matching icon; number keys 1 to 0 pick its first ten entries.
 * The collision and contact dropdowns are built only when an InteractPhysicsManager instance
 * exists, from rule-set components on that manager. Selection changes call RefreshGUI, which
 * updates the object count, enables OK only when something is selected and a manager exists, and
 * shows a warning while resizing the window. m_settingStatic is set by the joint callback and read
 * by RefreshGUI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InteractEditor.Simulation;
using InteractEditor.UI.Components;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using RalmeTor.Core.Collision;
using Interact.Simulation;
using Interact;

namespace InteractEditor.UI.Windows
{
    /// <summary>
    /// The window height is 450 without a warning and 480 with one; see SetWarningText.
    /// </summary>
    public class PhysicalizeObjectWindow : BaseWindow
    {
        #region FIELDS
        private VisualElement m_lodFieldContainer;
        private VisualElement m_jointTypeFieldContainer;
        private TextField m_selectedObjectsCount;
        private ButtonsFooter m_footer;
        private Image m_jointImage;
        private VisualElement m_collisionGroup;
        private PopupField<XdeCollisionGroup> m_collisionRulePopup;
        private VisualElement m_contactMaterial;
        private PopupField<XdeContactMaterial> m_contactMaterialPopup;
        private TextElement m_warningText;
        /// <summary>
        /// True while the chosen joint is not FIXED and at least one selected object is static; it
        /// drives the static-flag warning.
        /// </summary>
        private bool m_settingStatic = false;
        private InteractPhysicsManager m_physicsManager;
        private const float WINDOW_HEIGHT = 450.0f;
        #endregion //FIELDS

        #region PROPERTIES
        #endregion //PROPERTIES

        #region METHODS

        public static void Window()
        {
            EditorWindow l_window = EditorWindow.GetWindowWithRect(typeof(PhysicalizeObjectWindow), BaseWindow.GetScreenCenteredRect(BaseWindow.m_defaultWindowWidth, WINDOW_HEIGHT), true, "Physicalize GameObject");
            l_window.position = GetScreenCenteredRect(BaseWindow.m_defaultWindowWidth, BaseWindow.m_defaultWindowHeight);
            l_window.Show();
        }

        /// <summary>
        /// OnDestroy and OnCloseWindow both remove RefreshGUI, and removing a delegate that is not
        /// subscribed does nothing, so running both has no effect beyond the first removal.
        /// </summary>
        private void OnDestroy()
        {
            Selection.selectionChanged -= RefreshGUI;
        }

        protected override void OnInitView()
        {
            m_selectedObjectsCount = Root.Q<TextField>("Selected Object(s)");
            m_lodFieldContainer = Root.Q<VisualElement>("LODFieldContainer");
            m_jointTypeFieldContainer = Root.Q<VisualElement>("jointTypeFieldContainer");
            m_jointImage = Root.Q<Image>("jointTypeImg");
            m_footer = Root.Q<ButtonsFooter>();
            m_collisionGroup = Root.Q<VisualElement>("collisionGroup");
            m_contactMaterial = Root.Q<VisualElement>("contactMaterial");
            m_warningText = Root.Q<TextElement>("warningText");
            
            // The root is made pickable and gets the number-key handler in the bubble phase, so
            // descendants see the key first.
            Root.pickingMode = PickingMode.Position;
            Root.RegisterCallback<KeyDownEvent>(OnNumKeyDown, TrickleDown.NoTrickleDown);

            // When no manager instance is found, m_physicsManager stays unset; the dropdown
            // builders and the OK button check for that.
            InteractPhysicsManager.TryGetInstance(out m_physicsManager);
        }

        protected override void OnInitData()
        {
            // UpdateLodField later reads this text to decide whether the LOD dropdown is enabled.
            m_selectedObjectsCount.value = Selection.transforms.Length.ToString();
            
            m_footer.AddOnClickActionTo(m_footer.GetButtonAtIndex(0), FooterOkButtonHandler);
            m_footer.AddOnClickActionTo(m_footer.GetButtonAtIndex(1), CloseWindow);
            m_footer.onPressEnter += (p_index) =>
            {
                switch (p_index)
                {
                    case 0:
                        FooterOkButtonHandler();
                        break;
                    case 1:
                        CloseWindow();
                        break;
                }
            };
        }

        protected override void OnInitController()
        {
            RefreshDropdownsGUI();
            // The joint dropdown starts on FIXED, matching the fixed icon loaded next.
            CreateDropdownEnumFieldIn(m_jointTypeFieldContainer, JointTypes.FIXED, null, null, "Joint Type");
            m_jointImage.image = AssetDatabase.LoadAssetAtPath<Texture>("Assets/INTERACT/00_CORE/MenuIcons/JointIcons/Joint_Fixed.png");
            m_jointTypeFieldContainer.Q<DropdownField>().RegisterValueChangedCallback(p_change =>
            {
                // The enum value is found by matching the dropdown text against the inspector
                // names and taking the enum value at the same position. This depends on
                // GetInspectorNames listing the names in the same order as Enum.GetValues.
                var l_names = GetInspectorNames(typeof(JointTypes));
                var l_newJoint = (JointTypes)Enum.GetValues(typeof(JointTypes)).GetValue(l_names.IndexOf(l_names.Find(p_name => p_name.Contains(m_jointTypeFieldContainer.Q<DropdownField>().value))));
                // Every JointTypes value the dropdown can produce needs an entry here, otherwise
                // the indexer on the next line throws KeyNotFoundException.
                var l_icons = new Dictionary<JointTypes, string>
                {
                    { JointTypes.FREE, "Joint_Free.png" },
                    { JointTypes.FIXED, "Joint_Fixed.png" },
                    { JointTypes.HINGE, "Joint_Hinge.png" },   
                    { JointTypes.PRISMATIC, "Joint_Prismatic.png" },    
                    { JointTypes.BALL, "Joint_Ball.png" },    
                    { JointTypes.WELDABLE, "Joint_Weldable.png" },    
                    { JointTypes.HELICAL, "Joint_Helical.png" },    
                    { JointTypes.MAPPED, "Joint_Mapped.png" },    
                    { JointTypes.CYLINDRICAL, "Joint_Cylindrical.png" },    
                    { JointTypes.PLANAR, "Joint_Planar.png" },
                    { JointTypes.POINTONLINE, "Joint_Spherical_Linear.png"}
                };

                var l_assetPath = "Assets/INTERACT/00_CORE/MenuIcons/JointIcons/" + l_icons[l_newJoint];
                m_jointImage.image = AssetDatabase.LoadAssetAtPath<Texture>(l_assetPath);
                // With one static object selected and HINGE chosen this becomes true; choosing
                // FIXED sets it back to false.
                m_settingStatic = Selection.gameObjects.Any( p_go => p_go.isStatic && l_newJoint != JointTypes.FIXED);
                
                //little hack to "reset" the dropdownfield and remove the shortcut letter
                m_jointTypeFieldContainer.Q<DropdownField>().value = RemoveShortcut(m_jointTypeFieldContainer.Q<DropdownField>().value);
                
                // The warning is refreshed immediately, so it reflects the joint just chosen
                // without waiting for a selection change.
                RefreshGUI();
            });
            
            RefreshGUI();
            Selection.selectionChanged += RefreshGUI;
        }

        /// <summary>
        /// Alpha1 to Alpha9 select indices 0 to 8 and Alpha0 selects index 9. Setting index raises
        /// the dropdown's change callback, which updates the icon and warnings, and the event is
        /// stopped so nothing else handles the key. Any other key passes through untouched.
        /// </summary>
        private void OnNumKeyDown(KeyDownEvent p_event)
        {
            var l_dropDown = m_jointTypeFieldContainer.Q<DropdownField>();
            switch (p_event.keyCode)
            {
                case KeyCode.Alpha1: 
                    l_dropDown.index = 0; 
                    p_event.StopImmediatePropagation();
                    break;
                case KeyCode.Alpha2: 
                    l_dropDown.index = 1;  
                    p_event.StopImmediatePropagation();
                    break;
                case KeyCode.Alpha3: 
                    l_dropDown.index = 2;
                    p_event.StopImmediatePropagation();
                    break;     
                case KeyCode.Alpha4: 
                    l_dropDown.index = 3;
                    p_event.StopImmediatePropagation();
                    break;     
                case KeyCode.Alpha5: 
                    l_dropDown.index = 4;
                    p_event.StopImmediatePropagation();
                    break;     
                case KeyCode.Alpha6: 
                    l_dropDown.index = 5;
                    p_event.StopImmediatePropagation();
                    break;     
                case KeyCode.Alpha7: 
                    l_dropDown.index = 6;
                    p_event.StopImmediatePropagation();
                    break;     
                case KeyCode.Alpha8: 
                    l_dropDown.index = 7;
                    p_event.StopImmediatePropagation();
                    break;     
                case KeyCode.Alpha9: 
                    l_dropDown.index = 8;
                    p_event.StopImmediatePropagation();
                    break;     
                case KeyCode.Alpha0: 
                    l_dropDown.index = 9;
                    p_event.StopImmediatePropagation();
                    break;     
            }
        }

        protected override void OnCloseWindow()
        {
            Selection.selectionChanged -= RefreshGUI;
        }

        /// <summary>
        /// This is private and called only from OnInitController, so the LOD choices reflect the
        /// active object when the window opened, not later selection changes.
        /// </summary>
        private void RefreshDropdownsGUI()
        {
            UpdateLodField();
            if (m_physicsManager) {
                UpdateCollisionRuleField();
                UpdateContactRuleField();
            }
        }

        private void UpdateLodField()
        {
            List<string> l_lodOptions = GetLODOptions();

            //Do a clear for each update
            m_lodFieldContainer.Clear();
            // The dropdown is disabled when nothing is selected or the active object has no
            // LODGroup. An empty entry is then added so the dropdown still has one choice, and
            // index 0 is what OK passes along.
            m_lodFieldContainer.SetEnabled(!m_selectedObjectsCount.value.Equals("0", StringComparison.Ordinal) && l_lodOptions.Count > 0);
            
            if (l_lodOptions.Count == 0)
            {
                l_lodOptions.Add("");
            }

            CreateDropdownFieldIn(m_lodFieldContainer, l_lodOptions, 0, null, null, "LOD Level");
        }

        /// <summary>
        /// GetComponentInChildren also checks the active object itself; a group with lodCount 3
        /// yields "LOD 0", "LOD 1" and "LOD 2".
        /// </summary>
        private List<string> GetLODOptions()
        {
            var l_lodOptions = new List<string>();

            if (Selection.activeGameObject != null)
            {
                var l_LODGroup = Selection.activeGameObject.GetComponentInChildren<LODGroup>();
                if (l_LODGroup)
                {
                    int l_lodCount = l_LODGroup.lodCount;

                    for (int l_i = 0; l_i < l_lodCount; ++l_i)
                    {
                        l_lodOptions.Add($"LOD {l_i}");
                    }
                }
            }

            return l_lodOptions;
        }

        private void UpdateCollisionRuleField()
        {
            // Any earlier popup is removed first, so rebuilding does not stack a second one in the
            // container.
            if (m_collisionRulePopup != null)
            {
                m_collisionGroup.Remove(m_collisionRulePopup);
            }
            
            XdeCollisionRuleSet l_collisionRuleSet = m_physicsManager.GetComponent<XdeCollisionRuleSet>();
                
            CreateDropdownFieldIn(m_collisionGroup,  l_collisionRuleSet.UniqueGroups, 0, null, null, "Collision Group");
            m_collisionRulePopup = m_collisionGroup.Q<PopupField<XdeCollisionGroup>>();
            // The popup is disabled and hidden, so the user cannot change it; Physicalize receives
            // whatever value the popup holds after it is created.
            m_collisionRulePopup.SetEnabled(false);
            m_collisionRulePopup.visible = false;
        }

        private void UpdateContactRuleField()
        {
            if (m_contactMaterialPopup != null)
            {
                m_contactMaterial.Remove(m_contactMaterialPopup);
            }
            
            XdeContactRuleSet l_contactRuleSet = m_physicsManager.GetComponent<XdeContactRuleSet>();
                
            CreateDropdownFieldIn(m_contactMaterial,  l_contactRuleSet.UniqueMaterials, 0, null, null, "Contact Group");
            m_contactMaterialPopup = m_contactMaterial.Q<PopupField<XdeContactMaterial>>();
            m_contactMaterialPopup.SetEnabled(false);
            m_contactMaterialPopup.visible = false;
        }

        private void RefreshGUI()
        {
            m_selectedObjectsCount.value = Selection.transforms.Length.ToString();
            // When no manager exists, OK stays disabled; that keeps FooterOkButtonHandler from
            // using the collision and contact popups, which are never created in that case.
            m_footer.GetButtonAtIndex(0).SetEnabled(!m_selectedObjectsCount.value.Equals("0") && m_physicsManager != null);

            if (m_settingStatic)
            {
                // The static warning takes priority over the already-physicalized warning, and
                // only one message is shown at a time.
                SetWarningText("Setting a non-fixed joint on a static gameobject\nWhen physicalized, the object static flag will be removed");
            }
            else if (Selection.gameObjects.Any(p_go => p_go.TryGetComponent(out RalmeTor.Core.XdeJoint l_joint)))
            {
                SetWarningText("The selected gameobjects have already been physicalized\nThe joint you select will replace the current one");
            }
            else
            {
                SetWarningText("");
            }
        }

        private void SetWarningText(string p_text)
        {
            // Setting minSize and maxSize to the same value locks the window at that height: 480
            // with a message, or WINDOW_HEIGHT (450) without one.
            if (p_text.Length > 0)
            {
                minSize = new Vector2(m_defaultWindowWidth, 480);
                maxSize = new Vector2(m_defaultWindowWidth, 480);
            }
            else
            {
                minSize = new Vector2(m_defaultWindowWidth, WINDOW_HEIGHT);
                maxSize = new Vector2(m_defaultWindowWidth, WINDOW_HEIGHT);
            }
            
            m_warningText.text = p_text;
        }

        private void FooterOkButtonHandler()
        {
            // The LOD index comes from the PopupField, so with the empty placeholder entry it is
            // 0.
            PopupField<string> l_lodField = m_lodFieldContainer.Q<PopupField<string>>();
            DropdownField l_jointTypePopup = m_jointTypeFieldContainer.Q<DropdownField>();
            
            foreach ( GameObject l_go in Selection.gameObjects)
            {
                // The joint type is resolved the same way as in the dropdown callback, by matching
                // the selected text against the inspector names.
                var l_names = GetInspectorNames(typeof(JointTypes));
                var l_newJoint = (JointTypes)Enum.GetValues(typeof(JointTypes)).GetValue(l_names.IndexOf(l_names.Find(p_name => p_name.Contains(m_jointTypeFieldContainer.Q<DropdownField>().value))));
                    
                PhysicsEditorUtility.Physicalize(l_go, l_newJoint, m_collisionRulePopup.value, m_contactMaterialPopup.value, l_lodField.index);
                    
                //Setting the default joint type to something other than fixed
                //will ruin the physics editor so remove the static flag, to fix it
                if (l_go.isStatic && l_jointTypePopup.index != 1)
                {
                    l_go.isStatic = false;
                    Debug.LogWarning("The static flag of " + l_go.name + " has been removed during physicalization", l_go);
                }
            }
            Close();
        }
        #endregion //METHODS
    }
}
