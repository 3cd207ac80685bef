// Stand-in for the maker's DentalConfig assembly, type DentalConfig.SE_ExceptionDotNet: a structured (native) exception raised inside the geometry kernel.
namespace DentalConfig;

public partial class SE_ExceptionDotNet : Exception
{
}
