/*
 * Keeps a length as a single millimetre value and converts to and from inches at 25.4 mm per inch.
 * Instances are built through FromMm or FromIn and printed with two decimals in a chosen unit.
 */
using System;
using UnityEngine;

namespace InteractEditor.CustomTools
{
    [Serializable]
    internal class Length
    {
        [SerializeField]
        private float m_value;

        /// <summary>
        /// Private so other code creates instances through FromMm or FromIn.
        /// </summary>
        private Length() { }

        public float AsIn
        {
            // Inches are derived on read, so a stored 50.8 mm reads as 2 in.
            get => m_value / 25.4f;
            set => m_value = value * 25.4f;
        }

        public float AsMm
        {
            get => m_value;
            set => m_value = value;
        }

        public static Length FromMm(float p_mm)
        {
            return new Length { AsMm = p_mm };
        }

        public static Length FromIn(float p_in)
        {
            return new Length { AsIn = p_in };
        }

        public override string ToString()
        {
            // With no unit given, the text is in millimetres.
            return ToString(Interact.MeasureUnit.METRIC);
        }

        public string ToString(Interact.MeasureUnit p_unit)
        {
            switch (p_unit)
            {
                // Invariant culture keeps a dot as the decimal separator whatever the system
                // locale, so 3.5 mm prints as "3.50 mm".
                case Interact.MeasureUnit.METRIC: return AsMm.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " mm";
                case Interact.MeasureUnit.IMPERIAL: return AsIn.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " in";
                // Any unit other than these two throws.
                default: throw new NotImplementedException();
            }
        }

        public static GUIStyle textStyle = new GUIStyle { normal = { textColor = Color.white, background = Texture2D.linearGrayTexture }, alignment = TextAnchor.MiddleCenter, padding = { left = 2, right = 2, top = 2, bottom = 2 } };
    }
}
