/*
 * Stores a length internally in millimetres and exposes it in millimetres or inches, converting
 * with 25.4 mm per inch on every read and write. Instances come only from FromMm or FromIn, and
 * ToString renders either unit with two decimals. A shared GUI style with a grey one-pixel
 * background is kept for drawing such values as labels.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Interact.CustomTools
{
    [Serializable]
    class Length
    {
        /// <summary>
        /// Rebuilt by ResetStatics at subsystem registration, so each play session gets a fresh
        /// style and background texture.
        /// </summary>
        public static GUIStyle textStyle = CreateTextStyle();
        
        /// <summary>
        /// Always in millimetres; the inch property is derived from it on each access.
        /// </summary>
        [UnityEngine.SerializeField] private float m_value;

        Length()
        {
        }

        public float AsIn
        {
            // Example: 50.8 mm reads as 50.8 / 25.4 = 2 in.
            get => m_value / 25.4f;
            set => m_value = value * 25.4f;
        }

        public float AsMm
        {
            get => m_value;
            set => m_value = value;
        }

        public static Length FromMm(float p_mm) => new Length { AsMm = p_mm };
        public static Length FromIn(float p_in) => new Length { AsIn = p_in };

        private static GUIStyle CreateTextStyle()
        {
            return new GUIStyle
            {
                normal = { textColor = Color.white, background = CreateBackgroundTexture() },
                alignment = TextAnchor.MiddleCenter,
                padding = { left = 2, right = 2, top = 2, bottom = 2 }
            };
        }

        private static Texture2D CreateBackgroundTexture()
        {
            // A single pixel stretched as background gives a flat grey box; Apply uploads the
            // pixel change before the texture is used.
            var tex = new Texture2D(1, 1);
            tex.SetPixel(0, 0, Color.gray);
            tex.Apply();
            return tex;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            textStyle = CreateTextStyle();
        }

        public override string ToString()
        {
            return ToString(MeasureUnit.METRIC);
        }

        public string ToString(MeasureUnit p_unit)
        {
            // Invariant culture keeps a dot as decimal separator in every locale; e.g. 50.8 mm
            // with IMPERIAL gives "2.00 in". Any other enum value throws.
            return p_unit switch
            {
                MeasureUnit.METRIC => AsMm.ToString("0.00", CultureInfo.InvariantCulture) + " mm",
                MeasureUnit.IMPERIAL => AsIn.ToString("0.00", CultureInfo.InvariantCulture) + " in",
                _ => throw new NotImplementedException()
            };
        }
    }
}
