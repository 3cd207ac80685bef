using System;
using System.Collections.Generic;

namespace EvreNor.SyriBex
{
    /// <summary>
    /// ortho container which gets serialized
    /// </summary>
    [Serializable]
    public class OrthoDto
    {
        /// <summary>
        /// collection of cut plane transformations of a saved project
        /// </summary>
        public Dictionary<(int, ToothPlaneType), DentalBaseDotNet.Matrix4> CutPlaneTransformations = new Dictionary<(int, ToothPlaneType), DentalBaseDotNet.Matrix4>();
    }
}
