/*
 * Loads a sleeve library entry into a preview tooth and rotates the resulting part so the sleeve's
 * occlusal axis lies on Z and its asymmetric axis on X. A failed load is returned as an error
 * OpResult and leaves the part unrotated. After a successful load, the rotations are baked into
 * the mesh.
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
        public SleevePreviewService(Sleeve libraryEntry) : base(libraryEntry)
        {
        }

        /// <summary>
        /// The catch turns any exception from loading into the returned result, and reorientation
        /// runs only after a successful load.
        /// </summary>
        protected override OpResult LoadToToothAndReturnOpResult(Tooth tooth, Scene scene)
        {
            var position = _libraryEntry?.SleevePosition;
            var offset = _libraryEntry?.PositionOffset;

            try
            {
                //LoadToTooth without lowering for 3mm because of missing implant
                _libraryEntry?.LoadSleeveToTooth(tooth, position, offset, 0, new ToothPartTypeCollection { PreviewToothPartType.Value }, scene: scene);
            }
            catch (Exception e)
            {
                return OpResult.FromError(e);
            }

            ReorientSleeveToMatchPreviewStandardOrientationIfNecessary(tooth);

            return OpResult.FromSuccess();
        }

        
        /// <summary>
        /// Order matters. Putting the occlusal axis on Z first means the later rotation about Z can
        /// bring the asymmetric axis to X without moving the occlusal axis off Z. Does nothing when
        /// there is no sleeve or no preview sleeve part.
        /// </summary>
        private void ReorientSleeveToMatchPreviewStandardOrientationIfNecessary(Tooth tooth)
        {
            Sleeve previewSleeve = tooth.SurgicalGuideConfiguration.Sleeve;
            ToothPart sleevePart = tooth[Sleeve.PreviewToothPartType.Value];

            if (previewSleeve == null || sleevePart is null)
                return;

            // align axisOcclusal on z if necessary
            AlignAxisOcclusalOnZIfNecessary(previewSleeve, sleevePart);

            // align axisAsymmetric (remaining on z) if necessary
            AlignAxisAsymmetricOnXIfNecessary(previewSleeve, sleevePart);

            sleevePart.ApplyTransformationToMesh();
        }

        /// <summary>
        /// An unset axis is taken as Z and needs no rotation. When CustomerID is 0, an unaligned
        /// axis also trips a Trace assertion, but the rotation is applied either way.
        /// </summary>
        private void AlignAxisOcclusalOnZIfNecessary(Sleeve previewSleeve, ToothPart sleevePart)
        {
            var standardAxisOcclusal = Vec3.AxisZ;
            Vec3 axisOcclusal = previewSleeve.AxisOcclusalInCurrentScene ?? Vec3.AxisZ;
            
            if (standardAxisOcclusal.isEqual_SinglePrecision(axisOcclusal))
                return;

            if (Viewer.CustomerID == 0)
            {
                string AxisOcclusalIsWrongErrorMessage = "AxisOcclusalInCurrentScene was strangely not aligned with z axis after calling LoadSleeveToTooth";
                Trace.Assert(false, AxisOcclusalIsWrongErrorMessage);
            }

            var rotationMatrix = Matrix4.Rotation(axisOcclusal, standardAxisOcclusal);
            sleevePart.MatrixToWorld *= rotationMatrix;
        }

        /// <summary>
        /// Rotates about Z by the signed angle between the asymmetric axis and X. An unset axis is
        /// taken as X and needs no rotation.
        /// </summary>
        private void AlignAxisAsymmetricOnXIfNecessary(Sleeve previewSleeve, ToothPart sleevePart)
        {
            var standardAxisAsymmetric = Vec3.AxisX;
            Vec3 axisAsymmetric = previewSleeve.AxisAsymmetricInCurrentScene ?? standardAxisAsymmetric;
            
            if (standardAxisAsymmetric.isEqual_SinglePrecision(axisAsymmetric))
                return;

            Vec3 occlusalAxisAfterAlignment = Vec3.AxisZ;
            double angleBetweenAsymmetricVectors = axisAsymmetric.CalculateInnerAngleRightHandedSigned(standardAxisAsymmetric, occlusalAxisAfterAlignment);
            var rotationMatrix = Matrix4.Rotation(occlusalAxisAfterAlignment, angleBetweenAsymmetricVectors);
            sleevePart.MatrixToWorld *= rotationMatrix;
        }


    }
}
