/*
 * Custom rotation marker choice: none, or marking the hex angles or the hex edges.
 */
namespace EvreNor
{
    public enum SurgicalGuideCustomImplantRotationMarkerType
    {
        NoCustomMarker = 0,
        MarkHexAngles = 1,
        MarkHexEdges = 2,
    }
}
