// Part G. Missing class of this assembly.
namespace EvreNor.SurgicalGuide;

public partial class FilteredTissuePunchLibrary
{
}
