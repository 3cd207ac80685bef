// Stand-in for the maker's DentalConfig assembly, type DentalConfig.DentalApps: the app mode a scene was saved in (src only stores it).
namespace DentalConfig;

public enum DentalApps
{
    None = 0,
}
