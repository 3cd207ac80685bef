// Stand-in for the maker's DentalConfig assembly, type DentalConfig.OnViewerInitializationState.
namespace DentalConfig;

public partial class OnViewerInitializationState
{
}
