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

        public bool isSupported => true;
        public int maximumLOD { get; set; } = -1;
        public static int globalMaximumLOD { get; set; } = -1;
        public int renderQueue => 2000;
        public int passCount => 1;
        public int GetPropertyCount() => 0;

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

        public static void SetGlobalFloat(string name, float value) => s_Globals[PropertyToID(name)] = value;
        public static void SetGlobalFloat(int nameID, float value) => s_Globals[nameID] = value;
        public static void SetGlobalInt(string name, int value) => s_Globals[PropertyToID(name)] = (float)value;
        public static void SetGlobalInt(int nameID, int value) => s_Globals[nameID] = (float)value;
        public static void SetGlobalInteger(string name, int value) => s_Globals[PropertyToID(name)] = value;
        public static void SetGlobalInteger(int nameID, int value) => s_Globals[nameID] = value;
        public static void SetGlobalVector(string name, Vector4 value) => s_Globals[PropertyToID(name)] = value;
        public static void SetGlobalVector(int nameID, Vector4 value) => s_Globals[nameID] = value;
        public static void SetGlobalColor(string name, Color value) => s_Globals[PropertyToID(name)] = value;
        public static void SetGlobalColor(int nameID, Color value) => s_Globals[nameID] = value;
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => s_Globals[PropertyToID(name)] = value;
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) => s_Globals[nameID] = value;
        public static void SetGlobalTexture(string name, Texture value) => s_Globals[PropertyToID(name)] = value;
        public static void SetGlobalTexture(int nameID, Texture value) => s_Globals[nameID] = value;
        public static float GetGlobalFloat(string name) => s_Globals.TryGetValue(PropertyToID(name), out object v) && v is float f ? f : 0f;
        public static float GetGlobalFloat(int nameID) => s_Globals.TryGetValue(nameID, out object v) && v is float f ? f : 0f;
        public static int GetGlobalInt(string name) => (int)GetGlobalFloat(name);
        public static Vector4 GetGlobalVector(string name) => s_Globals.TryGetValue(PropertyToID(name), out object v) && v is Vector4 f ? f : Vector4.zero;
        public static Vector4 GetGlobalVector(int nameID) => s_Globals.TryGetValue(nameID, out object v) && v is Vector4 f ? f : Vector4.zero;
        public static Color GetGlobalColor(string name) => s_Globals.TryGetValue(PropertyToID(name), out object v) && v is Color f ? f : Color.clear;
        public static Matrix4x4 GetGlobalMatrix(string name) => s_Globals.TryGetValue(PropertyToID(name), out object v) && v is Matrix4x4 f ? f : Matrix4x4.identity;
        public static Texture GetGlobalTexture(string name) => s_Globals.TryGetValue(PropertyToID(name), out object v) ? v as Texture : null;
        public static void EnableKeyword(string keyword) => s_GlobalKeywords.Add(keyword);
        public static void DisableKeyword(string keyword) => s_GlobalKeywords.Remove(keyword);
        public static bool IsKeywordEnabled(string keyword) => s_GlobalKeywords.Contains(keyword);
        public static void WarmupAllShaders() { }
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
        public Dictionary<int, Vector2> texScales = new Dictionary<int, Vector2>();
        public Dictionary<int, float[]> floatArrays = new Dictionary<int, float[]>();
        public Dictionary<int, Vector4[]> vectorArrays = new Dictionary<int, Vector4[]>();
        public Dictionary<int, Matrix4x4[]> matrixArrays = new Dictionary<int, Matrix4x4[]>();

        public PropertyStore Clone() => new PropertyStore
        {
            floats = new Dictionary<int, float>(floats), ints = new Dictionary<int, int>(ints), vectors = new Dictionary<int, Vector4>(vectors),
            colors = new Dictionary<int, Color>(colors), matrices = new Dictionary<int, Matrix4x4>(matrices), textures = new Dictionary<int, Texture>(textures),
            texOffsets = new Dictionary<int, Vector2>(texOffsets), texScales = new Dictionary<int, Vector2>(texScales),
            floatArrays = new Dictionary<int, float[]>(floatArrays), vectorArrays = new Dictionary<int, Vector4[]>(vectorArrays),
            matrixArrays = new Dictionary<int, Matrix4x4[]>(matrixArrays)
        };
        public void Clear()
        {
            floats.Clear(); ints.Clear(); vectors.Clear(); colors.Clear(); matrices.Clear(); textures.Clear();
            texOffsets.Clear(); texScales.Clear(); floatArrays.Clear(); vectorArrays.Clear(); matrixArrays.Clear();
        }
        public bool Has(int id) => floats.ContainsKey(id) || ints.ContainsKey(id) || vectors.ContainsKey(id) || colors.ContainsKey(id)
                                   || matrices.ContainsKey(id) || textures.ContainsKey(id) || floatArrays.ContainsKey(id) || vectorArrays.ContainsKey(id);
        public float GetFloat(int id) => floats.TryGetValue(id, out float f) ? f : ints.TryGetValue(id, out int i) ? i : 0f;
        public int GetInt(int id) => ints.TryGetValue(id, out int i) ? i : (int)GetFloat(id);
        public Color GetColor(int id) => colors.TryGetValue(id, out Color c) ? c : vectors.TryGetValue(id, out Vector4 v) ? (Color)v : default;
        public Vector4 GetVector(int id) => vectors.TryGetValue(id, out Vector4 v) ? v : colors.TryGetValue(id, out Color c) ? (Vector4)c : Vector4.zero;
        public void SetColor(int id, Color c) { colors[id] = c; vectors.Remove(id); }
        public void SetVector(int id, Vector4 v) { vectors[id] = v; colors.Remove(id); }
    }

    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }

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
        public Color color { get => HasStored("_Color") ? GetColor("_Color") : HasStored("_BaseColor") ? GetColor("_BaseColor") : Color.white; set { SetColor("_Color", value); SetColor("_BaseColor", value); } }
        public Texture mainTexture { get => GetTexture("_MainTex"); set { SetTexture("_MainTex", value); SetTexture("_BaseMap", value); } }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public int renderQueue { get => m_RenderQueue >= 0 ? m_RenderQueue : (m_Shader?.renderQueue ?? 2000); set => m_RenderQueue = value; }
        public int rawRenderQueue => m_RenderQueue;
        public bool enableInstancing { get; set; }
        public bool doubleSidedGI { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
        public int passCount => 1;
        public string[] shaderKeywords { get => m_Keywords.ToArray(); set => m_Keywords = new HashSet<string>(value ?? Array.Empty<string>()); }

        bool HasStored(string name) => m_Props.Has(Shader.PropertyToID(name));
        /// The shader stand-in declares every property.
        public bool HasProperty(string name) => true;
        public bool HasProperty(int nameID) => true;
        public bool HasFloat(string name) => m_Props.floats.ContainsKey(Shader.PropertyToID(name));
        public bool HasInt(string name) => m_Props.ints.ContainsKey(Shader.PropertyToID(name));
        public bool HasColor(string name) => m_Props.colors.ContainsKey(Shader.PropertyToID(name));
        public bool HasVector(string name) => m_Props.vectors.ContainsKey(Shader.PropertyToID(name));
        public bool HasTexture(string name) => m_Props.textures.ContainsKey(Shader.PropertyToID(name));

        public void SetFloat(string name, float value) => m_Props.floats[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => m_Props.floats[nameID] = value;
        public float GetFloat(string name) => m_Props.GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => m_Props.GetFloat(nameID);
        public void SetInt(string name, int value) => m_Props.floats[Shader.PropertyToID(name)] = value;
        public void SetInt(int nameID, int value) => m_Props.floats[nameID] = value;
        public int GetInt(string name) => (int)m_Props.GetFloat(Shader.PropertyToID(name));
        public int GetInt(int nameID) => (int)m_Props.GetFloat(nameID);
        public void SetInteger(string name, int value) => m_Props.ints[Shader.PropertyToID(name)] = value;
        public void SetInteger(int nameID, int value) => m_Props.ints[nameID] = value;
        public int GetInteger(string name) => m_Props.GetInt(Shader.PropertyToID(name));
        public int GetInteger(int nameID) => m_Props.GetInt(nameID);
        public void SetColor(string name, Color value) => m_Props.SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Props.SetColor(nameID, value);
        public Color GetColor(string name) => m_Props.GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => m_Props.GetColor(nameID);
        public void SetVector(string name, Vector4 value) => m_Props.SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => m_Props.SetVector(nameID, value);
        public Vector4 GetVector(string name) => m_Props.GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => m_Props.GetVector(nameID);
        public void SetMatrix(string name, Matrix4x4 value) => m_Props.matrices[Shader.PropertyToID(name)] = value;
        public void SetMatrix(int nameID, Matrix4x4 value) => m_Props.matrices[nameID] = value;
        public Matrix4x4 GetMatrix(string name) => m_Props.matrices.TryGetValue(Shader.PropertyToID(name), out Matrix4x4 m) ? m : Matrix4x4.identity;
        public Matrix4x4 GetMatrix(int nameID) => m_Props.matrices.TryGetValue(nameID, out Matrix4x4 m) ? m : Matrix4x4.identity;
        public void SetTexture(string name, Texture value) => m_Props.textures[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => m_Props.textures[nameID] = value;
        public Texture GetTexture(string name) => m_Props.textures.TryGetValue(Shader.PropertyToID(name), out Texture t) ? t : null;
        public Texture GetTexture(int nameID) => m_Props.textures.TryGetValue(nameID, out Texture t) ? t : null;
        public void SetTextureOffset(string name, Vector2 value) => m_Props.texOffsets[Shader.PropertyToID(name)] = value;
        public void SetTextureOffset(int nameID, Vector2 value) => m_Props.texOffsets[nameID] = value;
        public Vector2 GetTextureOffset(string name) => m_Props.texOffsets.TryGetValue(Shader.PropertyToID(name), out Vector2 v) ? v : Vector2.zero;
        public void SetTextureScale(string name, Vector2 value) => m_Props.texScales[Shader.PropertyToID(name)] = value;
        public void SetTextureScale(int nameID, Vector2 value) => m_Props.texScales[nameID] = value;
        public Vector2 GetTextureScale(string name) => m_Props.texScales.TryGetValue(Shader.PropertyToID(name), out Vector2 v) ? v : Vector2.one;
        public void SetFloatArray(string name, float[] values) => m_Props.floatArrays[Shader.PropertyToID(name)] = (float[])values.Clone();
        public void SetFloatArray(string name, List<float> values) => m_Props.floatArrays[Shader.PropertyToID(name)] = values.ToArray();
        public float[] GetFloatArray(string name) => m_Props.floatArrays.TryGetValue(Shader.PropertyToID(name), out float[] a) ? a : null;
        public void SetVectorArray(string name, Vector4[] values) => m_Props.vectorArrays[Shader.PropertyToID(name)] = (Vector4[])values.Clone();
        public void SetVectorArray(string name, List<Vector4> values) => m_Props.vectorArrays[Shader.PropertyToID(name)] = values.ToArray();
        public Vector4[] GetVectorArray(string name) => m_Props.vectorArrays.TryGetValue(Shader.PropertyToID(name), out Vector4[] a) ? a : null;
        public void SetMatrixArray(string name, Matrix4x4[] values) => m_Props.matrixArrays[Shader.PropertyToID(name)] = (Matrix4x4[])values.Clone();
        public string[] GetTexturePropertyNames() => m_Props.textures.Keys.Select(Shader.IdToName).ToArray();

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);
        public void SetKeyword(string keyword, bool value) { if (value) m_Keywords.Add(keyword); else m_Keywords.Remove(keyword); }
        public void SetOverrideTag(string tag, string val) => m_Tags[tag] = val;
        public string GetTag(string tag, bool searchFallbacks) => GetTag(tag, searchFallbacks, string.Empty);
        public string GetTag(string tag, bool searchFallbacks, string defaultValue) => m_Tags.TryGetValue(tag, out string v) ? v : defaultValue;
        public void SetShaderPassEnabled(string passName, bool enabled) => m_Passes[passName] = enabled;
        public bool GetShaderPassEnabled(string passName) => !m_Passes.TryGetValue(passName, out bool e) || e;
        public bool SetPass(int pass) => true;
        public string GetPassName(int pass) => pass == 0 ? "ForwardLit" : string.Empty;
        public int FindPass(string passName) => -1;

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Props = mat.m_Props.Clone();
            m_Keywords = new HashSet<string>(mat.m_Keywords);
            m_Tags = new Dictionary<string, string>(mat.m_Tags);
            m_Passes = new Dictionary<string, bool>(mat.m_Passes);
            m_RenderQueue = mat.m_RenderQueue;
            enableInstancing = mat.enableInstancing;
            doubleSidedGI = mat.doubleSidedGI;
            globalIlluminationFlags = mat.globalIlluminationFlags;
        }
        public void CopyMatchingPropertiesFromMaterial(Material mat) => CopyPropertiesFromMaterial(mat);
        public void Lerp(Material start, Material end, float t)
        {
            foreach (var kv in start.m_Props.floats)
                if (end.m_Props.floats.TryGetValue(kv.Key, out float e)) m_Props.floats[kv.Key] = Mathf.Lerp(kv.Value, e, t);
            foreach (var kv in start.m_Props.colors)
                if (end.m_Props.colors.TryGetValue(kv.Key, out Color e)) m_Props.colors[kv.Key] = Color.Lerp(kv.Value, e, t);
        }

        internal override Object CloneForInstantiate() => new Material(this);
    }

    public sealed class MaterialPropertyBlock
    {
        internal PropertyStore m_Props = new PropertyStore();
        public bool isEmpty => !m_Props.floats.Any() && !m_Props.colors.Any() && !m_Props.vectors.Any() && !m_Props.textures.Any() && !m_Props.matrices.Any() && !m_Props.ints.Any();
        public void Clear() => m_Props.Clear();
        public void SetFloat(string name, float value) => m_Props.floats[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => m_Props.floats[nameID] = value;
        public float GetFloat(string name) => m_Props.GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => m_Props.GetFloat(nameID);
        public void SetInt(string name, int value) => m_Props.floats[Shader.PropertyToID(name)] = value;
        public void SetInt(int nameID, int value) => m_Props.floats[nameID] = value;
        public int GetInt(string name) => (int)m_Props.GetFloat(Shader.PropertyToID(name));
        public void SetColor(string name, Color value) => m_Props.SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Props.SetColor(nameID, value);
        public Color GetColor(string name) => m_Props.GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => m_Props.GetColor(nameID);
        public void SetVector(string name, Vector4 value) => m_Props.SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => m_Props.SetVector(nameID, value);
        public Vector4 GetVector(string name) => m_Props.GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => m_Props.GetVector(nameID);
        public void SetMatrix(string name, Matrix4x4 value) => m_Props.matrices[Shader.PropertyToID(name)] = value;
        public void SetMatrix(int nameID, Matrix4x4 value) => m_Props.matrices[nameID] = value;
        public void SetTexture(string name, Texture value) => m_Props.textures[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => m_Props.textures[nameID] = value;
        public Texture GetTexture(string name) => m_Props.textures.TryGetValue(Shader.PropertyToID(name), out Texture t) ? t : null;
        public void SetFloatArray(string name, float[] values) => m_Props.floatArrays[Shader.PropertyToID(name)] = (float[])values.Clone();
        public void SetVectorArray(string name, Vector4[] values) => m_Props.vectorArrays[Shader.PropertyToID(name)] = (Vector4[])values.Clone();
        public void SetVectorArray(int nameID, Vector4[] values) => m_Props.vectorArrays[nameID] = (Vector4[])values.Clone();
        public void SetVectorArray(string name, List<Vector4> values) => m_Props.vectorArrays[Shader.PropertyToID(name)] = values.ToArray();
        public void SetMatrixArray(string name, Matrix4x4[] values) => m_Props.matrixArrays[Shader.PropertyToID(name)] = (Matrix4x4[])values.Clone();
        public void SetMatrixArray(int nameID, Matrix4x4[] values) => m_Props.matrixArrays[nameID] = (Matrix4x4[])values.Clone();
        public bool HasProperty(string name) => m_Props.Has(Shader.PropertyToID(name));
    }
}
