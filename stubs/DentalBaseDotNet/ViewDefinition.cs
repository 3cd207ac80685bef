// Part B. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ViewDefinition.
namespace DentalBaseDotNet;

public partial class ViewDefinition
{
}
