// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.ArrowTextObject.
namespace DentalConfig;

public partial class ArrowTextObject
{
}
