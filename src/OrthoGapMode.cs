/*
 * Gap handling for orthodontic cases; -1 defers to system configuration.
 */
using DentalBaseDotNet;

namespace EvreNor
{
    public enum OrthoGapMode
    { 
        Default = 0,

        CloseGap = 1,
        KeepSpace = 2,
        OpenGap = 3,
        UseSystemConfig = -1,
    }
}
