using System.Text;
using UnityEngine;
using RalmeTor.Core.Utils;

namespace RalmeTor.Ergo
{
    /// <summary>
    /// A component to export <see cref="XdeVisualField"/> data: the visual field frame and the
    /// objects seen, one line per record step.
    /// </summary>
    public class XdeVisualFieldExporter : XdeCustomExporter
    {
        public XdeVisualField visualField;

        void Reset()
        {
            visualField = GetComponent<XdeVisualField>();
        }

        protected override void InitDataTitles()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SingleTitleToString("Time"));
            sb.Append(TransformTitleToString("Visual Field"));
            sb.Append(SingleTitleToString("Num Visible Objects"));
            sb.Append(SingleTitleToString("Visible Objects"));
            dataTitles = sb.ToString();
        }

        protected override string WriteData()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(FloatToString(recordTime));
            sb.Append(TransformToString(visualField.transform));
            sb.Append(IntToString(visualField.visibleObjects.Count));
            // Names are joined with "/" into one cell, as the skeleton collision exporter does.
            foreach (GameObject go in visualField.visibleObjects)
                sb.Append((go ? go.name : " ") + "/");
            sb.Append(dataDelim);
            return sb.ToString();
        }

        protected override void ReadData(string[] data)
        {
            // Index 0 holds the time column.
            int index = StringToTransform(data, 1, visualField.transform);
            int count = 0;
            index = StringToInt(data, index, ref count);
            visualField.visibleObjects.Clear();
            foreach (string name in data[index].Split('/'))
            {
                GameObject go = name.Trim().Length > 0 ? GameObject.Find(name) : null;
                if (go != null)
                    visualField.visibleObjects.Add(go);
            }
        }
    }
}
