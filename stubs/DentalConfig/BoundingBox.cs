// Stand-in for the maker's DentalConfig assembly, type DentalConfig.BoundingBox: the axis-aligned bounding box of an object (an ABox3).
using DentalBaseDotNet;

namespace DentalConfig;

[Serializable]
public partial class BoundingBox : ABox3
{
    public BoundingBox() { }
    public BoundingBox(IEnumerable<Vec3> points) : base(points) { }
}
