/*
 * Custom rotation marker choice: none, or marks at the hex angles or at the hex edges.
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
