/*
 * Shows a small editor dialog where the user picks an XdeRigidBody and types an effort value, then
 * calls AddJointEffort.AddXdeJointEffort with that value and closes. The chosen body is stored in
 * the static AddJointEffort.SelectedGo rather than in the window, so it is shared with
 * AddJointEffort. It is prefilled from the active selection when that object has an XdeUnitJoint,
 * and cleared when the window is destroyed. OnInitData uses the fields that OnInitView looks up,
 * so it must run after it.
 */
using InteractEditor.UI.Components;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using RalmeTor.Core;

namespace InteractEditor.UI.Windows
{
    // ReSharper disable once InconsistentNaming
    public class AddJointEffortWindow : BaseWindow
    {
        private ObjectField m_objectField;

        private FloatField m_effortField;

        private ButtonsFooter m_buttonFooter;

        public static void Window()
        {
            EditorWindow window = GetWindowWithRect<AddJointEffortWindow>(rect: GetScreenCenteredRect(m_defaultWindowWidth, m_defaultWindowHeight), utility: true, title: "Add Joint Effort");
            window.position = GetScreenCenteredRect(m_defaultWindowWidth, m_defaultWindowHeight);
            window.Show();
        }

        protected override void OnInitView()
        {
            // Unnamed queries return the first matching element, so the layout must not put
            // another ObjectField or FloatField before these.
            m_objectField = Root.Q<ObjectField>();
            m_effortField = Root.Q<FloatField>();
            m_buttonFooter = Root.Q<ButtonsFooter>();
        }

        protected override void OnInitData()
        {
            m_objectField.objectType = typeof(XdeRigidBody);
            // Prefills only when nothing is chosen yet; GetComponent may still yield null if the
            // joint object has no XdeRigidBody.
            if (!AddJointEffort.SelectedGo && Selection.activeGameObject && Selection.activeGameObject.GetComponent<XdeUnitJoint>())
            {
                AddJointEffort.SelectedGo = Selection.activeGameObject.GetComponent<XdeRigidBody>();
            }
            m_objectField.value = AddJointEffort.SelectedGo;
            m_objectField.RegisterValueChangedCallback(p_event =>
            {
                AddJointEffort.SelectedGo = (XdeRigidBody) p_event.newValue;

                // Unity's bool check is false for both null and destroyed objects; the field is
                // then reset to plain null without raising this callback again.
                if (!AddJointEffort.SelectedGo)
                {
                    m_objectField.SetValueWithoutNotify(null);
                }
                // Button 0 is Add; it is enabled only while the field holds a body.
                m_buttonFooter.GetButtonAtIndex(index: 0).SetEnabled(m_objectField.value != null);
            });
            m_buttonFooter.GetButtonAtIndex(index: 0).SetEnabled(AddJointEffort.SelectedGo != null);
            m_buttonFooter.AddOnClickActionTo(button: m_buttonFooter.GetButtonAtIndex(index: 0), onClick: AddAction);
            m_buttonFooter.AddOnClickActionTo(button: m_buttonFooter.GetButtonAtIndex(index: 1), onClick: CloseWindow);
            // Enter on footer button 0 adds and on button 1 closes; any other index does nothing.
            m_buttonFooter.onPressEnter += p_index =>
            {
                switch (p_index)
                {
                    case 0:
                        AddAction();
                        break;

                    case 1:
                        CloseWindow();
                        break;
                }
            };
        }

        /// <summary>
        /// Clearing the shared static makes the next opening derive its prefill from the selection
        /// again.
        /// </summary>
        private void OnDestroy() { AddJointEffort.SelectedGo = null; }

        private void AddAction()
        {
            AddJointEffort.AddXdeJointEffort(m_effortField.value);
            CloseWindow();
        }
    }
}
