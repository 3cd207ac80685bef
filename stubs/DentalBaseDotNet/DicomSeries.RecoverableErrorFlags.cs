// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.DicomSeries+RecoverableErrorFlags.
namespace DentalBaseDotNet;

public partial class DicomSeries
{
    public enum RecoverableErrorFlags
    {
    }
}
