// Stand-in for the maker's DentalConfig assembly, type DentalConfig.TypeExtensions.NotEncryptedIfDummyAttribute.
namespace DentalConfig.TypeExtensions;

// The file named by the member is a generated dummy, which stays unencrypted, when its name contains the given part.
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
public partial class NotEncryptedIfDummyAttribute : Attribute
{
    public NotEncryptedIfDummyAttribute(string filenamePartToIdentifyDummies)
    {
        FilenamePartToIdentifyDummies = filenamePartToIdentifyDummies;
    }

    private string FilenamePartToIdentifyDummies { get; }

    // Compares the file name (not the folders), ignoring case.
    public bool IsFilenameConsideredDummy(string filename)
        => !string.IsNullOrEmpty(filename) && !string.IsNullOrEmpty(FilenamePartToIdentifyDummies)
           && Path.GetFileName(filename).IndexOf(FilenamePartToIdentifyDummies, StringComparison.OrdinalIgnoreCase) >= 0;
}
