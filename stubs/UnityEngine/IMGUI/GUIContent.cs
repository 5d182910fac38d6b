// Stand-in for the Unity engine IMGUI: GUIContent (text, image, tooltip of a control).
using System;

namespace UnityEngine
{
    [Serializable]
    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");

        public string text { get; set; } = string.Empty;
        public Texture image { get; set; }
        public string tooltip { get; set; } = string.Empty;

        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(Texture image, string tooltip) { this.image = image; this.tooltip = tooltip; }
        public GUIContent(string text, Texture image, string tooltip) { this.text = text; this.image = image; this.tooltip = tooltip; }
        public GUIContent(GUIContent src) { text = src.text; image = src.image; tooltip = src.tooltip; }

        internal static string TextOf(GUIContent c) => c == null ? "" : (c.text ?? "");
        public override string ToString() => text;
    }
}
