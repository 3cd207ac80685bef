// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.SE_ExceptionDotNet.
namespace DentalConfig;

public partial class SE_ExceptionDotNet
{
}
