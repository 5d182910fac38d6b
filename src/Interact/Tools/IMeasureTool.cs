/*
 * Measuring callbacks that take a nullable raycast hit, plus a cancel for the current measure.
 */
using UnityEngine;

namespace Interact.Tools {
    public interface IMeasureTool
    {
        void OnMeasure(UniversalRaycastHit? p_hit);
        void OnCancelCurrentMeasure();
        void OnUpdatePreview(UniversalRaycastHit? p_hit);
    }

}
