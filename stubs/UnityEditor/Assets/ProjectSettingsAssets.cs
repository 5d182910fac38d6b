// Stand-in for the Unity editor: the project settings assets the code opens by path (ProjectSettings/TagManager.asset, GraphicsSettings.asset).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    internal static class ProjectSettingsAssets
    {
        internal static Object Load(string path)
        {
            switch (Path.GetFileName(path))
            {
                case "TagManager.asset":
                    return ScriptableObject.CreateInstance<TagManager>();
                case "GraphicsSettings.asset":
                    Type t = typeof(Object).Assembly.GetType("UnityEngine.Rendering.GraphicsSettings");
                    return t != null ? (Object)Cloner.Create(t) : null;
                default:
                    return null;
            }
        }
    }

    // The tags and the 32 layer names; applying an edit gives the layer names to the engine.
    internal sealed class TagManager : ScriptableObject
    {
        public List<string> tags = new List<string>();
        public string[] layers = Enumerable.Range(0, 32).Select(LayerMask.LayerToName).ToArray();

        void OnValidate()
        {
            for (int i = 0; i < 32 && i < layers.Length; i++)
                if (LayerMask.LayerToName(i) != (layers[i] ?? "")) LayerMask.SetLayerName(i, layers[i]);
        }
    }
}
