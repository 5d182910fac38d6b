// Replaces xNode's XNode.Node: a graph node whose ports come from its [Input]/[Output] fields, and its attributes.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace XNode
{
    public abstract class Node : ScriptableObject
    {
        public NodeGraph graph;
        public Vector2 position;
        /// <summary>Tooltip of the node's header.</summary>
        public string toolTip;

        [NonSerialized]
        Dictionary<string, NodePort> m_ports;

        /// <summary>The ports, one per [Input]/[Output] field (the class's and its bases'), made on first use.</summary>
        public IEnumerable<NodePort> Ports
        {
            get { return PortMap.Values; }
        }

        Dictionary<string, NodePort> PortMap
        {
            get
            {
                if (m_ports == null)
                {
                    m_ports = new Dictionary<string, NodePort>();
                    for (Type t = GetType(); t != typeof(Node); t = t.BaseType)
                        foreach (FieldInfo info in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            bool input = info.IsDefined(typeof(InputAttribute), true);
                            if ((input || info.IsDefined(typeof(OutputAttribute), true)) && !m_ports.ContainsKey(info.Name))
                                m_ports[info.Name] = new NodePort(info.Name, info.FieldType, input ? NodePort.IO.Input : NodePort.IO.Output, this);
                        }
                }
                return m_ports;
            }
        }

        /// <summary>The port of that field, or null.</summary>
        public NodePort GetPort(string fieldName)
        {
            PortMap.TryGetValue(fieldName, out NodePort port);
            return port;
        }

        /// <summary>Forgets the ports (and so their connections); a copied node gets its own.</summary>
        internal void ResetPorts()
        {
            m_ports = null;
        }

        /// <summary>The value an output port gives to the inputs connected to it.</summary>
        public virtual object GetValue(NodePort port)
        {
            Debug.LogWarning("No GetValue(NodePort port) override defined for " + GetType());
            return null;
        }

        /// <summary>Called on both nodes after a connection is made; from is the port Connect was called on.</summary>
        public virtual void OnCreateConnection(NodePort from, NodePort to)
        {
        }

        /// <summary>Called on both nodes after a connection is removed, with each node's own port.</summary>
        public virtual void OnRemoveConnection(NodePort port)
        {
        }

        /// <summary>Called by the editor after the node has been moved.</summary>
        public virtual void OnDragged()
        {
        }

        public void ClearConnections()
        {
            foreach (NodePort port in Ports)
                port.ClearConnections();
        }

        [AttributeUsage(AttributeTargets.Field)]
        public class InputAttribute : Attribute
        {
        }

        [AttributeUsage(AttributeTargets.Field)]
        public class OutputAttribute : Attribute
        {
        }

        /// <summary>Path of the node type in the graph editor's create menu.</summary>
        [AttributeUsage(AttributeTargets.Class)]
        public class CreateNodeMenuAttribute : Attribute
        {
            public string menuName;

            public CreateNodeMenuAttribute(string menuName)
            {
                this.menuName = menuName;
            }
        }

        /// <summary>Width of the node in the graph editor.</summary>
        [AttributeUsage(AttributeTargets.Class)]
        public class NodeWidthAttribute : Attribute
        {
            public int width;

            public NodeWidthAttribute(int width)
            {
                this.width = width;
            }
        }
    }
}
