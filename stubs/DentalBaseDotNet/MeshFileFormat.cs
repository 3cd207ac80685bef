// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.MeshFileFormat: mesh file formats (aliases share a value).
namespace DentalBaseDotNet;

public enum MeshFileFormat
{
    Undefined = 0, UN_KNOWN = Undefined,
    Auto_Detect_By_Extension = 1, Default = 2,
    Stl = 3, STLBinary = Stl, StlAscii = 4,
    PLY = 5, ply = PLY,
    OFF = 6, EOFF = 7,
    OBJ = 8,
    POLYGON_VERTEX_FORMATTED_FILE_FORMAT_ASCII = 9,
    PROTECTED_GEOM3 = 10, Iligquarry = 11,
}
