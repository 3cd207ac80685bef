// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.FiposRxData.
namespace DentalBaseDotNet;

public partial class FiposRxData
{
}
