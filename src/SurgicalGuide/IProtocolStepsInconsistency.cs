namespace EvreNor.SurgicalGuide;

/// <summary>
/// Marker for one kind of drilling-protocol inconsistency (see ProtocolStepsInconsistencyBase&lt;T&gt;).
/// </summary>
public partial interface IProtocolStepsInconsistency
{
}
