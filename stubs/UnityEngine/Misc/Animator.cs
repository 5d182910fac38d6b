// Stand-in for the Unity engine: Animator as a holder of parameters and layer weights (no animation is played).
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal override bool IsAsset => true;
    }

    public class Avatar : Object
    {
        public bool isValid => true;
        public bool isHuman => true;
        internal override bool IsAsset => true;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        readonly List<string> m_Layers = new List<string> { "Base Layer" };

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public bool isHuman => avatar != null && avatar.isHuman;
        public int layerCount => m_Layers.Count;

        /// A stable id for a parameter or state name (the same name gives the same id).
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? string.Empty) { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        /// Stand-in only: declares the layers of the controller (a test or the host may set them).
        public void SetLayerNames(params string[] names) { m_Layers.Clear(); m_Layers.AddRange(names); }
        public int GetLayerIndex(string layerName) => m_Layers.IndexOf(layerName);
        public string GetLayerName(int layerIndex) => layerIndex >= 0 && layerIndex < m_Layers.Count ? m_Layers[layerIndex] : string.Empty;
        public void SetLayerWeight(int layerIndex, float weight) => m_LayerWeights[layerIndex] = weight;
        public float GetLayerWeight(int layerIndex) => m_LayerWeights.TryGetValue(layerIndex, out float w) ? w : (layerIndex == 0 ? 1f : 0f);
        public void SetFloat(string name, float value) => m_Floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => m_Floats[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out float v) ? v : 0f;
        public void SetInteger(string name, int value) => m_Ints[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => m_Ints[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => m_Ints.TryGetValue(id, out int v) ? v : 0;
        public void SetBool(string name, bool value) => m_Bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => m_Bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_Bools.TryGetValue(id, out bool v) && v;
        public void SetTrigger(string name) => m_Bools[StringToHash(name)] = true;
        public void SetTrigger(int id) => m_Bools[id] = true;
        public void ResetTrigger(string name) => m_Bools[StringToHash(name)] = false;
        public void ResetTrigger(int id) => m_Bools[id] = false;
        public void Play(string stateName) { }
        public void Play(string stateName, int layer) { }
        public void Rebind() { }
        public void Update(float deltaTime) { }
    }
}
