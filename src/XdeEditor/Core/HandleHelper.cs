/*
 * Scene-view helper that draws a direction as a dotted line through a point plus an arrow cap
 * pointing along that direction.
 */
using UnityEditor;
using UnityEngine;

namespace XdeEditor.Core
{
    public class HandleHelper
    {

        public static void DrawAxis(Vector3 origin, Vector3 dir, float scale, float space)
        {
            // A zero direction can't be normalized or turned into a LookRotation, so nothing is
            // drawn. With scale 1, the line runs from 3 units behind origin to 3 units ahead and
            // the arrow is 1.5 long.
            if (dir != Vector3.zero)
            {
                Vector3 normalized = dir.normalized;
                Handles.DrawDottedLine(origin - normalized * 3 * scale, origin + normalized * 3 * scale, space);
                Handles.ArrowHandleCap(0, origin, Quaternion.LookRotation(dir, Vector3.up), scale * 1.5f, EventType.Repaint);
            }
        }
    }
}
