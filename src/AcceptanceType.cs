/*
 * Outcome of an acceptance: Rejected is negative, Unknown is zero, and the accepted variants are
 * positive.
 */
namespace EvreNor
{
    public enum AcceptanceType
    {
        Rejected = -1,
        Unknown = 0,
        Accepted = 1,
        AcceptedButWantsToMakeModifications = 2
    }
}
