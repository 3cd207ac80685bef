// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.BooleanOperationType: the boolean operations of MeshFactoryDotNet.BooleanOperationOnMesh.
namespace DentalBaseDotNet;

public enum BooleanOperationType
{
    Union = 0, BOT_ENLARGE = Union, BOT_PLUS = Union,
    Difference = 1, BOT_MINUS = Difference,
    Intersection = 2, BOT_INTERSECT = Intersection,
}
