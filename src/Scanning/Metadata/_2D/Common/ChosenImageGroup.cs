// Part G. Missing class of this assembly.
namespace EvreNor.Scanning.Metadata._2D.Common;

public partial class ChosenImageGroup
{
}
