// Part G. Missing class of this assembly.
namespace EvreNor.LibraryServices;

public partial class ProtocolStepsInconsistencyBase<T>
{
}
