// Stand-in for the maker's DentalBase assembly, type DentalBase.IMeshReferenceDotNet: a managed handle to mesh data, passed through unchanged.
namespace DentalBase;

public partial interface IMeshReferenceDotNet
{
}
