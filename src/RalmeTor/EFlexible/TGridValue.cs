/*
 * Serializable struct pairing two 2D force vectors with horizontal and vertical grid indices.
 */
using System;
using UnityEngine;

namespace RalmeTor.EFlexible
{
    [Serializable]
    public struct TGridValue
    {
        public Vector2 forceA;
        public Vector2 forceB;
        public int hIndex;
        public int vIndex;
    }
}
