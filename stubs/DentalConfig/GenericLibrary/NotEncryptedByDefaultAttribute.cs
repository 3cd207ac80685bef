// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.NotEncryptedByDefaultAttribute.
namespace DentalConfig.GenericLibrary;

// The file named by the member does not have to be encrypted.
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
public partial class NotEncryptedByDefaultAttribute : Attribute
{
    public static string[] ExtensionsForCryptoFiles { get; } = { ".sdfa", ".csdfa", ".drmsdfa" };

    // Judged from the file name: encrypted mesh formats have their own extensions.
    public static bool IsConsideredEncrypted(string filename)
    {
        if (string.IsNullOrEmpty(filename))
            return false;
        var extension = Path.GetExtension(filename);
        return ExtensionsForCryptoFiles.Any(e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase));
    }
}
