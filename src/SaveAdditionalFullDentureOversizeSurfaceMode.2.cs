/*
 * Three-state switch for saving an extra oversize full denture surface.
 */
namespace EvreNor
{
    public enum SaveAdditionalFullDentureOversizeSurfaceMode
    {
        Disabled = -1,
        Default = 0,
        Enabled = 1,
    }
}
