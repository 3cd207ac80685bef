// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.MissingLibraryTypeCompatibilityException.
namespace DentalConfig.GenericLibrary;

// Thrown when a library entry needs compatible entries of library types that are not installed.
public partial class MissingLibraryTypeCompatibilityException : Exception
{
    public MissingLibraryTypeCompatibilityException(object libraryEntry, params Type[] missingCompatibleLibraryTypes)
        : base("Missing compatible library types for " + libraryEntry + ": " + string.Join(", ", (missingCompatibleLibraryTypes ?? new Type[0]).Select(t => t?.Name)))
    {
        LibraryEntry = libraryEntry;
        MissingCompatibleLibraryTypes = (missingCompatibleLibraryTypes ?? new Type[0]).Where(t => t != null).ToList();
    }

    private object LibraryEntry { get; }
    public List<Type> MissingCompatibleLibraryTypes { get; }
}
