// Stand-in for the Unity engine: UnityEngine.Shader, Material, MaterialPropertyBlock as named data (what is set is what is read).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
        static readonly Dictionary<int, object> s_Globals = new Dictionary<int, object>();
        static readonly HashSet<string> s_GlobalKeywords = new HashSet<string>();

        internal Shader(string name) { this.name = name; }

        /// Any shader name resolves to a shader of that name (no shader sources exist to compile).
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Shaders)
            {
                if (!s_Shaders.TryGetValue(name, out Shader s) || s.m_Destroyed)
                {
                    s = new Shader(name);
                    s_Shaders[name] = s;
                }
                return s;
            }
        }
        internal override bool IsAsset => true;

        /// <summary>
        /// Every shader reports queue 2000 in this stub, whatever its name. In Unity the value
        /// comes from the shader's Queue tag, so transparent shaders, for example, report 3000.
        /// </summary>
        public int renderQueue => 2000;

        public static int PropertyToID(string name)
        {
            lock (s_PropertyIds)
            {
                if (!s_PropertyIds.TryGetValue(name, out int id)) { id = s_PropertyIds.Count + 1; s_PropertyIds[name] = id; }
                return id;
            }
        }
        internal static string IdToName(int id)
        {
            lock (s_PropertyIds) return s_PropertyIds.FirstOrDefault(kv => kv.Value == id).Key ?? ("#" + id);
        }

        public static void SetGlobalInt(string name, int value) => s_Globals[PropertyToID(name)] = (float)value;
        public static void SetGlobalInt(int nameID, int value) => s_Globals[nameID] = (float)value;
        public static void SetGlobalVector(string name, Vector4 value) => s_Globals[PropertyToID(name)] = value;
        public static void SetGlobalVector(int nameID, Vector4 value) => s_Globals[nameID] = value;
        public static float GetGlobalFloat(string name) => GetGlobalFloat(PropertyToID(name));
        public static float GetGlobalFloat(int nameID) => s_Globals.TryGetValue(nameID, out object value) && value is float f ? f : 0f;
        public static int GetGlobalInt(string name) => (int)GetGlobalFloat(name);
        public static Vector4 GetGlobalVector(string name) => GetGlobalVector(PropertyToID(name));
        public static Vector4 GetGlobalVector(int nameID) => s_Globals.TryGetValue(nameID, out object value) && value is Vector4 v ? v : Vector4.zero;
        /// The global values set, by name (what the frame renders with; the host's `tree` prints them).
        internal static IEnumerable<(string name, object value)> Globals() => s_Globals.Select(kv => (IdToName(kv.Key), kv.Value)).OrderBy(g => g.Item1, StringComparer.Ordinal).ToList();
        public static void EnableKeyword(string keyword) => s_GlobalKeywords.Add(keyword);
    }

    /// Properties by id, shared by Material and MaterialPropertyBlock.
    internal sealed class PropertyStore
    {
        public Dictionary<int, float> floats = new Dictionary<int, float>();
        public Dictionary<int, int> ints = new Dictionary<int, int>();
        public Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        public Dictionary<int, Color> colors = new Dictionary<int, Color>();
        public Dictionary<int, Matrix4x4> matrices = new Dictionary<int, Matrix4x4>();
        public Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        public Dictionary<int, Vector2> texOffsets = new Dictionary<int, Vector2>();

        public PropertyStore Clone() => new PropertyStore
        {
            floats = new Dictionary<int, float>(floats), ints = new Dictionary<int, int>(ints), vectors = new Dictionary<int, Vector4>(vectors),
            colors = new Dictionary<int, Color>(colors), matrices = new Dictionary<int, Matrix4x4>(matrices), textures = new Dictionary<int, Texture>(textures),
            texOffsets = new Dictionary<int, Vector2>(texOffsets)
        };
        public void Clear()
        {
            floats.Clear(); ints.Clear(); vectors.Clear(); colors.Clear(); matrices.Clear(); textures.Clear();
            texOffsets.Clear();
        }
        public bool Has(int id) => floats.ContainsKey(id) || ints.ContainsKey(id) || vectors.ContainsKey(id) || colors.ContainsKey(id)
                                   || matrices.ContainsKey(id) || textures.ContainsKey(id);
        public float GetFloat(int id) => floats.TryGetValue(id, out float f) ? f : ints.TryGetValue(id, out int i) ? i : 0f;
        public int GetInt(int id) => ints.TryGetValue(id, out int i) ? i : (int)GetFloat(id);
        public Color GetColor(int id) => colors.TryGetValue(id, out Color c) ? c : vectors.TryGetValue(id, out Vector4 v) ? (Color)v : default;
        public void SetColor(int id, Color c) { colors[id] = c; vectors.Remove(id); }
        public void SetVector(int id, Vector4 v) { vectors[id] = v; colors.Remove(id); }
    }

    public class Material : Object
    {
        static Material s_Default;
        internal static Material DefaultMaterial
        {
            get
            {
                if (s_Default == null) s_Default = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Default-Material" };
                return s_Default;
            }
        }

        Shader m_Shader;
        internal PropertyStore m_Props = new PropertyStore();
        HashSet<string> m_Keywords = new HashSet<string>();
        Dictionary<string, string> m_Tags = new Dictionary<string, string>();
        Dictionary<string, bool> m_Passes = new Dictionary<string, bool>();
        int m_RenderQueue = -1;

        public Material(Shader shader) { m_Shader = shader; name = shader != null ? shader.name : string.Empty; }
        public Material(Material source)
        {
            name = source.name;
            CopyPropertiesFromMaterial(source);
            m_Shader = source.m_Shader;
        }
        public Material(string contents) : this(Shader.Find("Hidden/InternalErrorShader")) { }

        internal override bool IsAsset => true;

        public Shader shader { get => m_Shader; set => m_Shader = value; }
        /// <summary>
        /// This stub writes the color to both _Color and _BaseColor. It reads _Color first, then
        /// _BaseColor, and otherwise gives white. Unity uses only the shader's main color property,
        /// which is _Color unless another property is marked MainColor.
        /// </summary>
        public Color color { get => HasStored("_Color") ? GetColor("_Color") : HasStored("_BaseColor") ? GetColor("_BaseColor") : Color.white; set { SetColor("_Color", value); SetColor("_BaseColor", value); } }
        public Vector2 mainTextureOffset { get => m_Props.texOffsets.TryGetValue(Shader.PropertyToID("_MainTex"), out Vector2 v) ? v : Vector2.zero; set => m_Props.texOffsets[Shader.PropertyToID("_MainTex")] = value; }
        public int renderQueue { get => m_RenderQueue >= 0 ? m_RenderQueue : (m_Shader?.renderQueue ?? 2000); set => m_RenderQueue = value; }
        public bool enableInstancing { get; set; }

        bool HasStored(string name) => m_Props.Has(Shader.PropertyToID(name));
        /// A property set through the setters changes the material (an asset's is written by the editor's next save).
        PropertyStore Changed { get { m_Changed = true; return m_Props; } }
        internal bool m_Changed;

        public void SetFloat(string name, float value) => Changed.floats[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => Changed.floats[nameID] = value;
        public float GetFloat(string name) => m_Props.GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => m_Props.GetFloat(nameID);
        public void SetInt(string name, int value) => Changed.floats[Shader.PropertyToID(name)] = value;
        public void SetInt(int nameID, int value) => Changed.floats[nameID] = value;
        public int GetInt(string name) => (int)m_Props.GetFloat(Shader.PropertyToID(name));
        public int GetInt(int nameID) => (int)m_Props.GetFloat(nameID);
        public void SetColor(string name, Color value) => Changed.SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => Changed.SetColor(nameID, value);
        public Color GetColor(string name) => m_Props.GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => m_Props.GetColor(nameID);
        public void SetVector(string name, Vector4 value) => Changed.SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => Changed.SetVector(nameID, value);
        public void SetTexture(string name, Texture value) => Changed.textures[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => Changed.textures[nameID] = value;
        public Texture GetTexture(string name) => m_Props.textures.TryGetValue(Shader.PropertyToID(name), out Texture t) ? t : null;
        public Texture GetTexture(int nameID) => m_Props.textures.TryGetValue(nameID, out Texture t) ? t : null;

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void SetOverrideTag(string tag, string val) => m_Tags[tag] = val;
        public void SetShaderPassEnabled(string passName, bool enabled) => m_Passes[passName] = enabled;
        /// <summary>
        /// In this stub this always returns true and activates nothing. In Unity it sets up the
        /// given pass for immediate drawing and returns false when nothing should be rendered with
        /// that pass.
        /// </summary>
        public bool SetPass(int pass) => true;

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Props = mat.m_Props.Clone();
            m_Keywords = new HashSet<string>(mat.m_Keywords);
            m_Tags = new Dictionary<string, string>(mat.m_Tags);
            m_Passes = new Dictionary<string, bool>(mat.m_Passes);
            m_RenderQueue = mat.m_RenderQueue;
            enableInstancing = mat.enableInstancing;
        }

        internal override Object CloneForInstantiate() => new Material(this);
    }
}
