// Stand-in for the maker's DentalConfig assembly, type DentalConfig.TypeExtensions.DummyPlaceholderType.
namespace DentalConfig.TypeExtensions;

// Stands for a type argument where only a member name of a generic type is wanted (nameof).
public sealed partial class DummyPlaceholderType
{
}
