// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Vec4.
namespace DentalConfig;

public partial class Vec4
{
}
