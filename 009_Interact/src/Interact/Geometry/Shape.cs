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
        /// The values are the native shape detection's numbering. Other parts use the second names
        /// for the same kinds.
        /// </summary>
        public enum Type
        {
            CIRCLE = 0,
            AXIS = 1,
            PLANE = 2,
            Cylinder = 3,
            Triangle = 4,
            Disk = CIRCLE,
            Segment = AXIS,
            Section = PLANE,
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
