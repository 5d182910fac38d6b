/*
 * Shows an editor dialog where the user picks an XdeRigidBody and a stiffness, then passes the
 * stiffness to AddJointSpring.AddUnitJointPdController and closes. The chosen body lives in the
 * static AddJointSpring.SelectedGo, which that class reads. The window seeds it from the selection
 * only for hinge or prismatic joints, and resets it to null on destroy. Field and button wiring
 * mirror the joint effort dialog, with the fields looked up by name.
 */
using System;
using InteractEditor.UI.Components;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using RalmeTor.Core;

namespace InteractEditor.UI.Windows
{
    // ReSharper disable once InconsistentNaming
    public class AddJointSpringWindow : BaseWindow
    {
        private ObjectField m_objectField;

        private FloatField m_stiffnessField;

        private ButtonsFooter m_buttonFooter;

        public static void Window()
        {
            EditorWindow window = GetWindowWithRect<AddJointSpringWindow>(rect: GetScreenCenteredRect(m_defaultWindowWidth, m_defaultWindowHeight), utility: true, title: "Add Joint Spring");
            window.position = GetScreenCenteredRect(m_defaultWindowWidth, m_defaultWindowHeight);
            window.Show();
        }

        protected override void OnInitView()
        {
            m_objectField = Root.Q<ObjectField>("jointField");
            m_stiffnessField = Root.Q<FloatField>("stiffnessField");
            m_buttonFooter = Root.Q<ButtonsFooter>();
        }

        protected override void OnInitData()
        {
            m_objectField.objectType = typeof(XdeRigidBody);
            if (!AddJointSpring.SelectedGo && Selection.activeGameObject)
            {
                // GetComponent returns the first XdeJoint found, and the exact-type comparison
                // below means subclasses of the two joint types do not qualify.
                Type jointType = Selection.activeGameObject.GetComponent<XdeJoint>()?.GetType();
                if (jointType == typeof(XdeHingeJoint) || jointType == typeof(XdePrismaticJoint))
                {
                    // May store null when the joint object has no XdeRigidBody, which leaves the
                    // Add button disabled.
                    AddJointSpring.SelectedGo = Selection.activeGameObject.GetComponent<XdeRigidBody>();
                }
            }
            m_objectField.value = AddJointSpring.SelectedGo;
            m_objectField.RegisterValueChangedCallback(p_event =>
            {
                AddJointSpring.SelectedGo = (XdeRigidBody) p_event.newValue;

                // A destroyed or null body is normalized to plain null silently, so the callback
                // does not recurse.
                if (!AddJointSpring.SelectedGo)
                {
                    m_objectField.SetValueWithoutNotify(null);
                }
                m_buttonFooter.GetButtonAtIndex(index: 0).SetEnabled(m_objectField.value != null);
            });
            // Sets the initial Add state from the prefill, since the change callback only fires on
            // later edits.
            m_buttonFooter.GetButtonAtIndex(index: 0).SetEnabled(AddJointSpring.SelectedGo != null);
            m_buttonFooter.AddOnClickActionTo(button: m_buttonFooter.GetButtonAtIndex(index: 0), onClick: AddAction);
            m_buttonFooter.AddOnClickActionTo(button: m_buttonFooter.GetButtonAtIndex(index: 1), onClick: CloseWindow);
            // Enter maps footer index 0 to Add and 1 to Close; other indices are ignored.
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

        private void AddAction()
        {
            // Stiffness is read at click time, before the window closes.
            AddJointSpring.AddUnitJointPdController(m_stiffnessField.value);
            CloseWindow();
        }

        private void OnDestroy() { AddJointSpring.SelectedGo = null; }
    }
}
