namespace EvreNor.ImplantProperties;

/// <summary>
/// Thrown when a library file cannot be loaded because its library is locked (no licence for it).
/// </summary>
public partial class LibraryLockedException : Exception
{
    public LibraryLockedException() { }

    public LibraryLockedException(string message) : base(message) { }

    public LibraryLockedException(string message, Exception innerException) : base(message, innerException) { }
}
