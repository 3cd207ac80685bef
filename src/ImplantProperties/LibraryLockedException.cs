// Thrown when a library file cannot be loaded because its library is locked (no licence for it).
namespace EvreNor.ImplantProperties;

public partial class LibraryLockedException : Exception
{
    public LibraryLockedException() { }

    public LibraryLockedException(string message) : base(message) { }

    public LibraryLockedException(string message, Exception innerException) : base(message, innerException) { }
}
