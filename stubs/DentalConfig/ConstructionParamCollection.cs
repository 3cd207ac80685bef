// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.ConstructionParamCollection.
namespace DentalConfig;

public partial class ConstructionParamCollection
{
}
