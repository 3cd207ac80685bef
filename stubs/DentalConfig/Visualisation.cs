// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Visualisation.
namespace DentalConfig;

public partial class Visualisation
{
}
