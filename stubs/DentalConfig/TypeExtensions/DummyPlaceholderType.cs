// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.TypeExtensions.DummyPlaceholderType.
namespace DentalConfig.TypeExtensions;

public partial class DummyPlaceholderType
{
}
