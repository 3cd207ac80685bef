// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.TypeExtensions.NotEncryptedIfDummyAttribute.
namespace DentalConfig.TypeExtensions;

public partial class NotEncryptedIfDummyAttribute : Attribute
{
}
