// Marker for one kind of drilling-protocol inconsistency (see ProtocolStepsInconsistencyBase<T>).
namespace EvreNor.SurgicalGuide;

public partial interface IProtocolStepsInconsistency
{
}
