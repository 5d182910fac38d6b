/*
 * Merges the meshes of the currently selected GameObjects through MergeMesh.Merge, using one of
 * three modes: a simple merge, a merge by color, or a merge by name with a pattern. The color and
 * name toggles are kept mutually exclusive, and the pattern field is shown only while the name
 * toggle is on. OnInitData subscribes to Selection.selectionChanged so that the mesh count text
 * and the OK button follow the selection, and OnCloseWindow removes those handlers. Pressing OK
 * asks for confirmation when joints would be lost, merges, and then closes the window.
 */
using System.Linq;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using RalmeTor.Core;
using InteractEditor.UI.Components;

namespace InteractEditor.UI.Windows
{
    public class MergeMeshWindow : BaseWindow
    {
        #region FIELDS
        private TextField m_selectedGameObjectsField;
        private Toggle m_mergeByColorToggle;
        private Toggle m_mergeByNameToggle;
        private TextField m_mergePatternField;
        private ButtonsFooter m_footer;
        private bool m_mergePattern = false;
        #endregion //FIELDS
        
        #region METHODS
        /// <summary>
        /// GetWindowWithRect returns the open window of this type if there is one, and otherwise
        /// creates a utility window (third argument true) centered on screen; the position is then
        /// assigned again with the same centered rect.
        /// </summary>
        public static void Window()
        {
            EditorWindow l_window = EditorWindow.GetWindowWithRect(typeof(MergeMeshWindow), GetScreenCenteredRect(BaseWindow.m_defaultWindowWidth, BaseWindow.m_defaultWindowHeight), true, "Merge Parts Together");
            l_window.position = GetScreenCenteredRect(BaseWindow.m_defaultWindowWidth, BaseWindow.m_defaultWindowHeight);
            l_window.Show();
        }
        
        protected override void OnInitView()
        {
            // Q returns null when the UXML has no element with that name, and every later method
            // dereferences these fields without checking.
            m_selectedGameObjectsField = Root.Q<TextField>("selectedGameObjectField");
            m_mergeByColorToggle = Root.Q<Toggle>("mergeByColorToggle");
            m_mergeByNameToggle = Root.Q<Toggle>("mergeByNameToggle");
            m_mergePatternField = Root.Q<TextField>("mergePatternField");
            m_footer = Root.Q<ButtonsFooter>();
        }

        protected override void OnInitData()
        {
            // Both toggles route through UpdateTogglesState, whose flag tells it which toggle
            // changed, and then re-evaluate whether the pattern field is visible.
            m_mergeByColorToggle.RegisterValueChangedCallback(p_e =>
            {
                UpdateTogglesState(true, p_e.previousValue, p_e.newValue);
                UpdateMergePatternState();
            });

            m_mergeByNameToggle.RegisterValueChangedCallback(p_e =>
            {
                UpdateTogglesState(false, p_e.previousValue, p_e.newValue);
                UpdateMergePatternState();
            });

            // Selection.selectionChanged is a static editor event, so these handlers stay
            // subscribed until OnCloseWindow removes them.
            Selection.selectionChanged += UpdateSelectedGameObjectFieldGUI;
            Selection.selectionChanged += UpdateOkButtonState;

            m_footer.AddOnClickActionTo(m_footer.GetButtonAtIndex(0), FooterOkButtonHandler);
            m_footer.AddOnClickActionTo(m_footer.GetButtonAtIndex(1), CloseWindow);
            // Enter on footer index 0 acts like OK, and on index 1 it closes the window; other
            // indices are ignored.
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
            // The pattern field starts hidden, and UpdateMergePatternState shows it once the name
            // toggle changes; the two Update calls reflect the selection at the moment the window
            // opens.
            EnableMergePattern(false);
            UpdateSelectedGameObjectFieldGUI();
            UpdateOkButtonState();
        }

        protected override void OnCloseWindow()
        {
            Selection.selectionChanged -= UpdateSelectedGameObjectFieldGUI;
            Selection.selectionChanged -= UpdateOkButtonState;
        }

