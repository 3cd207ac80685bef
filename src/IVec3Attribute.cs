// Marker for attributes that say how a Vec3 member is validated (PointAttribute, DirectionAttribute).
namespace EvreNor;

public partial interface IVec3Attribute
{
}
