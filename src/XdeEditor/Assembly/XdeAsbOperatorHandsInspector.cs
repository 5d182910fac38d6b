/*
 * Draws the inspector for XdeAsbOperatorHands and wires its hands into the scene. On first enable
 * it matches XdeHandParameters objects to the right and left hand by name. A button then finds the
 * LeapMotionTransforms object, adds an XdeAsbLeapMotionHandGrasping component when it is missing
 * and registers persistent listeners, so the opened and closed events call the hands' attach and
 * detach methods. The index of each listener and the failing step are stored on the component,
 * which keeps them across reloads and selects the message shown under the button. Other buttons
 * add or remove the position based manipulators, and deleting the component removes its listeners.
 */
using System;
using UnityEditor;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using RalmeTor.Assembly;
using RalmeTor.Command;
using RalmeTor.Hand;
using RalmeTor.Hand.Device;

namespace XdeEditor.Assembly
{
    [CustomEditor(typeof(XdeAsbOperatorHands))]
    public class XdeAsbOperatorHandsInspector : Editor
    {
        /// <summary>
        /// Each property is found by its field name in OnEnable; a renamed field gives a null
        /// property here.
        /// </summary>
        SerializedProperty useFingersProp;

        /// <summary>
        /// Hand parameters used when fingers are on; the human hand pair below is shown instead
        /// when they are off.
        /// </summary>
        SerializedProperty rightHandProp;
        SerializedProperty leftHandProp;

        SerializedProperty humanRightHandProp;
        SerializedProperty humanLeftHandProp;

        SerializedProperty weldToVoidProp;

        /// <summary>
        /// One flag for each finger and for the palm, drawn only under the advanced settings.
        /// </summary>
        SerializedProperty monitorIndexProp;
        SerializedProperty monitorMiddleProp;
        SerializedProperty monitorPalmProp;
        SerializedProperty monitorPinkyProp;
        SerializedProperty monitorRingProp;
        SerializedProperty monitorThumbProp;

        /// <summary>
        /// Several fields of the component (useFingers, firstEnable, showAdvanceSettings, the
        /// hands) are read and written directly, not through serializedObject.
        /// </summary>
        XdeAsbOperatorHands assemblyHands;

        private void OnEnable()
        {
            useFingersProp = serializedObject.FindProperty("useFingers");

            rightHandProp = serializedObject.FindProperty("rightHand");
            leftHandProp = serializedObject.FindProperty("leftHand");

            humanRightHandProp = serializedObject.FindProperty("humanRightHand");
            humanLeftHandProp = serializedObject.FindProperty("humanLeftHand");

            weldToVoidProp = serializedObject.FindProperty("weldToVoid");

            monitorIndexProp = serializedObject.FindProperty("monitorIndex");
            monitorMiddleProp = serializedObject.FindProperty("monitorMiddle");
            monitorPalmProp = serializedObject.FindProperty("monitorPalm");
            monitorPinkyProp = serializedObject.FindProperty("monitorPinky");
            monitorRingProp = serializedObject.FindProperty("monitorRing");
            monitorThumbProp = serializedObject.FindProperty("monitorThumb");

            assemblyHands = target as XdeAsbOperatorHands;

            // Clearing firstEnable means the name search runs by itself only the first time the
            // component is inspected; later searches come from the button.
            if (assemblyHands.firstEnable)
            {
                FindHands();
                assemblyHands.firstEnable = false;
            }
        }

