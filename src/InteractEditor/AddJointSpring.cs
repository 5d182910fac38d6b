/*
 * Editor helper that does for springs what the joint effort helper does for effort. The setter
 * screens a selected XdeRigidBody. AddUnitJointPdController must be called with a non-null
 * selection; it adds or reuses an XdeUnitJointPDController, links its target joint to the joint's
 * parent body and stores the proportional gain. Its undo steps are grouped under one name.
 */
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEditorInternal;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using RalmeTor.Assembly;

namespace InteractEditor
{
    public static class AddJointSpring
    {
        private static RalmeTor.Core.XdeRigidBody s_selectedGo = null;
        public static RalmeTor.Core.XdeRigidBody SelectedGo 
        {
            get { return s_selectedGo; }
            set
            {
                // The bool conversion treats destroyed objects as null, so they clear the
                // selection instead of reaching the joint check.
                if (!value || VerifySelectedObject(value))
                {
                    s_selectedGo = value;
                }
                else
                {
                    EditorUtility.DisplayDialog("Incompatible joint", "Joint spring can only be applied to hinge or prismatic joints.", "OK");
                }
            }
        }

        public static void AddUnitJointPdController(float p_proportionalGain)
        {
            Undo.SetCurrentGroupName("Add Joint Spring");
            if (SelectedGo.gameObject.GetComponent<RalmeTor.Core.XdeUnitJointPDController>() == null)
                Undo.AddComponent(SelectedGo.gameObject, typeof(RalmeTor.Core.XdeUnitJointPDController));
            // Unlike the setter, this check accepts any XdeJoint, whatever its type.
            if(SelectedGo.GetComponent<RalmeTor.Core.XdeJoint>() == null)
            {
                Debug.LogWarning("No Unit Joint attached to this object, verify a compatible joint is attached to this object.", SelectedGo);
                return;
            }
            SelectedGo.GetComponent<RalmeTor.Core.XdeUnitJointPDController>().targetJoint.parentBody = SelectedGo.GetComponent<RalmeTor.Core.XdeJoint>().parentBody;
            SelectedGo.GetComponent<RalmeTor.Core.XdeUnitJointPDController>().proportionalGain = p_proportionalGain;
        }

        private static bool VerifySelectedObject(RalmeTor.Core.XdeRigidBody p_rigidBody)
        {
            // GetType equality accepts only these two exact types, not their subclasses. With no
            // XdeJoint the null-conditional yields null, which matches neither type.
            return p_rigidBody &&
                (p_rigidBody.GetComponent<RalmeTor.Core.XdeJoint>()?.GetType() == typeof(RalmeTor.Core.XdePrismaticJoint) || 
                p_rigidBody.GetComponent<RalmeTor.Core.XdeJoint>()?.GetType() == typeof(RalmeTor.Core.XdeHingeJoint));
        }
    }
}
