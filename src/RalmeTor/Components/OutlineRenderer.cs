using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Components
{
    /// <summary>
    /// Keeps the objects drawn with an outline and the outline color. Nothing is drawn here; the set
    /// is what a renderer would outline.
    /// </summary>
    public class OutlineRenderer
    {
        public Color color;

        private readonly List<GameObject> outlined = new List<GameObject>();

        public OutlineRenderer(Color color)
        {
            this.color = color;
        }

        public IReadOnlyList<GameObject> Outlined { get { return outlined; } }

        public bool IsOutlined(GameObject go)
        {
            return go != null && outlined.Contains(go);
        }

        public void AddOutline(GameObject go)
        {
            if (go != null && !outlined.Contains(go))
                outlined.Add(go);
        }

        public void RemoveOutline(GameObject go)
        {
            outlined.Remove(go);
        }

        public void Clear()
        {
            outlined.Clear();
        }
    }
}
