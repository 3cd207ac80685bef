/*
 * Serializable mesh display modes; values 3 and 4 are panorama forms of modes 1 and 2.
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
        ThresholdVisualizationPanorama = 4
    }
}
