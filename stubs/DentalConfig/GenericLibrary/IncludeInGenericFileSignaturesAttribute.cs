// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IncludeInGenericFileSignaturesAttribute.
namespace DentalConfig.GenericLibrary;

// Marks a filename member whose file content is covered by the entry's file signatures.
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
public partial class IncludeInGenericFileSignaturesAttribute : Attribute
{
}
