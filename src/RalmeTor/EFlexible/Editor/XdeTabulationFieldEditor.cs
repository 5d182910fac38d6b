using UnityEngine;
using System.Collections.Generic;
using UnityEditor;

using RalmeTor.Core;
using static RalmeTor.Core.TabulatedRaw;

namespace RalmeTor.EFlexible.Editor
{
    /// <summary>
    /// Inspector with a two-step import: pick and parse a file, then choose one line and apply it
    /// to the field.
    /// </summary>
    [CustomEditor(typeof(XdeTabulationField))]
    public class XdeTabulationFieldEditor : UnityEditor.Editor
    {
        TabulationParser parser;

        int lineIndex;
        /// <summary>
        /// Display names for the popup, filled only when parsing succeeds.
        /// </summary>
        string[] lineNames;

        public override void OnInspectorGUI()
        {
            if (this.parser == null)
            {
                // Choose and parse file button only when  no parser
                if (GUILayout.Button("Import from file"))
                {
                    string path = EditorUtility.OpenFilePanel("Select tabulation file", "", "dat");

                    if (path != null)
                    {
                        parser = new TabulationParser();
                        if (parser.ProcessFile(path))
                        {
                            lineNames = parser.GetLinesNames();
                        }
                        else
                        {
                            // A failed parse drops the parser so the import button appears again.
                            parser = null;
                        }
                    }
                }
            }
            else
            {
                // show a dropdown box of tabulation lines and "confirm" button when a parser is defined
                EditorGUILayout.BeginHorizontal();
                // lineIndex is kept across imports, so it indexes whatever lineNames the latest
                // parse produced.
                lineIndex = EditorGUILayout.Popup(new GUIContent("selected Line"), lineIndex, lineNames);
                if (GUILayout.Button("Apply"))
                {
                    this.FillTable(parser.GetLine(lineIndex), this.target as XdeTabulationField);
                    // The target was changed directly, so the serialized copy is refreshed and the
                    // asset marked dirty to keep the edit.
                    this.serializedObject.Update();
                    EditorUtility.SetDirty(this.target);

                    // job done
                    this.parser = null;
                }
                EditorGUILayout.EndHorizontal();
            }

            base.DrawDefaultInspector();
        }

        /// <summary>
        /// Rebuilds the grid values and bounds from one tabulated line; expects at least one level,
        /// and the first level's point count and x range are used for every level.
        /// </summary>
        void FillTable(TabulatedLine line, XdeTabulationField field)
        {
            if (line == null)
            {
                Debug.LogError("line not present or invalid");
                return;
            }

            // the first one give use all horizontal data information
            // we assume that it is coherent across all vertical levels
            TabulatedLevel level = line.levels[0];

            // to understand data
            // x is to used vs continous axe value
            // y is the curvilinear x coord 
            // z is the signed curvilinear y coord (sign is for distinguing z<0 (lower wall) and z>0 (upper wall))
            float near_bound = level.pointData[0].x;
            // Horizontal bounds come from the first and last points of the first level only.
            float far_bound = level.pointData[level.pointData.Count - 1].x;

            float lower_bound = level.verticalDistance;
            // Vertical bounds assume levels are ordered by verticalDistance.
            float upper_bound = line.levels[line.levels.Count - 1].verticalDistance;

            field.parameters.near_bound = near_bound;
            field.parameters.far_bound = far_bound;

            field.parameters.lower_bound = lower_bound;
            field.parameters.upper_bound = upper_bound;

            field.parameters.verticalResolution = line.levels.Count;
            field.parameters.horizontalResolution = level.pointData.Count;

            field.values =
                    new List<TGridValue>();

            for (int n = 0; n < line.levels.Count; n++)
            {
                TabulatedLevel cur_level = line.levels[n];

                float vaxisPos = cur_level.verticalDistance;

                for (int h = 0; h < cur_level.nbHorizPoints; h++)
                {
                    Vector3 point = cur_level.pointData[h];

                    TGridValue val = new TGridValue();
                    val.hIndex = h;
                    val.vIndex = n;

                    float x = point.y;
                    float y = point.z;

                    
                    // Yields NaN when |x| > |y|; the result is always zero or negative.
                    float z = -Mathf.Sqrt(y * y - x * x);

                    val.forceA = new Vector2(x, z);
                    val.forceB = Vector2.zero;

                    field.values.Add(val);
                }
            }
        }
    }
}
