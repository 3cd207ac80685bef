// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.OpResult.
namespace DentalConfig;

public partial class OpResult
{
}
