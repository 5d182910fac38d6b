// Replaces xNode's XNode.NodeGraph: the list of nodes and their creation, copy and removal.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace XNode
{
    public abstract class NodeGraph : ScriptableObject
    {
        public List<Node> nodes = new List<Node>();

        /// <summary>Creates a node of that type in this graph.</summary>
        public virtual Node AddNode(Type type)
        {
            Node node = (Node)ScriptableObject.CreateInstance(type);
            node.graph = this;
            nodes.Add(node);
            return node;
        }

        /// <summary>Creates a node of that type at that position (what the editor's create menu calls).</summary>
        public virtual Node AddNode(Type type, Vector2 position)
        {
            Node node = AddNode(type);
            if (node != null)
                node.position = position;
            return node;
        }

        /// <summary>Adds a clone of the node, without its connections.</summary>
        public virtual Node CopyNode(Node original)
        {
            Node node = UnityEngine.Object.Instantiate(original);
            node.graph = this;
            node.ResetPorts();
            nodes.Add(node);
            return node;
        }

        public virtual void RemoveNode(Node node)
        {
            node.ClearConnections();
            nodes.Remove(node);
            if (Application.isPlaying)
                UnityEngine.Object.Destroy(node);
        }

        public virtual void Clear()
        {
            if (Application.isPlaying)
                foreach (Node node in nodes)
                    UnityEngine.Object.Destroy(node);
            nodes.Clear();
        }
    }
}
