namespace EvreNor.ImplantProperties;

/// <summary>
/// Thrown when a library file cannot be loaded because its library is locked (no licence for it).
/// </summary>
public partial class LibraryLockedException : Exception
{
    public LibraryLockedException() { }

}
