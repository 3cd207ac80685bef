/*
 * Protocol-step inconsistency whose items of interest are strings; it only forwards them to the
 * base.
 */
namespace EvreNor.SurgicalGuide;

public class HasKitComponentsThatCouldNotBeFoundInLibraryFolder : ProtocolStepsInconsistencyBase<string>
{
    public HasKitComponentsThatCouldNotBeFoundInLibraryFolder(List<string> itemsOfInterest) : base(itemsOfInterest) { }
}
