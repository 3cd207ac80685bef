/*
 * Protocol-step inconsistency listing ProtocolStep items of interest; it only forwards them to the
 * base.
 */
namespace EvreNor.SurgicalGuide;

public class HasStepWithDuplicatePlaceInChronology : ProtocolStepsInconsistencyBase<ProtocolStep>
{
    public HasStepWithDuplicatePlaceInChronology(List<ProtocolStep> itemsOfInterest) : base(itemsOfInterest) { }
}
