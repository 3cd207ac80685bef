/*
 * Maps a versioned JSON scan-metadata document onto nested classes for Newtonsoft.Json. The root
 * has three version strings and an optional jaws object, each jaw holds a list of image pairs, and
 * each pair holds an optional color entry and an optional NearInfraredImage entry. Keys marked
 * Required.Always must be present and non-null, or deserialization throws a
 * JsonSerializationException. Unmarked keys may be absent, which leaves their property null.
 */
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.ScanDataLoaders
{
    public class BriviNorMetadataV1_0
    {
        [JsonProperty("program version", Required = Required.Always)]
        public string ProgramVersion { get; set; } = "";

        [JsonProperty("file version", Required = Required.Always)]
        public string FileVersion { get; set; } = "";

        [JsonProperty("compatibility version", Required = Required.Always)]
        public string CompatibilityVersion { get; set; } = "";

        /// <summary>
        /// A missing or null "jaws" key leaves this null, and either jaw inside it may also be
        /// null, so callers have to check both levels.
        /// </summary>
        [JsonProperty("jaws")]
        public JawsType? Jaws { get; set; }

        public class JawsType
        {
            [JsonProperty("lower_jaw")]
            public Jaw? LowerJaw { get; set; }

            [JsonProperty("upper_jaw")]
            public Jaw? UpperJaw { get; set; }
        }

        public class Jaw
        {
            [JsonProperty("images", Required = Required.Always)]
            public List<ImagePair> Images { get; set; } = new List<ImagePair>();
        }

        /// <summary>
        /// Neither key is required, so a pair may carry only a color image, only a niri image,
        /// both, or neither.
        /// </summary>
        public class ImagePair
        {
            [JsonProperty("color")]
            public Image? ColorImage { get; set; }

            [JsonProperty("niri")]
            public Image? NearInfraredImage { get; set; }
        }

        public class Image
        {
            [JsonProperty("position_weight", Required = Required.Always)]
            public double PositionWeight { get; set; }

            [JsonProperty("timestamp", Required = Required.Always)]
            public double Timestamp { get; set; }

            [JsonProperty("local_to_world_tx", Required = Required.Always)]
            public BriviNorJsonFlattenedMatrix4 LocalToWorldTx { get; set; } = new BriviNorJsonFlattenedMatrix4();

            [JsonProperty("url", Required = Required.Always)]
            public string Url { get; set; } = "";
        }
    }
}