        public override void OnInspectorGUI()
        {
            serializedObject.Update();
            EditorGUILayout.PropertyField(useFingersProp, new GUIContent("Use fingers"), true);

            // This reads the component field, not useFingersProp, so after the toggle is clicked
            // the other branch appears only on a later repaint, once ApplyModifiedProperties has
            // written the new value.
            if (assemblyHands.useFingers)
            {
                EditorGUILayout.PropertyField(rightHandProp, new GUIContent("Right hand"), true);
                EditorGUILayout.PropertyField(leftHandProp, new GUIContent("Left hand"), true);

                // The creation block and its message stay visible until all four listener ids are
                // set and the grasping component exists.
                if (!assemblyHands.AreHandGraspingCallbacksCreated())
                {
                    if (GUILayout.Button("Create Leap Motion Hand Grasping Callbacks"))
                    {
                        // FindHands returns -1 when both hands are set, 0 when one is still
                        // missing and 1 when there are more than two XdeHandParameters; only -1
                        // lets the Leap Motion steps run.
                        int cancel = FindHands();

                        if (cancel < 0)
                        {
                            // Each step runs only if the one before succeeded, and the error code
                            // records the first failure: 0 is no LeapMotionTransforms, 1 is no
                            // grasping component, 2 is listeners not all added.
                            if (FindLeapMotionTranforms())
                            {
                                if (CreateLeapMotionHandGrasping())
                                {
                                    // Listeners are added only after the grasping component
                                    // exists, because they attach to its events.
                                    if (!CreateLeapMotionHandGraspingCallbacks())
                                        assemblyHands.graspingCreationError = 2;
                                }
                                else
                                    assemblyHands.graspingCreationError = 1;
                            }
                            else
                                assemblyHands.graspingCreationError = 0;
                        }
                        else if (cancel == 0)
                        {
                            assemblyHands.graspingCreationError = 3;
                        }
                        else if (cancel == 1)
                        {
                            assemblyHands.graspingCreationError = 4;
                        }
                    }

                    // The code is stored on the component, so its message keeps showing on later
                    // repaints until another click overwrites it or the callbacks exist and the
                    // block is hidden.
                    if (assemblyHands.graspingCreationError == 0)
                        EditorGUILayout.LabelField("No component LeapMotionTransforms can be found in the scene.");
                    else if (assemblyHands.graspingCreationError == 1)
                        EditorGUILayout.LabelField("Component LeapMotionHandGrasping could not be created.");
                    else if (assemblyHands.graspingCreationError == 2)
                        EditorGUILayout.LabelField("LeapMotionHandGrasping callbacks could not be created.(Try to click again)");
                    else if (assemblyHands.graspingCreationError == 3)
                        EditorGUILayout.LabelField("No component XdeHandParameters can be found in the scene.");
                    else if (assemblyHands.graspingCreationError == 4)
                        EditorGUILayout.LabelField("To much component XdeHandParameters. Component can't decide which one to choose.");
                }
            }
            else
            {
                EditorGUILayout.PropertyField(humanRightHandProp, new GUIContent("Right hand"), true);
                EditorGUILayout.PropertyField(humanLeftHandProp, new GUIContent("Left hand"), true);
            }

            // The choice of button depends on whether both manipulators exist; with only one
            // present, the create button adds just the missing one.
            if (assemblyHands.AreManipulatorsCreated())
            {
                if (GUILayout.Button("Remove Position Based Manipulator"))
                {
                    // Once the manipulators are destroyed, the hands' attach and detach fall back
                    // to the grasping without physics.
                    assemblyHands.CleanManipulators();
                }
            }
            else
            {
                if (GUILayout.Button("Create Position Based Manipulator"))
                {
                    // Adds a manipulator on each set hand that has none, each driven by the
                    // nearest XdePositionDevice above that hand.
                    assemblyHands.CreateManipulators();
                }
            }

            if (assemblyHands.useFingers)
            {
                // The foldout state is written straight onto the component, so it is kept for each
                // component.
                assemblyHands.showAdvanceSettings = EditorGUILayout.Foldout(assemblyHands.showAdvanceSettings, "Advanced Settings");

                if (assemblyHands.showAdvanceSettings)
                {
                    EditorGUILayout.LabelField("Monitored fingers:");
                    EditorGUI.indentLevel++;
                    // Maximum widths in pixels for each finger label and its field, giving three
                    // fingers per row.
                    int labelWidth = 60;
                    int propertyWidth = 30;

                    EditorGUILayout.BeginHorizontal();
                    EditorGUILayout.LabelField("Ring", GUILayout.MaxWidth(labelWidth));
                    EditorGUILayout.PropertyField(monitorRingProp, GUIContent.none, GUILayout.MaxWidth(propertyWidth));
                    EditorGUILayout.LabelField("Index", GUILayout.MaxWidth(labelWidth));
                    EditorGUILayout.PropertyField(monitorIndexProp, GUIContent.none, GUILayout.MaxWidth(propertyWidth));
                    EditorGUILayout.LabelField("Middle", GUILayout.MaxWidth(labelWidth));
                    EditorGUILayout.PropertyField(monitorMiddleProp, GUIContent.none, GUILayout.MaxWidth(propertyWidth));
                    EditorGUILayout.EndHorizontal();

                    EditorGUILayout.BeginHorizontal();
                    EditorGUILayout.LabelField("Pinky", GUILayout.MaxWidth(labelWidth));
                    EditorGUILayout.PropertyField(monitorPinkyProp, GUIContent.none, GUILayout.MaxWidth(propertyWidth));
                    EditorGUILayout.LabelField("Thumb", GUILayout.MaxWidth(labelWidth));
                    EditorGUILayout.PropertyField(monitorThumbProp, GUIContent.none, GUILayout.MaxWidth(propertyWidth));
                    EditorGUILayout.LabelField("Palm", GUILayout.MaxWidth(labelWidth));
                    EditorGUILayout.PropertyField(monitorPalmProp, GUIContent.none, GUILayout.MaxWidth(propertyWidth));
                    EditorGUILayout.EndHorizontal();
                    EditorGUI.indentLevel--;

                    // weldToVoid can be edited only when fingers are used and the advanced
                    // settings are open.
                    EditorGUILayout.PropertyField(weldToVoidProp, new GUIContent("Weld parts to void when release"), true);
                }
            }
            // This writes back only the fields drawn through serialized properties; the foldout
            // state was already set directly on the component.
            serializedObject.ApplyModifiedProperties();
        }

