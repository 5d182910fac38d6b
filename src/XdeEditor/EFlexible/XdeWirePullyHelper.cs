/*
 * Wizard that writes pulley attach points into the selected GameObject's XdeWireAttach. Add Points
 * appends points spaced around a circle, and Clear Points empties the array.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.EFlexible;

namespace XdeEditor.EFlexible {
    public class XdeWirePullyHelper : ScriptableWizard {

        public float diameter = 1.0f;
        public int nbPoints = 1;
        public float initAngle = 0.0f;
        public float angleOffset = 90.0f;
        public bool counterClockWise = false;

        public static void CreateWizard() {
            ScriptableWizard.DisplayWizard<XdeWirePullyHelper>("Create Light", "Add Points", "Clear Points");
        }

        void OnWizardUpdate() {
            helpString = "Setup pully attach point";
        }

        /// <summary>
        /// Expects a selected GameObject, and adds XdeWireAttach to it if it is missing.
        /// </summary>
        void OnWizardCreate() {
            GameObject go = Selection.activeGameObject;

            XdeWireAttach attach = go.GetComponent<XdeWireAttach>();
            if (attach == null) {
                attach = Undo.AddComponent<XdeWireAttach>(go);
            }
            // Recording before the array is replaced lets undo restore the previous points.
            Undo.RecordObject(attach, "Add Points");
            int initialLength = attach.attachPoints.Length;
            Vector3[] oldAttachPoint = attach.attachPoints;
            // A new array is built and the old points are copied over, so existing points keep
            // their indices.
            attach.attachPoints = new Vector3[initialLength+nbPoints];
            for (int i = 0; i < initialLength; i++) {
                attach.attachPoints[i] = oldAttachPoint[i];
            }

            float angle = initAngle * Mathf.Deg2Rad;
            int direction = 1;
            if (counterClockWise) {
                direction = -1;
            }
            // The points lie on a circle of radius diameter/2 in the local XY plane. For example,
            // with diameter 1, initAngle 0, angleOffset 90 and nbPoints 4, the new points are
            // (0.5,0), (0,0.5), (-0.5,0) and (0,-0.5). When counterClockWise is set, the step is
            // negated.
            for (int i = initialLength; i < initialLength+nbPoints; i++) {
                Vector3 pos = Vector3.zero;
                float radius = diameter / 2.0f;
                pos += new Vector3(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle));
                attach.attachPoints[i] = pos;
                angle += direction * angleOffset * Mathf.Deg2Rad;
            }
            EditorUtility.SetDirty(attach);
        }

        /// <summary>
        /// Empties the array only when the component exists. Unlike Add Points, this button leaves
        /// the wizard open.
        /// </summary>
        void OnWizardOtherButton() {
            GameObject go = Selection.activeGameObject;
            XdeWireAttach attach = go.GetComponent<XdeWireAttach>();
            if (attach != null) {
                attach.attachPoints = new Vector3[0];
            }
        }
    }

}
