/*
 * Receives measurement events, where a null hit means no surface was hit.
 */
namespace Interact.Immersion.Tools
{
    public interface IMeasureTool
    {
        void OnMeasure(UniversalRaycastHit? p_hit);
        void OnCancelCurrentMeasure();
        void OnUpdatePreview(UniversalRaycastHit? p_hit);
    }
}
