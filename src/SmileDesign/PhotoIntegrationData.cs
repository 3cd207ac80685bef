/*
 * Holds the camera, jaw, photo and lip-spline values that tie a photo to the 3D jaw scene, as a
 * serializable record with a full constructor and a copy constructor. Neither constructor checks
 * its input, so nulls and any numbers are stored as given.
 */
using System.Collections.Generic;
using System.Linq;

using Vec3 = DentalBaseDotNet.Vec3;
using Matrix4 = DentalBaseDotNet.Matrix4;
using Plane = DentalBaseDotNet.Plane;
using EvreNor.SmileDesign.Helpers;
using System;

namespace EvreNor.SmileDesign
{
    [Serializable]
    public class PhotoIntegrationData
    {
        public double Fov { get; set; }
        public double NearClip { get; set; }
        public double FarClip { get; set; }
        public double HorizontalShift { get; set; }
        public double VerticalShift { get; set; }
        public Matrix4 CameraTransform { get; set; }
        public Matrix4 JawPairTransform { get; set; }
        public Matrix4 LowerJawTransform { get; set; }
        public Matrix4 UpperJawTransform { get; set; }
        public double PhotoHeight { get; set; }
        public double PhotoWidth { get; set; }
        public Matrix4 PhotoTransform { get; set; }
        /// <summary>
        /// Stay null unless set after construction, because neither constructor fills them.
        /// </summary>
        public List<QualityIssue> CheckPictureResults { get; set; } = null;
        public SmileLines SmileLines { get; set; } = null;
        /// <summary>
        /// Both constructors overwrite this default, so the list is null whenever the value passed
        /// in, or the source's list, is null.
        /// </summary>
        public List<Tuple<double, double>> LipSplinePoints { get; set; } = new List<Tuple<double, double>>();


        public PhotoIntegrationData(double fov, double nearClip, double farClip, double horizontalShift, double verticalShift,
            Matrix4 cameraTransform, Matrix4 jawPairTransform, Matrix4 lowerJawTransform, Matrix4 upperJawTransform,
            double photoHeight, double photoWidth, Matrix4 photoTransform, List<Tuple<double, double>> lipSplinePoints)
        {
            Fov = fov;
            NearClip = nearClip;
            FarClip = farClip;
            HorizontalShift = horizontalShift;
            VerticalShift = verticalShift;
            CameraTransform = cameraTransform;
            JawPairTransform = jawPairTransform;
            LowerJawTransform = lowerJawTransform;
            UpperJawTransform = upperJawTransform;
            PhotoHeight = photoHeight;
            PhotoWidth = photoWidth;
            PhotoTransform = photoTransform;
            // The caller's list is stored as is, so later changes to it show up here.
            LipSplinePoints = lipSplinePoints;
        }

        /// <summary>
        /// Copies every value except CheckPictureResults and SmileLines, which stay null in the
        /// copy.
        /// </summary>
        public PhotoIntegrationData(PhotoIntegrationData pid)
        {
            Fov = pid.Fov;
            NearClip = pid.NearClip;
            FarClip = pid.FarClip;
            HorizontalShift = pid.HorizontalShift;
            VerticalShift = pid.VerticalShift;
            CameraTransform = pid.CameraTransform;
            JawPairTransform = pid.JawPairTransform;
            LowerJawTransform = pid.LowerJawTransform;
            UpperJawTransform = pid.UpperJawTransform;
            PhotoHeight = pid.PhotoHeight;
            PhotoWidth = pid.PhotoWidth;
            PhotoTransform = pid.PhotoTransform;

            // Builds a new list of new tuples so the copy's spline list can be changed without
            // touching pid's; a null source list stays null.
            LipSplinePoints = pid.LipSplinePoints?.Select(tuple => Tuple.Create(tuple.Item1, tuple.Item2)).ToList();
        }
    }
}
