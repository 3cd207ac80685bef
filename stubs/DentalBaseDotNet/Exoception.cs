// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Exoception: exception raised by the kernel's asynchronous loaders.
namespace DentalBaseDotNet;

[Serializable]
public partial class Exoception : Exception
{
    public Exoception() { }
    public Exoception(string message) : base(message) { }
    public Exoception(string message, Exception inner) : base(message, inner) { }
}
