/*
 * Maps a versioned JSON scan-metadata document onto nested classes for Newtonsoft.Json. It has
 * required version strings and optional jaws whose image pairs hold optional color and niri
 * entries. It also has optional camera matrices, distortion coefficient lists, and an roi object
 * given as column and row bounds. Keys marked Required.Always must be present and non-null or
 * deserialization throws. Every top-level key other than the three version strings may be absent,
 * which leaves its property null.
 */
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.ScanDataLoaders
{
    public class BriviNorMetadataV1_3
    {
        [JsonProperty("program version", Required = Required.Always)]
        public string ProgramVersion { get; set; } = "";

        [JsonProperty("file version", Required = Required.Always)]
        public string FileVersion { get; set; } = "";

        [JsonProperty("compatibility version", Required = Required.Always)]
        public string CompatibilityVersion { get; set; } = "";

        [JsonProperty("jaws")]
        public JawsType? Jaws { get; set; }

        [JsonProperty("camera_to_pixel")]
        public BriviNorJsonCameraToPixelMatrix? CameraToPixel { get; set; }

        [JsonProperty("scan_to_cam_tx")]
        public BriviNorJsonFlattenedMatrix4? ScanToCamTx { get; set; }

        [JsonProperty("K_vector")]
        public BriviNorJsonListOfDouble? RadialDistortionCoefficients { get; set; }

        [JsonProperty("P_vector")]
        public BriviNorJsonListOfDouble? TangentialDistortionCoefficients { get; set; }

        /// <summary>
        /// A missing "roi" key leaves this null, but once the object is present all four of its
        /// bounds are required.
        /// </summary>
        [JsonProperty("roi")]
        public RoiType? Roi { get; set; }

        public class JawsType
        {
            [JsonProperty("lower_jaw")]
            public Jaw? LowerJaw { get; set; }

            [JsonProperty("upper_jaw")]
            public Jaw? UpperJaw { get; set; }
        }

        public class Jaw
        {
            /// <summary>
            /// The key must exist and be non-null, but an empty JSON array is accepted and yields
            /// an empty list.
            /// </summary>
            [JsonProperty("images", Required = Required.Always)]
            public List<ImagePair> Images { get; set; } = new List<ImagePair>();
        }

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

        /// <summary>
        /// The bounds are stored exactly as read, with no check that col_min is at most col_max or
        /// that row_min is at most row_max. Any such rule is up to the code that reads them.
        /// </summary>
        public class RoiType
        {
            [JsonProperty("col_max", Required = Required.Always)]
            public int ColMax { get; set; }

            [JsonProperty("col_min", Required = Required.Always)]
            public int ColMin { get; set; }

            [JsonProperty("row_max", Required = Required.Always)]
            public int RowMax { get; set; }

            [JsonProperty("row_min", Required = Required.Always)]
            public int RowMin { get; set; }
        }
    }
}
