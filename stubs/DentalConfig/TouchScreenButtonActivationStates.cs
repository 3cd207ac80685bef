// Stand-in for the maker's DentalConfig assembly, type DentalConfig.TouchScreenButtonActivationStates.
namespace DentalConfig;

public partial class TouchScreenButtonActivationStates
{
}
