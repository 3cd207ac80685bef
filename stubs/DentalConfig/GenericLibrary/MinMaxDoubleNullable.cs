// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.MinMaxDoubleNullable.
namespace DentalConfig.GenericLibrary;

public partial struct MinMaxDoubleNullable
{
}
