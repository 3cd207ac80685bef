// Part C. Stand-in for the maker's DentalBase assembly, type DentalBase.Viewer.
namespace DentalBase;

public partial struct Viewer
{
}
