/*
 * Inspects XdeAsbOperatorGraspManipulator with the operator manipulator inspector, palm-finding
 * button included.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Assembly;

namespace XdeEditor.Assembly
{
    [CustomEditor(typeof(XdeAsbOperatorGraspManipulator))]
    public class XdeAsbOperatorGraspManipulatorInspector : XdeAsbOperatorManipulatorInspector
    {
        
    }
}