        /// <summary>
        /// Fills missing hands from the XdeHandParameters in the scene by their lower-cased names:
        /// a name containing "right" sets rightHand, otherwise a name containing "left" sets
        /// leftHand. The search runs only when a hand is missing, and then any match overwrites the
        /// current value. Example: "RightHand" and "LeftHand" set both hands and return -1, a lone
        /// "RightHand" returns 0, and three objects return 1 with nothing assigned.
        /// </summary>
        private int FindHands()
        {
            if (assemblyHands.rightHand == null || assemblyHands.leftHand == null)
            {
                // With the list sorted by instance ID, the order is the same on each call, and so
                // is which of two matching names is assigned last.
                XdeHandParameters[] xahps = FindObjectsByType<XdeHandParameters>(FindObjectsSortMode.InstanceID);
                if (xahps.Length <= 2)
                {
                    for (int i = 0; i < xahps.Length; i++)
                    {
                        string hpName = xahps[i].name.ToLower();
                        if (hpName.Contains("right"))
                            assemblyHands.rightHand = xahps[i];
                        else if (hpName.Contains("left"))
                            assemblyHands.leftHand = xahps[i];
                    }
                }
                else if (xahps.Length > 2)
                    return 1;
            }

            if (assemblyHands.rightHand != null && assemblyHands.leftHand != null)
                return -1;
            else return 0;
        }

        /// <summary>
        /// Creates and adds LeapMotionHandGrasping callbacks.
        /// Right hand opened/closed and left hand opened/closed.
        /// </summary>
        public bool CreateLeapMotionHandGraspingCallbacks()
        {
            // Needs the LeapMotionTransforms found earlier and the grasping component on it;
            // without either, the result is false and nothing is added.
            if (assemblyHands.leapMotionTranforms)
            {
                XdeAsbLeapMotionHandGrasping lmhg = assemblyHands.leapMotionTranforms.GetComponent<XdeAsbLeapMotionHandGrasping>();
                if (lmhg != null)
                {
                    // Stays true only if all four listeners are added in this call. A skipped
                    // event, whose id is already set or which is null, makes the result false
                    // while the others are still attempted.
                    bool addListenerSucceed = true;
                    if (assemblyHands.listenerIdAttachR == -1 && lmhg.onRightHandClosed != null)
                    {
                        // The count is read before adding because the new listener is appended at
                        // that index: an event with 2 listeners puts this one at index 2, the
                        // index the destroy method later removes.
                        assemblyHands.listenerIdAttachR = lmhg.onRightHandClosed.GetPersistentEventCount();
                        UnityAction attachRHand = new UnityAction(assemblyHands.AttachRightHand);
                        // A persistent listener is saved with the event's serialized data, so the
                        // wiring survives reloads and appears in the event's inspector.
                        UnityEventTools.AddVoidPersistentListener(lmhg.onRightHandClosed, attachRHand);
                    }
                    else addListenerSucceed = false;

                    if (assemblyHands.listenerIdDetachR == -1 && lmhg.onRightHandOpened != null)
                    {
                        assemblyHands.listenerIdDetachR = lmhg.onRightHandOpened.GetPersistentEventCount();
                        UnityAction detachRHand = new UnityAction(assemblyHands.DetachRightHand);
                        UnityEventTools.AddVoidPersistentListener(lmhg.onRightHandOpened, detachRHand);
                    }
                    else addListenerSucceed = false;

                    if (assemblyHands.listenerIdAttachL == -1 && lmhg.onLeftHandClosed != null)
                    {
                        assemblyHands.listenerIdAttachL = lmhg.onLeftHandClosed.GetPersistentEventCount();
                        UnityAction attachLHand = new UnityAction(assemblyHands.AttachLeftHand);
                        UnityEventTools.AddVoidPersistentListener(lmhg.onLeftHandClosed, attachLHand);
                    }
                    else addListenerSucceed = false;

                    if (assemblyHands.listenerIdDetachL == -1 && lmhg.onLeftHandOpened != null)
                    {
                        assemblyHands.listenerIdDetachL = lmhg.onLeftHandOpened.GetPersistentEventCount();
                        UnityAction detachLHand = new UnityAction(assemblyHands.DetachLeftHand);
                        UnityEventTools.AddVoidPersistentListener(lmhg.onLeftHandOpened, detachLHand);
                    }
                    else addListenerSucceed = false;

                    return addListenerSucceed;
                }
            }
            return false;
        }

