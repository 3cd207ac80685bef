// Part G. Missing class of this assembly.
namespace EvreNor;

public partial class ToothPartTypeCollection
{
}
