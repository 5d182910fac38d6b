/*
 * Inspector for OctopclTreeWan that draws only the default fields.
 */
using UnityEngine;
using UnityEditor;

namespace xde.unity.editor{

[CustomEditor( typeof (OctopclTreeWan))  ]
public class OctoplcTreeWanEditor: Editor
{
    public override void OnInspectorGUI()
    {
        DrawDefaultInspector();
    }
}

}
