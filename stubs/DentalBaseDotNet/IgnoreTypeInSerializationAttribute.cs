// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.IgnoreTypeInSerializationAttribute: marks classes the scene serialiser skips.
namespace DentalBaseDotNet;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
public partial class IgnoreTypeInSerializationAttribute : Attribute
{
}
