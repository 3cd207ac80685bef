namespace EvreNor.SyriBex.Model;

/// <summary>
/// Version written into SyriBex (BelriRex) prescription models; "1.0" is a guess, the tree names no version.
/// </summary>
public static partial class CurrentVersion
{
    public const string Version = "1.0";
}
