/*
 * Inspector for XdeNetworkCuller components, editable across multiple selections, that draws only
 * Unity's default serialized fields.
 */
using UnityEngine;
using UnityEditor;

using Zenject;

using XdeNetwork;

[CustomEditor(typeof(XdeNetworkCuller))]
[CanEditMultipleObjects]
public class XdeNetworkCullerInspector : Editor
{
    public override void OnInspectorGUI()
    {
        DrawDefaultInspector();
    }
}
