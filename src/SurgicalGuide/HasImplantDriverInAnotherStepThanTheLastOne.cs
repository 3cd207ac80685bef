/*
 * Protocol-step inconsistency listing the ProtocolStep items of interest; all behavior comes from
 * the base class.
 */
namespace EvreNor.SurgicalGuide;

public class HasImplantDriverInAnotherStepThanTheLastOne : ProtocolStepsInconsistencyBase<ProtocolStep>
{
    public HasImplantDriverInAnotherStepThanTheLastOne(List<ProtocolStep> itemsOfInterest) : base(itemsOfInterest) { }
}
