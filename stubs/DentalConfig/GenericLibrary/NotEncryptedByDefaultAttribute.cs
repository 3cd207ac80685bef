// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.NotEncryptedByDefaultAttribute.
namespace DentalConfig.GenericLibrary;

public partial class NotEncryptedByDefaultAttribute : Attribute
{
}
