/*
 * Marker attribute for fields and properties, implementing IVec3Attribute with no members of its
 * own.
 */
namespace EvreNor;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
public class PointAttribute : Attribute, IVec3Attribute
{
}
