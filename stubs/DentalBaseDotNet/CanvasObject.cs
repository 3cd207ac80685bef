// Part D. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.CanvasObject.
namespace DentalBaseDotNet;

public partial class CanvasObject
{
}
