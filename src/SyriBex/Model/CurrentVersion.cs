// Part G. Missing class of this assembly.
namespace EvreNor.SyriBex.Model;

public partial class CurrentVersion
{
}
