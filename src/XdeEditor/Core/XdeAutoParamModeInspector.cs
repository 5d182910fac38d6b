/*
 * Gives XdeAutoParamMode an inspector whose GUI draws nothing, hiding its fields.
 */
using UnityEngine;
using UnityEditor;
using RalmeTor.Core;

namespace XdeEditor.Core {
    [CustomEditor(typeof(XdeAutoParamMode))]
    public class XdeAutoParamModeInspector : Editor {
        public override void OnInspectorGUI() {
        }
    }
}
