using DentalBaseDotNet;
using System;
using System.Collections.Generic;

namespace EvreNor
{
    [Serializable]
    public class BoneReductionMask : ICloneable
    {
        /// <summary>
        /// points of the mask shape in local coordinates of the mask itself
        /// </summary>
        public List<Vec3> points;

        /// <summary>
        /// the transformation from mask to world component of the implant planning node
        /// </summary>
        public Matrix4 placement_matrix;

        /// <summary>
        /// the clone
        /// </summary>
        public object Clone()
        {
            // The copy shares the same points list with the original, so adding or removing points
            // through either instance changes both.
            return MemberwiseClone() as BoneReductionMask;
        }
    }
}
