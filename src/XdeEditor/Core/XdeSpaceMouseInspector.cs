/*
 * Inspector for XdeSpaceMouse that adds device queries under the default fields. While physics is
 * running and the component is active and enabled, a button asks the component for its spacemouse
 * type and shows the answer. Otherwise a button lists the spacemice found through
 * XdeSpaceMouseBridge. Both results are cached in fields on the inspector and kept across
 * repaints.
 */
using UnityEditor;
using UnityEngine;
using System.Collections.Generic;
using RalmeTor.Core;
using System.Text;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeSpaceMouse))]
    public class XdeSpaceMouseInspector : Editor
    {
        string spacemouseList;
        string spacemouseType;
        /// <summary>
        /// The type query runs outside the GUI pass: the inspector returns before it finishes, and
        /// the label updates on the repaint that follows it.
        /// </summary>
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();
            if (XdeSceneInspector.IsPhysicActive)
            {
                XdeSpaceMouse script = target as XdeSpaceMouse;
                if (script.isActiveAndEnabled)
                {
                    if (GUILayout.Button("Refresh spacemouse type"))
                    {
                        RefreshSpacemouseType(script);
                    }

                    // null means no query has finished yet, so nothing is shown; an empty string
                    // means no device matched, so the error line is shown.
                    if (spacemouseType != null)
                    {
                        if (spacemouseType == "")
                            GUILayout.Label("Spacemouse not found (not enough spacemouse plugged to the computer ?)", InteractionStyles.ErrorStyle);
                        else
                            GUILayout.Label(spacemouseType);
                    }
                }
            }
            else
            {
                // Once the list has been built, the button is no longer drawn and the cached text
                // stays, so the list is queried only once per inspector.
                if (spacemouseList == null && GUILayout.Button("List available spacemouse"))
                {
                    int count = XdeSpaceMouseBridge.SpacemouseCount();
                    StringBuilder sb = new StringBuilder();
                    // The first line gives the count, and each device's info follows on its own
                    // line. For example, two devices give three lines.
                    sb.Append(count).Append(" spacemouse(s) found");
                    for (int i = 0; i < count; ++i)
                    {
                        sb.Append("\n").Append(XdeSpaceMouseBridge.GetSpacemouseInfo(i));
                    }

                    spacemouseList = sb.ToString();
                }

                if (spacemouseList != null)
                {
                    GUILayout.Label(spacemouseList);
                }
            }
        }

        /// <summary>
        /// async void lets the button's click return at once; the result is stored in the field
        /// when the query completes.
        /// </summary>
        private async void RefreshSpacemouseType(XdeSpaceMouse script)
        {
            spacemouseType = await script.GetSpacemouseTypeAsync();
            Repaint();
        }
    }
}
