// Part G. Missing class of this assembly.
namespace EvreNor.Libraries;

public partial class Library
{
    public partial class ImplantTypeCollection
    {
    }
}
