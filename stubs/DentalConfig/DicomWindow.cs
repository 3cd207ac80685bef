// Part A. Stand-in for the maker's DentalConfig assembly, type DentalConfig.DicomWindow.
namespace DentalConfig;

public partial class DicomWindow
{
}
