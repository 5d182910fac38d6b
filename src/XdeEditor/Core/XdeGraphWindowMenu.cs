using UnityEngine;

using UnityEditor;
namespace XdeEditor.Core
{
    /// <summary>
    /// Menu-only holder; the menu priority 100 matches the Check Scene entry, so both sit in the
    /// same group.
    /// </summary>
    public class XdeGraphWindowMenu
    {
        /// <summary>
        /// show the XDE grah window
        /// </summary>
        [MenuItem("XDE/Show graph", false, 100)]
        private static void ShowGraphWindow()
        {
            XdeGraphWindow.ShowGraphWindow();
        }


    }
}
