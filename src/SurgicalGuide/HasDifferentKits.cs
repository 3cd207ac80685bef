/*
 * Protocol-step inconsistency whose items of interest are strings; adds nothing to its base.
 */
namespace EvreNor.SurgicalGuide;

public class HasDifferentKits : ProtocolStepsInconsistencyBase<string>
{
    public HasDifferentKits(List<string> itemsOfInterest) : base(itemsOfInterest) { }
}
