namespace EvreNor.Libraries;

/// <summary>
/// Shared groups of library values used by the tooth code (imported there with "using static").
/// </summary>
public static partial class Library
{
}
