// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Visualisation+Jaw.
namespace DentalConfig;

public partial class Visualisation
{
    public partial class Jaw
    {
    }
}
