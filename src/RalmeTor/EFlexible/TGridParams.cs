/*
 * Serializable struct grouping four double bounds with horizontal and vertical integer resolutions
 * for a grid.
 */
using System;
namespace RalmeTor.EFlexible
{
    [Serializable]
    public struct TGridParams
    {
        public double far_bound;
        public double near_bound;
        public double lower_bound;
        public double upper_bound;
        public int horizontalResolution;
        public int verticalResolution;
    }
}
