/*
 * Describes one image placed in the scene: its file, four corner positions, camera view axes,
 * optional eye locations, hashes, pixel size and boundary curves, each curve with an optional
 * displacement vector. RoundImageCoordinatesToDecimals rounds every corner component in place and
 * keeps NaN components, such as those of the default bottom corners, as NaN.
 */
using DentalBaseDotNet;
using System.Collections.Generic;
using System;

namespace ProjectFileXML
{
    [welnodor.GenerateXmlSerializerInclude()]
    public class Image
    {
        public string Filename;
        public string DisplayName;
        public string ImageType;

        public Vec3 TopLeft = Vec3.Zero;
        public Vec3 TopRight = Vec3.Zero;
        /// <summary>
        /// The bottom corners default to NaN, unlike the top corners, which default to zero.
        /// </summary>
        public Vec3 BottomLeft = Vec3.NaN;
        public Vec3 BottomRight = Vec3.NaN;

        /// <summary>
        /// used in XmlFromClass only since bottomRight is NaN
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool BottomRightSpecified { get => ! BottomRight.isNaN_Or_Infinity; }

        public bool AutodetectDepth = true;

        // the normal / direction the camera should look, pointing to the front / camera
        public Vec3 ViewDirection = Vec3.Zero;
        // the X-axis, in 90° right, which means -90° left, of the up-Vec3 (e.g. 0,1,0 or 0,0,-1)
        public Vec3 ViewAxisX = Vec3.Zero;
        // the Y-axis of the up-axis, should be normalized, e.g. (0,1,0) or (0,0,-1)
        public Vec3 ViewAxisY = Vec3.Zero;

        public bool? ApplyImage2DToArticulatorCoordinateSystem = null;
        public bool? IsRegisteredToJawScanData = null;

        public List<ImageBoundaryCurve> BoundaryCurves;
        public Vec3? EyeLeftLocation = null;
        public Vec3? EyeRightLocation = null;

        public string imageHash;

        public Vec3? FovFocalPoint = null;
        
        public double? DistanceToCamera = null;

        public int? ImagePixelsX = null;
        public int? ImagePixelsY = null;

        public string RealisticPreviewImageHash = null;

        /// <summary>
        /// Vec3 is a value type (it is used as Vec3?), so p is a copy; the rounded copy is returned
        /// and must be assigned back by the caller.
        /// </summary>
        private static Vec3 RoundImageCoordinateToDecimals(Vec3 p, int decimals)
        {
            for (int i = 0; i < 3; ++i)
            {
                var value = p[i];
                // NaN components are skipped, so an unset corner stays NaN; e.g. (1.23456, NaN,
                // 0.5) rounded to 2 decimals becomes (1.23, NaN, 0.5).
                if (!Double.IsNaN(value))
                {
                    p[i] = Math.Round(value, decimals);
                }
            }
            return p;
        }

        /// <summary>
        /// Each corner field is reassigned because the helper returns a new value rather than
        /// changing the field.
        /// </summary>
        public void RoundImageCoordinatesToDecimals(int decimals)
        {
            this.TopLeft = Image.RoundImageCoordinateToDecimals(this.TopLeft, decimals);
            this.TopRight = Image.RoundImageCoordinateToDecimals(this.TopRight, decimals);
            this.BottomLeft = Image.RoundImageCoordinateToDecimals(this.BottomLeft, decimals);
            this.BottomRight = Image.RoundImageCoordinateToDecimals(this.BottomRight, decimals);
        }
    }

    [welnodor.GenerateXmlSerializerInclude()]
    public class ImageBoundaryCurve
    {
        public List<Vec3> BoundaryCurve;
        public List<ImagePoint> BoundaryCurve2D;
        public string BoundaryType;
        public Vec3? DisplacementVector = null;

        [System.Xml.Serialization.XmlIgnore]
        public bool DisplacementVectorSpecified
        {
            // False both when no vector is present and when isNaN_Or_Infinity flags it, so only a
            // usable vector is written.
            get
            {
                if(DisplacementVector.HasValue)
                {
                    return DisplacementVector.Value.isNaN_Or_Infinity == false;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
