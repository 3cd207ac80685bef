// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.DicomPatient.
namespace DentalBaseDotNet;

public partial class DicomPatient
{
}
