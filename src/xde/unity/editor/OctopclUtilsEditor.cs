/*
 * Adds a named shader to the always-included shader list in the project's GraphicsSettings,
 * editing that asset through a SerializedObject. An unknown shader name, or a shader already in
 * the list, leaves the asset untouched. Otherwise the shader is appended at the end, applied and
 * saved.
 */
using UnityEngine;
using UnityEditor;

namespace xde.unity.editor{

public class OctopclUtilsEditor: Editor
{
    public static void AddAlwaysIncludedShader(string shaderName)
    {
        var shader = Shader.Find(shaderName);
        if (shader == null)
            return;

        var so       = new SerializedObject(AssetDatabase.LoadAssetAtPath<UnityEngine.Rendering.GraphicsSettings>("ProjectSettings/GraphicsSettings.asset"));
        var arrayProp = so.FindProperty("m_AlwaysIncludedShaders");
        var alreadyContained = false;
        // A linear scan by object reference, so a shader already in the list is not added twice.
        for (int i = 0; i < arrayProp.arraySize; ++i)
        {
            var arrayElem = arrayProp.GetArrayElementAtIndex(i);
            if (shader == arrayElem.objectReferenceValue)
            {
                alreadyContained = true;
                break;
            }
        }

        if (!alreadyContained)
        {
            var arrayIndex = arrayProp.arraySize;
            arrayProp.InsertArrayElementAtIndex(arrayIndex);
            var arrayElem = arrayProp.GetArrayElementAtIndex(arrayIndex);
            arrayElem.objectReferenceValue = shader;

            so.ApplyModifiedProperties();

            // Force save when it is changed from the editor
            AssetDatabase.SaveAssets();
        }
    }

}
}