        /// <summary>
        /// Destroying LeapMotionHandGrasping callbacks.
        /// </summary>
        public void DestroyLeapMotionHandGraspingCallbacks()
        {
            // Removes each listener whose stored index is 0 or more from the event it was added
            // to; an id of -1 means no listener was added.
            if (assemblyHands.leapMotionTranforms)
            {
                XdeAsbLeapMotionHandGrasping lmhg = assemblyHands.leapMotionTranforms.GetComponent<XdeAsbLeapMotionHandGrasping>();
                if (lmhg != null)
                {
                    if (assemblyHands.listenerIdAttachR >= 0)
                    {
                        UnityEventTools.RemovePersistentListener(lmhg.onRightHandClosed, assemblyHands.listenerIdAttachR);
                    }
                    if (assemblyHands.listenerIdDetachR >= 0)
                    {
                        UnityEventTools.RemovePersistentListener(lmhg.onRightHandOpened, assemblyHands.listenerIdDetachR);
                    }
                    if (assemblyHands.listenerIdAttachL >= 0)
                    {
                        UnityEventTools.RemovePersistentListener(lmhg.onLeftHandClosed, assemblyHands.listenerIdAttachL);
                    }
                    if (assemblyHands.listenerIdDetachL >= 0)
                    {
                        UnityEventTools.RemovePersistentListener(lmhg.onLeftHandOpened, assemblyHands.listenerIdDetachL);
                    }
                }
            }
        }

        /// <summary>
        /// Looks for LeapMotionTransforms among the children, inactive ones included, of the right
        /// hand's parent, or of the left hand's parent when no right hand is set. If that finds
        /// nothing, a scene-wide match is accepted only when exactly one exists, and the found
        /// object is then activated.
        /// </summary>
        private bool FindLeapMotionTranforms()
        {
            Transform t = null;
            if (assemblyHands.rightHand)
                t = assemblyHands.rightHand.transform.parent;
            else if (assemblyHands.leftHand)
                t = assemblyHands.leftHand.transform.parent;

            if (t != null)
            {
                assemblyHands.leapMotionTranforms =
                    t.GetComponentInChildren<LeapMotionTransforms>(true);
            }

            if (assemblyHands.leapMotionTranforms == null)
            {
                // With two or more candidates none is chosen, and the caller reports error 0.
                LeapMotionTransforms[] lmts = FindObjectsByType<LeapMotionTransforms>(FindObjectsSortMode.None);
                if (lmts.Length == 1)
                {
                    assemblyHands.leapMotionTranforms = lmts[0];
                }
            }

            // An earlier value also counts here when no hand parent was available to search under.
            if (assemblyHands.leapMotionTranforms != null)
            {
                assemblyHands.leapMotionTranforms.gameObject.SetActive(true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reports whether the chosen LeapMotionTransforms already carries an
        /// XdeAsbLeapMotionHandGrasping component.
        /// </summary>
        private bool FindLeapMotionHandGrasping()
        {
            if (assemblyHands.leapMotionTranforms != null)
            {
                if (assemblyHands.leapMotionTranforms.GetComponent<XdeAsbLeapMotionHandGrasping>() != null)
                    return true;
                else return false;
            }
            else return false;
        }

        /// <summary>
        /// Ensures the LeapMotionTransforms object has an XdeAsbLeapMotionHandGrasping; the result
        /// is false only when no LeapMotionTransforms is set.
        /// </summary>
        private bool CreateLeapMotionHandGrasping()
        {
            if (assemblyHands.leapMotionTranforms != null)
            {
                XdeAsbLeapMotionHandGrasping lmhg = assemblyHands.leapMotionTranforms.GetComponent<XdeAsbLeapMotionHandGrasping>();
                if (lmhg == null)
                {
                    // The component is added through Undo so the editor can undo it, and its four
                    // events are created empty so the listener step finds them non-null.
                    lmhg = Undo.AddComponent<XdeAsbLeapMotionHandGrasping>(assemblyHands.leapMotionTranforms.gameObject);
                    lmhg.onLeftHandClosed = new UnityEngine.Events.UnityEvent();
                    lmhg.onLeftHandOpened = new UnityEngine.Events.UnityEvent();
                    lmhg.onRightHandOpened = new UnityEngine.Events.UnityEvent();
                    lmhg.onRightHandClosed = new UnityEngine.Events.UnityEvent();
                }
                if (lmhg != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Target is null here when the inspected component itself was deleted; only then are its
        /// listeners removed, while a plain deselection keeps them.
        /// </summary>
        private void OnDestroy()
        {
            if (Application.isEditor)
            {
                if (target == null)
                {
                    DestroyLeapMotionHandGraspingCallbacks();
                }
            }
        }
    }
}
