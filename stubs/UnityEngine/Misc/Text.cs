// Stand-in for the Unity engine: FontStyle, TextAnchor, Font, TextMesh (text kept as data).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Plain enums, and a TextMesh that only keeps its settings as data.
    /// </summary>
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "Hello World";
        public int fontSize { get; set; }
        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
        public float characterSize { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
    }
}
