// Part D. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ControlPointEventType.
namespace DentalBaseDotNet;

public enum ControlPointEventType
{
}
