// Part C. Stand-in for the maker's DentalBase assembly, type DentalBase.IMesh.
namespace DentalBase;

public partial interface IMesh
{
}
