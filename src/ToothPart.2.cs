/*
 * Computes the matrix that takes a ToothPart from scene coordinates into the coordinate system
 * used for production export, and returns through an out string a tag list naming the alignment
 * steps applied. It works as a cascade: optional guard checks, then a series of early returns that
 * hand the job to a related part (model builder helper, adapted prosthetic base, first merged bar,
 * merged bridge or waxup, a preset blank alignment, a merged thimble substructure). Failing those,
 * it picks an axis and a center and builds a rotation of that axis onto Z. It may then add an
 * in-plane turn toward the dental midline or the box's long side, a move to the origin, and an
 * undo of the scan-data orientation. Recursive calls on other parts overwrite the same out
 * parameter, so a delegated result carries that part's descriptor. The call can change state: it
 * may switch off deformable mode and may store a production center in mesh data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime;
using DentalBaseDotNet;
using DentalConfig;

namespace EvreNor
{
  [Serializable()]
  public class ToothPart : ViewerObject
  {
    /// <summary>
    /// Tags in export_descriptor are joined with commas. A few delegating paths join the callee's
    /// tags to their own with a semicolon or wrap them in parentheses.
    /// </summary>
    public Matrix4 CalculateMatrixToProductionCoordinateSystem(out string export_descriptor)
    {
      // Starts empty so the appending code below can test for "" to decide whether a comma
      // separator is needed.
      export_descriptor = "";
      // The three guard exceptions are checked only when Viewer.CustomerID equals 0. For any other
      // value, these conditions are not tested here.
      if (Viewer.CustomerID == 0)
      {
        if (this.Tooth == null)
          throw new Exception("Dear Developer, Please Do Not use MatrixToProductionCoordinateSystem when the Part is not in a tooth!");
        if (CurrentJawTransformation != Matrix4.Identity)
          throw new Exception("Dear Developer, Please Do Not use MatrixToProductionCoordinateSystem when the CurrentJawTransformation is used!");
        if (ToothPartTypeCollection.ScanData.Contains(PartType))
          throw new Exception("Dear Developer, Please Do Not use MatrixToProductionCoordinateSystem on Scan-Data!");
      }
      // Deformable mode is turned off as a side effect of this call, before GetCenter and the axis
      // queries below read the part.
      if (DeformableModeActive)
      {
        Trace.WriteLine("Warning: CalculateMatrixToProductionCoordinateSystem was called on part with DeformableModeActive, switching it off now!");
        DisableDeformableModeNow();
      }

      // Model builder results skip all the logic below. If both save settings are on, the
      // base-plate setting wins. If neither is on, the helper gets InSceneCoordinates and the
      // descriptor stays empty.
      if (ToothPartTypeCollection.ModelBuilderResults.Contains(PartType) || ToothPartTypeCollection.ModelBuilderDigitalWaxupResults.Contains(PartType))
      {
        ModelBuilderEvreNorHelper.ToProductionCoordinateSystemType relationType;
        if (Config.ApplicationSettings.ModelBuilderSaveModelRelativeToLibraryBasePlate)
        {
          export_descriptor = "ModelRelativeToBase";
          relationType = ModelBuilderEvreNorHelper.ToProductionCoordinateSystemType.RelativeToBase;
        }
        else if (Config.ApplicationSettings.ModelBuilderSaveModelRelativeToOriginalScanData)
        {
          export_descriptor = "ModelRelativeToOriginalScanData";
          relationType = ModelBuilderEvreNorHelper.ToProductionCoordinateSystemType.RelatveToOriginalScans;
        }
        else
          relationType = ModelBuilderEvreNorHelper.ToProductionCoordinateSystemType.InSceneCoordinates;

        return ModelBuilderEvreNorHelper.CalculateMatrixToProductionCoordinateSystem(this, relationType);
      }

      // Monoblock and base-with-teeth parts reuse the matrix of the first tooth whose
      // AdaptedProstheticBase has triangles, and take that base's descriptor too. If the two
      // parts' MatrixToWorld differ, an error is reported. The result is then composed from this
      // part's MatrixFromWorld, the base's MatrixToWorld and the base result.
      if (PartType == ToothPartType.ProstheticMonoblock || PartType == ToothPartType.ProstheticBaseWithTeeth)
      {
        Tooth toothWithPresetBase = Teeth.FirstOrDefault(ta => ta[ToothPartType.AdaptedProstheticBase] != null && ta[ToothPartType.AdaptedProstheticBase].TriangleCount > 0);
        if (toothWithPresetBase != null)
        {
          ToothPart partWithAdaptedBase = toothWithPresetBase[ToothPartType.AdaptedProstheticBase];
          if (partWithAdaptedBase != null)
          {
            Matrix4 mat = partWithAdaptedBase.CalculateMatrixToProductionCoordinateSystem(out export_descriptor);
            if (this.MatrixToWorld.isAlmostEqual(partWithAdaptedBase.MatrixToWorld))
              return mat;
            else
            {
              ErrorReporting.HandleException(new Exception("CalculateMatrixToProductionCoordinateSystem AdaptedProstheticBase vs. ProstheticMonoblock mismatch"));
              return this.MatrixFromWorld * partWithAdaptedBase.MatrixToWorld * mat;
            }
          }
        }
      }

      // Defaults for the general path: center of this part, identity rotation, target axis Z.
      // rotationPartForAngle stays null unless a branch chooses a part whose center or box drives
      // the later steps.
      Vec3 pos = GetCenter();
      Matrix4 rotmat = Matrix4.Identity;
      ToothPart rotationPartForAngle = null;
      Vec3 axisColDir = Vec3.AxisZ;
      Tooth tooth = this.Tooth;
      // && binds tighter than ||, so the AdaptedProstheticBase requirement applies only to merged
      // pontics and merged bridges or waxups. ProstheticTooth counts as denture on its own.
      bool isDenture = (PartType == ToothPartType.ProstheticTooth || tooth[ToothPartType.AdaptedProstheticBase] != null && (PartType == ToothPartType.MergedPontic || ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(PartType)));
      bool isMergedBridgeWaxup = ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(PartType);
      // isBar is used only to pick the bar-top axis in the general rotation branch.
      bool isBar = ToothPartTypeCollection.Bars.Contains(PartType) || ToothPartTypeCollection.MergedBars.Contains(PartType);

      // When waxup bottoms are allowed on bar design, merged bridges or waxups, denture bases,
      // waxup bottoms and merged thimble substructures take the matrix of the first merged bar.
      // BarAligned(SplitBar) or BarAligned(NormalBar) is appended to the bar's own descriptor.
      if (Config.ApplicationSettings.WaxupBottomAllowOnBarDesign && (isMergedBridgeWaxup
        || PartType == ToothPartType.AdaptedProstheticBase || PartType == ToothPartType.ProstheticMonoblock || PartType == ToothPartType.WaxupBottom || PartType == ToothPartType.MergedThimbleSubstructure))
      {
        // Bars and merged bars are excluded so a bar does not delegate to a bar.
        if (PartType != ToothPartType.Bar && !ToothPartTypeCollection.MergedBars.Contains(PartType))
        {
          // The lookup is done on the first element of Teeth. An empty Teeth list yields null, and
          // then this block is skipped.
          ToothPart tpFirstMergedBar = Teeth.Select(t => t.GetPartByType(ToothPartTypeCollection.MergedBars)).FirstOrDefault();
          if (tpFirstMergedBar != null)
          {
            Matrix4 mat = tpFirstMergedBar.CalculateMatrixToProductionCoordinateSystem(out export_descriptor);
            if (export_descriptor == null)
              export_descriptor = "";
            else if (export_descriptor != "")
              export_descriptor += ",";
            // A missing BarControlSplitDenture value counts as 0 and gives the NormalBar tag.
            if ((tpFirstMergedBar.GetMeshData_Int("BarControlSplitDenture") ?? 0) > 0)
            {
              export_descriptor += "BarAligned(SplitBar)";
            }
            else
            {
              export_descriptor += "BarAligned(NormalBar)";
            }
            return mat;
          }
        }
      }

      // The bridge or waxup that governs this part: the part itself if it is one, else the one on
      // its tooth, else null when there is no tooth.
      ToothPart tpMergedBridgeWaxup = isMergedBridgeWaxup ? this : (this.Tooth == null ? null : this.Tooth.GetPartByType(ToothPartTypeCollection.MergedBridgesOrWaxups));

      // A denture tooth on a tooth that has both a merged bridge or waxup and an adapted base
      // inherits that bridge's matrix and descriptor unchanged.
      if (PartType == ToothPartType.ProstheticTooth && tpMergedBridgeWaxup != null && tooth[ToothPartType.AdaptedProstheticBase] != null)
        return tpMergedBridgeWaxup.CalculateMatrixToProductionCoordinateSystem(out export_descriptor);

      // For the adapted base, the bridge link is cleared so the telescope and insertion-axis logic
      // below ignores any bridge. IsUpper.Value requires IsUpper to hold a value here; otherwise
      // Nullable throws InvalidOperationException.
      if (PartType == ToothPartType.AdaptedProstheticBase)
      {
        tpMergedBridgeWaxup = null;
        ToothPart tpProductionBlankAlignment = ProstheticToothPreset.ProductionBlankAlignment.GetProstheticProductionBlankAlignmentObject(Jaw, IsUpper.Value);
        if (tpProductionBlankAlignment != null)
        {
          // The preset is stored per jaw on the blank-alignment object. A null IsUpper picks the
          // lower key.
          string jawMatrixKey = IsUpper.GetValueOrDefault(false) ? "ProstheticToothPresetProductionBlankAlignmentUpperMatrix" : "ProstheticToothPresetProductionBlankAlignmentLowerMatrix";
          Matrix4? matPreset = tpProductionBlankAlignment.GetMeshData_Matrix4(jawMatrixKey);
          // A preset is used only if it exists, is finite and is non-zero.
          if (matPreset.HasValue && !matPreset.Value.isNaN_Or_Infinity && !matPreset.Value.isZero)
          {
            // A positive 3x3 determinant means the preset keeps orientation. A mirrored preset is
            // skipped, and the general path runs instead.
            if (matPreset.Value.Det3 > 0)
            {
              if (export_descriptor == null)
                export_descriptor = "";
              else if (export_descriptor != "")
                export_descriptor += ",";
              export_descriptor += "DentureProductionBlankAligned";
              // Inverse of preset times the alignment object's world matrix, so the result maps
              // from the world into the preset frame.
              return (matPreset.Value * tpProductionBlankAlignment.MatrixToWorld).Inverse();
            }
          }
        }
      }

      // Parts on a tooth with a merged thimble substructure adopt its matrix. The substructure
      // itself, offset substructures, abutments and bar parts are excluded. For example, a callee
      // descriptor RotateToAxisInsertion becomes
      // RotateToMergedThimbleSubstructureCoordinateSystem(RotateToAxisInsertion).
      ToothPart tpThimbleSub = tooth[ToothPartType.MergedThimbleSubstructure];
      if (tpThimbleSub != null && this != tpThimbleSub && PartType != ToothPartType.MergedThimbleSubstructure && PartType != ToothPartType.OffsetSubstructure && PartType != ToothPartType.MergedOffsetSubstructure && PartType != ToothPartType.Abutment && !ToothPartTypeCollection.BarPartsWithMerged.Contains(PartType))
      {
        Matrix4 mat1 = tpThimbleSub.CalculateMatrixToProductionCoordinateSystem(out export_descriptor);

        if (!mat1.isNaN_Or_Infinity && !mat1.isZero)
        {
          if (export_descriptor == null)
            export_descriptor = "";
          export_descriptor = "RotateToMergedThimbleSubstructureCoordinateSystem(" + export_descriptor + ")";
          return mat1;
        }
        else
        {
          // A NaN, infinite or zero result is discarded. The descriptor the callee wrote is
          // cleared, and this part's own computation continues.
          export_descriptor = "";
        }
      }

      // isRotateToZAxis is true if any one of the four rotation settings is on.
      // RotateNothingToZAxis, or a PartialFramework tooth anywhere in the jaw when that option is
      // set, clears it and doit.
      bool isRotateToZAxis = Config.ApplicationSettings.RotateRestorationsToZAxis
                             || Config.ApplicationSettings.RotateAbutmentsToZAxis
                             || Config.ApplicationSettings.RotateAbutmentsToImplantLibrary
                             || Config.ApplicationSettings.RotateAbutmentsToSecondaryAxis;
      // Tri-state flag set only in the surgical guide branch. null means undecided, false blocks
      // the later scan-data undo, and true forces that undo.
      bool? abortAfterCenterCalculation = null;
      bool doit = true;
      if (Config.ApplicationSettings.RotateNothingToZAxis)
        doit = false;
      else if (Config.ApplicationSettings.RotateNothingToZAxisIfPartialFrameworkReconstructionTypeExists && this.Tooth != null && this.Tooth.Jaw != null)
      {
        if (this.Tooth.Jaw.Teeth.Any(tj => tj.ReconstructionType == ReconstructionType.PartialFramework))
          doit = false;
      }
      if (!doit)
        isRotateToZAxis = false;

      // PartType Abutment alone makes isImplant true. Otherwise all of these must hold: one of the
      // rotation settings, a single tooth, an AbutmentSupport, no CrownBottom, an implant type
      // without an abutment, and a part that is not over-pressed. The & between the bools is a
      // non-short-circuit AND with the same result as &&.
      bool isImplant = PartType == ToothPartType.Abutment
        || ((Config.ApplicationSettings.RotateAbutmentsApplyToSingleTeethOnImplants & isRotateToZAxis) || Config.ApplicationSettings.RotateRestorationsToZAxis)
        && Teeth.Count == 1 && tooth[ToothPartType.AbutmentSupport] != null && tooth[ToothPartType.CrownBottom] == null
        && !this.Tooth.ImplantTypeHasAbutment && !ToothPartTypeCollection.OverPressed.Contains(PartType);
      // The conditional operator applies to the whole || expression. The part's tooth is chosen
      // for a primary telescope part, or for a single-tooth telescope reconstruction that is not
      // over-pressed.
      Tooth tOfTelescopedSingleTooth = PartType == ToothPartType.PrimaryTelescope || (Teeth.Count == 1 && tooth.ReconstructionType == ReconstructionType.PrimaryTelescope && !ToothPartTypeCollection.OverPressed.Contains(PartType)) ? tooth : null;
      // For a bridge over more than one tooth, the telescope tooth is taken from the bridge's
      // teeth: the first along the jaw after sorting. With several telescopes and
      // RotateTelescopesToSecondaryAxisButNotTelescopeBridges set, there is none; with no
      // telescope teeth, there is none.
      if (!isImplant && !ToothPartTypeCollection.OverPressed.Contains(PartType) && tpMergedBridgeWaxup != null && tpMergedBridgeWaxup.Teeth.Count > 1)
      {
        var teethWithPrimaryTelescope = tpMergedBridgeWaxup.Teeth.Where(mt => mt.ReconstructionType == ReconstructionType.PrimaryTelescope && mt[ToothPartType.PrimaryTelescope] != null).ToList();
        if (teethWithPrimaryTelescope.Count > 0)
        {
          ToothSorter.SortTeethAlongJaw(teethWithPrimaryTelescope);
          tOfTelescopedSingleTooth = teethWithPrimaryTelescope[0];
          if (teethWithPrimaryTelescope.Count > 1 && Config.ApplicationSettings.RotateTelescopesToSecondaryAxisButNotTelescopeBridges)
            tOfTelescopedSingleTooth = null;
        }
        else
          tOfTelescopedSingleTooth = null;
      }

      // Surgical and fixation guides are handled in this first arm of an if/else-if chain, so the
      // general rotation branch below does not run for them.
      if (PartType == ToothPartType.MergedSurgicalGuide || PartType == ToothPartType.MergedFixationGuide || PartType == ToothPartType.SurgicalGuideTop)
      {
        ToothPart tp = this;
        if (this.Tooth != null)
        {
          // The center and angle part come from SurgicalGuideTop, else
          // DualScanExtractedProsthesisMesh. If the part found is missing or has no triangles,
          // this part is used instead.
          tp = this.Tooth[ToothPartType.SurgicalGuideTop];
          if (tp == null)
            tp = this.Tooth[ToothPartType.DualScanExtractedProsthesisMesh];
          if (tp == null || tp.TriangleCount == 0)
            tp = this;
        }
        rotationPartForAngle = tp;
        pos = tp.GetCenter();
        rotmat = Matrix4.Identity;
        export_descriptor = "";
        // A null SurgicalGuideRotateOutputToZAxis means no rotation, and the scan-data undo is
        // blocked because abortAfterCenterCalculation is false.
        if (Config.ApplicationSettings.SurgicalGuideRotateOutputToZAxis == null)
        {
          abortAfterCenterCalculation = false;
          doit = false;
        }
        else if (Config.ApplicationSettings.SurgicalGuideRotateOutputToZAxis.Value)
        {
          abortAfterCenterCalculation = false;
          doit = true;
          // The guide's own occlusal axis is used. If it is NaN, infinite or zero, the
          // SurgicalGuideBottom's axis is taken instead.
          Vec3 axisRot = AxisOcclusal;
          if (axisRot.isNaN_Or_Infinity || axisRot.isZeroVector)
          {
            if (this.Tooth != null)
            {
              ToothPart tpBottom = this.Tooth[ToothPartType.SurgicalGuideBottom];
              if (tpBottom != null)
                axisRot = tpBottom.AxisOcclusal;
            }
          }
          if (!axisRot.isNaN_Or_Infinity && !axisRot.isZeroVector)
          {
            // Same call form as the general rotation further down: source axis, Z axis, pivot at
            // the guide center. If no usable axis is found, rotmat stays identity and the
            // descriptor stays empty.
            rotmat = Matrix4.Rotation(axisRot, Vec3.AxisZ, pos);
            export_descriptor = "RotateToSurgicalGuideAxis";
          }
          else
            export_descriptor = "";
        }
        else // means SurgicalGuideRotateOutputToZAxis == false
        {
          // An explicit false turns off rotation and sets abortAfterCenterCalculation to true.
          // That makes the later scan-data undo run even when
          // RotateRestorationsToZAxisUndoScanDataOrientationIfDisabled is off.
          isRotateToZAxis = false;
          doit = false;

          abortAfterCenterCalculation = true;
        }
      }
      else if (tooth[ToothPartType.OrthoSegmentedTooth] != null || tooth[ToothPartType.OrthoPlannedTooth] != null)
      {
        // On ortho teeth, only brackets and attachments return here. Other parts fall through with
        // an identity rotmat to the origin move and scan-data steps.
        if (PartType == ToothPartType.OrthoBracket || PartType == ToothPartType.Attachment)
        {
          // A missing AttachmentMatrixOnLoad becomes Zero. A zero matrix times MatrixToWorld stays
          // zero, which forces the scan-data fallback below.
          Matrix4 mat = GetMeshData_Matrix4("AttachmentMatrixOnLoad") ?? Matrix4.Zero;
          mat *= this.MatrixToWorld;
          if (Config.ApplicationSettings.OrthoBracketsSavedRelativeToScanData || mat.isNaN_Or_Infinity || mat.isZero)
          {
            Matrix4 matScene = Matrix4.Identity;
            var tpThisJawInScene = tooth.GetPartByType(ToothPartTypeCollection.ScanDataOfJaw);
            if (tpThisJawInScene != null)
            {
              // Without a scan-data part on the tooth, matScene stays identity, so the returned
              // matrix is identity.
              matScene = tpThisJawInScene.GetMeshData_Matrix4("LoadToothPartMatrix") ?? Matrix4.Identity;
              matScene *= tpThisJawInScene.MatrixToWorld;
            }
            return matScene.Inverse(); // mat is the Matix from Scan-Data-To-Scene
          }
          else
            return mat.Inverse(); // mat is the Matrix from Scene-To-Scan-Data
        }
      }
      else if (doit && VertexCount > 0 && (Config.ApplicationSettings.RotateRestorationsToZAxis || (isImplant && isRotateToZAxis) || (tOfTelescopedSingleTooth != null && Config.ApplicationSettings.RotateTelescopesToSecondaryAxis)) || (Config.ApplicationSettings.RotateDentureTeethToDentureBase && isDenture))
      {
        // axisColDir2 is the source axis that will be rotated onto axisColDir, which is Z on this
        // path. It starts as Z, or as the bridge's insertion axis when there is a bridge.
        Vec3 axisColDir2 = Vec3.AxisZ;
        if (tpMergedBridgeWaxup != null)
          axisColDir2 = Tooth.AxisInsertionForBridge(tpMergedBridgeWaxup);

        Vec3? v = null;
        // Bars with RotateRestorationsToZUseAxisBarTop use the stored bar-top direction, falling
        // back to this part's occlusal axis.
        if (isBar && Config.ApplicationSettings.RotateRestorationsToZUseAxisBarTop)
          v = GetMeshData_Direction("SubObject_AxisBarTop_0", true) ?? AxisOcclusal;
        if (v != null && !v.Value.isNaN_Or_Infinity && !v.Value.isZeroVector)
        {
          axisColDir2 = v.Value;
          export_descriptor = "RotateToAxisBarTop";
          rotationPartForAngle = this;
          pos = rotationPartForAngle.GetCenter();
        }
        else if (tOfTelescopedSingleTooth != null && Config.ApplicationSettings.RotateTelescopesToSecondaryAxis)
        {
          ToothPart tpTelescope = tOfTelescopedSingleTooth[ToothPartType.PrimaryTelescope];
          if (tpTelescope == null && PartType == ToothPartType.PrimaryTelescope)
            tpTelescope = this;

          if (tpTelescope != null)
          {
            if (tpMergedBridgeWaxup != null) // this can happen in the RECONSTRUCTION_TYPE.PRIMARYTELESCOPE for single unit
              rotationPartForAngle = tpMergedBridgeWaxup;
            else
              rotationPartForAngle = tpTelescope;
            pos = tpTelescope.GetCenter();
          }
          axisColDir2 = tOfTelescopedSingleTooth.AxisTelescope;
          export_descriptor = "RotateToAxisTelescope";
          // If AxisTelescope is NaN, infinite or zero, the telescope's occlusal axis is used when
          // finite; only then does the tooth's insertion axis become the fallback with its own
          // tag.
          if ((axisColDir2.isNaN_Or_Infinity || axisColDir2.isZeroVector) && tpTelescope != null)
          {
            if (!tpTelescope.AxisOcclusal.isNaN_Or_Infinity)
              axisColDir2 = tpTelescope.AxisOcclusal;
            else if (tOfTelescopedSingleTooth != null)
            {
              axisColDir2 = tOfTelescopedSingleTooth.AxisInsertion;
              export_descriptor = "RotateToAxisInsertion";
            }
          }
        }
        else if (isImplant && isRotateToZAxis)
        {
          // Implant case: the axis starts as this part's occlusal axis and may be replaced by the
          // secondary-axis or implant-axis choices below.
          axisColDir2 = AxisOcclusal;
          if (tooth != null)
          {
            export_descriptor = "RotateToAxisO";
            Vec3 axisImplant = axisColDir2;
            ToothPart tpImplantSupporter = tooth[ToothPartType.AbutmentSupport];
            bool isImplantManual = false;
            if (tpImplantSupporter != null)
            {
              rotationPartForAngle = tpImplantSupporter;
              axisImplant = tpImplantSupporter.AxisOcclusal;
              pos = rotationPartForAngle.GetCenter();

              // The screw channel counts as manual either by implant type or by whether the named
              // processor was used on the supporter.
              isImplantManual = tooth.ImplantTypeForManualScrewChannelDefinition || tpImplantSupporter.GetProcessorsUsed("PritaTracessors.SetScrewChannelProcessor");
              if (isImplantManual && tooth[ToothPartType.AbutmentScrewChannelManualBottom] != null)
              {
                if (!tooth[ToothPartType.AbutmentScrewChannelManualBottom].AxisOcclusal.isNaN_Or_Infinity && !tooth[ToothPartType.AbutmentScrewChannelManualBottom].AxisOcclusal.isZeroVector)
                {
                  // A manual screw channel bottom whose occlusal axis differs from the supporter's
                  // beyond the 0.01 tolerance replaces the implant axis with its own normalized
                  // axis.
                  if (!tpImplantSupporter.AxisOcclusal.isEqual(tooth[ToothPartType.AbutmentScrewChannelManualBottom].AxisOcclusal, 0.01))
                  {
                    // The mismatch is reported only for jaws whose oldest history token has
                    // EngineBuild above 7090.
                    if (tooth.Jaw != null && tooth.Jaw.JawSceneHistoryTokenOldest.EngineBuild > 7090)
                      ErrorReporting.HandleException(new Exception("AbutmentScrewChannelManualBottom.AxisOcclusal should be same as AbutmentSupport.AxisOcclusal since fix of ticket 12408"), true);
                    axisImplant = tooth[ToothPartType.AbutmentScrewChannelManualBottom].AxisOcclusal.GetNormalized();
                  }
                }
              }

              // With RotateAbutmentsToImplantLibrary on and a non-manual screw channel, the method
              // returns at once. The result is the inverse of ImplantMatrixOnFileLoad times the
              // supporter's world matrix. A missing or zero library matrix falls through to the
              // axis logic.
              if (Config.ApplicationSettings.RotateAbutmentsToImplantLibrary && !isImplantManual)
              {
                Matrix4 matImplant = tooth[ToothPartType.AbutmentSupport].GetMeshData_Matrix4("ImplantMatrixOnFileLoad") ?? Matrix4.Zero;
                if (!matImplant.isZero && !matImplant.isNaN_Or_Infinity)
                {
                  Matrix4 retMat = (matImplant * tooth[ToothPartType.AbutmentSupport].MatrixToWorld).Inverse();
                  export_descriptor = "RotateToImplantLibrary";
                  if (Config.ApplicationSettings.RotateAbutmentsToImplantLibraryPostRotationAngleX != 0 || Config.ApplicationSettings.RotateAbutmentsToImplantLibraryPostRotationAngleY != 0 || Config.ApplicationSettings.RotateAbutmentsToImplantLibraryPostRotationAngleZ != 0)
                  {
                    Vec3 post_rotation_axis = Vec3.Zero;
                    // Angles in degrees become radians, for example 90 / 180 * π = π/2. X, Y and Z
                    // rotations are multiplied in that order, each about retMat applied to the
                    // zero vector.
                    Matrix4 matPostRot = (Matrix4.Rotation(Vec3.AxisX, Config.ApplicationSettings.RotateAbutmentsToImplantLibraryPostRotationAngleX / 180.0 * Math.PI, retMat * post_rotation_axis)
                                      * Matrix4.Rotation(Vec3.AxisY, Config.ApplicationSettings.RotateAbutmentsToImplantLibraryPostRotationAngleY / 180.0 * Math.PI, retMat * post_rotation_axis))
                                      * Matrix4.Rotation(Vec3.AxisZ, Config.ApplicationSettings.RotateAbutmentsToImplantLibraryPostRotationAngleZ / 180.0 * Math.PI, retMat * post_rotation_axis);
                    retMat = retMat * matPostRot;
                    axisColDir = matPostRot.MultDirMatrix(axisColDir);
                    // For example, post angles 0, 0 and 90 give
                    // RotateToImplantLibraryWithAng(0,0,90).
                    export_descriptor = String.Format("RotateToImplantLibraryWithAng({0},{1},{2})", Config.ApplicationSettings.RotateAbutmentsToImplantLibraryPostRotationAngleX, Config.ApplicationSettings.RotateAbutmentsToImplantLibraryPostRotationAngleY, Config.ApplicationSettings.RotateAbutmentsToImplantLibraryPostRotationAngleZ);
                  }
                  return retMat;
                }
              }
            }
            else if (tooth[ToothPartType.AbutmentBottom] != null)
            {
              // Without a supporter, AbutmentBottom supplies the implant axis and pivot, and
              // rotationPartForAngle stays null.
              isImplantManual = tooth.ImplantTypeForManualScrewChannelDefinition || tooth[ToothPartType.AbutmentBottom].GetProcessorsUsed("PritaTracessors.SetScrewChannelProcessor");

              axisImplant = tooth[ToothPartType.AbutmentBottom].AxisOcclusal;
              pos = tooth[ToothPartType.AbutmentBottom].GetCenter();

              export_descriptor = "RotateToAbutmentBottomAxisO";
            }

            // Secondary-axis priority: AbutmentTop's usable occlusal axis, then the tooth's finite
            // insertion axis, then the implant axis.
            if (Config.ApplicationSettings.RotateAbutmentsToSecondaryAxis)
            {
              ToothPart tpAbutmentTop = tooth[ToothPartType.AbutmentTop];
              if (tpAbutmentTop != null && !tpAbutmentTop.AxisOcclusal.isNaN_Or_Infinity && !tpAbutmentTop.AxisOcclusal.isZeroVector)
              {
                axisColDir2 = tpAbutmentTop.AxisOcclusal;
                export_descriptor = "RotateToAbutmentAxis";
              }
              else if (!tooth.AxisInsertion.isNaN_Or_Infinity)
              {
                axisColDir2 = tooth.AxisInsertion;
                export_descriptor = "RotateToAxisInsertion";
              }
              else
              {
                axisColDir2 = axisImplant;
                if (isImplantManual)
                  export_descriptor = "RotateToAxisImplantManual";
                else
                  export_descriptor = "RotateToAxisImplant";
              }
            }
            else if (Config.ApplicationSettings.RotateRestorationsToZAxis || Config.ApplicationSettings.RotateAbutmentsToZAxis || ((isImplantManual && tpImplantSupporter != null)) && Config.ApplicationSettings.RotateAbutmentsToImplantLibrary)
            {
              axisColDir2 = axisImplant;
              if (isImplantManual)
                export_descriptor = "RotateToAxisImplantManual";
              else
                export_descriptor = "RotateToAxisImplant";
            }
          }
        }
        else if (PartType == ToothPartType.OverPressed)
        {
          axisColDir2 = AxisOcclusal;
          export_descriptor = "RotateToAxisInsertion";
        }
        else if (PartType == ToothPartType.AdaptedProstheticBase || PartType == ToothPartType.ProstheticBase || PartType == ToothPartType.ProstheticMonoblock || PartType == ToothPartType.ProstheticBaseWithTeeth)
        {
          if (Config.ApplicationSettings.RotateDentureBaseToZAxisDisabled)
          {
            axisColDir2 = Vec3.AxisZ;
            export_descriptor = "";
          }
          else
          {
            if (Config.ApplicationSettings.RotateDentureToZAxisUpsideDown)
            {
              axisColDir2 = -AxisOcclusal;
              export_descriptor = "RotateToAxisInsertionUpsideDown";
            }
            else
            {
              axisColDir2 = AxisOcclusal;
              export_descriptor = "RotateToAxisInsertion";
            }
          }
          rotationPartForAngle = this;
          // The angle part prefers the tooth's AdaptedProstheticBase, then ProstheticMonoblock,
          // then ProstheticBaseWithTeeth, else this part.
          if (rotationPartForAngle.PartType != ToothPartType.AdaptedProstheticBase && this.Tooth != null)
          {
            ToothPart tpAdapted = this.Tooth[ToothPartType.AdaptedProstheticBase];
            if (tpAdapted == null)
              tpAdapted = this.Tooth[ToothPartType.ProstheticMonoblock];
            if (tpAdapted == null)
              tpAdapted = this.Tooth[ToothPartType.ProstheticBaseWithTeeth];
            if (tpAdapted != null)
              rotationPartForAngle = tpAdapted;
          }
          if (rotationPartForAngle != null)
          {
            if (rotationPartForAngle.PartType == ToothPartType.AdaptedProstheticBase)
            {
              // The adapted base's pivot is cached in mesh data. On first use, the current center
              // is stored, and later calls reuse the stored point instead of recomputing it.
              Vec3 pv = rotationPartForAngle.GetMeshData_Point("ProstheticBaseAdaptCenterForProduction", true) ?? Vec3.NaN;
              if (pv.isNaN_Or_Infinity)
              {
                pos = rotationPartForAngle.GetCenter();
                rotationPartForAngle.SetMeshData_Point("ProstheticBaseAdaptCenterForProduction", pos, true);
              }
              else
                pos = pv;
            }
            else
              pos = rotationPartForAngle.GetCenter();
          }
        }
        else if (PartType == ToothPartType.ProstheticTooth || isDenture)
        {
          if (Config.ApplicationSettings.RotateDentureBaseToZAxisDisabled)
          {
            axisColDir2 = Vec3.AxisZ;
            export_descriptor = "";
          }
          else
          {
            // Denture teeth delegate to the adapted base. For example, a base descriptor
            // RotateToAxisInsertion becomes RotateToAxisInsertion;RotateToDentureBase.
            if (Config.ApplicationSettings.RotateDentureTeethToDentureBase && tooth[ToothPartType.AdaptedProstheticBase] != null)
            {
              export_descriptor = "RotateToDentureBase";
              string es = "";
              Matrix4 retMat = tooth[ToothPartType.AdaptedProstheticBase].CalculateMatrixToProductionCoordinateSystem(out es);
              export_descriptor = es + (";") + export_descriptor;
              return retMat;
            }
            else
            {
              axisColDir2 = AxisOcclusal;
              export_descriptor = "RotateToToothAxis";
            }
          }
        }
        else if (PartType == ToothPartType.ProstheticBiteTemplate)
        {
          // Without a stored insertion direction, the bite template keeps the default source axis
          // and an empty descriptor. The zero-angle check below then clears nothing extra.
          Vec3? v2 = GetMeshData_Direction("ProstheticBiteTemplate_InsertionDirection", true);
          if (v2 != null)
          {
            axisColDir2 = v2.Value;
            export_descriptor = "RotateToAxisInsertion";
          }
        }
        else
        {
          // On post-and-core teeth, restoration parts delegate to a non-empty PostAndCore part,
          // giving that part's descriptor followed by ;RotateToPostAndCore.
          if (tooth.ImplantType == ImplantType.PostAndCore && PartType != ToothPartType.PostAndCore && tooth[ToothPartType.PostAndCore] != null && tooth[ToothPartType.PostAndCore].TriangleCount > 0)
          {
            if (PartType == ToothPartType.MergedTooth || PartType == ToothPartType.CrownBottom || PartType == ToothPartType.PostBottom || PartType == ToothPartType.CrownBottom || PartType == ToothPartType.InlayBottom)
            {
              export_descriptor = "RotateToPostAndCore";
              string es = "";
              Matrix4 retMat = tooth[ToothPartType.PostAndCore].CalculateMatrixToProductionCoordinateSystem(out es);
              export_descriptor = es + (";") + export_descriptor;
              return retMat;
            }
          }
          if (PartType == ToothPartType.PostAndCore)
          {
            axisColDir2 = Tooth.AxisInsertionForBridge(this);
            pos = GetCenter();
            export_descriptor = "RotateToAxisInsertion";
          }
          else
          {
            // Starts from this part's bridge insertion axis. Merged substructures, and merged bars
            // when waxup-on-bar is allowed, use themselves as the angle part; others use the
            // tooth's bridge or waxup.
            axisColDir2 = Tooth.AxisInsertionForBridge(this);
            export_descriptor = "RotateToAxisInsertion";
            if (this.Tooth != null)
            {
              if (PartType == ToothPartType.MergedThimbleSubstructure || PartType == ToothPartType.MergedOffsetSubstructure || (Config.ApplicationSettings.WaxupBottomAllowOnBarDesign && (PartType == ToothPartType.MergedBar || PartType == ToothPartType.MergedBarSLM)))
                rotationPartForAngle = this;
              else
                rotationPartForAngle = this.Tooth.GetPartByType(ToothPartTypeCollection.MergedBridgesOrWaxups);
              // With no bridge or waxup, any merged part becomes the angle part but this part's
              // axis is kept. With a bridge, its insertion axis replaces the axis.
              if (rotationPartForAngle == null)
                rotationPartForAngle = this.Tooth.GetPartByType(ToothPartTypeCollection.MergedParts);
              else
                axisColDir2 = Tooth.AxisInsertionForBridge(rotationPartForAngle);

              if (rotationPartForAngle != null)
                pos = rotationPartForAngle.GetCenter();
            }
          }
        }
        rotmat = Matrix4.Identity;
        // A NaN, infinite or zero axis means no rotation at all, and the descriptor is cleared.
        if (axisColDir2.isNaN_Or_Infinity || axisColDir2.isZeroVector)
        {
          axisColDir2 = axisColDir;
          export_descriptor = "";
        }
        else
        {
          rotmat = Matrix4.Rotation(axisColDir2, axisColDir, pos);
          // For unit vectors, a dot product below 0.9999 means more than about 0.81 degrees apart
          // (acos 0.9999 ≈ 0.0141 rad). A real rotation with no tag is reported and given a
          // default tag.
          if (!rotmat.isIdentity && axisColDir2.Dot(axisColDir) < 0.9999 && export_descriptor == "")
          {
            ErrorReporting.HandleException(new Exception("export_descriptor was empty in this case, please define above the source of axisInserion"), true);
            export_descriptor += "RotateToAxisInsertion";
          }
        }
        bool empiricalRotZAxisSet = false;
        // The midline alignment runs only for angle parts spanning several teeth or being a merged
        // bridge or waxup.
        if (Config.ApplicationSettings.RotateRestorationsToDentalMidline != 0 && rotationPartForAngle != null)
        {
          if (rotationPartForAngle.Teeth.Count > 1 || ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(rotationPartForAngle.PartType))
          {
            // The midline direction comes from this part's _0 then _1 entry. It then falls back to
            // the tooth's bridge or waxup, merged tooth, or merged part, taking the first one
            // found.
            Vec3? dentalMidlineDir = GetMeshData_Direction("SubObject_EstimatedDirectionOfDentalMidline_0", true);
            if (!dentalMidlineDir.HasValue || dentalMidlineDir.Value.isNaN_Or_Infinity || dentalMidlineDir.Value.isZeroVector)
              dentalMidlineDir = GetMeshData_Direction("SubObject_EstimatedDirectionOfDentalMidline_1", true);
            if (!dentalMidlineDir.HasValue || dentalMidlineDir.Value.isNaN_Or_Infinity || dentalMidlineDir.Value.isZeroVector)
            {
              if (this.Tooth != null)
              {
                ToothPart tpToUseCenterAndDentalMidline = this.Tooth.GetPartByType(ToothPartTypeCollection.MergedBridgesOrWaxups);
                if (tpToUseCenterAndDentalMidline == null)
                  tpToUseCenterAndDentalMidline = this.Tooth.GetPartByType(ToothPartType.MergedTooth);
                if (tpToUseCenterAndDentalMidline == null)
                  tpToUseCenterAndDentalMidline = this.Tooth.GetPartByType(ToothPartTypeCollection.MergedParts);
                if (tpToUseCenterAndDentalMidline != null && tpToUseCenterAndDentalMidline != this)
                {
                  if (!dentalMidlineDir.HasValue || dentalMidlineDir.Value.isNaN_Or_Infinity || dentalMidlineDir.Value.isZeroVector)
                    dentalMidlineDir = tpToUseCenterAndDentalMidline.GetMeshData_Direction("SubObject_EstimatedDirectionOfDentalMidline_0", true);
                  if (!dentalMidlineDir.HasValue || dentalMidlineDir.Value.isNaN_Or_Infinity || dentalMidlineDir.Value.isZeroVector)
                    dentalMidlineDir = tpToUseCenterAndDentalMidline.GetMeshData_Direction("SubObject_EstimatedDirectionOfDentalMidline_1", true);
                }
              }
            }

            if (dentalMidlineDir.HasValue && !dentalMidlineDir.Value.isNaN_Or_Infinity && !dentalMidlineDir.Value.isZeroVector)
            {
              // Projected into the plane normal to the source axis. If the midline is parallel to
              // that axis, the projection is degenerate and nothing is applied, with no error
              // report.
              Vec3 DirOfDentalMidlineBasedOnAxisCol = dentalMidlineDir.Value.ProjectThisVectorOnPlaneWithGivenNormal(axisColDir2);
              Vec3 DirOfDentalMidlineBasedOnAxisColNormalized = DirOfDentalMidlineBasedOnAxisCol.GetNormalized();

              if (!DirOfDentalMidlineBasedOnAxisColNormalized.isNaN_Or_Infinity && !DirOfDentalMidlineBasedOnAxisColNormalized.isZeroVector)
              {
                if (export_descriptor != "")
                  export_descriptor += ",";
                export_descriptor += "RotateToDentalMidline";
                if (rotationPartForAngle == null)
                  rotationPartForAngle = this;
                // The x candidate is the cross product of the midline with the source axis,
                // carried through rotmat so it lies in the rotated frame.
                Vec3 NormalDir = rotmat.MultDirMatrix(DirOfDentalMidlineBasedOnAxisColNormalized.Cross(axisColDir2)).GetNormalized();

                Vec3 DirOfDentalMidlineBasedOnAxisColNormalized_PointingX = rotmat.MultDirMatrix(DirOfDentalMidlineBasedOnAxisColNormalized);
                Vec3 NormalDir_PointingY = NormalDir;
                Vec3 DirOfDentalMidlineBasedOnAxisColNormalized_PointingY = DirOfDentalMidlineBasedOnAxisColNormalized_PointingX;
                Trace.Assert(Config.ApplicationSettings.RotateRestorationsToDentalMidline >= 1 || Config.ApplicationSettings.RotateRestorationsToDentalMidline <= 4, "Config.ApplicationSettings.RotateRestorationsToDentalMidline >= 1 || Config.ApplicationSettings.RotateRestorationsToDentalMidline <= 4");

                int angleToZAxis = 0;
                // Each pass turns the (x, y) pair a quarter turn: x takes old y, and y takes
                // negated old x. Setting 1 keeps x=NormalDir, y=midline with no suffix. Setting 3
                // runs two passes, giving x=-NormalDir, y=-midline and the suffix 180.
                for (int i = 2; i <= Config.ApplicationSettings.RotateRestorationsToDentalMidline; i++)
                {
                  Vec3 tmp = -NormalDir_PointingY;
                  NormalDir_PointingY = DirOfDentalMidlineBasedOnAxisColNormalized_PointingY;
                  DirOfDentalMidlineBasedOnAxisColNormalized_PointingY = tmp;
                  angleToZAxis += 90;
                }
                if (angleToZAxis > 0)
                  export_descriptor += angleToZAxis.ToString();

                Vec3 xAxisNew = NormalDir_PointingY;
                Vec3 yAxisNew = DirOfDentalMidlineBasedOnAxisColNormalized_PointingY;
                Vec3 zAxisNew = rotmat.MultDirMatrix(axisColDir2);

                Matrix4 mat = Matrix4.TransformationFromCoordinateSystem(xAxisNew, yAxisNew, zAxisNew.GetNormalized());

                Trace.Assert(mat.Det3 > 0, "mat.Det3 > 0");
                Trace.Assert(Math.Abs(mat.EstimateNonOrthogonality3(true)) < 0.001, "Math.Abs(mat.EstimateNonOrthogonality3(true)) < 0.001");

                // The in-plane frame is applied about pos by translating to the origin, turning,
                // and translating back, composed after the axis rotation.
                rotmat = rotmat * (Matrix4.Translation(-pos) * mat * Matrix4.Translation(pos));
                empiricalRotZAxisSet = true;
              }
            }
            else
            {
              // Reported only when no direction was found anywhere, not when one was found but
              // projected to zero.
              ErrorReporting.HandleException(new Exception("RotateRestorationsToDentalMidline setting was configured for ToothPart that has no meta data EstimatedDirectionOfDentalMidline. PartType=" + PartType.ToString()));
            }
          }
        }
        // The long-side turn is skipped when a midline turn was applied.
        if (!empiricalRotZAxisSet && Config.ApplicationSettings.RotateRestorationsToLongestAxis != 0 && rotationPartForAngle != null && (rotationPartForAngle.Teeth.Count > 1 || ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(rotationPartForAngle.PartType)))
        {
          if (export_descriptor != "")
            export_descriptor += ",";
          export_descriptor += "RotateToLongestAxis";
          if (rotationPartForAngle == null)
            rotationPartForAngle = this;
          // An oriented box in the plane normal to the source axis, moved into the rotated frame
          // so its axes are in output coordinates.
          OBox3 oBox = rotationPartForAngle.GetBoundingBoxO_XY(axisColDir2);
          oBox = oBox.GetTransformed(rotmat);
          Vec3 longSideDir = oBox.GetAxis(0);
          Vec3 crossSideDir = oBox.GetAxis(1);
          Matrix4 addRotationMat = Matrix4.Identity;
          // Relational operators bind tighter than ^. A swap happens when "axis 0 is shorter"
          // differs from "setting is positive", so a positive setting ends with the box axis of
          // smaller Length as x and a negative one with the larger. The swap maps (a, b) to (b,
          // -a), a quarter turn that keeps handedness.
          if (longSideDir.Length < crossSideDir.Length ^ Config.ApplicationSettings.RotateRestorationsToLongestAxis > 0)
          {
            Vec3 tmp = longSideDir;
            longSideDir = crossSideDir;
            crossSideDir = -tmp;
          }
          longSideDir.Normalize();
          crossSideDir.Normalize();
          // Zero-length box axes leave addRotationMat as identity.
          if (crossSideDir.Length > 0 && longSideDir.Length > 0)
            addRotationMat = Matrix4.TransformationFromCoordinateSystem(longSideDir, crossSideDir, oBox.GetAxis(2).GetNormalized());

          rotmat = rotmat * (Matrix4.Translation(-pos) * addRotationMat * Matrix4.Translation(pos));
        }
      }
      else
      {
        export_descriptor = "";
      }
      // Appends a translation by the negated rotated location of the angle part, or of this part
      // when none was chosen, and tags MoveToOrigin. It needs doit, so RotateNothingToZAxis also
      // blocks it.
      if (Config.ApplicationSettings.MoveRestorationsToOrigin && doit)
      {
        if (rotationPartForAngle == null)
          rotationPartForAngle = this;
        Vec3 pos2 = rotmat * rotationPartForAngle.Location;
        rotmat = rotmat * Matrix4.Translation(-pos2);
        if (export_descriptor != "")
          export_descriptor += ",";
        export_descriptor += "MoveToOrigin";
      }
      Matrix4 matScanData = Matrix4.Zero;
      bool wasCooth = false;
      // The scan-data matrix is computed on every path that reaches here. wasCooth only picks the
      // UsingJawMatrix or UsingScanMatrix label below.
      matScanData = CalculateMatrixFromScanDataToScene(out wasCooth);

      if (string.IsNullOrEmpty(export_descriptor))
      {
        // The scan-data orientation is undone only if no tag was produced so far. The undo also
        // needs the undo setting or a true abort flag, plus a jaw, and abortAfterCenterCalculation
        // must not be false. A guide with a null or true rotate setting therefore never gets this
        // undo.
        if (Config.ApplicationSettings.RotateRestorationsToZAxisUndoScanDataOrientationIfDisabled || abortAfterCenterCalculation.GetValueOrDefault(false))
        {
          if (Jaw != null && (abortAfterCenterCalculation ?? true))
          {
            Matrix4 mat = matScanData;
            if (!mat.isNaN_Or_Infinity && !mat.isZero && !mat.isIdentity)
            {
              // Prepending the inverse scan matrix rotates the output back into the scan-data
              // orientation. A zero, non-finite or identity scan matrix only adds WasInScanDataCS.
              rotmat = mat.Inverse() * rotmat;

              if (export_descriptor != "")
                export_descriptor += ",";
              export_descriptor += "RotateToScanData";

            }
            else
            {
              if (export_descriptor != "")
                export_descriptor += ",";
              export_descriptor += "WasInScanDataCS";
            }
          }
        }
      }

      if (this.Jaw != null)
      {
        Matrix4 mat = matScanData;
        // An unusable scan matrix is treated as identity. So an identity rotmat counts as being in
        // scan-data coordinates too.
        if (mat.isNaN_Or_Infinity || mat.isZero)
          mat = Matrix4.Identity;

        // For example, identity rotmat, no valid scan matrix and wasCooth false append
        // UsingScanMatrix,ResultIsInScanDataCS.
        if ((rotmat * mat).isAlmostEqual(Matrix4.Identity) || rotmat.isAlmostEqual(mat.Inverse()))
        {
          if (export_descriptor != "")
            export_descriptor += ",";
          if (!wasCooth)
            export_descriptor += "UsingScanMatrix,";
          else
            export_descriptor += "UsingJawMatrix,";
          export_descriptor += "ResultIsInScanDataCS";
        }
      }
      // Trace output only; it does not affect the returned matrix or descriptor.
      if (rotationPartForAngle == null)
        Trace.WriteLine("MatrixToProductionCalledFor:" + this.ToString() + " (noCenter)" + "  rotMat=" + rotmat);
      else
        Trace.WriteLine("MatrixToProductionCalledFor:" + this.ToString() + " tpCenter:" + rotationPartForAngle.ToString() + " center=" + pos + " rotMat=" + rotmat);
      return rotmat;
    }
  }
}
