// Part B. Stand-in for the maker's DentalConfig assembly, type DentalConfig.IJawMovementControl.
namespace DentalConfig;

public partial class IJawMovementControl
{
}
