/*
 * Empty marker attribute for properties or fields, implementing IVec3Attribute and inherited by
 * overrides.
 */
using System;

namespace EvreNor;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
public class DirectionAttribute : Attribute, IVec3Attribute { }
