/*
 * Inspector for OctopclSimpleAppearance that replaces the raw appearance value with a popup
 * limited to the component's supported appearances, and adds post process and splat size fields.
 * Awake caches the popup labels and the selected index, and OnEnable reruns it to refresh that
 * cache. Each GUI pass records undo, marks the component dirty when a field changed, refreshes its
 * material and repaints the scene view.
 */
using UnityEngine;
using UnityEditor;
using System;
using System.Linq ;
using System.Collections.Generic ;

namespace xde.unity.editor{
[CustomEditor(typeof(OctopclSimpleAppearance))]
public class OctopclSimpleAppearanceEditor : Editor
{
    void Awake ()
    {
        OctopclSimpleAppearance comp = target as OctopclSimpleAppearance ;
        if (comp == null)
            return ;
        // Labels are enum names in supported_appearance order, so popup index i maps back to
        // supported_appearance[i].
        List<string> appearances = new List<string>() ;
        foreach ( Appearance app in comp.supported_appearance)
        {
            appearances.Add(Enum.GetName(typeof(Appearance), app)) ;
        }
        _supported_appearance = appearances.ToArray();
        _appearance_index = comp.AppearanceIndex ( comp.appearance );
    }

    void OnEnable()
	{
        Awake();
        if (SceneView.lastActiveSceneView != null) 
        {
            SceneView.lastActiveSceneView.Repaint();
        }
    }

    public override void OnInspectorGUI()
    {
        OctopclSimpleAppearance comp = target as OctopclSimpleAppearance ;
        // While the component is locked, every control drawn after this line is disabled.
        GUI.enabled = !comp.locked ;
        DrawDefaultInspector();
        Undo.RecordObject(comp, "Change appearance");
        EditorGUI.BeginChangeCheck();

        // The index is recomputed from the component on each pass, so changes made elsewhere show
        // up in the popup.
        _appearance_index = comp.AppearanceIndex ( comp.appearance ) ;
        _appearance_index = EditorGUILayout.Popup ("Appearance", _appearance_index, _supported_appearance) ;
        if (comp.appearance != comp.supported_appearance[_appearance_index] )
            comp.appearance = comp.supported_appearance[_appearance_index] ;

        comp.postProcess = (PostProcess) EditorGUILayout.EnumPopup ("Post process", comp.postProcess);
        // Splat size is hidden for the Mesh appearance.
        if (comp.appearance != Appearance.Mesh )
        {
            EditorGUILayout.BeginHorizontal() ;
            comp._splat_size = EditorGUILayout.FloatField("Splat Size ", comp._splat_size) ;
            EditorGUILayout.EndHorizontal();
        }
        if (EditorGUI.EndChangeCheck())
            EditorUtility.SetDirty(comp);
        // UpdateMaterial runs on every GUI pass, not only after a change.
        comp.UpdateMaterial();
        if (SceneView.lastActiveSceneView != null) 
        {
            SceneView.lastActiveSceneView.Repaint();
        }
    }

    int  _appearance_index ;
    string[] _supported_appearance ;
}

}
