/*
 * JSON result mapping "painting" to per-face tooth indices and "boundary" to per-face boundary
 * values.
 */
using System;
using Newtonsoft.Json;

namespace EvreNor.Midas
{
    [Serializable]
    public class Result
    {
        [JsonProperty("painting")]
        public int[] PerFaceToothIndex { get; set; }
        [JsonProperty("boundary")]
        public int[] PerFaceBoundaryValue { get; set; }
    }
}
