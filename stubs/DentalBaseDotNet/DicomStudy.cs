// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.DicomStudy.
namespace DentalBaseDotNet;

public partial class DicomStudy
{
}
