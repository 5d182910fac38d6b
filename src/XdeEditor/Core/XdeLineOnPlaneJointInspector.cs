/*
 * Inspector for XdeLineOnPlaneJoint that greys out its fields while physics is active. Otherwise
 * it draws scene gizmos in ReducedColor around the configuration transform, or the joint's own
 * transform. The gizmos are an arrow and two discs about the plane normal (local Y) and a dotted
 * square in the plane. An arrow, two discs and a dotted line mark the line direction, rotated
 * lineAngleOnPlane degrees from local X toward local Z.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CanEditMultipleObjects]
    [CustomEditor(typeof(XdeLineOnPlaneJoint))]
    public class XdeLineOnPlaneJointInspector : Editor
    {
        public override void OnInspectorGUI() {
            GUI.enabled = !XdeSceneInspector.IsPhysicActive; //disable if in play mode
            base.DrawDefaultInspector();
        }

        public void OnSceneGUI() {
            if (target == null || XdeSceneInspector.IsPhysicActive)
            {
                return;
            }

            XdeLineOnPlaneJoint joint = target as XdeLineOnPlaneJoint;
            DrawHandles(joint);
        }

        private void DrawHandles(XdeLineOnPlaneJoint joint)
        {
            Transform tt = (joint.configurationTransform != null) ? joint.configurationTransform : joint.transform;
            Vector3 position = tt.position;
            Vector3 Xw = tt.TransformDirection(Vector3.right);
            Vector3 Zw = tt.TransformDirection(Vector3.forward);
            Vector3 Yw = tt.TransformDirection(Vector3.up);

            // The angle is in degrees. For example, 0 gives Pw = Xw, and 90 gives cos 0 and sin 1,
            // so Pw = Zw.
            float cosTeta = Mathf.Cos(Mathf.Deg2Rad * joint.lineAngleOnPlane);
            float sinTeta = Mathf.Sin(Mathf.Deg2Rad * joint.lineAngleOnPlane);

            Vector3 Pw = cosTeta * Xw + sinTeta * Zw;
            Handles.color = XdeJointEditor.ReducedColor;
            
            // All sizes scale with GetHandleSize, so the gizmos keep a roughly constant on-screen
            // size as the camera zooms.
            float handleSize = HandleUtility.GetHandleSize(position);

            Handles.ArrowHandleCap(
                0,
                position,
                Quaternion.LookRotation(Yw, Vector3.up),
                1.5f * handleSize,
                EventType.Repaint
            );
            Handles.DrawWireDisc(position, Yw, handleSize * 1.3f);
            Handles.DrawWireDisc(position, Yw, handleSize * 2.0f); 
            Handles.DrawDottedLine(position + -2.0f * handleSize * Pw, position + 2.0f * handleSize * Pw, 10.0f);
            Handles.ArrowHandleCap(
                0,
                position,
                Quaternion.LookRotation(Pw, Vector3.up),
                2 * handleSize,
                EventType.Repaint
            );
            Handles.DrawWireDisc(position, Pw, handleSize * 1.3f);
            Handles.DrawWireDisc(position, Pw, handleSize * 2.0f);
            float scale = 1.5f * handleSize;
            // Square with corners at ±Xw±Zw scaled by 1.5 times the handle size, lying in the
            // plane whose normal is Yw.
            Handles.DrawDottedLine(position + scale * (Xw + Zw), position + scale * (Xw - Zw), 10.0f);
            Handles.DrawDottedLine(position + scale * (Xw - Zw), position + scale * (-Xw - Zw), 10.0f);
            Handles.DrawDottedLine(position + scale * (-Xw - Zw), position + scale * (-Xw + Zw), 10.0f);
            Handles.DrawDottedLine(position + scale * (-Xw + Zw), position + scale * (Xw + Zw), 10.0f);
        }
    }
}
