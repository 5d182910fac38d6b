/*
 * Draws Matrix3s properties as a symmetric 3x3 grid through MatrixDrawer, showing only the upper
 * triangle including the diagonal.
 */
using UnityEngine;
using UnityEditor;

namespace xde.unity.utils.editor
{
    [CustomPropertyDrawer(typeof(Matrix3s))]
    public class Matrix3sDrawer : PropertyDrawer
    {

        /// <summary>
        /// sym true starts each row at its diagonal, so six fields appear: m11, m12, m13, m22, m23,
        /// m33.
        /// </summary>
        MatrixDrawer drawer = new MatrixDrawer(3, sym: true);

        public override float GetPropertyHeight(SerializedProperty property,
                                               GUIContent label)
        {
            // Height is (3+1)*(base+1), one label row plus three matrix rows, the same as the full
            // 3x3 drawer.
            return this.drawer.getHeight(property, base.GetPropertyHeight(property, label));
        }

        // Draw the property inside the given rect
        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            this.drawer.draw(position, property, label);
        }
    }
}
