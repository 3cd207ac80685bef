/*
 * Protocol-step inconsistency holding ProtocolStep items of interest, with no added behavior.
 */
namespace EvreNor.SurgicalGuide;

public class HasStepWithTooManyTools : ProtocolStepsInconsistencyBase<ProtocolStep>
{
    public HasStepWithTooManyTools(List<ProtocolStep> itemsOfInterest) : base(itemsOfInterest) { }
}
