// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.DicomInfo.
namespace DentalBaseDotNet;

public partial class DicomInfo
{
}
