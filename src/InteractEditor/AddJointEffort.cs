/*
 * Editor helper that holds one selected XdeRigidBody and turns it into a joint effort. The setter
 * screens each assignment. AddXdeJointEffort must be called with a non-null selection; it adds or
 * reuses an XdeJointEffort on that body, then writes the parent body and the effort value into it.
 */
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.UIElements;
using RalmeTor.Assembly;

namespace InteractEditor
{
    public static class AddJointEffort
    {
        private static RalmeTor.Core.XdeRigidBody s_selectedGo;
        public static RalmeTor.Core.XdeRigidBody SelectedGo
        {
            get { return s_selectedGo; }
            set 
            { 
                // Null clears the selection. A body without an XdeUnitJoint is refused with a
                // dialog, and the previous selection stays in place.
                if (value == null || HasValidJoint(value))
                {
                    s_selectedGo = value;
                }
                else if (value)
                {
                    EditorUtility.DisplayDialog("Incompatible joint", "Joint effort can only be applied to hinge or prismatic joints.", "OK");
                }
            }
        }

        public static void AddXdeJointEffort(float p_scale)
        {
            Undo.SetCurrentGroupName("Add Joint Effort");
            if (!SelectedGo.gameObject.GetComponent<RalmeTor.Core.XdeJointEffort>())
                Undo.AddComponent<RalmeTor.Core.XdeJointEffort>(SelectedGo.gameObject);

            // The effort component added above is kept even when this check fails and the method
            // returns early.
            if (!SelectedGo.GetComponent<RalmeTor.Core.XdeUnitJoint>())
            {
                Debug.LogWarning("No Unit Joint attached to this object, verify a compatible joint is attached to this object.", SelectedGo);
                return;
            }

            SelectedGo.GetComponent<RalmeTor.Core.XdeJointEffort>().targetJoint.parentBody = SelectedGo.GetComponent<RalmeTor.Core.XdeJoint>().parentBody;
            SelectedGo.GetComponent<RalmeTor.Core.XdeJointEffort>().effort = p_scale;
        }

        private static bool HasValidJoint(Component p_rigidBody) { return p_rigidBody && p_rigidBody.GetComponent<RalmeTor.Core.XdeUnitJoint>(); }
    }
}
