// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.Validation.CollectionMinCountAttribute.
namespace DentalConfig.GenericLibrary.Validation;

public partial class CollectionMinCountAttribute : Attribute
{
}
