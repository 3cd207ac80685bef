// Stand-in for the maker's DentalConfig assembly, type DentalConfig.BoundingBox: the axis-aligned bounding box of an object (an ABox3).
using DentalBaseDotNet;

namespace DentalConfig;

[Serializable]
public partial class BoundingBox : ABox3
{
    public BoundingBox() { }
    public BoundingBox(Vec3 min, Vec3 max) : base(min, max) { }
    public BoundingBox(IEnumerable<Vec3> points) : base(points) { }
}
