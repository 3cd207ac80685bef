// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.BlacklistedLibraryException.
namespace DentalConfig.GenericLibrary;

// Thrown when a library whose signature has been recalled is about to be used.
public partial class BlacklistedLibraryException : Exception
{
    public BlacklistedLibraryException()
    {
    }

    public BlacklistedLibraryException(object libraryEntry, string message = null) : base(message ?? "Blacklisted library: " + libraryEntry)
    {
        LibraryEntry = libraryEntry;
    }

    private object LibraryEntry { get; }
}
