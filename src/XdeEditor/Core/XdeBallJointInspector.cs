/*
 * Custom Unity inspector and scene drawing for ball joint components, usable on several selected
 * objects at once. OnEnable caches serialized property handles by field name, and OnInspectorGUI
 * draws them through the shared XdeJointEditor helpers. An editor setting chooses whether the
 * reduction controls sit on top or are drawn together with stiffness at the bottom. All fields are
 * greyed out while physics is active. OnSceneGUI draws three orthogonal wire discs at the joint
 * center in world space, colored by whether the joint is reduced.
 */
using UnityEngine;
using UnityEditor;

using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeBallJoint))]
    [CanEditMultipleObjects]
    public class XdeBallJointInspector : Editor
    {
        /// <summary>
        /// Handles are cached once in OnEnable. The names passed to FindProperty must match the
        /// serialized field names on XdeBallJoint, or the handle is null.
        /// </summary>
        SerializedProperty parentProp;
        SerializedProperty childProp;
        SerializedProperty reductionModeProp;
        SerializedProperty transStiffnessProp;
        SerializedProperty rotStiffnessProp;
        SerializedProperty transDampingProp;
        SerializedProperty rotDampingProp;
        SerializedProperty configurationTransformProp;

        SerializedProperty centerProp;
        SerializedProperty pickAxisProp;

        SerializedProperty initialVelocityProp;
        SerializedProperty useDampingProp;
        SerializedProperty rotationDampingProp;

        void OnEnable()
        {
            parentProp = serializedObject.FindProperty("parentBody");
            childProp = serializedObject.FindProperty("childBody");
            reductionModeProp = serializedObject.FindProperty("reductionMode");
            transStiffnessProp = serializedObject.FindProperty("transStiffness");
            rotStiffnessProp = serializedObject.FindProperty("rotStiffness");
            transDampingProp = serializedObject.FindProperty("transDamping");
            rotDampingProp = serializedObject.FindProperty("rotDamping");
            configurationTransformProp = serializedObject.FindProperty("configurationTransform");

            centerProp = serializedObject.FindProperty("center");
            pickAxisProp = serializedObject.FindProperty("pickAxis");

            // These three fields are drawn only when IsReduced reports the joint as reduced.
            initialVelocityProp = serializedObject.FindProperty("initialVelocity");
            useDampingProp = serializedObject.FindProperty("useDamping");
            rotationDampingProp = serializedObject.FindProperty("rotationDamping");
        }

        public override void OnInspectorGUI()
        {
            // GUI.enabled is a global flag, so it is set back to true before the method ends.
            // Without that, GUI drawn after this inspector would also stay disabled.
            GUI.enabled = !XdeSceneInspector.IsPhysicActive;

            bool displayReductionOnTop = XsmEditorSettings.EditorSettings.displayReductionOnTop;

            // isReduced is read from the serialized value before any field is drawn. A reduction
            // mode change made in this pass therefore only shows or hides the reduced-only fields
            // on the next redraw.
            bool isReduced = XdeJointEditor.IsReduced(reductionModeProp);

            XdeJointEditor.DisplayJointBodies(serializedObject, parentProp, childProp);

            // With displayReductionOnTop, the reduction selector appears here and the bottom
            // section shows stiffness only. Otherwise the bottom section shows both.
            if (displayReductionOnTop)
            {
                XdeJointEditor.DisplayJointReduction(serializedObject, reductionModeProp);
            }

            EditorGUILayout.PropertyField(configurationTransformProp);

            EditorGUILayout.PropertyField(centerProp);
            EditorGUILayout.PropertyField(pickAxisProp);

            if (isReduced)
            {
                EditorGUILayout.PropertyField(initialVelocityProp);
                EditorGUILayout.PropertyField(useDampingProp);
                EditorGUILayout.PropertyField(rotationDampingProp);
            }

            if (displayReductionOnTop)
            {
                XdeJointEditor.DisplayJointStiffness(serializedObject, reductionModeProp, transStiffnessProp, rotStiffnessProp, transDampingProp, rotDampingProp);
            }
            else
            {
                XdeJointEditor.DisplayJointReductionAndStiffness(serializedObject, reductionModeProp, transStiffnessProp, rotStiffnessProp, transDampingProp, rotDampingProp);
            }

            GUI.enabled = true;
            // Writes changes made through the property fields back to the targets.
            serializedObject.ApplyModifiedProperties();
        }

        void OnSceneGUI()
        {
            // Skips drawing for a destroyed target, a disabled component or an inactive
            // GameObject.
            if (target == null || !(target as Behaviour).isActiveAndEnabled)
                return;
            DrawHandles(target as XdeBallJoint);
        }

        private void DrawHandles(XdeBallJoint joint)
        {
            var position = joint.ParentPosition;
            Vector3 centerinworld;
            // Without a configuration transform, center is first scaled by the parent body's lossy
            // scale, if there is a parent, and then transformed by ParentPosition. For example, a
            // lossyScale of (2,2,2) and a center of (0.1,0,0) give (0.2,0,0) before ParentPosition
            // is applied.
            if (joint.configurationTransform == null)
            {
                if (joint.parentBody != null)
                {
                    centerinworld = (position * Vector3.Scale((joint.parentBody).transform.lossyScale, joint.center));
                }
                else
                {
                    centerinworld = (position * (joint.center));
                }
            }
            else
            {
                // With a configuration transform, center is in that transform's local space, so
                // TransformPoint applies its position, rotation and scale.
                centerinworld = joint.configurationTransform.TransformPoint(joint.center);
            }

            Handles.color = joint.reductionMode != ReductionMode.NOT_REDUCED ? XdeJointEditor.ReducedColor : XdeJointEditor.UnReducedColor;

            // Each disc's radius is half the handle size at the center, so the discs keep a steady
            // on-screen size at any zoom. The normals are world axes, so the discs do not follow
            // the joint's orientation.
            Handles.DrawWireDisc(centerinworld, Vector3.right   , HandleUtility.GetHandleSize(centerinworld) * 0.5f);
            Handles.DrawWireDisc(centerinworld, Vector3.up      , HandleUtility.GetHandleSize(centerinworld) * 0.5f);
            Handles.DrawWireDisc(centerinworld, Vector3.forward , HandleUtility.GetHandleSize(centerinworld) * 0.5f);
        }
    }
}
