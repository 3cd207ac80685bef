// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.ConnectionGeometryType.
namespace DentalConfig.Utils;

public enum ConnectionGeometryType
{
}
