// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.DicomSeries.
namespace DentalBaseDotNet;

public partial class DicomSeries
{
}
