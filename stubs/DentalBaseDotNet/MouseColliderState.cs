// Part D. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.MouseColliderState.
namespace DentalBaseDotNet;

public partial struct MouseColliderState
{
}
