using System;
using UnityEngine;

namespace Interact.Geometry
{
    /// <summary>
    /// A shape detected on a mesh face, in mesh-local coordinates: its outline (m_lines), center,
    /// axis (circle axis, line direction or plane normal) and radius.
    /// </summary>
    [Serializable]
    public class Shape
    {
        /// <summary>
        /// The values are the native shape detection's numbering.
        /// </summary>
        public enum Type
        {
            CIRCLE = 0,
            Segment = 1,
            PLANE = 2,
            Cylinder = 3,
            Triangle = 4,
        }

        public Type m_type;
        public Vector3[] m_lines;
        public Vector3 m_center;
        public Vector3 m_axis;
        public float m_radius;
    }

    /// <summary>
    /// A face of a mesh as the shape detection splits it, with the shapes found on it.
    /// </summary>
    public class Face
    {
        public Shape[] m_shapes;
    }
}
