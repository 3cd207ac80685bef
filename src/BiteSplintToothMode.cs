/*
 * Role of a tooth in a bite splint design: default, splint, gap or tooth.
 */
namespace EvreNor;

public enum BiteSplintToothMode
{
    Default = 0,
    BiteSplint = 1,
    BiteSplintGap = 2,
    BiteSplintTooth = 3
}
