/*
 * Builds a planning implant preview on a tooth from a part already present on another tooth. The
 * constructor picks that part from the source tooth using the library entry's preview part type.
 * Each load wraps it in a new PlanningImplant for the target scene and checks that both part and
 * library entry exist. It then re-orients the implant and adds it, with a matching config set, to
 * the target tooth. Errors are reported through the returned OpResult rather than thrown.
 */
using System;
using System.Linq;
using DentalConfig;
using EvreNor.ImplantPlanning;
using EvreNor.ImplantLibraryUtility;
using DentalBaseDotNet;

namespace EvreNor.LibraryServices
{
    /// <summary>
    /// Unsafely loads an implant to a tooth for preview in implant planning
    /// </summary>
    public class UnsafeImplantForImplantPlanningPreviewService : ImplantConfigPreviewService
    {
        /// <summary>
        /// Source part on the copied tooth; stays null when the tooth or the library entry is null,
        /// so later loads add no implant.
        /// </summary>
        readonly ToothPart _implantFromOriginalTooth;
        PlanningImplant _planningImplant;

        public UnsafeImplantForImplantPlanningPreviewService(Tooth toothToCopyTheImplantFrom) : base(toothToCopyTheImplantFrom?.ImplantConfigs?.ImplantForImplantPlanningConfig)
        {
            if (toothToCopyTheImplantFrom == null || _libraryEntry == null)
                return;
            _implantFromOriginalTooth = toothToCopyTheImplantFrom[_libraryEntry.PreviewToothPartType.Value];
        }

        protected override OpResult LoadToToothAndReturnOpResult(Tooth tooth, Scene scene)
        {
            _planningImplant = _implantFromOriginalTooth == null ? null : new PlanningImplant(_implantFromOriginalTooth, scene);
            _planningImplant?.ApplyTransformationToMeshAndToothPartAxes();
            OpResult opResult = PlanningImplantNullXORLibraryEntryNull();
            if (!opResult.Success)
            {
                // The empty-message error arises only when both the source part and the library
                // entry are null; that case counts as success with nothing added, while a single
                // missing piece is returned as an error.
                if (!string.IsNullOrEmpty(opResult.Errors.First().Message))
                    return opResult;
                return OpResult.FromSuccess();
            }
            // Transform runs before AddPart so the implant already has its final MatrixToWorld
            // when added; any exception from adding it or registering the config set becomes an
            // error result.
            Transform();
            try
            {
                tooth.AddPart(_planningImplant);
                tooth.ImplantConfigs.ImplantConfigSetup.AddConfigToCorrectPositionAndReturnIncompatibleConfigs(new ImplantConfigSet(_libraryEntry, _planningImplant));
                _planningImplant.UpdateVisualization();
            }
            catch (Exception e)
            {
                return OpResult.FromError(e);
            }
            return OpResult.FromSuccess();
        }

        OpResult PlanningImplantNullXORLibraryEntryNull()
        {
            bool planningImplantIsNull = _planningImplant == default;
            bool libraryEntryIsNull = _libraryEntry == default;
            if (planningImplantIsNull && libraryEntryIsNull)
                return OpResult.FromError(string.Empty);
            if (planningImplantIsNull)
                return OpResult.FromError(new ArgumentNullException(nameof(_planningImplant), $"{nameof(UnsafeImplantForImplantPlanningPreviewService)} was instantiated with only null {nameof(_planningImplant)}"));
            if (libraryEntryIsNull)
                return OpResult.FromError(new ArgumentNullException(nameof(_libraryEntry), $"{nameof(UnsafeImplantForImplantPlanningPreviewService)} was instantiated with only null {nameof(_libraryEntry)}"));
            return OpResult.FromSuccess();
        }

        void Transform()
        {
            var occlusalAxis = _libraryEntry.SelectedLibraryEntry.AxisOcclusal;
            var asymmetricAxis = _libraryEntry.SelectedAxisAsymmetric;
            // Invalid axes fall back: occlusal to the Z axis, asymmetric to a basis vector of the
            // plane built on the occlusal axis; a valid asymmetric axis is projected through that
            // plane and renormalized.
            if (occlusalAxis.isNaN_Or_Infinity || occlusalAxis.isZeroVector)
                occlusalAxis = Vec3.AxisZ;
            if (asymmetricAxis.isNaN_Or_Infinity || asymmetricAxis.isZeroVector)
                asymmetricAxis = new CPlane(occlusalAxis, 0).BasisVector1;
            else
                asymmetricAxis = new CPlane(occlusalAxis, 0).projectVector(asymmetricAxis).GetNormalized();
            // The file-load matrix is multiplied in inverted before the frame from the asymmetric
            // and occlusal axes is applied; without a stored matrix, identity is used and only the
            // frame step changes MatrixToWorld.
            var implantMatrixOnFileLoad = _planningImplant.GetMeshData_Matrix4("ImplantMatrixOnFileLoad") ?? Matrix4.Identity;
            _planningImplant.MatrixToWorld *= implantMatrixOnFileLoad.Inverse();
            _planningImplant.MatrixToWorld *= Matrix4.TransformationFromCoordinateSystem(
                new Vec3(0, 0, 0),
                asymmetricAxis,
                occlusalAxis);
        }
    }
}
