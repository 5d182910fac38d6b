// Stand-in for the Unity engine IMGUI: GUIStyle, GUIStyleState, GUISkin (style data; nothing renders).
using System;

namespace UnityEngine
{
    public enum TextClipping { Overflow = 0, Clip = 1, Ellipsis = 2 }

    [Serializable]
    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Texture2D[] scaledBackgrounds { get; set; } = new Texture2D[0];
        public Color textColor { get; set; } = Color.black;

        internal GUIStyleState Clone() => new GUIStyleState { background = background, scaledBackgrounds = (Texture2D[])scaledBackgrounds?.Clone(), textColor = textColor };
    }

    [Serializable]
    public class GUIStyle
    {
        public string name { get; set; } = string.Empty;
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public TextClipping clipping { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; } = true;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name;
            normal = other.normal.Clone(); hover = other.hover.Clone(); active = other.active.Clone();
            margin = Copy(other.margin); padding = Copy(other.padding);
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; clipping = other.clipping;
            fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight; stretchWidth = other.stretchWidth;
        }

        static RectOffset Copy(RectOffset r) => r == null ? new RectOffset() : new RectOffset(r.left, r.right, r.top, r.bottom);

        // A named style of the current skin (as GUIStyle("label") / the implicit string conversion give).
        public static implicit operator GUIStyle(string str) => GUI.skin.FindStyle(str) ?? new GUIStyle { name = str };

        // Size of a content with a plain font model: 0.6 em per character, 1.25 em per line.
        public Vector2 CalcSize(GUIContent content)
        {
            string text = GUIContent.TextOf(content);
            int lines = 1, longest = 0, cur = 0;
            foreach (char ch in text)
            {
                if (ch == '\n') { lines++; longest = Math.Max(longest, cur); cur = 0; }
                else cur++;
            }
            longest = Math.Max(longest, cur);
            float em = fontSize > 0 ? fontSize : 12;
            float w = fixedWidth > 0 ? fixedWidth : longest * em * 0.6f + padding.horizontal + (content?.image != null ? content.image.width : 0);
            float h = fixedHeight > 0 ? fixedHeight : lines * em * 1.25f + padding.vertical;
            return new Vector2(w, h);
        }

        public override string ToString() => name;
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
        public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
        public GUIStyle textArea { get; set; } = new GUIStyle { name = "textarea" };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button" };
        public GUIStyle horizontalSlider { get; set; } = new GUIStyle { name = "horizontalslider" };

        public GUIStyle FindStyle(string styleName)
        {
            // Only these six styles are searched, so names such as toggle give null here, unlike
            // Unity's fuller skin.
            foreach (GUIStyle s in new[] { box, label, textField, textArea, button, horizontalSlider })
                if (string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return new GUIStyle(s);
            return null;
        }
    }
}
