/*
 * Maps a versioned JSON scan-metadata document onto nested classes for Newtonsoft.Json. It has
 * required version strings and a required scan_to_cam_tx matrix, plus optional jaws holding lists
 * of color/niri image pairs. It also has an optional single camera_to_pixel matrix, optional
 * distortion lists, an optional roi, and an optional list of calibration entries. Each image entry
 * carries camera_id and scan_id integers besides its local_to_world_tx matrix and url. Each
 * calibration entry carries its own camera_id, camera_to_pixel, scan_to_cam_tx and type string.
 * Keys marked Required.Always must be present and non-null or deserialization throws.
 */
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.ScanDataLoaders
{
    public class BriviNorMetadataV1_5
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

        /// <summary>
        /// This key is required, so a document without a top-level scan_to_cam_tx fails to
        /// deserialize even when calibration_data supplies per-camera transforms. The initializer
        /// only matters for instances built in code.
        /// </summary>
        [JsonProperty("scan_to_cam_tx", Required = Required.Always)]
        public BriviNorJsonFlattenedMatrix4 ScanToCamTx { get; set; } = new BriviNorJsonFlattenedMatrix4();

        [JsonProperty("K_vector")]
        public BriviNorJsonListOfDouble? RadialDistortionCoefficients { get; set; }

        [JsonProperty("P_vector")]
        public BriviNorJsonListOfDouble? TangentialDistortionCoefficients { get; set; }

        [JsonProperty("roi")]
        public RoiType? Roi { get; set; }

        /// <summary>
        /// A missing or null key leaves this null rather than an empty list, while an empty JSON
        /// array gives an empty list.
        /// </summary>
        [JsonProperty("calibration_data")]
        public List<CalibrationDataType>? CalibrationData { get; set; }

        public class JawsType
        {
            [JsonProperty("lower_jaw")]
            public JawType? LowerJaw { get; set; }

            [JsonProperty("upper_jaw")]
            public JawType? UpperJaw { get; set; }
        }

        public class JawType
        {
            [JsonProperty("images", Required = Required.Always)]
            public List<ImagePairType> Images { get; set; } = new List<ImagePairType>();
        }

        public class ImagePairType
        {
            [JsonProperty("color")]
            public ImageType? Color { get; set; }

            [JsonProperty("niri")]
            public ImageType? Niri { get; set; }
        }

        public class ImageType
        {
            [JsonProperty("position_weight", Required = Required.Always)]
            public double PositionWeight { get; set; }

            [JsonProperty("timestamp", Required = Required.Always)]
            public double Timestamp { get; set; }

            /// <summary>
            /// camera_id and scan_id are required integers, so a missing value fails the whole
            /// document instead of quietly defaulting to 0.
            /// </summary>
            [JsonProperty("camera_id", Required = Required.Always)]
            public int CameraId { get; set; }

            [JsonProperty("scan_id", Required = Required.Always)]
            public int ScanId { get; set; }

            [JsonProperty("local_to_world_tx", Required = Required.Always)]
            public BriviNorJsonFlattenedMatrix4 LocalToWorldTx { get; set; } = new BriviNorJsonFlattenedMatrix4();

            [JsonProperty("url", Required = Required.Always)]
            public string Url { get; set; } = "";
        }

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

        /// <summary>
        /// Nothing in this class ties an image's camera_id to a calibration entry's camera_id, or
        /// checks that ids are unique across entries. Matching them is left to the code that reads
        /// this object.
        /// </summary>
        public class CalibrationDataType
        {
            [JsonProperty("camera_id", Required = Required.Always)]
            public int CameraId { get; set; }

            [JsonProperty("camera_to_pixel", Required = Required.Always)]
            public BriviNorJsonCameraToPixelMatrix CameraToPixel { get; set; } = new BriviNorJsonCameraToPixelMatrix();

            [JsonProperty("scan_to_cam_tx", Required = Required.Always)]
            public BriviNorJsonFlattenedMatrix4 ScanToCamTx { get; set; } = new BriviNorJsonFlattenedMatrix4();

            /// <summary>
            /// type is a free string with no check against a fixed set of values, so any string
            /// passes deserialization.
            /// </summary>
            [JsonProperty("type", Required = Required.Always)]
            public string Type { get; set; } = "";
        }
    }
}
