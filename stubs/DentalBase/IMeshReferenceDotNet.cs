// Part C. Stand-in for the maker's DentalBase assembly, type DentalBase.IMeshReferenceDotNet.
namespace DentalBase;

public partial interface IMeshReferenceDotNet
{
}
