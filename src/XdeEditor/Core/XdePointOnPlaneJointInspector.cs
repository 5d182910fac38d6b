/*
 * Inspector and scene view for XdePointOnPlaneJoint. The inspector is the default one, greyed out
 * while physics is active. In edit mode the scene view draws, at the configuration transform (or
 * the joint's own transform), an arrow and three stacked discs along local up and a dotted square
 * in the local XZ plane.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdePointOnPlaneJoint))]
    [CanEditMultipleObjects]
    public class XdePointOnPlaneJointInspector : Editor
    {
        public override void OnInspectorGUI()
        {
            GUI.enabled = !XdeSceneInspector.IsPhysicActive;

            DrawDefaultInspector();
        }

        public void OnSceneGUI()
        {
            if (target == null || XdeSceneInspector.IsPhysicActive) return;

            XdePointOnPlaneJoint joint = target as XdePointOnPlaneJoint;

            DrawHandles(joint);
        }

        void DrawHandles( XdePointOnPlaneJoint joint)
        {
            Transform trans = joint.configurationTransform != null ? joint.configurationTransform : joint.transform;

            // Despite its name, this holds the transform's world position and serves as the center
            // of every handle below.
            Vector3 worldNormal = trans.position;

            Vector3 worldX = trans.TransformDirection(Vector3.right);
            Vector3 worldZ = trans.TransformDirection(Vector3.forward);
            // Local up is used as the plane normal, so the arrow and the discs follow the
            // transform's rotation.
            Vector3 worldY = trans.TransformDirection(Vector3.up);


            Handles.color = new Color(1f, 1f, 0f, 0.6f); // Yellow

            float arrowScale = HandleUtility.GetHandleSize(worldNormal);

            Handles.ArrowHandleCap(0, worldNormal, Quaternion.LookRotation(worldY, Vector3.up), 1.5f * arrowScale, EventType.Repaint);
            // The discs are offset by 0.1, 0.2 and 0.3 world units along up, independent of zoom.
            // Their radii grow by 0.25 handle sizes per step.
            Handles.DrawWireDisc(worldNormal+ worldY*0.1f, worldY, arrowScale * 0.25f);
            Handles.DrawWireDisc(worldNormal+ worldY*0.2f, worldY , arrowScale * 0.5f);
            Handles.DrawWireDisc(worldNormal+ worldY*0.3f, worldY, arrowScale * 0.75f);


            // Example: a handle size of 0.4 gives sz 0.6, so the square's corners lie 0.6 along
            // local X and Z.
            float sz = 1.5f * arrowScale;

             // rectangle
             Handles.DrawDottedLine(worldNormal + sz * (worldX + worldZ), worldNormal + sz * (worldX - worldZ), 10f);
             Handles.DrawDottedLine(worldNormal + sz * (worldX - worldZ), worldNormal + sz * (-worldX - worldZ), 10f);
             Handles.DrawDottedLine(worldNormal + sz * (-worldX - worldZ), worldNormal + sz * (-worldX + worldZ), 10f);
             Handles.DrawDottedLine(worldNormal + sz * (-worldX + worldZ), worldNormal + sz * (worldX + worldZ), 10f);
            }
    }
}
