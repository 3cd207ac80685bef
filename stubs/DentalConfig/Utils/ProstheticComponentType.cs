// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.ProstheticComponentType.
namespace DentalConfig.Utils;

public enum ProstheticComponentType
{
}
