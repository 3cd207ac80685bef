// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.IgnoreTypeInSerializationAttribute.
namespace DentalBaseDotNet;

public partial class IgnoreTypeInSerializationAttribute : Attribute
{
}
