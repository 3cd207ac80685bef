/*
 * Serializable record of one helper overlay: its rotation-control vectors and differences, scale,
 * centre, orientation matrices, size, image file, control points, optional proportion guide and
 * upper/lower curve flags. Only the two nullable spline factors are stored; the scaling matrix is
 * derived from them whenever it is read.
 */
using DentalBaseDotNet;
using System.Collections.Generic;
using System;
using ProportionGuide = EvreNor.SmileDesign.ProportionGuideLibrary.ProportionGuide;

namespace ProjectFileXML
{
    [welnodor.GenerateXmlSerializerInclude()]
    public class Helper
    {
        public Vec3 RotationControlDirection = Vec3.Zero;
        public double Scale = 1;
        public bool RotationControl2ScaleOnly;
        public bool RotationControlRotationOnly;
        public double RotationControlDifference;
        public Vec3 RotationControl2Direction = Vec3.Zero;
        public double RotationControl2Difference;

        public Vec3 RotationControl = Vec3.Zero;
        public Vec3 Center = Vec3.Zero;
        public Matrix4 Orientation = Matrix4.Zero;
        public Matrix4 ViewOrientation = Matrix4.Zero;

        public double? SplineScaleX = null;
        public double? SplineScaleY = null;

        [System.Xml.Serialization.XmlIgnore]
        public Matrix4 SplineScaling
        {
            get
            {
                Matrix4 splineScaling = Matrix4.Identity;

                // A null or near-zero factor (magnitude at most 0.0001) keeps the identity's 1, so
                // the axis is never collapsed; e.g. SplineScaleX = 2 and SplineScaleY = null give
                // the diagonal (2, 1, 1, 1).
                if ( SplineScaleX != null && Math.Abs(SplineScaleX.Value) > 0.0001)
                {
                    // Index 0 is the first diagonal entry of the 4x4 matrix.
                    splineScaling[0] = SplineScaleX.Value;
                }

                if( SplineScaleY != null && Math.Abs(SplineScaleY.Value) > 0.0001)
                {
                    // Index 5 is the second diagonal entry of the 4x4 matrix.
                    splineScaling[5] = SplineScaleY.Value;
                }
                return splineScaling;
            }
        }

        public double Width = 0;
        public double Height = 0;
        public double? WidthMax = null;
        public string ImageFilename;

        public List<Vec3> ControlPoints = null;

        public ProportionGuide ProportionGuide = null;

        public bool OrientationLocked = false;

        public string HelperType;

        public bool? isUpperHelperCurve = null;
        public bool? isLowerHelperCurve = null;
    }
}
