/*
 * Previews a sleeve library entry by loading it onto a tooth and then reorienting the resulting
 * sleeve part. It rotates the part so its occlusal axis lies on world Z and its asymmetric axis on
 * world X, then applies the transform to the mesh. Load failures come back as an error result.
 */
using System;
using System.Diagnostics;
using DentalBaseDotNet;
using DentalConfig;
using EvreNor.SurgicalGuide;

namespace EvreNor.LibraryServices
{
    public class SleevePreviewService : GenericLibraryPreviewService<Sleeve>
    {
        public SleevePreviewService(Sleeve? libraryEntry) : base(libraryEntry)
        {
        }

        /// <summary>
        /// Any exception from loading becomes an error result and the reorientation is skipped.
        /// With a null entry the load is skipped, but the reorientation still runs against whatever
        /// sleeve the tooth holds.
        /// </summary>
        protected override OpResult LoadToToothAndReturnOpResult(Tooth? tooth, Scene scene)
        {
            PositionProperty? position = _libraryEntry?.SleevePosition;
            float? positionOffset = _libraryEntry?.PositionOffset;

            try
            {
                _libraryEntry?.LoadSleeveToTooth(tooth, position, positionOffset, new float?(0f), new ToothPartTypeCollection
                {
                    PreviewToothPartType.Value
                }, scene: scene);
            }
            catch (Exception e)
            {
                return OpResult.FromError(e);
            }

            ReorientSleeveToMatchPreviewStandardOrientationIfNecessary(tooth);
            
            return OpResult.FromSuccess();
        }

        /// <summary>
        /// Reads the sleeve and its preview part back from the tooth, and does nothing if either is
        /// missing. Z is aligned before X because the X step rotates only about Z. The mesh is
        /// updated only after both rotations.
        /// </summary>
        private void ReorientSleeveToMatchPreviewStandardOrientationIfNecessary(Tooth tooth)
        {
            var previewSleeve = tooth.SurgicalGuideConfiguration.Sleeve;
            var sleevePart = tooth[Sleeve.PreviewToothPartType.Value];
            
            if (previewSleeve is null || sleevePart is null)
                return;
            
            AlignAxisOcclusalOnZIfNecessary(previewSleeve, sleevePart);
            AlignAxisAsymmetricOnXIfNecessary(previewSleeve, sleevePart);
            sleevePart.ApplyTransformationToMesh();
        }

        /// <summary>
        /// A null occlusal axis is treated as already aligned. When it is misaligned, a rotation
        /// from that axis onto Z is composed onto the part's world matrix. The assertion fires only
        /// when Viewer.CustomerID is 0.
        /// </summary>
        private void AlignAxisOcclusalOnZIfNecessary(Sleeve previewSleeve, ToothPart sleevePart)
        {
            Vec3 axisZ = Vec3.AxisZ;
            Vec3 axisOcclusalInTooth = previewSleeve.AxisOcclusalInCurrentScene ?? Vec3.AxisZ;

            if (axisZ.isEqual_SinglePrecision(axisOcclusalInTooth))
                return;
            
            if (Viewer.CustomerID == 0)
                 Trace.Assert(false, "AxisOcclusalInCurrentScene was strangely not aligned with z axis after calling LoadSleeveToTooth");

            Matrix4 matWorldRotate = Matrix4.Rotation(axisOcclusalInTooth, axisZ);
            sleevePart.MatrixToWorld *= matWorldRotate;
        }

        /// <summary>
        /// Rotates about Z by the signed angle between the asymmetric axis and X. An asymmetric
        /// axis along Y gives a quarter turn, π/2 in magnitude. A null axis is treated as already
        /// aligned.
        /// </summary>
        private void AlignAxisAsymmetricOnXIfNecessary(Sleeve previewSleeve, ToothPart sleevePart)
        {
            Vec3 axisX = Vec3.AxisX;
            Vec3 axisAsymmetricInTooth = previewSleeve.AxisAsymmetricInCurrentScene ?? axisX;

            if (axisX.isEqual_SinglePrecision(axisAsymmetricInTooth))
                return;

            var axisZ = Vec3.AxisZ;
            var rotationAngleInRad = axisAsymmetricInTooth.CalculateInnerAngleRightHandedSigned(axisX, axisZ);
            var matWorldRotate = Matrix4.Rotation(axisZ, rotationAngleInRad);
            sleevePart.MatrixToWorld *= matWorldRotate;
        }
    }
}
