/*
 * Protocol-step inconsistency listing ProtocolStep items of interest; all behavior comes from its
 * base.
 */
namespace EvreNor.SurgicalGuide;

public class HasStepWithoutAnyPlaceInChronology : ProtocolStepsInconsistencyBase<ProtocolStep>
{
    public HasStepWithoutAnyPlaceInChronology(List<ProtocolStep> itemsOfInterest) : base(itemsOfInterest) { }
}
