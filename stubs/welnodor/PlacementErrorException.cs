// Stand-in for the maker's welnodor assembly, type welnodor.PlacementErrorException: a library part could not be placed consistently.
namespace welnodor;

public partial class PlacementErrorException : Exception
{
    public PlacementErrorException(object libraryEntry) : base("Placement error" + (libraryEntry == null ? "" : ": " + libraryEntry))
    {
        LibraryEntry = libraryEntry;
    }

    private object LibraryEntry { get; }
}
