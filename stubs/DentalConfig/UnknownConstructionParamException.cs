// Stand-in for the maker's DentalConfig assembly, type DentalConfig.UnknownConstructionParamException.
namespace DentalConfig;

public partial class UnknownConstructionParamException : Exception
{
    public UnknownConstructionParamException()
    {
    }

    public UnknownConstructionParamException(string message) : base(message)
    {
    }
}
