// Shared groups of library values used by the tooth code (imported there with "using static").
namespace EvreNor.Libraries;

public static partial class Library
{
}
