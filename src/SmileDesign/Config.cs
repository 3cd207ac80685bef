// Part H. Missing class of this assembly.
namespace EvreNor.SmileDesign;

public partial class Config
{
}
