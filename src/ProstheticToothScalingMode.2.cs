/*
 * Scaling availability for prosthetic teeth: forbidden, default, always, or optional.
 */
namespace EvreNor
{
    public enum ProstheticToothScalingMode
    {
        Forbidden = -1,
        Default = 0,
        Always = 1,
        Optional = 2,
    }
}
