// Part G. Missing class of this assembly.
namespace EvreNor.ImplantPlanning;

public partial class FileUtils
{
}
