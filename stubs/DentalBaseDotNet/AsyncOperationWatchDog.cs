// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.AsyncOperationWatchDog.
namespace DentalBaseDotNet;

public partial class AsyncOperationWatchDog
{
}
