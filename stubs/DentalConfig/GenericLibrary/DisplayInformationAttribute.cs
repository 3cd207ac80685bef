// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.DisplayInformationAttribute.
namespace DentalConfig.GenericLibrary;

// The member holds the display text of the given level of a library entry.
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
public partial class DisplayInformationAttribute : Attribute
{
    public DisplayInformationAttribute(int level)
    {
        Level = level;
    }

    public int Level { get; }
}
