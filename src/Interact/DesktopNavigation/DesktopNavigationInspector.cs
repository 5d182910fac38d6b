/*
 * Custom inspector for DesktopNavigation that draws the default fields and then checks the
 * transform returned by GetCameraTransform. If that transform is not at local identity, it shows a
 * warning and a button that moves the offset onto the player through ResetCamera, recorded for
 * undo.
 */
using UnityEditor;
using UnityEngine;

namespace Interact.DesktopNavigation
{
    [CustomEditor(typeof(DesktopNavigation))]
    public class DesktopNavigationInspector : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            DesktopNavigation navigation = (DesktopNavigation)target;

            EditorGUILayout.Space(10);

            CheckCameraTransform(navigation);
        }

        private void CheckCameraTransform(DesktopNavigation navigation)
        {
            // A null camera transform means there is nothing to check, so no warning is drawn.
            Transform cameraTransform = navigation.GetCameraTransform();

            if (cameraTransform == null)
                return;

            if (IsIdentity(cameraTransform))
                return;

            EditorGUILayout.HelpBox(
                "Camera has non-identity transform. This causes unwanted offset during navigation.",
                MessageType.Warning);

            if (GUILayout.Button("Apply Camera Transform to Player", GUILayout.Height(30)))
            {
                // Both transforms are recorded before ResetCamera, so a single undo restores the
                // player and the camera together. Marking both dirty afterwards makes the editor
                // save the change.
                Undo.RecordObject(navigation.transform, "Reset Camera");
                Undo.RecordObject(cameraTransform, "Reset Camera");

                navigation.ResetCamera();

                EditorUtility.SetDirty(navigation.transform);
                EditorUtility.SetDirty(cameraTransform);

                Debug.Log("Camera transform applied to Player. Camera is now at identity.");
            }
        }
        private bool IsIdentity(Transform cameraTransform)
        {
            // Unity's == on Vector3 and Quaternion allows tiny float differences, so a camera that
            // is only near identity still counts as identity and raises no warning.
            return cameraTransform.localPosition == Vector3.zero &&
                   cameraTransform.localRotation == Quaternion.identity &&
                   cameraTransform.localScale == Vector3.one;
        }
    }
}
