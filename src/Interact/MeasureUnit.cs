/*
 * Unit system selector: METRIC (0) or IMPERIAL (1).
 */
namespace Interact {
    public enum MeasureUnit
    {
        METRIC, IMPERIAL
    }
}
