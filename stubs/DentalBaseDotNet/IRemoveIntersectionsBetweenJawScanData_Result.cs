// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.IRemoveIntersectionsBetweenJawScanData_Result.
namespace DentalBaseDotNet;

public partial interface IRemoveIntersectionsBetweenJawScanData_Result
{
}
