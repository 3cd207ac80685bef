/*
 * Marker attribute with no members, allowed once per property and inherited.
 */
using System;

namespace EvreNor.LibraryServices.Validation
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class PointCollectionAttribute : Attribute
    {
        public PointCollectionAttribute() { }
    }
}
