/*
 * Maps a versioned JSON scan-metadata document onto nested classes for Newtonsoft.Json. It has
 * three required version strings, optional jaws with per-jaw lists of color/niri image pairs, and
 * optional top-level camera data: a camera_to_pixel matrix, a scan_to_cam_tx flattened matrix and
 * two coefficient lists. Keys marked Required.Always must be present and non-null or
 * deserialization throws. None of the camera keys is marked, so a file may omit any of them and
 * the matching property stays null.
 */
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.ScanDataLoaders
{
    public class BriviNorMetadataV1_1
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

        /// <summary>
        /// K_vector and P_vector feed the radial and tangential coefficient properties
        /// independently, so one can be set while the other is null.
        /// </summary>
        [JsonProperty("K_vector")]
        public BriviNorJsonListOfDouble? RadialDistortionCoefficients { get; set; }

        [JsonProperty("P_vector")]
        public BriviNorJsonListOfDouble? TangentialDistortionCoefficients { get; set; }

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

        public class ImagePair
        {
            [JsonProperty("color")]
            public Image? ColorImage { get; set; }

            [JsonProperty("niri")]
            public Image? NearInfraredImage { get; set; }
        }

        /// <summary>
        /// Every key of an image entry is required, so a single incomplete color or niri entry
        /// makes the whole document fail to deserialize, not just that pair.
        /// </summary>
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
