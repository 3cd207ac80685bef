// Stand-in for the maker's DentalConfig assembly, type DentalConfig.ViewerLightFlags.
namespace DentalConfig;

public partial class ViewerLightFlags
{
}
