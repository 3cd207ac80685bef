// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.IRemoveIntersectionsBetweenJawScanData_Result: result of removing
// intersections between the jaw scans (held by the jaw only; no members are used).
namespace DentalBaseDotNet;

public partial interface IRemoveIntersectionsBetweenJawScanData_Result
{
}
