// Part A. Stand-in for the maker's DentalConfig assembly, type DentalConfig.DicomObject.
namespace DentalConfig;

public partial class DicomObject
{
}
