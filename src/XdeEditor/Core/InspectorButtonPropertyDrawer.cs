/*
 * Shows a field tagged with InspectorButtonAttribute as a button labelled with the field's label.
 * Clicking it calls the named method, through reflection, on every selected object. The
 * attribute's BUTTON_CONDITION is checked in both GetPropertyHeight and OnGUI, so a hidden button
 * neither draws nor keeps its row. Both method lookups are cached in fields the first time they
 * succeed.
 */
using UnityEngine;
using UnityEditor;
using System;
using System.Reflection;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CustomPropertyDrawer(typeof(InspectorButtonAttribute))]
    public class InspectorButtonPropertyDrawer : PropertyDrawer
    {
        private MethodInfo conditionInfo;
        private MethodInfo callbackInfo;

        // Just here to make the code easier to follow.
        private bool EvaluateCondition(BUTTON_CONDITION cond, UnityEngine.Object obj, string conditionMethod)
        {
            switch (cond)
            {
                case BUTTON_CONDITION.ALWAYS: return true;
                case BUTTON_CONDITION.EDIT_MODE: return !Application.isPlaying;
                case BUTTON_CONDITION.PLAY_MODE: return Application.isPlaying;
                case BUTTON_CONDITION.IF_NOT_RUNNING: return !XdeSceneInspector.IsPhysicActive;
                case BUTTON_CONDITION.RUNNING: return XdeSceneInspector.IsPhysicActive;
                case BUTTON_CONDITION.CUSTOM: return InvokeTest(obj, conditionMethod);
            }
            // Any condition value not listed above hides the button.
            return false;
        }
        public override float GetPropertyHeight(SerializedProperty prop, GUIContent label)
        {
            InspectorButtonAttribute button = (InspectorButtonAttribute)attribute;

            if (!EvaluateCondition(button.cond, prop.serializedObject.targetObject, button.conditionMethod))
            {
                // A negative height, rather than 0, collapses the row and also takes up the
                // spacing the inspector puts between fields.
                return -2;
            }
            return 16;
        }

        public override void OnGUI(Rect position, SerializedProperty prop, GUIContent label)
        {
            InspectorButtonAttribute button = (InspectorButtonAttribute)attribute;

            if (!EvaluateCondition(button.cond, prop.serializedObject.targetObject, button.conditionMethod))
            {
                return;
            }

            if (GUI.Button(new Rect(position.x, position.y, position.width, position.height), label.text))
            {
                InvokeMethod(prop.serializedObject.targetObjects, button.callbackMethod);
            }
        }

        public void InvokeMethod(UnityEngine.Object[] objs, string eventName)
        {
            if (objs == null || objs.Length == 0) return;

            // The method is looked up on the type of the first selected object only, then invoked
            // on all of them.
            var fullName = objs[0].GetType();

            if (callbackInfo == null)
                callbackInfo = fullName.GetMethod(eventName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

            if (callbackInfo != null)
            {
                foreach (var o in objs)
                    callbackInfo.Invoke(o, null);
            }
            else
            {
                Debug.LogWarning(string.Format("InspectorButton: Unable to find method {0} in {1}", eventName, fullName));
            }
        }

        public bool InvokeTest(UnityEngine.Object obj, string eventName)
        {
            var fullName = obj.GetType();

            if (conditionInfo == null)
            {
                conditionInfo = fullName.GetMethod(eventName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            }

            if (conditionInfo != null)
            {
                var result = conditionInfo.Invoke(obj, null);

                // A method that returns anything other than a bool counts as false, and the button
                // stays hidden.
                if (result is bool)
                    return (bool)result;
            }
            else
            {
                Debug.LogWarning(string.Format("InspectorButton: Unable to find method {0} in {1}", eventName, fullName));
            }

            return false;
        }
    }
}
