/*
 * Rotation marker shape; Sphere, value 0, is the only member.
 */
namespace EvreNor
{
    public enum SurgicalGuideImplantRotationMarkerType
    {
        Sphere = 0,
    }
}
