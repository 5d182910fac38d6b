/*
 * Draws Matrix6s properties as a symmetric 6x6 grid through MatrixDrawer, showing only the upper
 * triangle including the diagonal.
 */
using UnityEngine;
using UnityEditor;

namespace xde.unity.utils.editor
{
    [CustomPropertyDrawer(typeof(Matrix6s))]
    public class Matrix6sDrawer : PropertyDrawer
    {

        /// <summary>
        /// sym true gives 6+5+4+3+2+1 = 21 fields, named m11 up to m66.
        /// </summary>
        MatrixDrawer drawer = new MatrixDrawer(6, sym: true);

        public override float GetPropertyHeight(SerializedProperty property,
                                               GUIContent label)
        {
            // Height is (6+1)*(base+1): one label row plus six matrix rows.
            return this.drawer.getHeight(property, base.GetPropertyHeight(property, label));
        }

        // Draw the property inside the given rect
        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            this.drawer.draw(position, property, label);
        }
    }
}
