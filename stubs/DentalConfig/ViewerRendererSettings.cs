// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.ViewerRendererSettings.
namespace DentalConfig;

public partial class ViewerRendererSettings
{
}
