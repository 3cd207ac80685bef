// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.ImageHelper.
namespace DentalConfig;

public partial class ImageHelper
{
}
