using System;

namespace EvreNor.Midas
{
    /// <summary>
    /// Data structure that is written into painting.json and boundary.json
    /// </summary>
    [Serializable]
    public class Result
    {
        /// <summary>
        /// Deserializers create the object through this constructor. Both arrays stay null until
        /// they are assigned.
        /// </summary>
        public Result()
        {
        }

        /// <summary>
        /// Per Mesh triangle index of the teeth. 0 is Background. 1 means lower jaw, 2 left jaw side etc.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("painting")] // for JSON only, ignored in XML
        public int[] PerFaceToothIndex { get; set; }

        /// <summary>
        /// Per Mesh face Mask(2D-Data) Value. 
        /// </summary>
        [Newtonsoft.Json.JsonProperty("boundary")] // for JSON only, ignored in XML
        public int[] PerFaceBoundaryValue { get; set; }
    }
}
