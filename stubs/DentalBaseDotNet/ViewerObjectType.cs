// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ViewerObjectType: kind of a scene object.
namespace DentalBaseDotNet;

public enum ViewerObjectType
{
    None = 0, Mesh, Points, Curve, Text, Arrow, Box, Sphere, Cylinder, Angle, Canvas, Volume, Image,
}
