/*
 * Custom inspector and scene view for XdeInternalPDcoupling components. It draws the default
 * fields plus an edit-mode "Activate At Start" toggle. While physics is active, it adds buttons
 * that push the serialized gains, offsets and enable state into every selected coupling. In the
 * scene view it places each coupling frame by composing a rigid body's world pose with that body's
 * offset. It draws each frame as a red/green/blue axis triad and joins the two origins with a
 * white line.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;
using xde.unity.math;

namespace XdeEditor.Core
{
    [CanEditMultipleObjects]
    [CustomEditor(typeof(XdeInternalPDcoupling))]
    public class XdeInternalPDCouplingInspector : Editor {

        #region Inherited Inspector

        public override void OnInspectorGUI()
        {          
            XdeInternalPDcoupling coupling = target as XdeInternalPDcoupling;
            DrawDefaultInspector();
            // In play mode the && short-circuits, so no toggle is drawn and activateAtStart is
            // false. The later assignment is also guarded by !isPlaying, so enableOnStart is left
            // untouched then.
            bool activateAtStart = !Application.isPlaying && EditorGUILayout.Toggle(new GUIContent("Activate At Start"), coupling.enableOnStart);
            // GUI.changed is set by edits in DrawDefaultInspector as well as by the toggle. Undo
            // is recorded before enableOnStart is written so that the toggle change can be undone.
            if (GUI.changed) {
                Undo.RecordObject(target, "InternalPDCoupling Change");
                serializedObject.ApplyModifiedProperties();
                if(!Application.isPlaying && coupling.enableOnStart != activateAtStart) {
                    // Only the primary target receives the toggle value; other selected couplings
                    // keep their own enableOnStart.
                    coupling.enableOnStart = activateAtStart;
                }
                EditorUtility.SetDirty(target);
            }
            
            //special feature to control actuation
            if(XdeSceneInspector.IsPhysicActive)
            {
                // Each button re-sends every selected component's current serialized values to the
                // running coupling. Only one of the enable/disable buttons appears, chosen from
                // the primary target's CouplingEnabled, yet a click applies to all targets.
                if(GUILayout.Button("Update gains")) foreach(XdeInternalPDcoupling coupling_i in targets) coupling_i.SetGains(coupling_i.kt,coupling_i.kr,coupling_i.bt,coupling_i.br);
                if(GUILayout.Button("Update offsets")) foreach(XdeInternalPDcoupling coupling_i in targets) coupling_i.SetOffsets(coupling_i.H_1c_1,coupling_i.H_2c_2);
                if(coupling.CouplingEnabled && GUILayout.Button("Disable coupling")) foreach(XdeInternalPDcoupling coupling_i in targets) coupling_i.EnableCoupling(false);
                if(!coupling.CouplingEnabled && GUILayout.Button("Enable coupling")) foreach(XdeInternalPDcoupling coupling_i in targets) coupling_i.EnableCoupling(true);
            }
        }

        #endregion


        #region SceneGUI
        
        public void OnSceneGUI()
        {
            if (target == null)
            {
                return;
            }

            DrawHandles(target as XdeInternalPDcoupling);
        }

        private void DrawHandles(XdeInternalPDcoupling pdc)
        {
            // Nothing is drawn unless both rigid bodies are assigned.
            if(pdc.targetRigidBody1 == null || pdc.targetRigidBody2 == null) return;

            Displacement w_M1 = Displacement.FromTransformWorld(pdc.targetRigidBody1.transform.transform);
            Displacement w_M2 = Displacement.FromTransformWorld(pdc.targetRigidBody2.transform.transform);

            // World frame of the coupling point on body 1: the body's world displacement composed
            // with the body-relative offset H_1c_1. Each axis line is one world unit long.
            Displacement w_CT1 = w_M1*pdc.H_1c_1;
            Handles.color = new Color(1.0f,0.0f,0.0f);
            Handles.DrawLine(w_CT1.position, w_CT1.position + w_CT1.rotation*Vector3.right);
            Handles.color = new Color(0.0f,1.0f,0.0f);
            Handles.DrawLine(w_CT1.position, w_CT1.position + w_CT1.rotation*Vector3.up);
            Handles.color = new Color(0.0f,0.0f,1.0f);
            Handles.DrawLine(w_CT1.position, w_CT1.position + w_CT1.rotation*Vector3.forward);


            Handles.color = new Color(1.0f,1.0f,1.0f);
            Displacement w_CT2 = w_M2*pdc.H_2c_2;

            Handles.color = new Color(1.0f,0.0f,0.0f);
            Handles.DrawLine(w_CT2.position, w_CT2.position + w_CT2.rotation*Vector3.right);
            Handles.color = new Color(0.0f,1.0f,0.0f);
            Handles.DrawLine(w_CT2.position, w_CT2.position + w_CT2.rotation*Vector3.up);
            Handles.color = new Color(0.0f,0.0f,1.0f);
            Handles.DrawLine(w_CT2.position, w_CT2.position + w_CT2.rotation*Vector3.forward);


            Handles.color = new Color(1.0f,1.0f,1.0f);

            // White segment between the two coupling frame origins, showing how far apart the two
            // points currently are.
            Handles.DrawLine(w_CT2.position, w_CT1.position);
        }


        #endregion
    }
}
