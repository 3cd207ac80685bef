/*
 * Protocol-step inconsistency holding ProtocolStep items of interest; adds nothing to its base.
 */
namespace EvreNor.SurgicalGuide;

public class HasStepWithoutTools : ProtocolStepsInconsistencyBase<ProtocolStep>
{
    public HasStepWithoutTools(List<ProtocolStep> itemsOfInterest) : base(itemsOfInterest) { }
}
