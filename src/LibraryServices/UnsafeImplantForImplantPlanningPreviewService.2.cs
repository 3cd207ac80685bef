/*
 * Previews a tooth's planning implant configuration by copying the implant part from an existing
 * tooth into a target tooth. The constructor picks that part using the preview part type of the
 * library entry. Loading wraps the part in a PlanningImplant for the target scene and checks that
 * the implant and the entry are both present. It then re-orients the implant and adds it, with a
 * new config set, to the target tooth.
 */
using Dental;
using Dental.Legacy;
using DentalBaseDotNet;
using DentalConfig;
using EvreNor.ImplantLibraryUtility;
using EvreNor.ImplantPlanning;
using System;
using System.Linq;

namespace EvreNor.LibraryServices {

  /// <summary>
  ///  Use it only if you really want to have an incompatible configuration
  /// </summary>
  public class UnsafeImplantForImplantPlanningPreviewService : ImplantConfigPreviewService {
    private readonly ToothPart _implantFromOriginalTooth;
    private PlanningImplant _planningImplant;

    public UnsafeImplantForImplantPlanningPreviewService(Tooth toothToCopyTheImplantFrom)
      : base(toothToCopyTheImplantFrom?.ImplantConfigs?.ImplantForImplantPlanningConfig) {
      // With no source tooth or no library entry, the source part stays null and loading reports
      // the situation instead of failing here.
      if (toothToCopyTheImplantFrom == null || _libraryEntry == null) {
        return;
      }

      // Value throws when the library entry has no preview part type.
      _implantFromOriginalTooth = toothToCopyTheImplantFrom[_libraryEntry.PreviewToothPartType.Value];
    }


    protected override OpResult LoadToToothAndReturnOpResult(Tooth tooth, Scene scene) {
      _planningImplant = _implantFromOriginalTooth == null
        ? null
        : new PlanningImplant(_implantFromOriginalTooth, scene);
      // When both the implant and the entry are null, the error carries an empty message, which is
      // turned into success with nothing added; when only one is null, the error is returned.
      var operationResult = PlanningImplantNullXORLibraryEntryNull();
      if (!operationResult.Success) {
        if (!string.IsNullOrEmpty(operationResult.Errors.First().Message)) {
          return operationResult;
        }
        return OpResult.FromSuccess();
      }

      Transform();
      try {
        tooth.AddPart(_planningImplant);
        // The incompatible configurations returned by this call are not used.
        tooth.ImplantConfigs.ImplantConfigSetup.AddConfigToCorrectPositionAndReturnIncompatibleConfigs(
          new ImplantConfigSet(_libraryEntry, _planningImplant));
        _planningImplant.UpdateVisualization();
      }
      catch (Exception exception) {
        return OpResult.FromError(exception);
      }
      return OpResult.FromSuccess();
    }


    private OpResult PlanningImplantNullXORLibraryEntryNull() {
      bool planningImplantIsNull = _planningImplant == null;
      bool libraryEntryIsNull = _libraryEntry == null;

      if (planningImplantIsNull && libraryEntryIsNull) {
        return OpResult.FromError(String.Empty);
      }
      if (planningImplantIsNull) {
        return OpResult.FromError(new ArgumentNullException(nameof(_planningImplant),
          $"{nameof(UnsafeImplantForImplantPlanningPreviewService)} was instantiated with only null {nameof(_planningImplant)}"));
      }
      if (libraryEntryIsNull) {
        return OpResult.FromError(new ArgumentNullException(nameof(_libraryEntry),
          $"{nameof(UnsafeImplantForImplantPlanningPreviewService)} was instantiated with only null {nameof(_libraryEntry)}"));
      }

      return OpResult.FromSuccess();
    }


    /// <summary>
    /// An invalid occlusal axis falls back to Z, and an invalid asymmetric axis falls back to a
    /// basis vector of the plane normal to the occlusal axis. A valid one is projected into that
    /// plane and normalized. The stored load matrix, or identity if absent, is undone before the
    /// axes' coordinate system is applied.
    /// </summary>
    private void Transform() {
      var occlusalAxis = _libraryEntry.SelectedLibraryEntry.AxisOcclusal;
      var asymmetricAxis = _libraryEntry.SelectedAxisAsymmetric;
      if (occlusalAxis.isNaN_Or_Infinity || occlusalAxis.isZeroVector) {
        occlusalAxis = Vec3.AxisZ;
      }

      if (asymmetricAxis.isNaN_Or_Infinity || asymmetricAxis.isZeroVector) {
        asymmetricAxis = new CPlane(occlusalAxis, 0.0).BasisVector1;
      }
      else {
        asymmetricAxis = new CPlane(occlusalAxis, 0.0).projectVector(asymmetricAxis).GetNormalized();
      }

      var implantMatrixOnFileLoad =
        _planningImplant.GetMeshData_Matrix4("ImplantMatrixOnFileLoad")
        .GetValueOrDefault(Matrix4.Identity);
      _planningImplant.MatrixToWorld *= implantMatrixOnFileLoad.Inverse();
      _planningImplant.MatrixToWorld *= Matrix4.TransformationFromCoordinateSystem(Vec3.Zero, asymmetricAxis, occlusalAxis);
    }
  }
}
