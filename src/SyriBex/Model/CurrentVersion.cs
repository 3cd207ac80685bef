// Version written into SyriBex (BelriRex) prescription models; "1.0" is a guess, the tree names no version.
namespace EvreNor.SyriBex.Model;

public static partial class CurrentVersion
{
    public const string Version = "1.0";
}
