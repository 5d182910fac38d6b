using UnityEngine;

namespace xde.unity.math
{
    /// <summary>
    /// The last three poses received for one frame, oldest first (P0, P1, P2), from which the
    /// interpolation extrapolates between physics steps.
    /// </summary>
    public class PositionTriplet
    {
        public Displacement P0;
        public Displacement P1;
        public Displacement P2;

        /// <summary>True once a pose has been received.</summary>
        public bool IsInitialized { get; private set; }

        /// <summary>Shifts the poses and keeps d as the newest; the first pose fills all three.</summary>
        public void SetNewDisplacement(Displacement d)
        {
            if (!IsInitialized)
            {
                P0 = P1 = P2 = d;
                IsInitialized = true;
                return;
            }
            P0 = P1;
            P1 = P2;
            P2 = d;
        }
    }
}
