/*
 * Rotation marker shapes; Sphere, value 0, is the only member.
 */
namespace EvreNor
{
    public enum SurgicalGuideImplantRotationMarkerType
    {
        Sphere = 0,
    }
}
