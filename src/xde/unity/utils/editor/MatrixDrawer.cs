using UnityEngine;
using UnityEditor;

namespace xde.unity.utils.editor
{
    /// <summary>
    /// Shared layout for square matrix drawers; the owning drawer fixes the size and whether only
    /// the upper triangle is shown.
    /// </summary>
    class MatrixDrawer
    {
        private int size;
        private bool symmetric;

        public MatrixDrawer(int n, bool sym = true)
        {
            symmetric = sym;
            size = n;
        }

        public float getHeight(SerializedProperty property, float base_height)
        {
            // One extra row for the label plus one pixel of spacing per row; for size 3 and base
            // height 16 this gives 4 * 17 = 68.
            return (this.size + 1) * (base_height + 1);
        }

        private string propertyName(int i, int j)
        {
            // Indices are 1-based and concatenated without a separator, so names like "m12" are
            // only unambiguous while size stays below 10.
            return "m" + i.ToString() + j.ToString();
        }

        public void draw(Rect position, SerializedProperty property, GUIContent label)
        {
            // Using BeginProperty / EndProperty on the parent property means that
            // prefab override logic works on the entire property.
            EditorGUI.BeginProperty(position, label, property);

            // Add an additional line because first one is reserved for
            // drawing label
            position = EditorGUI.PrefixLabel(position, new GUIContent(label));

            // Dimension of one matrix item
            var width = position.width / size;
            // Divides by size + 1 to match the row count reserved in getHeight.
            var height = position.height / (size + 1);

            // We want a small spacing between the matrix item
            var reduced_width = width - 1;
            var reduced_height = height - 1;

            for (int i = 0; i < this.size; ++i)
            {
                var start = 0;
                if (this.symmetric) {
                    // Symmetric matrices start each row at the diagonal, so only the upper
                    // triangle (i <= j) is edited.
                    start = i;
                }
                
                for (int j = start; j < this.size; ++j)
                {
                    var name = propertyName(i + 1, j + 1);

                    var mrect = new Rect(
                        position.x + (j * width),
                        position.y + (i * height),
                        reduced_width, reduced_height);
                    
                    
                    SerializedProperty prop = property.FindPropertyRelative(name);
                    EditorGUI.PropertyField(mrect, prop, GUIContent.none);
                }
            }

            EditorGUI.EndProperty();
        }
    }
}
