/*
 * Protocol-step inconsistency listing ProtocolStep items of interest; it only forwards them to the
 * base class.
 */
namespace EvreNor.SurgicalGuide;

public class HasTissuePunchInAnotherStepThanTheFirstOne : ProtocolStepsInconsistencyBase<ProtocolStep>
{
    public HasTissuePunchInAnotherStepThanTheFirstOne(List<ProtocolStep> itemsOfInterest) : base(itemsOfInterest) { }
}
