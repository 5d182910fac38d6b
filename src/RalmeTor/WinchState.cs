/*
 * Holds a winch's welded element count and zero vector, and converts them to and from bytes with
 * the xde type serializers, writing the int first and then the vector.
 */
using UnityEngine;
using xde.unity;
using xde.user.unity;
using xde;
using UnityEngine.Serialization;
using RalmeTor.EFlexible.Component;
using RalmeTor.Core.Utils;
using xde.unity.math;

namespace RalmeTor
{
    namespace EFlexible
    {
        public struct WinchState
        {
            public int weldedElements;
            public Vector3d zeroVector;

            public WinchState( int nw, Vector3 v ) { weldedElements = nw; zeroVector = (Vector3d)v; }

            public byte[] Serialize()
            {
                // The buffer size is the sum of both encoded sizes, so no spare bytes follow the
                // vector.
                byte[] buffer = new byte[xde_types.xde_int.size(ref weldedElements) + xde_types.xde_vector3d.size(ref zeroVector)];
                int offset = xde_types.xde_int.serialize(buffer, weldedElements, 0);
                offset = xde_types.xde_vector3d.serialize(buffer, zeroVector, offset);
                return buffer;
            }

            public int Deserialize(byte[] src, int offset)
            {
                // Reads in the same order Serialize writes and returns the number of bytes
                // consumed, so a caller can advance its offset by that amount.
                int l = xde_types.xde_int.deserialize(src, ref weldedElements, offset);
                l += xde_types.xde_vector3d.deserialize(src, ref zeroVector, offset + l);
                return l;
            }
        }
    }
}
