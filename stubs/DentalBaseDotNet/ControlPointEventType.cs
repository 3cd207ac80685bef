// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ControlPointEventType: what happened to a curve control point.
namespace DentalBaseDotNet;

public enum ControlPointEventType
{
    ControlPointAdded, ControlPointChanged, ControlPointRemoved,
}
