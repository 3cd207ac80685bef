// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.TypeUtils.
namespace DentalConfig.GenericLibrary;

public partial class TypeUtils
{
}
