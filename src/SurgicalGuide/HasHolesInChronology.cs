/*
 * Protocol-step inconsistency whose items of interest are unsigned integers, with no added
 * behavior.
 */
namespace EvreNor.SurgicalGuide;

public class HasHolesInChronology : ProtocolStepsInconsistencyBase<uint>
{
    public HasHolesInChronology(List<uint> itemsOfInterest) : base(itemsOfInterest) { }
}
