// Stands in for the point-cloud SDK's appearance and field-colouring components (xde.unity OctopclAppearance, OctopclSimpleAppearance, OctopclFields) and their enums.
using System;
using UnityEngine;
using xde.unity.editor;

namespace xde.unity
{
    public enum Appearance { adaptive_points, Servertree, Splat, Octree_Hybrid, Octree_Hybrid_LOD, Mesh, ELEVATION }

    /// <summary>Screen-space post process; EDL is eye-dome lighting (both spellings are used by the callers).</summary>
    public enum PostProcess { None, EDL, Edl = EDL }

    /// <summary>How the cloud is drawn. Nothing renders here: the settings are kept and UpdateMaterial only checks them.</summary>
    public class OctopclAppearance : MonoBehaviour
    {
        public Appearance appearance = Appearance.Servertree;
        [NonSerialized] public Appearance[] supported_appearance = (Appearance[])Enum.GetValues(typeof(Appearance));
        public Colors colors = Colors.RGB;
        public PostProcess postProcess = PostProcess.None;
        public bool locked;
        public float _splat_size = 1f;
        public int _min_depth_splat_size = 0;
        public float _gradientSize = 1f;
        public Texture2D _gradientTx;
        public float _edlRadius = 1f;
        public float _edlMagnitude = 1f;

        public int AppearanceIndex(Appearance a) { return Math.Max(0, Array.IndexOf(supported_appearance, a)); }

        /// <summary>Gradient colouring spans the height of the cloud.</summary>
        public void GradientAutoSize()
        {
            OctopclAbstractTree tree = GetComponent<OctopclAbstractTree>();
            if (tree != null && tree.Cloud != null && tree.pc_extend.y > 0)
                _gradientSize = tree.pc_extend.y;
        }

        public void UpdateMaterial()
        {
            if (_splat_size < 0) _splat_size = 0;
            if (_gradientSize <= 0) _gradientSize = 1f;
        }
    }

    /// <summary>Appearance of a small in-memory cloud (settings kept; nothing renders).</summary>
    public class OctopclSimpleAppearance : MonoBehaviour
    {
        public Appearance appearance = Appearance.Splat;
        [NonSerialized] public Appearance[] supported_appearance = { Appearance.Splat, Appearance.Mesh };
        public PostProcess postProcess = PostProcess.None;
        public bool locked;
        public float _splat_size = 1f;

        public int AppearanceIndex(Appearance a) { return Math.Max(0, Array.IndexOf(supported_appearance, a)); }

        public void UpdateMaterial()
        {
            if (_splat_size < 0) _splat_size = 0;
        }
    }

    /// <summary>Colours the cloud's points by one of its fields (colour, normals, distance, ambient, scalar); the display colours are computed for real.</summary>
    public class OctopclFields : MonoBehaviour
    {
        public Field field = Field.Color;
        public COLORMAP colormap = COLORMAP.JET;
        [NonSerialized] public Field[] _supported_fields = (Field[])Enum.GetValues(typeof(Field));
        [NonSerialized] public COLORMAP[] _supported_colormaps = (COLORMAP[])Enum.GetValues(typeof(COLORMAP));
        public float _min_distance = 0f;
        public float _max_distance = 1f;
        public bool _limited_colormap;
        public float _min_scalar = 0f;
        public float _max_scalar = 1f;
        public int _nbColorPositions = 2;
        public ColorPos[] _colorPosition = { new ColorPos(0f, Color.blue), new ColorPos(1f, Color.red) };

        PointSet Cloud
        {
            get
            {
                OctopclAbstractTree tree = GetComponent<OctopclAbstractTree>();
                return tree != null ? tree.Cloud : null;
            }
        }

        public int ColorMapIndex(COLORMAP c) { return Math.Max(0, Array.IndexOf(_supported_colormaps, c)); }

        public bool IsFieldAvailable(Field f)
        {
            PointSet c = Cloud;
            if (c == null) return false;
            switch (f)
            {
                case Field.Distance: return c.distances != null;
                case Field.Scalar: return c.scalars != null;
                case Field.Ambient: return false;
                default: return true;
            }
        }

        public void ShowColors()
        {
            PointSet c = Cloud;
            if (c != null) c.display = c.colors.ToArray();
        }

        public void ShowNormals()
        {
            PointSet c = Cloud;
            if (c == null) return;
            // Normals are not stored: the direction from the cloud's centre stands for them.
            Vector3 center = c.LocalBounds().center;
            c.display = new Color[c.Count];
            for (int i = 0; i < c.Count; i++)
            {
                Vector3 n = (c.points[i] - center).normalized;
                c.display[i] = new Color(Mathf.Abs(n.x), Mathf.Abs(n.y), Mathf.Abs(n.z));
            }
        }

        public void ShowAmbientColors() { ShowColors(); }

        public void ShowDistanceColors() { ShowValues(Cloud?.distances, _min_distance, _max_distance); }

        public void ShowScalarColors() { ShowValues(Cloud?.scalars, _min_scalar, _max_scalar); }

        void ShowValues(float[] values, float min, float max)
        {
            PointSet c = Cloud;
            if (c == null || values == null) return;
            c.display = new Color[c.Count];
            for (int i = 0; i < c.Count; i++)
            {
                float v = values[i];
                // A limited colour map greys the points outside [min, max] instead of clamping them.
                if (_limited_colormap && (v < min || v > max))
                    c.display[i] = Color.gray;
                else
                    c.display[i] = Evaluate(max > min ? Mathf.Clamp01((v - min) / (max - min)) : 0f);
            }
        }

        /// <summary>Colour of the map at t in [0, 1].</summary>
        internal Color Evaluate(float t)
        {
            switch (colormap)
            {
                case COLORMAP.GRAY:
                    return new Color(t, t, t);
                case COLORMAP.CUSTOM:
                    if (_colorPosition == null || _colorPosition.Length == 0) return Color.white;
                    if (t <= _colorPosition[0].position) return _colorPosition[0].color;
                    for (int i = 1; i < _colorPosition.Length; i++)
                        if (t <= _colorPosition[i].position)
                        {
                            float span = _colorPosition[i].position - _colorPosition[i - 1].position;
                            return Color.Lerp(_colorPosition[i - 1].color, _colorPosition[i].color, span > 0 ? (t - _colorPosition[i - 1].position) / span : 1f);
                        }
                    return _colorPosition[_colorPosition.Length - 1].color;
                default:
                    // Blue - cyan - green - yellow - red.
                    return new Color(Mathf.Clamp01(1.5f - Mathf.Abs(4 * t - 3)), Mathf.Clamp01(1.5f - Mathf.Abs(4 * t - 2)), Mathf.Clamp01(1.5f - Mathf.Abs(4 * t - 1)));
            }
        }
    }
}

namespace xde.unity.editor
{
    /// <summary>Per-point fields a cloud can be coloured by.</summary>
    public enum Field { Color, Normals, Distance, Ambient, Scalar }

    public enum COLORMAP { JET, GRAY, CUSTOM }

    /// <summary>Colour source of an appearance.</summary>
    public enum Colors { RGB, Gradient }

    /// <summary>A stop of a custom colour map: position in [0, 1] and its colour.</summary>
    [Serializable]
    public class ColorPos
    {
        public float position;
        public Color color = Color.white;
        public ColorPos() { }
        public ColorPos(float position, Color color) { this.position = position; this.color = color; }
    }

    /// <summary>Shows a serialized field read-only in the inspector.</summary>
    public class ShowOnlyAttribute : PropertyAttribute
    {
    }
}
