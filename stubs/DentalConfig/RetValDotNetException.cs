// Stand-in for the maker's DentalConfig assembly, type DentalConfig.RetValDotNetException: a geometry-kernel call returned a failure code.
using DentalBaseDotNet;

namespace DentalConfig;

public partial class RetValDotNetException : Exception
{
    public RetValDotNetException(RetVal retVal) : base("Operation failed: " + retVal)
    {
        RetVal = retVal;
    }

    private RetVal RetVal { get; }
}
