// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.PolygonSelectionClick: one click of a polygon selection
// (the mouse ray it was made with).
namespace DentalBaseDotNet;

[Serializable]
public partial struct PolygonSelectionClick
{
    public Vec3 RayOrigin;
    public Vec3 RayDirection;

    public PolygonSelectionClick(Ray ray) { RayOrigin = ray?.Origin ?? Vec3.NaN; RayDirection = ray?.Direction ?? Vec3.NaN; }
}
