/*
 * Container for a treatment's images and helpers, together with the image-to-scene matrix,
 * optional camera and mouth-shading settings, save metadata and an optional smile design color
 * definition. Most settings are nullable, so absent values stay distinct from zero. The Specified
 * properties leave out a zero or non-finite matrix, a non-positive engine build and a missing
 * color definition.
 */
using DentalBaseDotNet;
using System.Collections.Generic;
using System;

namespace ProjectFileXML
{
    [welnodor.GenerateXmlSerializerInclude()]
    public class TreatmentImages
    {
        public List<Image> Images;
        public List<Helper> Helpers;
        public Matrix4 MatrixToScene = Matrix4.Zero;

        /// <summary>
        /// The Matrix4.Zero default counts as unset, so a freshly created object writes no
        /// MatrixToScene.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool MatrixToSceneSpecified { get => MatrixToScene.isZero == false && MatrixToScene.isNaN_Or_Infinity == false; }
        public double? DistanceToCamera = null;
        public double? FovFrontDepth = null;
        public double? FovReferenceWidth = null;
        public double? FovReferenceValue = null;
        public Vec3? FovFocalPoint = null;
        public Vec3? RotationCenter = null;
        public double? MouthShadingFalloffDistance = null;
        public double? MouthShadingStartOffset = null;
        public double? MouthShadingMaxDarkening = null;
        public double? MouthShadingGingivaSpecular = null;
        public double? Shininess = null;
        public string MouthShadingAmbientColorName = null;
        public bool? MouthShadingCompensateFovOffset = null;

        #region Document generation metadata

        public string GeneratedBy;

        public string GeneratedByStaticInfo;

        public string GeneratedByProductName;

        public string GeneratedByEngineBuildString;

        public string SaveTime;

        public string SaveTimeUtc;

        public Int32 EngineBuild;

        [System.Xml.Serialization.XmlIgnore]
        public bool EngineBuildSpecified { get => EngineBuild > 0; }

        public string GeneratedForProjectName;

        public string GeneratedForSceneFileName;

        public string GeneratedForProjectGUID;

        public string GeneratedForDesignGUID;

        #endregion Document generation metadata

        public SmileDesignColorDefinition ToothColorSmileDesign = null;

        [System.Xml.Serialization.XmlIgnore]
        public bool ToothColorSmileDesignSpecified
        {
            get => ToothColorSmileDesign != null;
        }
    }
}
