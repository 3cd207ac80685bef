// Part D. Stand-in for the maker's DentalConfig assembly, type DentalConfig.SurfaceType.
namespace DentalConfig;

public enum SurfaceType
{
}
