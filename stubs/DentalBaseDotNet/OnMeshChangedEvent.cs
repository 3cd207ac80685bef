// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.OnMeshChangedEvent.
namespace DentalBaseDotNet;

public partial class OnMeshChangedEvent
{
}
