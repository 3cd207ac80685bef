/*
 * Serializable display modes for implant meshes; values 3 and 4 are the panorama variants of 1 and
 * 2.
 */
using System;

namespace EvreNor
{
    [Serializable]
    public enum ImplantMeshVisualizationMode
    {
        Standard = 0,
        NaturalTexturing = 1,
        ThresholdVisualization = 2,

        NaturalTexturingPanorama = 3,
        ThresholdVisualizationPanorama = 4,
    }
}
