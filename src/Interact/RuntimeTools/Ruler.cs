/*
 * Measures the distance between two picked points and shows each measure as a two-point
 * LineRenderer with millimetre labels. BeginMeasure creates a temporary zero-length line, and
 * UpdateCurrentMeasure moves its end and rewrites its labels. EndMeasure replaces it with a
 * permanent line kept in m_lines. UpdateAllMeasures runs over the stored lines each call, turning
 * labels toward the main camera and scaling text and line width with camera distance through
 * GetSizeFromDistance. The child objects that CreateLine names (Value, AbsoluteValue,
 * DecomposedValue, X, Y, Z) are later found again by those names, so renaming any of them breaks
 * the lookups.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Interact.RuntimeTools
{
    public class Ruler : MonoBehaviour
    {
        /// <summary>
        /// Multiplier on the distance-scaled line width.
        /// </summary>
        [SerializeField]
        [Min(0.0f)]
        private float m_lineSize = 0.005f;
        /// <summary>
        /// Multiplier on the distance-scaled character size; the X, Y and Z labels use half of it.
        /// </summary>
        [SerializeField]
        [Min(0.0f)]
        private float m_textSize = 0.004f;
        /// <summary>
        /// Instantiated at the start point of every measure whose length is not zero.
        /// </summary>
        [SerializeField]
        internal GameObject m_transformGizmoPrefab = default;
        
        /// <summary>
        /// Holds finished measures only; the measure in progress is kept separately in
        /// m_currentLine.
        /// </summary>
        private List<GameObject> m_lines = default;
        private GameObject m_currentLine = default;
        /// <summary>
        /// Set by BeginMeasure and cleared by DeleteCurrentMeasure; null means no measure is in
        /// progress.
        /// </summary>
        private Vector3? m_startPos;
        private Vector3? m_endPos;

        /// <summary>
        /// Carries the label anchor's position into UpdateDecimalValueText.
        /// </summary>
        private struct RulerTransform
        {
            public Vector3 m_position;
        }

        private void Awake()
        {
            m_lines = new List<GameObject>();
        }

        private void OnDestroy()
        {
            DeleteAllMeasures();
        }

        public void BeginMeasure(Vector3 p_startingPoint)
        {
            // A point equal to Vector3.negativeInfinity is ignored, and any measure in progress
            // stays as it is.
            if (p_startingPoint.Equals(Vector3.negativeInfinity))
                return;
            m_startPos = p_startingPoint;
            // The temporary line starts at zero length, so CreateLine adds no gizmo and makes its
            // X, Y and Z labels clear.
            m_currentLine = CreateLine(m_startPos.Value, m_startPos.Value, 0.0025f, new Color32(189, 150, 26, 255));
        }
        
        public void EndMeasure(Vector3 p_endingPoint)
        {
            if (p_endingPoint.Equals(Vector3.negativeInfinity))
                return;
            m_endPos = p_endingPoint;
            // If EndMeasure is called without a prior BeginMeasure, it stores the end point and
            // returns without creating a line.
            if (!m_startPos.HasValue || !m_endPos.HasValue)
                return;
            // The permanent line is built fresh from both points rather than reusing the temporary
            // one, which is destroyed on the next line.
            m_lines.Add(CreateLine(m_startPos.Value, m_endPos.Value, 0.0025f, new Color32(41, 139, 203, 255)));
            DeleteCurrentMeasure();
            m_currentLine = null;
        }

        public void UpdateAllMeasures()
        {
            foreach (var l_line in m_lines)
            {
                RulerTransform l_rulerTransform;
                Transform l_anchor = l_line.transform.Find("Value").transform;

                //Check if main camera exists 
                if (Camera.main != null)
                {
                    l_anchor.LookAt(Camera.main.transform);
                    // LookAt aims the anchor's forward axis at the camera; the 180 degree turn
                    // reverses it so the text is not seen mirrored.
                    l_anchor.Rotate(new Vector3(0, 180, 0));
                }

                l_rulerTransform.m_position = l_anchor.position;

                var l_textMesh = (l_line.transform.Find("Value/AbsoluteValue")
                    .GetComponentInChildren<TextMesh>());
                // For example, a camera 4 m from the anchor gives 4 * 0.004 = 0.016; distances
                // below 1 m use 1 and distances above 10 m use 10.
                l_textMesh.characterSize = GetSizeFromDistance(l_rulerTransform.m_position) * m_textSize;


                var l_decimalValueTextMeshes = new TextMesh[]{
                        l_line.transform.Find("Value/DecomposedValue/X").GetComponent<TextMesh>(),
                        l_line.transform.Find("Value/DecomposedValue/Y").GetComponent<TextMesh>(),
                        l_line.transform.Find("Value/DecomposedValue/Z").GetComponent<TextMesh>(),
                    };

                var l_characterSize = l_textMesh.characterSize;
                // The X row sits ten character sizes below the total, and Y and Z each sit a
                // further ten half-size characters lower. With a size of 0.016 this gives -0.16,
                // -0.24 and -0.32.
                Vector3 positionOffsetX = new Vector3(0, -l_characterSize * 10, 0);

                float l_childCharacterSize = l_characterSize / 2;
                Vector3 l_subPointVecOffset;
                l_subPointVecOffset = new Vector3(0, -l_childCharacterSize * 10, 0);
                
                UpdateDecimalValueText(l_decimalValueTextMeshes[0], positionOffsetX, ref l_rulerTransform);
                UpdateDecimalValueText(l_decimalValueTextMeshes[1], positionOffsetX + l_subPointVecOffset, ref l_rulerTransform);
                UpdateDecimalValueText(l_decimalValueTextMeshes[2], positionOffsetX + 2 * l_subPointVecOffset, ref l_rulerTransform);

                var lineRenderer = l_line.GetComponent<LineRenderer>();
                // Each end takes its width from its own distance to the camera. For example, an
                // end 2 m away gets 2 * 0.005 = 0.01.
                lineRenderer.startWidth = GetSizeFromDistance(lineRenderer.GetPosition(0)) * m_lineSize;
                lineRenderer.endWidth = GetSizeFromDistance(lineRenderer.GetPosition(1)) * m_lineSize;
            }
        }

        public void UpdateCurrentMeasure(Vector3 p_endingPoint)
        {
            // The squared magnitude of a point with any infinite component is positive infinity,
            // so this also rejects Vector3.negativeInfinity.
            if (Single.IsPositiveInfinity(p_endingPoint.sqrMagnitude))
                return;
            if (m_currentLine == null)
                return;
            var l_endingPoint = p_endingPoint;
            var l_lineRenderer = m_currentLine.GetComponent<LineRenderer>();
            l_lineRenderer.SetPosition(1, l_endingPoint);

            l_lineRenderer.startWidth = GetSizeFromDistance(l_lineRenderer.GetPosition(0)) * m_lineSize;
            l_lineRenderer.endWidth = GetSizeFromDistance(l_lineRenderer.GetPosition(1)) * m_lineSize;


            // The label is kept at the midpoint of the two ends.
            Vector3 l_middlePosition = new Vector3(
                (l_lineRenderer.GetPosition(0).x + l_lineRenderer.GetPosition(1).x) / 2f,
                (l_lineRenderer.GetPosition(0).y + l_lineRenderer.GetPosition(1).y) / 2f,
                (l_lineRenderer.GetPosition(0).z + l_lineRenderer.GetPosition(1).z) / 2f);

            Transform l_textAnchor = m_currentLine.transform.Find("Value")?.transform;

            if (Camera.main != null && l_textAnchor != null)
            {
                l_textAnchor.LookAt(Camera.main.transform);
                l_textAnchor.Rotate(new Vector3(0, 180, 0));
                l_textAnchor.position = l_middlePosition;
            }

            if (m_startPos != null)
            {
                // Components in millimetres. For example, start (0,0,0) and end (0.1234,0,-0.05)
                // give 123, 0 and -50 after rounding, and the total 0.13314 m becomes 133 mm.
                var l_decimalSize = (l_endingPoint - m_startPos.Value) * 1000;
                
                TextMesh l_textMesh = m_currentLine.transform.Find("Value/AbsoluteValue").GetComponentInChildren<TextMesh>();
                // This is the first TextMesh below DecomposedValue, so the combined X/Y/Z text
                // goes into one label. The other two were created clear for the zero-length start,
                // so only this one shows.
                TextMesh l_decimalValueText = m_currentLine.transform.Find("Value/DecomposedValue").GetComponentInChildren<TextMesh>();

                l_textMesh.text = (Mathf.Round(Vector3.Distance(m_startPos.Value, l_endingPoint) * 1000)).ToString(CultureInfo.InvariantCulture) + " mm";
                l_decimalValueText.text = $"X = {Mathf.Round(l_decimalSize.x)}mm, " +
                                          $" Y = {Mathf.Round(l_decimalSize.y)}mm, " +
                                          $"Z = {Mathf.Round(l_decimalSize.z)}mm";


                l_textMesh.characterSize = GetSizeFromDistance(l_middlePosition) * m_textSize;
                l_decimalValueText.characterSize = GetSizeFromDistance(l_middlePosition) * m_textSize / 2;
                // Keeps the component block ten character sizes below the total as the text
                // scales.
                l_decimalValueText.transform.localPosition =  new Vector3(0, -l_textMesh.characterSize * 10, 0);
            }
        }
        
        public void DeleteAllMeasures()
        {
            // Unity's bool check is false for a null or destroyed object.
            if (m_currentLine)
                DeleteCurrentMeasure();
            // m_lines is created in Awake; this check covers calls made before that.
            if(m_lines == null)
                return;
            foreach (var l_line in m_lines)
            {
                Destroy(l_line);
            }
            m_lines.Clear();
        }
        
        public void DeleteCurrentMeasure()
        {
            Destroy(m_currentLine);
            // Clearing the start point stops UpdateCurrentMeasure from rewriting labels.
            m_startPos = null;
            m_endPos = null;
        }

        private GameObject CreateLine(Vector3 p_start, Vector3 p_end, float p_lineSize, Color p_color)
        {
            GameObject l_line = new GameObject();
            LineRenderer l_lineRenderer = l_line.AddComponent<LineRenderer>();
            GameObject l_textAnchor = new GameObject();
            GameObject l_absoluteValueTextGameObject = new GameObject();
            GameObject l_decimalValueTextGameObject = new GameObject();
            
            l_line.name = "Measure_" + m_lines.Count;
            l_lineRenderer.material.color = p_color;
            // The new object sits at the origin, so these local positions match world coordinates
            // unless the object is moved.
            l_lineRenderer.useWorldSpace = false;
            l_lineRenderer.startWidth = p_lineSize;
            l_lineRenderer.endWidth = p_lineSize;
            l_lineRenderer.SetPosition(0, p_start);
            l_lineRenderer.SetPosition(1, p_end);

            l_textAnchor.transform.parent = l_line.transform;
            l_textAnchor.name = "Value";

            l_textAnchor.transform.position = new Vector3
            (
                (l_lineRenderer.GetPosition(0).x + l_lineRenderer.GetPosition(1).x) / 2f,
                (l_lineRenderer.GetPosition(0).y + l_lineRenderer.GetPosition(1).y) / 2f,
                (l_lineRenderer.GetPosition(0).z + l_lineRenderer.GetPosition(1).z) / 2f
            );

            l_absoluteValueTextGameObject.transform.parent = l_textAnchor.transform;
            l_decimalValueTextGameObject.transform.parent = l_textAnchor.transform;
            l_absoluteValueTextGameObject.transform.localPosition = Vector3.zero;

            l_absoluteValueTextGameObject.name = "AbsoluteValue";
            l_decimalValueTextGameObject.name = "DecomposedValue";

            TextMesh l_textMesh = l_absoluteValueTextGameObject.AddComponent<TextMesh>();
            l_textMesh.anchor = TextAnchor.UpperCenter;
            l_textMesh.text = (Mathf.Round(Vector3.Distance(p_start, p_end) * 1000)).ToString(CultureInfo.InvariantCulture) + " mm";
            l_textMesh.color = Color.black;
            l_textMesh.fontSize = 100;
            l_textMesh.characterSize = 0.005f;

            Vector3 l_decimalValueVec = (p_end - p_start) * 1000;
            float l_measuredDistance = Vector3.Distance(p_start, p_end);
            // A zero-length measure, such as the temporary line at BeginMeasure, gets no gizmo and
            // clear component labels.
            bool l_mesureIsSizeable = !Mathf.Approximately(l_measuredDistance, 0);
            
            if (l_mesureIsSizeable)
            {
                ShowTransform(p_start, l_line, l_measuredDistance);
            }
                


            Vector3 positionOffsetX = new Vector3(0, -l_textMesh.characterSize * 10, 0);

            float l_childCharacterSize = l_textMesh.characterSize / 2;
            Vector3 l_subPointVecOffset;
            l_subPointVecOffset = new Vector3(0, -l_childCharacterSize * 10, 0);

            // X, Y and Z are drawn red, green and blue, one colour per axis.
            Color l_decimalValueColor = l_mesureIsSizeable ? Color.red : Color.clear;
            CreateDecimalValueText(l_decimalValueTextGameObject, "X", Mathf.Round(l_decimalValueVec.x).ToString(), l_childCharacterSize, 
                positionOffsetX, l_decimalValueColor);
            
            l_decimalValueColor = l_mesureIsSizeable ? Color.green : Color.clear;
            CreateDecimalValueText(l_decimalValueTextGameObject, "Y", Mathf.Round(l_decimalValueVec.y).ToString(), l_childCharacterSize, 
                positionOffsetX + l_subPointVecOffset, l_decimalValueColor);
            
            l_decimalValueColor = l_mesureIsSizeable ? Color.blue : Color.clear;
            CreateDecimalValueText(l_decimalValueTextGameObject, "Z", Mathf.Round(l_decimalValueVec.z).ToString(), l_childCharacterSize,
                positionOffsetX + 2 * l_subPointVecOffset, l_decimalValueColor);
            
            l_decimalValueTextGameObject.transform.localPosition = Vector3.zero;
            if (Camera.main != null)
            {
                l_textAnchor.transform.LookAt(Camera.main.transform);
            }
            // The turn happens after LookAt, when there is a camera, or on its own when there is
            // none.
            l_textAnchor.transform.Rotate(new Vector3(0, 180, 0));
            return l_line;
        }

        private void ShowTransform(Vector3 p_position, GameObject p_parent, float p_measuredDistance)
        {
            GameObject l_rulerTransform = Instantiate(m_transformGizmoPrefab);
            l_rulerTransform.name = "MeasureCoordinateSystem";
            l_rulerTransform.transform.position = p_position;
            l_rulerTransform.transform.SetParent(p_parent.transform, true);
            
            var l_minimalScale = new Vector3(1, 1, 1);
            // The gizmo keeps full size for measures longer than 0.98 m and shrinks in proportion
            // below that. For example, 0.49 m scales it to 0.5.
            l_rulerTransform.transform.localScale = p_measuredDistance > 0.98f ? 
                l_minimalScale : l_minimalScale * p_measuredDistance/0.98f;
        }

        /// <summary>
        /// Only changes size and position; the label text stays as it was.
        /// </summary>
        private void UpdateDecimalValueText(TextMesh p_decomposedValueText, Vector3? p_positionOffset, ref RulerTransform p_rulerTransform)
        {
            p_positionOffset ??= Vector3.zero;
            p_decomposedValueText.characterSize = GetSizeFromDistance(p_rulerTransform.m_position) * m_textSize / 2;
            p_decomposedValueText.transform.localPosition = p_positionOffset.Value;
        }

        /// <summary>
        /// The offset defaults to zero and the colour to black; the text reads, for example, "X =
        /// 123 mm".
        /// </summary>
        internal static TextMesh CreateDecimalValueText(GameObject p_go, string p_key, string p_keyValueAsString,
            float p_characterSize, Vector3? p_positionOffset = null, Color? p_textColor = null)
        {
            GameObject l_subTextObj = new GameObject(p_key)
            {
                transform = { parent = p_go.transform }
            };
            p_positionOffset ??= Vector3.zero;
            p_textColor ??= Color.black;
            
            l_subTextObj.transform.position = p_positionOffset.Value;
            TextMesh l_textMesh = l_subTextObj.AddComponent<TextMesh>();
            l_textMesh.anchor = TextAnchor.UpperCenter;
            l_textMesh.text = $"{p_key} = {p_keyValueAsString} mm";
            l_textMesh.color = p_textColor.Value;
            l_textMesh.fontSize = 100;
            l_textMesh.characterSize = p_characterSize;
            return l_textMesh;
        }

        /// <summary>
        /// Returns the camera distance clamped to between 1 and 10, or 1 when there is no main
        /// camera. For example, 0.4 m gives 1, 3.5 gives 3.5 and 25 gives 10.
        /// </summary>
        private static float GetSizeFromDistance(Vector3 p_pos)
        {
            float l_dist = 1;

            if (Camera.main != null)
            {
                l_dist = Vector3.Distance(Camera.main.transform.position, p_pos);
            }

            if (l_dist < 1)
            {
                l_dist = 1;
            }

            if (l_dist > 10)
            {
                l_dist = 10;
            }

            return l_dist;
        }
    }    
}
