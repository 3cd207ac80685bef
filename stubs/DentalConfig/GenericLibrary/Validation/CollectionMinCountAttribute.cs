// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.Validation.CollectionMinCountAttribute.
namespace DentalConfig.GenericLibrary.Validation;

// The collection held by the member must have at least MinCount items.
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
public partial class CollectionMinCountAttribute : Attribute
{
    public CollectionMinCountAttribute(int minCount)
    {
        MinCount = minCount;
    }

    public int MinCount { get; }
}
