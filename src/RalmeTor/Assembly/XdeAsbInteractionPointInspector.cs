/*
 * Draws a custom Unity inspector for XdeAsbInterestPoint objects: outside play mode it re-derives
 * the point's part from its own transform on each redraw, then shows that part's name, or a
 * placeholder when none is found.
 */
using UnityEngine;
using UnityEditor;
using RalmeTor.Assembly;

namespace RalmeTor.Assembly
{
    [CustomEditor(typeof(XdeAsbInterestPoint))]
    [CanEditMultipleObjects]
    public class XdeAsbInteractionPointInspector : Editor
    {
        public override void OnInspectorGUI()
        {
            XdeAsbInterestPoint point = target as XdeAsbInterestPoint;

            serializedObject.Update();

            // SetPart runs only in edit mode, so the inspector never changes the part during play.
            if (!Application.isPlaying)
            {
                point.SetPart(point.transform);
            }

            GUILayout.BeginHorizontal();
            GUILayout.Label("Part");
            if (point.part != null)
            {
                GUILayout.Label(point.part.name);
            }
            else
            {
                GUILayout.Label("NO PART FOUND");
            }
            GUILayout.EndHorizontal();

            serializedObject.ApplyModifiedProperties();
        }
    }
}
