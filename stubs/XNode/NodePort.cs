// Replaces xNode's XNode.NodePort: an input or output of a node and its connections.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace XNode
{
    public class NodePort
    {
        public enum IO { Input, Output }

        readonly List<NodePort> m_connections = new List<NodePort>();

        public NodePort(string fieldName, Type valueType, IO direction, Node node)
        {
            this.fieldName = fieldName;
            ValueType = valueType;
            this.direction = direction;
            this.node = node;
        }

        public string fieldName { get; }
        public Type ValueType { get; }
        public IO direction { get; }
        public Node node { get; }
        public bool IsInput { get { return direction == IO.Input; } }
        public bool IsOutput { get { return direction == IO.Output; } }

        public List<NodePort> GetConnections()
        {
            return new List<NodePort>(m_connections);
        }

        /// <summary>Connects an input to an output (once); both nodes get OnCreateConnection(this, port).</summary>
        public void Connect(NodePort port)
        {
            if (port == null || port == this || m_connections.Contains(port))
                return;
            if (port.direction == direction)
            {
                Debug.LogWarning("Cannot connect two " + direction + " ports: " + node.name + "." + fieldName + " and " + port.node.name + "." + port.fieldName);
                return;
            }
            m_connections.Add(port);
            port.m_connections.Add(this);
            node.OnCreateConnection(this, port);
            port.node.OnCreateConnection(this, port);
        }

        /// <summary>Removes the connection; then each node gets OnRemoveConnection with its own port.</summary>
        public void Disconnect(NodePort port)
        {
            if (!m_connections.Remove(port))
                return;
            port.m_connections.Remove(this);
            node.OnRemoveConnection(this);
            port.node.OnRemoveConnection(port);
        }

        public void ClearConnections()
        {
            while (m_connections.Count > 0)
                Disconnect(m_connections[m_connections.Count - 1]);
        }

        /// <summary>The values of the connected outputs (their node's GetValue), default where not a T.</summary>
        public T[] GetInputValues<T>()
        {
            return m_connections.Select(c => c.node.GetValue(c)).Select(v => v is T t ? t : default(T)).ToArray();
        }
    }
}
