namespace EvreNor;

/// <summary>
/// Marker for attributes that say how a Vec3 member is validated (PointAttribute, DirectionAttribute).
/// </summary>
public partial interface IVec3Attribute
{
}