        /// <summary>
        /// Returns true when no selected GameObject carries an XdeRigidBody; otherwise it returns
        /// the user's answer to a Yes/Cancel dialog, where Yes gives true.
        /// </summary>
        private bool CheckJoints()
        {
            XdeRigidBody[] l_xdeRigidBodies = Selection.gameObjects.Select(p_selection => p_selection.GetComponent<XdeRigidBody>()).Where(p_rigidBody => p_rigidBody != null).ToArray();

            //show prompt for detached joints
            if (l_xdeRigidBodies.Length != 0)
            {
                string l_prompt;
                if (l_xdeRigidBodies.Length == 1)
                {
                    l_prompt = "Selection contains one or more physicalized meshes. This will break existing joints.\n\n" +
                               l_xdeRigidBodies[0].name +  "'s joint will be destroyed." +
                               "\n\nContinue?";
                }
                else
                {
                    // With three rigid bodies, for example, the prompt names the first one and
                    // says "and 2 other GameObject's joint will be destroyed".
                    l_prompt = "Selection contains one or more physicalized meshes. This will break existing joints." +
                               string.Format("\n\n{0}'s and {1} other GameObject's joint will be destroyed.", l_xdeRigidBodies[0].name, l_xdeRigidBodies.Length - 1) +
                               "\n\nContinue?";
                }

                return EditorUtility.DisplayDialog("Physicalized Mesh", l_prompt, "Yes", "Cancel");
            }

            return true;
        }

        /// <summary>
        /// The window closes in every case, so choosing Cancel in the joint dialog also dismisses
        /// it without merging.
        /// </summary>
        private void FooterOkButtonHandler()
        {
            if (CheckJoints())
            {
                Merge(Selection.gameObjects);
            }
            CloseWindow();
        }

        private void UpdateSelectedGameObjectFieldGUI()
        {
            int l_meshCount = GetMeshCount(Selection.gameObjects);
            // A count of zero or less shows the hint text; a count of 4 shows "4 meshes to be
            // merged".
            m_selectedGameObjectsField.value = l_meshCount <= 0 ? "Select object(s) to be merged" : string.Format("{0} meshes to be merged", l_meshCount);
        }

        private void UpdateOkButtonState()
        {
            m_footer.GetButtonAtIndex(0).SetEnabled(GetMeshCount(Selection.gameObjects) > 0);
        }

        private void UpdateMergePatternState()
        {
            EnableMergePattern(m_mergeByNameToggle.value);
        }

        private void EnableMergePattern(bool p_enable)
        {
            m_mergePatternField.visible = p_enable;
        }

        /// <summary>
        /// Turning either toggle on forces the other one off, and turning one off leaves both off,
        /// which means a simple merge. SetValueWithoutNotify keeps these writes from raising the
        /// change callbacks again.
        /// </summary>
        private void UpdateTogglesState(bool p_isColor, bool p_prevValue, bool p_newValue)
        {
            if (p_isColor && (p_prevValue != p_newValue))
            {
                m_mergeByColorToggle.SetValueWithoutNotify(p_newValue);
                m_mergeByNameToggle.SetValueWithoutNotify(false);
            }

            if (!p_isColor && (p_prevValue != p_newValue))
            {
                m_mergeByNameToggle.SetValueWithoutNotify(p_newValue);
                m_mergeByColorToggle.SetValueWithoutNotify(false);
            }
        }

        private int GetMeshCount(GameObject[] p_selection)
        {
            return MergeMesh.CountMeshes(p_selection);
        }
        
        private void Merge(GameObject[] p_selection)
        {
            // The name toggle is checked last, so it wins if both were ever set; the pattern stays
            // null for every mode except the name merge.
            var l_mergeType = MergeMesh.MergeType.SIMPLE_MERGE;
            string l_mergePattern = null;
            if (m_mergeByColorToggle.value)
            {
                l_mergeType = MergeMesh.MergeType.BY_COLOR;
            }
            if (m_mergeByNameToggle.value)
            {
                l_mergeType = MergeMesh.MergeType.BY_NAME;
                l_mergePattern = m_mergePatternField.value;
            }
            MergeMesh.Merge(p_selection, l_mergeType, l_mergePattern);
        }
        #endregion //METHODS
    }
}
