// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.OnlyDefineInLevelAttribute.
namespace DentalConfig.GenericLibrary;

public partial class OnlyDefineInLevelAttribute : Attribute
{
}
