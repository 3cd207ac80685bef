// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Exoception: exception raised by the kernel's asynchronous loaders.
namespace DentalBaseDotNet;

[Serializable]
public partial class Exoception : Exception
{
    public Exoception() { }
}
