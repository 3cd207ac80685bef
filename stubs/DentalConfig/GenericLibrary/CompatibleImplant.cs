// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.CompatibleImplant.
namespace DentalConfig.GenericLibrary;

public partial class CompatibleImplant
{
}
