// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.KeywordAttribute.
namespace DentalConfig.GenericLibrary;

// The member holds the keyword of the given level of a library entry.
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
public partial class KeywordAttribute : Attribute
{
    public KeywordAttribute(int level = 0, bool mandatoryOnlyIfFileIsSigned = false)
    {
        Level = level;
        MandatoryOnlyIfFileIsSigned = mandatoryOnlyIfFileIsSigned;
    }

    public int Level { get; set; }
    public bool MandatoryOnlyIfFileIsSigned { get; set; }
}
