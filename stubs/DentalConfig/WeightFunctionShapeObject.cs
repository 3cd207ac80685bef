// Stand-in for the maker's DentalConfig assembly, type DentalConfig.WeightFunctionShapeObject: the handle showing where and in which
// direction a weight function (fall-off of a deformation) acts; keeps position and direction (nothing is drawn).
using DentalBaseDotNet;

namespace DentalConfig;

public partial class WeightFunctionShapeObject : ViewerObject
{
    private Vec3 _direction = Vec3.AxisZ;

    public WeightFunctionShapeObject(Viewer viewer, Vec3 position, Vec3 direction) : base(viewer)
    {
        Location = position;
        Direction = direction;
    }

    // Unit direction; a zero or invalid direction keeps the previous one.
    public Vec3 Direction
    {
        get => _direction;
        set => _direction = value.GetNormalizedOrDefault(_direction);
    }
}
