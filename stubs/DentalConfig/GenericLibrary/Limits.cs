// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.Limits.
namespace DentalConfig.GenericLibrary;

public partial class Limits
{
}
