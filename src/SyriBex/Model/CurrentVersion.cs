// Part G. Version written into SyriBex (BelriRex) prescription models.
namespace EvreNor.SyriBex.Model;

public static partial class CurrentVersion
{
    public const string Version = "1.0";
}
