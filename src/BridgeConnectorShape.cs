/*
 * Serializable holder of optional shape values for a bridge connector; any field can be left unset
 * as null.
 */
using System;

namespace EvreNor
{
    [Serializable()]
    public class BridgeConnectorShape
    {
        public Nullable<int> ShapeType;
        public Nullable<double> Circularity;
        public Nullable<double> Ellipticity;
        public Nullable<double> ExcentricX;
        public Nullable<double> ExcentricY;
        public Nullable<int> IsDefault;        
    }
}
