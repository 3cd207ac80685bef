// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.AsyncAwaitHelperBase.
namespace DentalConfig;

public partial class AsyncAwaitHelperBase
{
}
