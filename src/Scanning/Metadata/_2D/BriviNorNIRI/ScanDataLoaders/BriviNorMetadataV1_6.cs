/*
 * Maps a versioned JSON scan-metadata document onto nested classes for Newtonsoft.Json. It has
 * required version strings, a required scan_to_cam_tx matrix, and optional jaws with lists of
 * color/niri image pairs. It also has an optional top-level camera_to_pixel matrix, optional
 * distortion lists, an optional roi, and an optional list of per-camera calibration entries. Every
 * image entry must carry its own camera_id, scan_id, local_to_world_tx, url and roi, so one
 * RoiType serves both the document level and each image. Keys marked Required.Always must be
 * present and non-null or deserialization throws.
 */
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.ScanDataLoaders
{
    public class BriviNorMetadataV1_6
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

        [JsonProperty("scan_to_cam_tx", Required = Required.Always)]
        public BriviNorJsonFlattenedMatrix4 ScanToCamTx { get; set; } = new BriviNorJsonFlattenedMatrix4();

        [JsonProperty("K_vector")]
        public BriviNorJsonListOfDouble? RadialDistortionCoefficients { get; set; }

        [JsonProperty("P_vector")]
        public BriviNorJsonListOfDouble? TangentialDistortionCoefficients { get; set; }

        /// <summary>
        /// The top-level roi stays optional while each image's roi is required, so both can be
        /// present at once. Nothing in this class decides which one applies.
        /// </summary>
        [JsonProperty("roi")]
        public RoiType? Roi { get; set; }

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
            /// <summary>
            /// An empty images array is accepted and gives an empty list; only a missing or null
            /// key fails.
            /// </summary>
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

            [JsonProperty("camera_id", Required = Required.Always)]
            public int CameraId { get; set; }

            [JsonProperty("scan_id", Required = Required.Always)]
            public int ScanId { get; set; }

            [JsonProperty("local_to_world_tx", Required = Required.Always)]
            public BriviNorJsonFlattenedMatrix4 LocalToWorldTx { get; set; } = new BriviNorJsonFlattenedMatrix4();

            [JsonProperty("url", Required = Required.Always)]
            public string Url { get; set; } = "";

            /// <summary>
            /// This key is required per image, so one image entry lacking roi makes the whole
            /// document fail to deserialize. The new RoiType() default only shows up on image
            /// objects constructed in code.
            /// </summary>
            [JsonProperty("roi", Required = Required.Always)]
            public RoiType Roi { get; set; } = new RoiType();
        }

        /// <summary>
        /// The bounds are stored as read, with no check that a minimum is not above its maximum.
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

        public class CalibrationDataType
        {
            /// <summary>
            /// The ids are read as-is, and nothing here checks that calibration camera ids are
            /// unique or that they match the camera_id of any image entry.
            /// </summary>
            [JsonProperty("camera_id", Required = Required.Always)]
            public int CameraId { get; set; }

            [JsonProperty("camera_to_pixel", Required = Required.Always)]
            public BriviNorJsonCameraToPixelMatrix CameraToPixel { get; set; } = new BriviNorJsonCameraToPixelMatrix();

            [JsonProperty("scan_to_cam_tx", Required = Required.Always)]
            public BriviNorJsonFlattenedMatrix4 ScanToCamTx { get; set; } = new BriviNorJsonFlattenedMatrix4();

            /// <summary>
            /// Any string value passes for type; nothing here restricts it to a fixed set.
            /// </summary>
            [JsonProperty("type", Required = Required.Always)]
            public string Type { get; set; } = "";
        }
    }
}
