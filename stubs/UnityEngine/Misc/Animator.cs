// Stand-in for the Unity engine: Animator as a holder of parameters and layer weights (no animation is played).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        readonly List<string> m_Layers = new List<string> { "Base Layer" };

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

        public int GetLayerIndex(string layerName) => m_Layers.IndexOf(layerName);
        public void SetLayerWeight(int layerIndex, float weight) => m_LayerWeights[layerIndex] = weight;
        public void SetFloat(string name, float value) => m_Floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => m_Floats[id] = value;
        public void SetInteger(string name, int value) => m_Ints[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => m_Ints[id] = value;
    }
}
