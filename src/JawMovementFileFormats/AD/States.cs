/*
 * Start, End, SectionFinished and Invalid states sit beside the lettered stages of the AD format.
 */
namespace EvreNor.JawMovementFileFormats.AD
{
    public enum States
    {
        Start,
        A,
        B,
        C,
        D1,
        D2_1,
        D2_2,
        D2_3,
        End,
        SectionFinished,
        Invalid,
    }
}
