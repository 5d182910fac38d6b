/*
 * Editor window, opened from the hierarchy context menu, that replaces one XdeJoint component on a
 * GameObject with a joint of another type. In change mode every other listed type is offered; in
 * relax mode only the types a fixed table allows for the source type are offered. The menu
 * commands hand the clicked object to PrepareWindow, which stores its joints on the window and
 * runs Init to build the source and destination lists. OnGUI then lets the user pick both and
 * passes the chosen joint and type name to XdeJointSwapper.Swap. fromIndex indexes joints and
 * selectedJoints, and destIndex indexes destJointNames.
 */
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    public class XdeJointSwapWindow : EditorWindow
    {
        GameObject targetObject;
        XdeJoint[] joints;
        //true if joint converting when relaxing a kcl original constraint
        bool relaxingMode;

        #region menu
        [MenuItem("GameObject/Xde/Change Joint", false, 11)]
        public static void OpenSwapWindow(MenuCommand command)
        {
            // context is the object the menu was invoked on; without a GameObject nothing opens.
            var item = command.context as GameObject;
            if (item == null)
                return;
            PrepareWindow(item, false);
        }

        [MenuItem("GameObject/Xde/Relax Joint", false, 11)]
        public static void OpenSwapWindowRelax(MenuCommand command)
        {
            var item = command.context as GameObject;
            if (item == null)
                return;
            PrepareWindow(item, true);
        }

        private static void PrepareWindow(GameObject go, bool relaxMode)
        {
            // Objects with no XdeJoint never open the window.
            var joints = go.GetComponents<XdeJoint>();
            if (joints.Length == 0)
                return;
            // GetWindow reuses an open instance, so every field is overwritten and Init is rerun,
            // resetting any earlier choice.
            var window = GetWindow<XdeJointSwapWindow>("Swap joint", true);
            window.targetObject = go;
            window.joints = joints;
            window.relaxingMode = relaxMode;
            // Init must run before the first OnGUI, which reads joints, destJointNames and the
            // name fields Init fills.
            window.Init();
            window.Show();
        }
        #endregion

        #region UI
        #region joint dropdown
        /// <summary>
        /// Destination type names for the selected source joint. This is null in relax mode when
        /// the source type has no table entry, which hides the destination popup.
        /// </summary>
        string[] destJointNames;
        /// <summary>
        /// Source labels for the popup, filled only when the object has several joints;
        /// selectedJointType is filled only when it has one.
        /// </summary>
        string[] selectedJoints;
        string selectedJointType;
        int destIndex = 0;
        int fromIndex = 0;

        void Init()
        {
            fromIndex = 0;
            destIndex = 0;
            // Destinations start from joints[0], matching fromIndex reset to 0 above.
            if (!relaxingMode)
                PrepareJointTypes(joints[0]);
            else
                PrepareRelaxTypes(joints[0]);
            if (joints.Length > 1)
            {
                selectedJoints = new string[joints.Length];
                for (int i = 0; i < joints.Length; i++)
                {
                    selectedJoints[i] = joints[i].GetType().Name;
                }
            }
            else
                selectedJointType = joints[0].GetType().Name;
        }

        private void PrepareJointTypes(XdeJoint from)
        {
            string[] allJointNamesArray = new string[]
            {
                "XdeBallJoint",
                "XdeCardanJoint",
                "XdeCubicJoint",
                "XdeCylindricalJoint",
                "XdeFixedJoint",
                "XdeFreeJoint",
                "XdeHelicalJoint",
                "XdeHingeJoint",
                "XdePlanarJoint",
                "XdeLineOnPlaneJoint",
                "XdePrismaticJoint",
                "XdePointOnLineJoint",
                "XdePointOnPlaneJoint",
                "XdeRectangularJoint"
            };
            // Capacity is one less than the full list because the source's own type is dropped;
            // for XdeHingeJoint, 13 of the 14 names remain. A type missing from the list keeps all
            // 14.
            List<string> names = new List<string>(allJointNamesArray.Length - 1);
            string typename = from.GetType().Name;
            foreach (var name in allJointNamesArray)
                if (name != typename)
                    names.Add(name);
            destJointNames = names.ToArray();
        }

        /// <summary>
        /// Maps a source joint type to the types it may be relaxed into; types without an entry
        /// cannot be relaxed.
        /// </summary>
        static Dictionary<string, string[]> relaxingDictionnary = new Dictionary<string, string[]>()
        {
            { "XdeFixedJoint", new string[]
                {
                    "XdeBallJoint",
                    "XdeCardanJoint",
                    "XdeCubicJoint",
                    "XdeCylindricalJoint",
                    "XdeHingeJoint",
                    "XdePlanarJoint",
                    "XdeLineOnPlaneJoint",
                    "XdePrismaticJoint",
                    "XdePointOnLineJoint",
                    "XdePointOnPlaneJoint",
                    "XdeRectangularJoint"
                }
            },
            { "XdeHingeJoint", new string[] {
                "XdeBallJoint",
                "XdeCardanJoint",
                "XdeCylindricalJoint",
                "XdePlanarJoint",
                "XdeLineOnPlaneJoint",
                "XdePointOnLineJoint",
                "XdePointOnPlaneJoint"
                }
            },
            {"XdePrismaticJoint", new string[] {
                "XdeCubicJoint",
                "XdeCylindricalJoint",
                "XdePlanarJoint",
                "XdeLineOnPlaneJoint",
                "XdePrismaticJoint",
                "XdePointOnLineJoint",
                "XdePointOnPlaneJoint",
                "XdeRectangularJoint"
                }
            },
            { "XdeBallJoint", new string[]
                {
                    "XdePointOnLineJoint",
                    "XdePointOnPlaneJoint"
                }
            }
        };
        private void PrepareRelaxTypes(XdeJoint from)
        {
            string typename = from.GetType().Name;
            // A null result tells OnGUI to show the cannot-relax messages and skip the destination
            // popup.
            if (relaxingDictionnary.ContainsKey(typename))
                destJointNames = relaxingDictionnary[typename];
            else
                destJointNames = null;
        }
        #endregion

        private void OnGUI()
        {
            if (!relaxingMode)
            {
                if (joints.Length == 1)
                {
                    EditorGUILayout.LabelField("Modify " + selectedJointType);
                    fromIndex = 0;
                }
                else
                {
                    // The destination list is rebuilt only when the source selection changes, and
                    // destIndex is reset to 0 at the same time.
                    EditorGUI.BeginChangeCheck();
                    fromIndex = EditorGUILayout.Popup(new GUIContent("Modify joint"), fromIndex, selectedJoints);
                    if (EditorGUI.EndChangeCheck())
                    {
                        PrepareJointTypes(joints[fromIndex]);
                        destIndex = 0;
                    }
                }
            }
            else
            {
                if(joints.Length == 1)
                {
                    if(destJointNames == null)
                        EditorGUILayout.LabelField("Can't relax " + selectedJointType);
                    else
                        EditorGUILayout.LabelField("Relax " + selectedJointType);
                    fromIndex = 0;
                }
                else
                {
                    // Resetting destIndex keeps it inside the new list. For example, index 5 in
                    // the 11-entry XdeFixedJoint list would overrun the 2-entry XdeBallJoint list.
                    EditorGUI.BeginChangeCheck();
                    fromIndex = EditorGUILayout.Popup(new GUIContent("Relax joint"), fromIndex, selectedJoints);
                    if (EditorGUI.EndChangeCheck())
                    {
                        PrepareRelaxTypes(joints[fromIndex]);
                        destIndex = 0;
                    }

                    if (destJointNames == null)
                        EditorGUILayout.LabelField("No suitable suggestion for selected joint");
                }
                
            }

            // Without a destination list, only Cancel is offered.
            if (destJointNames != null)
            {
                destIndex = EditorGUILayout.Popup(new GUIContent("To Joint type"), destIndex, destJointNames);
                if (GUILayout.Button("Change joint"))
                {
                    // fromIndex picks the joint instance and destIndex picks the type name; the
                    // window closes right after the swap.
                    XdeJointSwapper.Swap(joints[fromIndex], destJointNames[destIndex]);
                    Close();
                }
            }

            if (GUILayout.Button("Cancel"))
            {
                Close();
            }
        }
        #endregion
    }
}
