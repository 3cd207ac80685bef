/*
 * Writes one tooth part's mesh to a production file in EOFF format, then writes companion files
 * next to it. The method first applies guard checks that can return early. It may then build a
 * detached copy (savePart) that is reduced with quadric edge collapse and given extra feature
 * labels for export, so the displayed part is not changed. The main file is written with
 * MatrixToProductionCoordinateSystem, with RaiseOnSaveToFileForProductionEvent calls around the
 * write. A successful write updates hash, time and option bookkeeping, removes the SLM/non-SLM
 * counterpart file and may add screw-channel, abutment, enlarged-mesh and oversize files. A set
 * CancellationPending on the watchdog returns ABORTED_REQUEST between steps, and the copy is
 * disposed in a finally block that covers the write stage.
 */
using DentalBaseDotNet;
using DentalConfig;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace EvreNor
{
    [Serializable()]
    public partial class ToothPart : ViewerObject
    {

        /// <summary>
        /// Returns a RetVal instead of throwing for the usual outcomes: ERR_INVALID_PARAMETER for
        /// an empty name or a disabled part, ABORTED_REQUEST on cancellation, OK or the write
        /// result otherwise. A null cancelationToken is allowed, because every check uses the
        /// null-conditional operator. Exceptions can still escape from the enlarged-part file
        /// cleanup further down. Besides the file, the call changes FileName, the
        /// LastSaveFileForProduction* fields and the "SaveModifiedPartsToOutputFilePending" mesh
        /// data of this part.
        /// </summary>
        public RetVal SaveToFileForProduction(string saveFileName, AsyncOperationWatchDog cancelationToken)
        {

            // Rejects a null or empty name before any state is touched, so FileName is left as it
            // was.
            if (string.IsNullOrEmpty(saveFileName))
                return RetVal.ERR_INVALID_PARAMETER;

            // CancellationPending is compared with true because the null-conditional access yields
            // a bool?. A null token gives null here and therefore never aborts.
            if (cancelationToken?.CancellationPending == true)
                return RetVal.ABORTED_REQUEST;

            // With customer output writing disabled, the part records the name as its file and
            // reports OK, although nothing is written and no hash or timestamp is updated.
            if (Viewer.CustomerDisableOutputWriting == true)
            {
                this.FileName = saveFileName;
                return RetVal.OK;
            }

            // A part with production saving disabled still takes the file name. Only the global
            // SaveFileToProductionDisabled setting decides whether the user is told about it.
            if (SaveFileForProductionDisabledForThisPart == true)
            {
                this.FileName = saveFileName;

                if (Config.ApplicationSettings.SaveFileToProductionDisabled)
                {
                    ErrorReporting.AddSessionEvent($"SaveFileToProductionDisabled(PartName=\"${Name}\", FileName=\"{saveFileName}\")");
                    // Each message ends with the part name, the file name and a newline. It is
                    // passed with a fixed consolidation key and the ConcatenateMessagesWithNewLine
                    // mode, so several parts skipped in one run can share one notification.
                    DentalGUIHelper.SolverenNotification.ShowOrConsolidate(
                        ConfigBase.Translation.StringFormat("SaveFileToProductionDisabled.Notification", Name + "(" + saveFileName + ")" + Environment.NewLine),
                        ConfigBase.Translation["SaveFileToProductionDisabled.Notification.Title"],
                        System.Windows.MessageBoxImage.Warning,
                        "SaveFileToProductionDisabledFileList",
                        DentalGUIHelper.SolverenNotification.ConsolidationMode.ConcatenateMessagesWithNewLine,
                        null);
                }
                // The outcome depends on two settings. With the global switch on, the result is OK
                // and the user was notified above. With only the return-success setting on, the
                // result is OK with no notice. With neither on, the result is
                // ERR_INVALID_PARAMETER, although the file name itself was valid.
                if (Config.ApplicationSettings.SaveFileToProductionDisabled ||
                    Config.ApplicationSettings.SaveFileToProductionDisableReturnSuccessInsteadOfIgnored)
                {
                    return RetVal.OK;
                }
                else
                {
                    return RetVal.ERR_INVALID_PARAMETER;
                }
            }

            // Stays empty unless a reduction branch below reports "orig->new" triangle counts. On
            // success it is stored in LastSaveFileForProductionExportInfo.
            string exportMessage = "";

            // Starts as the live part. When a detached copy is made it replaces this value, and
            // the final cleanup disposes savePart only when it is not this part.
            ToothPart savePart = this; // ToothPart version which will be saved

            // The three category flags below are not exclusive. Each one only picks which
            // reduction setting overrides the general one. The bar/abutment flag also softens the
            // later reduction passes.
            bool isMergedBarOrAbutment =
                this.PartType == ToothPartType.MergedBar ||
                this.PartType == ToothPartType.MergedBarSLM ||
                this.PartType == ToothPartType.Abutment
                ;

            // Provisional covers the provisional part types themselves. It also covers a
            // MergedTooth or any merged type when at least one of its teeth is a provisional crown
            // or pontic.
            bool isProvisionalCrown =
                this.PartType == ToothPartType.ProvisionalCrownBottom ||
                this.PartType == ToothPartType.ProvisionalCrownTop ||
                this.PartType == ToothPartType.ProvisionalPontic
                ||
                (
                    (this.PartType == ToothPartType.MergedTooth || ToothPartTypeCollection.MergedParts.Contains(this.PartType)) &&
                    this.Teeth.Any((j) => j.ReconstructionType == ReconstructionType.ProvisionalCrown || j.ReconstructionType == ReconstructionType.ProvisionalPontic)
                )
                ;

            bool isModelBuilderResult = ToothPartTypeCollection.ModelBuilderResults.Contains(this.PartType);

            // The setting is nullable, and null means no general reduction. The three category
            // overrides run in a fixed order and each replaces the value when its own setting is
            // non-null. A part matching several categories therefore ends up with the value of the
            // last matching check: model builder over provisional over bar/abutment.
            double? triRedParam = Config.ApplicationSettings.SaveToFileForProductionMeshReduction;

            if (isMergedBarOrAbutment && Config.ApplicationSettings.SaveToFileForProductionMeshReductionBarOrAbutments != null)
            {
                triRedParam = Config.ApplicationSettings.SaveToFileForProductionMeshReductionBarOrAbutments.Value;
            }
            if (isProvisionalCrown && Config.ApplicationSettings.SaveToFileForProductionMeshReductionProvisionalCrown != null)
            {
                // No .Value is taken here, but the result is the same because triRedParam is
                // itself a double? and the setting was just checked for null.
                triRedParam = Config.ApplicationSettings.SaveToFileForProductionMeshReductionProvisionalCrown;
            }
            if (isModelBuilderResult && Config.ApplicationSettings.SaveToFileForProductionMeshReductionModel != null)
            {
                triRedParam = Config.ApplicationSettings.SaveToFileForProductionMeshReductionModel.Value;
            }

            // Find returns null when no tooth is a primary telescope. The flag is used both for
            // the telescope labels in the general reduction path and for the telescope export flag
            // further down.
            bool isPrimaryTelescope = this.Teeth.Find((cb) => cb.ReconstructionType == ReconstructionType.PrimaryTelescope) != null;

            // The lifted comparison is false when triRedParam is null, so a null or non-positive
            // setting skips the general reduction. The full-denture switch alone still enters this
            // block.
            if (triRedParam > 0 || SaveToFileForProductionMeshReductionForFullDentureEnabled)
            {
                // Any exception in this block drops the reduced copy and falls back to saving the
                // original part at full resolution. The save still goes ahead.
                try
                {
                    // The copy is never added to the viewer. All reduction and relabelling below
                    // works on it, so the part the user sees keeps its full mesh.
                    savePart = new ToothPart(this.PartType, Scene);
                    savePart.IsAddedToViewer = false;
                    savePart.CopyMeshFrom(this);

                    savePart.SetMeshData_FromMesh(this, true);   //merging of meshdata into scene

                    // Removes NOT_GENERATED_BY_MODEL_BUILDER from the copy. In the general path
                    // the label is then set only on the surface types chosen below, and the
                    // reduction passes use it to restrict themselves.
                    savePart.SetFeatureLabels(FeatureLabel.NONE, FeatureLabel.NOT_GENERATED_BY_MODEL_BUILDER);

                    // The triangle count before any reduction, used as the left side of the
                    // "orig->new" export message.
                    int savePart_origTris = savePart.TriangleCount;

                    // Set when any full-denture branch has run. When it is set, the general
                    // reduction and its labelling are skipped entirely.
                    bool dentureMeshReductionDone = false;
                    if (SaveToFileForProductionMeshReductionForFullDentureEnabled)
                    {
                        // Each tolerance and maximum edge length comes from
                        // GetCommonParamFromTeeth, with the matching application setting passed as
                        // the second argument. A tolerance of zero or less disables the pass that
                        // uses it.
                        double maxEdgeLengthToCollapseOnBaseBottom = GetCommonParamFromTeeth(ConstructionParam.SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnBaseBottom, Config.ApplicationSettings.SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnBaseBottom);
                        double toleranceBaseBottom = GetCommonParamFromTeeth(ConstructionParam.SaveToFileForProductionMeshReductionForFullDentureToleranceBaseBottom, Config.ApplicationSettings.SaveToFileForProductionMeshReductionForFullDentureToleranceBaseBottom);
                        double maxEdgeLengthToCollapseOnBaseTop = GetCommonParamFromTeeth(ConstructionParam.SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnBaseTop, Config.ApplicationSettings.SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnBaseTop);
                        double toleranceBaseTop = GetCommonParamFromTeeth(ConstructionParam.SaveToFileForProductionMeshReductionForFullDentureToleranceBaseTop, Config.ApplicationSettings.SaveToFileForProductionMeshReductionForFullDentureToleranceBaseTop);
                        double maxEdgeLengthToCollapseOnPockets = GetCommonParamFromTeeth(ConstructionParam.SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnPockets, Config.ApplicationSettings.SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnPockets);
                        double tolerancePockets = GetCommonParamFromTeeth(ConstructionParam.SaveToFileForProductionMeshReductionForFullDentureTolerancePockets, Config.ApplicationSettings.SaveToFileForProductionMeshReductionForFullDentureTolerancePockets);
                        double maxEdgeLengthToCollapseOnTeethAndBridges = GetCommonParamFromTeeth(ConstructionParam.SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnTeethAndBridges, Config.ApplicationSettings.SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnTeethAndBridges);
                        double toleranceTeethAndBridges = GetCommonParamFromTeeth(ConstructionParam.SaveToFileForProductionMeshReductionForFullDentureToleranceTeethAndBridges, Config.ApplicationSettings.SaveToFileForProductionMeshReductionForFullDentureToleranceTeethAndBridges);

                        // The cast truncates toward zero. This budget is split by tooth count for
                        // bridges and used in fourteenths for single prosthetic teeth.
                        int maxTrianglesAllTeethOrBridges = (int)GetCommonParamFromTeeth(ConstructionParam.SavePartTriangleReductionMaxTrianglesOnTeethAndBridgesOfFullDenture, Config.ApplicationSettings.SavePartTriangleReductionMaxTrianglesOnTeethAndBridgesOfFullDenture);

                        // For a merged bridge or waxup the budget is maxTrianglesAllTeethOrBridges
                        // / (14 / tc), which equals budget * tc / 14. For example, 140000
                        // triangles and 7 teeth give 140000 / 2 = 70000. tc is at least 1 here,
                        // because the Any check requires at least one tooth.
                        if (ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(this.PartType))
                        {
                            // The pass runs only when there is a prosthetic tooth and the
                            // tolerance is positive. Otherwise dentureMeshReductionDone stays
                            // false and the part falls through to the general reduction below.
                            if (this.Teeth.Any((box) => box.ReconstructionType == ReconstructionType.ProstheticTooth) && toleranceTeethAndBridges > 0)
                            {
                                int tc = this.Teeth.Count;
                                savePart.MeshSimplificationQuadricEdgeCollapse(toleranceTeethAndBridges, maxEdgeLengthToCollapseOnTeethAndBridges, (int)(maxTrianglesAllTeethOrBridges / ((double)14 / tc)), true, FeatureLabel.NONE, FeatureLabel.NONE, FeatureLabel.NONE, int.MaxValue, cancelationToken);
                                if (cancelationToken?.CancellationPending == true)
                                {
                                    return RetVal.ABORTED_REQUEST;
                                }
                                // Trace output only. The exportMessage built next is what gets
                                // stored on success.
                                Trace.WriteLine("SaveToFileForProductionMeshReductionForFullDenture_MergedBridge:" + savePart.TriangleCount.ToString());
                                exportMessage = "MeshReductionOnFullDenture_MergedBridge " + savePart.Name + ":" + savePart_origTris + "->" + savePart.TriangleCount.ToString() + ")";
                                dentureMeshReductionDone = true;
                            }
                        }
                        // A single prosthetic tooth gets one fourteenth of the shared budget, for
                        // example 140000 / 14 = 10000 triangles, whatever the number of teeth on
                        // the part.
                        if (this.PartType == ToothPartType.ProstheticTooth)
                        {
                            if (this.Teeth.Any((cam) => cam.ReconstructionType == ReconstructionType.ProstheticTooth) && toleranceTeethAndBridges > 0)
                            {
                                int tc = this.Teeth.Count;
                                savePart.MeshSimplificationQuadricEdgeCollapse(toleranceTeethAndBridges, maxEdgeLengthToCollapseOnTeethAndBridges, (int)(maxTrianglesAllTeethOrBridges / (double)14), true, FeatureLabel.NONE, FeatureLabel.NONE, FeatureLabel.NONE, int.MaxValue, cancelationToken);
                                if (cancelationToken?.CancellationPending == true)
                                {
                                    return RetVal.ABORTED_REQUEST;
                                }
                                Trace.WriteLine("SaveToFileForProductionMeshReductionForFullDenture_ProstheticTooth:" + savePart.TriangleCount.ToString());
                                exportMessage = "MeshReductionOnFullDenture_ProstheticTooth " + savePart.Name + ":" + savePart_origTris + "->" + savePart.TriangleCount.ToString() + ")";
                                dentureMeshReductionDone = true;
                            }
                        }
                        // The adapted base uses its own triangle budget and the separate top,
                        // bottom and pocket tolerances. It has no tolerance guard here, so this
                        // branch always counts as a completed denture reduction.
                        if (this.PartType == ToothPartType.AdaptedProstheticBase)
                        {
                            int maxTrianglesAllBase = (int)GetCommonParamFromTeeth(ConstructionParam.SavePartTriangleReductionMaxTrianglesOnBaseOfFullDenture, Config.ApplicationSettings.SavePartTriangleReductionMaxTrianglesOnBaseOfFullDenture);

                            GreenBody.SimplifyAdaptedProstheticBase(
                                savePart,
                                toleranceBaseTop,
                                maxEdgeLengthToCollapseOnBaseTop,
                                toleranceBaseBottom,
                                maxEdgeLengthToCollapseOnBaseBottom,
                                tolerancePockets,
                                maxEdgeLengthToCollapseOnPockets,
                                maxTrianglesAllBase,
                                cancelationToken);
                            // The check runs after the simplification returns, so a cancelled
                            // reduction does not reach the save.
                            if (cancelationToken?.CancellationPending == true)
                            {
                                return RetVal.ABORTED_REQUEST;
                            }
                            Trace.WriteLine("SaveToFileForProductionMeshReductionForFullDenture_Base:" + savePart.TriangleCount.ToString());
                            exportMessage = "MeshReductionOnFullDenture_Base " + savePart.Name + ":" + savePart_origTris + "->" + savePart.TriangleCount.ToString() + ")";
                            dentureMeshReductionDone = true;
                        }
                        // For a monoblock or base-with-teeth, the tooth-top, base and tooth-wing
                        // surfaces are first tagged with their own labels. Up to four passes then
                        // each work on one region. Each pass is skipped when its tolerance is zero
                        // or less, and all share the monoblock triangle budget.
                        if (this.PartType == ToothPartType.ProstheticMonoblock || this.PartType == ToothPartType.ProstheticBaseWithTeeth)
                        {
                            savePart.SetFeatureLabels(FeatureLabel.FDX_TOOTH_TO_PREPARATION_BORDER_WITHIN_OR_SUPPORTED_BY_ADAPTED_PROSTHETIC_BASE_MATERIAL, FeatureLabel.NONE, SurfaceType.DEFAULT, SurfaceTypeExt.MONOBLOCK_TOOTH_TOP);
                            savePart.SetFeatureLabels(FeatureLabel.FDX_TOOTH_TO_PREPARATION_BORDER_WITHIN_OR_SUPPORTED_BY_ADAPTED_PROSTHETIC_BASE_MATERIAL_TOP, FeatureLabel.NONE, SurfaceType.DEFAULT, SurfaceTypeExt.MONOBLOCK_BASE);
                            savePart.SetFeatureLabels(FeatureLabel.FDX_TOOTH_TO_PREPARATION_BORDER_WITHIN_OR_SUPPORTED_BY_ADAPTED_PROSTHETIC_BASE_MATERIAL_WINGS, FeatureLabel.NONE, SurfaceType.DEFAULT, SurfaceTypeExt.MONOBLOCK_TOOTH_WINGS);

                            int maxTrianglesAllMonoblock = (int)GetCommonParamFromTeeth(ConstructionParam.SavePartTriangleReductionMaxTrianglesOnMonoblock, Config.ApplicationSettings.SavePartTriangleReductionMaxTrianglesOnMonoblock);

                            // The tooth pass passes the border label as the fifth argument. The
                            // three base passes below pass their labels as the sixth argument
                            // instead.
                            if (toleranceTeethAndBridges > 0)
                            {
                                savePart.MeshSimplificationQuadricEdgeCollapse(toleranceTeethAndBridges, maxEdgeLengthToCollapseOnTeethAndBridges, maxTrianglesAllMonoblock, true, FeatureLabel.FDX_TOOTH_TO_PREPARATION_BORDER_WITHIN_OR_SUPPORTED_BY_ADAPTED_PROSTHETIC_BASE_MATERIAL, FeatureLabel.NONE, FeatureLabel.NONE, int.MaxValue, cancelationToken);
                                if (cancelationToken?.CancellationPending == true)
                                {
                                    return RetVal.ABORTED_REQUEST;
                                }
                            }
                            if (toleranceBaseTop > 0)
                            {
                                savePart.MeshSimplificationQuadricEdgeCollapse(toleranceBaseTop, maxEdgeLengthToCollapseOnBaseTop, maxTrianglesAllMonoblock, true, FeatureLabel.NONE, FeatureLabel.FDX_TOOTH_TO_PREPARATION_BORDER_WITHIN_OR_SUPPORTED_BY_ADAPTED_PROSTHETIC_BASE_MATERIAL_TOP, FeatureLabel.NONE, int.MaxValue, cancelationToken);
                                if (cancelationToken?.CancellationPending == true)
                                {
                                    return RetVal.ABORTED_REQUEST;
                                }
                            }
                            if (toleranceBaseBottom > 0)
                            {
                                savePart.MeshSimplificationQuadricEdgeCollapse(toleranceBaseBottom, maxEdgeLengthToCollapseOnBaseBottom, maxTrianglesAllMonoblock, true, FeatureLabel.NONE, FeatureLabel.FDX_TOOTH_TO_PREPARATION_BORDER_WITHIN_OR_SUPPORTED_BY_ADAPTED_PROSTHETIC_BASE_MATERIAL_BOTTOM, FeatureLabel.NONE, int.MaxValue, cancelationToken);
                                if (cancelationToken?.CancellationPending == true)
                                {
                                    return RetVal.ABORTED_REQUEST;
                                }
                            }
                            if (tolerancePockets > 0)
                            {
                                savePart.MeshSimplificationQuadricEdgeCollapse(tolerancePockets, maxEdgeLengthToCollapseOnPockets, maxTrianglesAllMonoblock, true, FeatureLabel.NONE, FeatureLabel.FDX_TOOTH_TO_PREPARATION_BORDER_WITHIN_OR_SUPPORTED_BY_ADAPTED_PROSTHETIC_BASE_MATERIAL_POCKET, FeatureLabel.NONE, int.MaxValue, cancelationToken);
                                if (cancelationToken?.CancellationPending == true)
                                {
                                    return RetVal.ABORTED_REQUEST;
                                }
                            }

                            // The branch counts as done even when all four tolerances were zero
                            // and nothing was reduced. The general reduction is then skipped.
                            Trace.WriteLine("SaveToFileForProductionMeshReductionForFullDenture_Monoblock:" + savePart.TriangleCount.ToString());
                            exportMessage = "MeshReductionOnFullDenture_Monoblock " + savePart.Name + ":" + savePart_origTris + "->" + savePart.TriangleCount.ToString() + ")";
                            dentureMeshReductionDone = true;
                        }
                    }

                    // General path, taken when no denture branch ran. Surface types are turned
                    // into NOT_GENERATED_BY_MODEL_BUILDER labels, and the three passes below then
                    // use those labels.
                    if (dentureMeshReductionDone == false)
                    {
                        savePart.SetFeatureLabels(FeatureLabel.NOT_GENERATED_BY_MODEL_BUILDER, FeatureLabel.NONE, SurfaceType.DEFAULT, SurfaceType.MODEL_BORDER);
                        savePart.SetFeatureLabels(FeatureLabel.NOT_GENERATED_BY_MODEL_BUILDER, FeatureLabel.NONE, SurfaceType.DEFAULT, SurfaceType.MODEL_CONTACT);

                        // SetFeatureLabels returns how many elements it labelled. A non-zero count
                        // for MODEL_TINT also labels MODEL_SCAN. It also adds
                        // PRESERVE_FOR_MODEL_BUILDER_NO_BOTTOM_COLLAPSE to the protected set of
                        // the first pass.
                        int countMaterialTintIsOcclusionContactArea = savePart.SetFeatureLabels(FeatureLabel.NOT_GENERATED_BY_MODEL_BUILDER, FeatureLabel.NONE, SurfaceType.DEFAULT, SurfaceType.MODEL_TINT);
                        if (countMaterialTintIsOcclusionContactArea > 0)
                        {
                            savePart.SetFeatureLabels(FeatureLabel.NOT_GENERATED_BY_MODEL_BUILDER, FeatureLabel.NONE, SurfaceType.DEFAULT, SurfaceType.MODEL_SCAN);
                        }

                        // Model-builder results carry extra surface types that are labelled the
                        // same way as the model border and contact surfaces.
                        if (isModelBuilderResult)
                        {
                            savePart.SetFeatureLabels(FeatureLabel.NOT_GENERATED_BY_MODEL_BUILDER, FeatureLabel.NONE, SurfaceType.DEFAULT, SurfaceTypeExt.MODEL_SCAN_MERGE_ORIG);
                            savePart.SetFeatureLabels(FeatureLabel.NOT_GENERATED_BY_MODEL_BUILDER, FeatureLabel.NONE, SurfaceType.DEFAULT, SurfaceTypeExt.MODEL_SCAN_MARGIN_LINE);
                            savePart.SetFeatureLabels(FeatureLabel.NOT_GENERATED_BY_MODEL_BUILDER, FeatureLabel.NONE, SurfaceType.DEFAULT, SurfaceTypeExt.MODEL_BITE2OUT_PLANE);
                            savePart.SetFeatureLabels(FeatureLabel.NOT_GENERATED_BY_MODEL_BUILDER, FeatureLabel.NONE, SurfaceType.DEFAULT, SurfaceTypeExt.MODEL_BITEPLANE_CLAMP_ON_TOOTH);
                            savePart.SetFeatureLabels(FeatureLabel.NOT_GENERATED_BY_MODEL_BUILDER, FeatureLabel.NONE, SurfaceType.DEFAULT, SurfaceTypeExt.MODEL_BITEPLANE_CLAMP_ON_CHEEK);
                        }

                        if (isPrimaryTelescope)
                        {
                            // This call uses the six-argument overload with FIXED_AREA, applied
                            // only to the telescope mesial undercut support surface.
                            savePart.SetFeatureLabels(FeatureLabel.NOT_GENERATED_BY_MODEL_BUILDER, FeatureLabel.NONE, FeatureLabel.NONE, FeatureLabel.FIXED_AREA, SurfaceType.DEFAULT, SurfaceTypeExt.TELESCOPE_MESIAL_PART_UNDERCUT_SUPPORT);
                        }

                        // This path is reached only when either reduction was requested. If only
                        // the denture switch was set and no denture branch applied, the nullable
                        // setting is read here, and null gives no reduction.
                        double triRedParamNotNull = triRedParam ?? 0;
                        // Three passes run with growing tolerance and maximum edge length. For a
                        // setting of 0.4, stage b uses 0.4/40 = 0.01 with edges up to 0.05. Stage
                        // c uses 0.4/20 = 0.02 (0.01 for bars or abutments) with 0.2. Stage d uses
                        // 0.4/10 = 0.04 (0.01 for bars or abutments) with 0.35. The triangle
                        // budget is 0 in each call.
                        if (triRedParamNotNull > 0)
                        {
                            Trace.WriteLine("SaveToFileForProductionMeshReduction_TrisA:" + savePart.TriangleCount.ToString());
                            // The BenchmarkToken is disposed at the end of the using block, which
                            // closes the timing scope named here.
                            using (BenchmarkToken meshReductionBenchPart = new BenchmarkToken("SaveToFileForProductionMeshReduction_b"))
                            {
                                // TEMP2 is cleared, then filled from the preserve labels and grown
                                // by one ring. This pass therefore receives the preserved regions
                                // plus a one-triangle margin as TEMP2.
                                savePart.SetFeatureLabels(FeatureLabel.NONE, FeatureLabel.TEMP2);
                                savePart.__SaveToDebugFile("a.eoff");
                                savePart.CopyFeatureLabels(FeatureLabel.PRESERVE_FOR_MODEL_BUILDER | (countMaterialTintIsOcclusionContactArea > 0 ? FeatureLabel.PRESERVE_FOR_MODEL_BUILDER_NO_BOTTOM_COLLAPSE : FeatureLabel.NONE), FeatureLabel.TEMP2);
                                savePart.__SaveToDebugFile("b.eoff");
                                savePart.RegionGrowingOfFeatureLabels(FeatureLabel.TEMP2, 1, FeatureLabel.NONE, FeatureLabel.NONE); //grow till edge of PRESERVE_FOR_MODEL_BUILDER fields
                                savePart.__SaveToDebugFile("c.eoff");
                                // This pass has no cancellation check of its own. A cancel during
                                // it is noticed after the stage c pass.
                                savePart.MeshSimplificationQuadricEdgeCollapse(triRedParamNotNull / 40, 0.05, 0, false, FeatureLabel.NOT_GENERATED_BY_MODEL_BUILDER, FeatureLabel.TEMP2, FeatureLabel.NONE, int.MaxValue, cancelationToken);
                                savePart.__SaveToDebugFile("d.eoff");
                            }
                            Trace.WriteLine("SaveToFileForProductionMeshReduction_TrisC:" + savePart.TriangleCount.ToString());
                            using (BenchmarkToken meshReductionBenchPart = new BenchmarkToken("SaveToFileForProductionMeshReduction_c"))
                            {
                                // Stage c rebuilds TEMP2 from the no-bottom-collapse label only,
                                // grown with PRESERVE_FOR_MODEL_BUILDER as the third argument. The
                                // same debug file names are reused in each stage.
                                savePart.SetFeatureLabels(FeatureLabel.NONE, FeatureLabel.TEMP2);
                                savePart.__SaveToDebugFile("a.eoff");
                                savePart.CopyFeatureLabels(FeatureLabel.PRESERVE_FOR_MODEL_BUILDER_NO_BOTTOM_COLLAPSE, FeatureLabel.TEMP2);
                                savePart.__SaveToDebugFile("b.eoff");
                                savePart.RegionGrowingOfFeatureLabels(FeatureLabel.TEMP2, 1, FeatureLabel.PRESERVE_FOR_MODEL_BUILDER, FeatureLabel.NONE);
                                savePart.__SaveToDebugFile("c.eoff");
                                savePart.MeshSimplificationQuadricEdgeCollapse(triRedParamNotNull / (isMergedBarOrAbutment ? 40 : 20), 0.2, 0, false, FeatureLabel.NOT_GENERATED_BY_MODEL_BUILDER, FeatureLabel.TEMP2, FeatureLabel.NONE, int.MaxValue, cancelationToken);
                                if (cancelationToken?.CancellationPending == true)
                                {
                                    return RetVal.ABORTED_REQUEST;
                                }
                                savePart.__SaveToDebugFile("d.eoff");
                            }
                            Trace.WriteLine("SaveToFileForProductionMeshReduction_TrisD:" + savePart.TriangleCount.ToString());
                            using (BenchmarkToken meshReductionBenchPart = new BenchmarkToken("SaveToFileForProductionMeshReduction_d"))
                            {
                                // Stage d builds no TEMP2 region. It passes the model-builder and
                                // no-bottom-collapse labels together as one combined fifth
                                // argument.
                                savePart.MeshSimplificationQuadricEdgeCollapse(triRedParamNotNull / (isMergedBarOrAbutment ? 40 : 10), 0.35, 0, false, FeatureLabel.NOT_GENERATED_BY_MODEL_BUILDER | FeatureLabel.PRESERVE_FOR_MODEL_BUILDER_NO_BOTTOM_COLLAPSE, FeatureLabel.NONE, FeatureLabel.NONE, int.MaxValue, cancelationToken);
                                if (cancelationToken?.CancellationPending == true)
                                {
                                    return RetVal.ABORTED_REQUEST;
                                }
                            }
                            Trace.WriteLine("SaveToFileForProductionMeshReduction_TrisE:" + savePart.TriangleCount.ToString());
                            // Reports the setting rounded to three decimals with the before and
                            // after counts, for example "MeshReduction(0.4:120000->45000)".
                            exportMessage = "MeshReduction(" + Math.Round(triRedParamNotNull, 3).ToString() + ":" + savePart_origTris + "->" + savePart.TriangleCount.ToString() + ")";

                        }

                    }


                }
                catch (Exception ex)
                {
                    // Drops the partly reduced copy and saves the live part instead. The wrapped
                    // message tells a full-denture failure apart from a general reduction failure.
                    savePart.Dispose();
                    savePart = this;
                    if (SaveToFileForProductionMeshReductionForFullDentureEnabled)
                    {
                        ErrorReporting.HandleException(new Exception("SavePartTriangleReductionTalmeviaAllowed-error", ex));
                    }
                    else
                    {
                        ErrorReporting.HandleException(new Exception("SaveToFileForProductionMeshReduction-error", ex));
                    }

                }

            }

            // Anatomic labels are exported for merged teeth, merged bridges or waxups, and
            // monoblock or base-with-teeth parts. The listed waxup types and abutments are
            // excluded by the outer condition.
            if (Config.ApplicationSettings.SaveToFileForProductionExportAnatomicFeatureLabelsToSTL &&
                this.PartType != ToothPartType.MergedWaxup &&
                this.PartType != ToothPartType.MergedWaxupSLM &&
                this.PartType != ToothPartType.Abutment)
            {
                if (this.PartType == ToothPartType.MergedTooth ||
                    ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(this.PartType) ||
                    this.PartType == ToothPartType.ProstheticMonoblock ||
                    this.PartType == ToothPartType.ProstheticBaseWithTeeth

                    )
                {
                    // A copy is made only when none exists yet. A copy already reduced above is
                    // reused, so the export flags land on the reduced mesh and never on the
                    // displayed part.
                    if (savePart == null || savePart == (ToothPart)this)
                    {
                        savePart = new ToothPart(this.PartType, Scene);
                        savePart.IsAddedToViewer = false;
                        savePart.CopyMeshFrom(this);
                        savePart.SetMeshData_FromMesh(this, true);   //merging of meshdata into tooth
                    }
                    // The telescope flags are added only when a tooth is a primary telescope, the
                    // telescope export setting is on and the merged sources include at least one
                    // PrimaryTelescope part. Otherwise NONE is passed.
                    FeatureLabel addTelescopeFlagIfNecessary = FeatureLabel.NONE;
                    if (isPrimaryTelescope && Config.ApplicationSettings.SaveToFileForProductionExportTelescopeGeometryFeatureLabelsToSTL && this.MergedPartSourceToothPartsGetByType(ToothPartType.PrimaryTelescope, true).Count > 0)
                    {
                        addTelescopeFlagIfNecessary = FeatureLabel.TELESCOPE | FeatureLabel.TELESCOPE_GEOMETRY;
                    }

                    // Two calls turn vertex labels into triangle flags, first for the
                    // tooth-to-preparation border against restorative geometry, then for
                    // restorative against implant geometry.
                    savePart.SetTriangleFeaturesByVertexFeatureLabels(GreenBody.FL_GEOMETRY_TOOTH_TO_PREPARATION_BORDER, GreenBody.FL_GEOMETRY_ANY_RESTORATIVE, FeatureLabel.IMPLANT_GEOMETRY_ANY | FeatureLabel.ATTACHMENT_GEOMETRY_ANY, 2, addTelescopeFlagIfNecessary, 1);
                    savePart.SetTriangleFeaturesByVertexFeatureLabels(GreenBody.FL_GEOMETRY_ANY_RESTORATIVE, GreenBody.FL_GEOMETRY_ANY_IMPLANT, FeatureLabel.ATTACHMENT_GEOMETRY_ANY, 1, addTelescopeFlagIfNecessary, 1);

                    if (cancelationToken?.CancellationPending == true)
                    {
                        return RetVal.ABORTED_REQUEST;
                    }
                }
            }

            // Implant and emergence-profile flags are written whenever this setting is on, for any
            // part type, using the same lazy copy rule as above.
            if (Config.ApplicationSettings.SaveToFileForProductionExportImplantGeometryFeatureLabelsToSTL)
            {
                if (savePart == null || savePart == (ToothPart)this)
                {
                    savePart = new ToothPart(this.PartType, Scene);
                    savePart.IsAddedToViewer = false;
                    savePart.CopyMeshFrom(this);
                    savePart.SetMeshData_FromMesh(this, true);   //merging of meshdata into scene
                }
                GreenBody.WriteSTLTriangleOutputFlagsForImplantGeometryAndEmergenceProfile(savePart);
                if (cancelationToken?.CancellationPending == true)
                {
                    return RetVal.ABORTED_REQUEST;
                }
            }
            // Attachment flags follow the same pattern. After these steps savePart is a copy
            // whenever any reduction or flag export ran.
            if (Config.ApplicationSettings.SaveToFileForProductionExportAttachmentGeometryFeatureLabelsToSTL)
            {
                if (savePart == null || savePart == (ToothPart)this)
                {
                    savePart = new ToothPart(this.PartType, Scene);
                    savePart.IsAddedToViewer = false;
                    savePart.CopyMeshFrom(this);
                    savePart.SetMeshData_FromMesh(this, true);   //merging of meshdata into scene
                }
                GreenBody.WriteSTLTriangleOutputFlagsForAttachments(savePart);
                if (cancelationToken?.CancellationPending == true)
                {
                    return RetVal.ABORTED_REQUEST;
                }
            }


            // Stays COMMAND_FAILED only if an exception prevents the write. The finally block
            // below disposes a copy on every exit from here, including the aborted returns.
            RetVal rv = RetVal.COMMAND_FAILED;
            try
            {
                // Phase 0 is raised before writing. Both hashes are cleared first, so a failed or
                // cancelled save never leaves the hash of an older file in place.
                RaiseOnSaveToFileForProductionEvent(this, savePart, saveFileName, 0);
                this.LastSaveFileForProductionHash = null;
                LastSaveFileForProductionHashSHA256 = null;

                if (cancelationToken?.CancellationPending == true)
                {
                    return RetVal.ABORTED_REQUEST;
                }

                // The copy or live part is written in EOFF format with
                // MatrixToProductionCoordinateSystem. Only this result decides the method's return
                // value, and the extra files below do not change it.
                rv = savePart.SaveToFile(MeshFileFormat.EOFF, saveFileName, this.MatrixToProductionCoordinateSystem);

                // Success bookkeeping records the export message, the time, the session flag, a
                // snapshot of the relevant settings and the matrix used.
                if (rv == RetVal.OK)
                {
                    ErrorReporting.AddSessionEvent("SaveToFileForProduction(" + Path.GetFileNameWithoutExtension(saveFileName) + ")");
                    LastSaveFileForProductionExportInfo = exportMessage;
                    LastSaveFileForProductionTime = DateTime.Now;
                    _SaveToFileForProductionWasCalledAtLeastOnceInThisSession = true;
                    LastSaveToFileForProductionOptions = ApplicationSettingsRelevantForSaveToFileForProduction.Current;
                    LastSaveFileForProductionMatrix = MatrixToProductionCoordinateSystem;

                    // The pending-output flag is cleared on both the copy and this part. The copy
                    // received this part's mesh data when it was made, so it could carry the flag
                    // too.
                    int? pendingOutputPart = savePart.GetMeshData_Int(@"SaveModifiedPartsToOutputFilePending");
                    if (pendingOutputPart != null)
                    {
                        savePart.SetMeshData_Int(@"SaveModifiedPartsToOutputFilePending", null);
                    }
                    pendingOutputPart = GetMeshData_Int(@"SaveModifiedPartsToOutputFilePending");
                    if (pendingOutputPart != null)
                    {
                        SetMeshData_Int(@"SaveModifiedPartsToOutputFilePending", null);
                    }

                    // On the write path FileName changes only after a successful write. On failure
                    // it keeps its old value.
                    this.FileName = saveFileName;

                    try
                    {
                        // A hash failure does not fail the save. The field is set to the "<ERROR>"
                        // marker, and the SHA-256 failure is reported while the SHA-1 failure
                        // below is silent.
                        LastSaveFileForProductionHashSHA256 = DentalConfig.Utils.FileUtil.GetSHA256Hash(saveFileName);
                    }
                    catch (Exception ex)
                    {
                        ErrorReporting.AddSessionEvent("ErrorGeneratingLastSaveFileForProductionHashSHA256(" + saveFileName + ")");
                        DentalConfig.ErrorReporting.HandleException(new Exception("ErrorGeneratingLastSaveFileForProductionHashSHA256", ex));
                        LastSaveFileForProductionHashSHA256 = "<ERROR>";
                    }

                    try
                    {
                        LastSaveFileForProductionHash = PritaTrajectFileWriter.GetSHA1Hash(saveFileName);
                    }
                    catch (Exception)
                    {
                        LastSaveFileForProductionHash = "<ERROR>";
                    }
                    // Removes files left by the SLM or non-SLM counterpart of the saved type. For
                    // example, suppose the saved type's "Filename" translation is "x" and its
                    // counterpart's is "y". Saving "dir/case_x.eoff" then deletes "dir/case_y.*",
                    // except the file just written.
                    if (Config.ApplicationSettings.SaveToFileForProductionAutoDeleteSLMvsNonSLMPendant && File.Exists(saveFileName))
                    {
                        // Returns the counterpart type, or null when there is none. A type that
                        // maps to itself is also skipped.
                        ToothPartType? otherType = ToothPartTypeCollection.MergedPartsSLMOptimizedConvertBackAndForth(savePart.PartType);
                        if (otherType != null && otherType.Value != savePart.PartType)
                        {
                            // Both strings are lowercased so that the suffix match ignores case.
                            // The counterpart ending from the translation is not lowercased when
                            // the pattern is built.
                            string fn = Path.GetFileNameWithoutExtension(saveFileName).ToLowerInvariant();
                            string otherEndFilename = ConfigBase.Translation[savePart.PartType.ToString() + "Filename"].ToLowerInvariant();
                            if (fn.EndsWith(otherEndFilename))
                            {
                                // common is the lowercased base name with the saved type's ending
                                // cut off, for example "case_x" minus "x" gives "case_".
                                string common = fn.Substring(0, fn.Length - otherEndFilename.Length);
                                string otherFilenameSpec = common + ConfigBase.Translation[otherType.ToString() + "Filename"] + ".*";
                                try
                                {
                                    string[] matches = Directory.GetFiles(Path.GetDirectoryName(saveFileName), otherFilenameSpec);
                                    foreach (var fn2 in matches)
                                    {
                                        try
                                        {
                                            // Compared case-insensitively, so a pattern that also
                                            // matches the saved file leaves it in place.
                                            if (fn2.ToLowerInvariant() != saveFileName.ToLowerInvariant())
                                            {
                                                Trace.WriteLine("SaveToFileForProductionAutoDeleteSLMvsNonSLMPendant after successfully writing saveFileName = " + saveFileName + " deleting old file " + fn2);
                                                File.Delete(fn2);
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            // A file that cannot be deleted is only traced, and
                                            // the loop goes on with the other matches.
                                            Trace.WriteLine("SaveToFileForProductionAutoDeleteSLMvsNonSLMPendant FAILED after successfully writing  saveFileName = " + saveFileName + " with filespec =" + otherFilenameSpec + " CouldNotDelete:" + fn2 + ". ErrorExceptionMessage=" + DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
                                        }
                                    }

                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine("SaveToFileForProductionAutoDeleteSLMvsNonSLMPendant FAILED after successfully writing  saveFileName = " + saveFileName + " with filespec =" + otherFilenameSpec + ". ErrorExceptionMessage=" + DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
                                }
                            }
                        }
                    }
                    // Phase 1 follows the main write and the counterpart cleanup. The extra files
                    // below raise their own events.
                    RaiseOnSaveToFileForProductionEvent(this, savePart, saveFileName, 1);
                    // Collects teeth that need abutment outputs. An abutment part takes all its
                    // teeth and always sets saveFirstAbutment. Other non-overpressed parts take
                    // teeth with an AbutmentSupport, no CrownBottom and no implant-type abutment.
                    // They set saveFirstAbutment only when the part has exactly one tooth.
                    // Overpressed parts collect none.
                    List<Tooth> teeth = new List<Tooth>();
                    Tooth t = this.Tooth;
                    bool saveFirstAbutment = false;
                    if (savePart.PartType == ToothPartType.Abutment)
                    {
                        saveFirstAbutment = true;
                        teeth = this.Teeth;
                    }
                    else if (!ToothPartTypeCollection.OverPressed.Contains(savePart.PartType))
                    {
                        teeth = this.Teeth.Where(t2 => t2[ToothPartType.AbutmentSupport] != null && t2[ToothPartType.CrownBottom] == null && t2.ImplantTypeHasAbutment == false).ToList();
                        if (teeth.Count > 0 && this.Teeth.Count == 1)
                        {
                            saveFirstAbutment = true;
                        }
                    }
                    // The screw-channel file depends only on whether any tooth was collected. The
                    // loop below scans all of the part's teeth again, not just the collected ones.
                    if (teeth.Count > 0)
                    {
                        List<Tooth> teeth2 = new List<Tooth>();

                        // A tooth contributes only when its screw channel part exists, has
                        // triangles and the tooth asks for the extra screw channel file.
                        foreach (var tooth2 in this.Teeth)
                        {
                            ToothPart screwChannelTP = tooth2[ToothPartType.AbutmentScrewChannel];
                            if (screwChannelTP != null && screwChannelTP.TriangleCount > 0 && tooth2.ImplantSaveAdditionalScrewChannelPart)
                            {
                                teeth2.Add(tooth2);
                            }
                        }
                        if (teeth2.Count > 0)
                        {

                            using (ToothPart joinedABscrewchannel = new ToothPart(savePart.PartType, savePart.Scene))
                            {
                                joinedABscrewchannel.IsAddedToViewer = false;

                                foreach (var tooth2 in teeth2)
                                {
                                    ToothPart screwChannelTP = tooth2[ToothPartType.AbutmentScrewChannel];
                                    if (screwChannelTP != null && screwChannelTP.TriangleCount > 0)
                                    {
                                        // The first channel copied in sets the joined mesh's world
                                        // matrix. Every later channel is copied into that frame.
                                        if (joinedABscrewchannel.TriangleCount == 0)
                                        {
                                            joinedABscrewchannel.MatrixToWorld = screwChannelTP.MatrixToWorld;
                                        }
                                        joinedABscrewchannel.CopyIntoMesh(screwChannelTP);
                                    }
                                }
                                if (joinedABscrewchannel.TriangleCount > 0)
                                {
                                    // Names the file after the main one: "case_cad.eoff" becomes
                                    // "case_screwchannel_cad.eoff", while "case.eoff" becomes
                                    // "casescrewchannel_cad.eoff". The directory is joined with a
                                    // backslash.
                                    string postfix = "screwchannel_cad";
                                    string scFile = Path.GetFileNameWithoutExtension(saveFileName);
                                    if (scFile.EndsWith("_cad"))
                                    {
                                        scFile = scFile.Substring(0, scFile.Length - 4) + "_" + postfix;
                                    }
                                    else
                                    {
                                        scFile += postfix;
                                    }
                                    postfix = Path.GetDirectoryName(saveFileName) + "\\" + scFile + Path.GetExtension(saveFileName);
                                    joinedABscrewchannel.SaveToFile(MeshFileFormat.EOFF, postfix, this.MatrixToProductionCoordinateSystem);
                                }
                            }
                        }
                    }
                    // Checked after the screw-channel write. Returning here still disposes the
                    // copy in the finally block.
                    if (cancelationToken?.CancellationPending == true)
                    {
                        return RetVal.ABORTED_REQUEST;
                    }

                    if (saveFirstAbutment)
                    {
                        // Runs when a closed abutment file with a non-empty name is configured, or
                        // when outer shells on implants are requested. The second setting decides
                        // which of the two files is written.
                        if ((Config.ApplicationSettings.SaveAbutmentClosedSTLFile && Config.ApplicationSettings.SaveAbutmentClosedSTLFileName != null && Config.ApplicationSettings.SaveAbutmentClosedSTLFileName != "") ||
                            Config.ApplicationSettings.SaveToFileForProductionAlsoOuterShellsOnImplants
                            )
                        {
                            // Starts from savePart, which may already be reduced and flagged, and
                            // takes mesh data from this part.
                            using (ToothPart saveSecondPart = new ToothPart(savePart.PartType, savePart.Scene))
                            {
                                string resulfile = null;

                                saveSecondPart.IsAddedToViewer = false;
                                saveSecondPart.CopyMeshFrom(savePart);
                                saveSecondPart.SetMeshData_FromMesh(this, true);   //merging of meshdata into scene

                                // Clears AUTO_GENERATED and POST_GENERATION, then marks the
                                // abutment-implant and first-abutment surfaces as AUTO_GENERATED
                                // so the next RemoveTriangles acts on them.
                                saveSecondPart.SetFeatureLabels(FeatureLabel.NONE, FeatureLabel.AUTO_GENERATED | FeatureLabel.POST_GENERATION);
                                saveSecondPart.SetFeatureLabels(FeatureLabel.AUTO_GENERATED, FeatureLabel.NONE, SurfaceType.DEFAULT, SurfaceType.ABUTMENT_IMPLANT);
                                saveSecondPart.SetFeatureLabels(FeatureLabel.AUTO_GENERATED, FeatureLabel.NONE, SurfaceType.DEFAULT, SurfaceType.ABUTMENT_FIRST);

                                saveSecondPart.__SaveToDebugFile("a.eoff");

                                bool isTelescope = false;

                                // In outer-shell mode the marked region grows, first by one ring
                                // with no distance limit and then by three rings limited to 0.1.
                                // isTelescope only chooses the hole-closing mode below.
                                if (Config.ApplicationSettings.SaveToFileForProductionAlsoOuterShellsOnImplants)
                                {
                                    isTelescope = true;
                                    saveSecondPart.RegionGrowingOfFeatureLabels(FeatureLabel.AUTO_GENERATED, 1, FeatureLabel.NONE, FeatureLabel.NONE, double.MaxValue);
                                    saveSecondPart.RegionGrowingOfFeatureLabels(FeatureLabel.AUTO_GENERATED, 3, FeatureLabel.NONE, FeatureLabel.NONE, .1);
                                }

                                saveSecondPart.RemoveTriangles(FeatureLabel.AUTO_GENERATED, FeatureLabel.NONE, true, 2, FeatureLabel.POST_GENERATION);
                                saveSecondPart.__SaveToDebugFile("b.eoff");

                                // A second round marks only the first-abutment surface and removes
                                // it with the argument 1 instead of 2.
                                saveSecondPart.SetFeatureLabels(FeatureLabel.NONE, FeatureLabel.AUTO_GENERATED);
                                saveSecondPart.SetFeatureLabels(FeatureLabel.AUTO_GENERATED, FeatureLabel.NONE, SurfaceType.DEFAULT, SurfaceType.ABUTMENT_FIRST);
                                saveSecondPart.RemoveTriangles(FeatureLabel.AUTO_GENERATED, FeatureLabel.NONE, true, 1, FeatureLabel.POST_GENERATION);
                                saveSecondPart.__SaveToDebugFile("c.eoff");
                                if (cancelationToken?.CancellationPending == true)
                                {
                                    return RetVal.ABORTED_REQUEST;
                                }
                                // Outer-shell mode closes all holes. The closed-file mode uses
                                // DO_NOT_CLOSE_OPEN_HOLES.
                                saveSecondPart.CloseHoles(FeatureLabel.POST_GENERATION, FeatureLabel.NONE, isTelescope ? CloseHoleType.ALL : CloseHoleType.DO_NOT_CLOSE_OPEN_HOLES , FeatureLabel.POST_GENERATION);
                                saveSecondPart.__SaveToDebugFile("d.eoff");

                                // In closed-file mode the configured name is appended straight to
                                // the base name and no extension is added here. For example,
                                // "case.eoff" with "_closed.stl" gives "case_closed.stl".
                                string fn = null;
                                if (!Config.ApplicationSettings.SaveToFileForProductionAlsoOuterShellsOnImplants)
                                {
                                    fn = System.IO.Path.GetDirectoryName(saveFileName) + "\\" + System.IO.Path.GetFileNameWithoutExtension(saveFileName) + Config.ApplicationSettings.SaveAbutmentClosedSTLFileName;
                                }
                                else
                                {
                                    // The outer shell is named like the screw channel:
                                    // "case_cad.eoff" becomes "case_outershell_cad.eoff", with the
                                    // main file's extension kept.
                                    string onlyFileName = System.IO.Path.GetFileNameWithoutExtension(saveFileName);
                                    if (onlyFileName.EndsWith("_cad"))
                                    {
                                        onlyFileName = onlyFileName.Substring(0, onlyFileName.Length - 4) + "_outershell_cad";
                                    }
                                    else
                                    {
                                        onlyFileName += "_outershell_cad";
                                    }
                                    fn = System.IO.Path.GetDirectoryName(saveFileName) + "\\" + onlyFileName + Path.GetExtension(saveFileName);
                                    // Before saving, the outer shell is relabelled. Model-tint and
                                    // first-abutment surfaces are marked again and removed using
                                    // the count from
                                    // SaveToFileForProductionAlsoOuterShellsOnRemoveParam.
                                    saveSecondPart.SetFeatureLabels(FeatureLabel.NONE, FeatureLabel.AUTO_GENERATED | FeatureLabel.POST_GENERATION);
                                    saveSecondPart.SetFeatureLabels(FeatureLabel.AUTO_GENERATED, FeatureLabel.NONE, SurfaceType.DEFAULT, SurfaceType.MODEL_TINT);
                                    saveSecondPart.SetFeatureLabels(FeatureLabel.AUTO_GENERATED, FeatureLabel.NONE, SurfaceType.DEFAULT, SurfaceType.ABUTMENT_FIRST);
                                    int numTrisBack = Config.ApplicationSettings.SaveToFileForProductionAlsoOuterShellsOnRemoveParam;
                                    saveSecondPart.RemoveTriangles(FeatureLabel.AUTO_GENERATED, FeatureLabel.NONE, true, numTrisBack, FeatureLabel.POST_GENERATION);
                                }

                                // The same phase 0 and 1 events as for the main file are raised
                                // around this write, with the outer-shell or closed file name.
                                RaiseOnSaveToFileForProductionEvent(this, saveSecondPart, fn, 0);                                
                                saveSecondPart.SaveToFile(MeshFileFormat.EOFF, fn, this.MatrixToProductionCoordinateSystem);
                                RaiseOnSaveToFileForProductionEvent(this, saveSecondPart, fn, 1);

                            }
                        }
                        // Needs the setting and a non-empty file name. The support part is taken
                        // from this.Tooth, so a part without a tooth or without an AbutmentSupport
                        // writes nothing.
                        if (Config.ApplicationSettings.SaveAbutmentScrewHolePlaneCutSTL && Config.ApplicationSettings.SaveAbutmentScrewHolePlaneCutSTLFileName != null && Config.ApplicationSettings.SaveAbutmentScrewHolePlaneCutSTLFileName != "")
                        {
                            if (cancelationToken?.CancellationPending == true)
                            {
                                return RetVal.ABORTED_REQUEST;
                            }
                            if (this.Tooth != null && this.Tooth[ToothPartType.AbutmentSupport] != null)
                            {
                                using (ToothPart saveSecondPart = new ToothPart(savePart.PartType, savePart.Scene))
                                {

                                    saveSecondPart.IsAddedToViewer = false;
                                    saveSecondPart.CopyMeshFrom(savePart);
                                    saveSecondPart.SetMeshData_FromMesh(this, true);   //merging of meshdata into scene
                                    saveSecondPart.__SaveToDebugFile("saveabutmentcutplanea.eoff");
                                    ToothPart supPart = this.Tooth[ToothPartType.AbutmentSupport];
                                    // Works on a copy of the support part with its axis holes
                                    // closed, so the support part itself is never cut.
                                    using (ToothPart supPartForCut = new ToothPart(supPart.Scene))
                                    {
                                        supPartForCut.CopyMeshFrom(supPart);
                                        supPartForCut.CloseHoles(FeatureLabel.AXIS, FeatureLabel.COLOR_SCREW, CloseHoleType.ALL, FeatureLabel.POST_GENERATION);
                                        supPartForCut.__SaveToDebugFile("saveabutmentcutplanea_sup.eoff");
                                        double dist = Config.ApplicationSettings.SaveAbutmentScrewHolePlaneCutDistance;
                                        // Only a finite positive distance cuts the support. Zero,
                                        // NaN or an infinite value keeps the closed copy uncut.
                                        if (!double.IsNaN(dist) && !double.IsInfinity(dist) && dist > 0)
                                        {
                                            Vec3 axisOcclusal = supPart.AxisOcclusal;
                                            OBox3 bb = supPart.GetBoundingBoxO_XY(axisOcclusal);
                                            // The plane comes from the support's oriented box
                                            // along the occlusal axis and is moved by dist against
                                            // that axis. The negated plane is passed to the cut.
                                            CPlane plane = bb.GetPlane(axisOcclusal).GetTransformed(Matrix4.Translation(axisOcclusal * -dist));
                                            supPartForCut.SetFeatureLabels(FeatureLabel.NONE, FeatureLabel.COLOR_SCREW);
                                            ViewerObject mcutted = supPartForCut.CutMeshByPlane(-plane, 0, FeatureLabel.COLOR_SCREW);
                                            // The cut result replaces the working copy only when
                                            // it has triangles and at least one hole was closed on
                                            // it. It is disposed in every case.
                                            if (mcutted != null)
                                            {
                                                if (mcutted.TriangleCount > 0)
                                                {
                                                    mcutted.__SaveToDebugFile("saveabutmentcutplanea_sup_b_cut.eoff");
                                                    if (mcutted.CloseHoles(FeatureLabel.COLOR_SCREW, FeatureLabel.AXIS | FeatureLabel.COLOR_SCREW, CloseHoleType.ALL, FeatureLabel.NONE) > 0)
                                                    {
                                                        mcutted.SetFeatureLabels(FeatureLabel.NONE, FeatureLabel.COLOR_SCREW);
                                                        mcutted.CopyFeatureLabels(FeatureLabel.AXIS, FeatureLabel.COLOR_SCREW);
                                                        supPartForCut.CopyMeshFrom(mcutted);
                                                    }
                                                }
                                                mcutted.Dispose();
                                            }
                                        }
                                        supPartForCut.__SaveToDebugFile("saveabutmentcutplanea_sup_b.eoff");
                                        // Marks the axis and screw regions TEMP, closes holes
                                        // between them, then folds the result back into AXIS and
                                        // COLOR_SCREW.
                                        supPartForCut.SetFeatureLabels(FeatureLabel.TEMP, FeatureLabel.AXIS | FeatureLabel.COLOR_SCREW);
                                        supPartForCut.CloseHoles(FeatureLabel.COLOR_SCREW, FeatureLabel.AXIS | FeatureLabel.TEMP, CloseHoleType.ALL, FeatureLabel.AXIS | FeatureLabel.COLOR_SCREW);
                                        supPartForCut.SetFeatureLabels(FeatureLabel.COLOR_SCREW, FeatureLabel.NONE, FeatureLabel.NONE, FeatureLabel.AXIS | FeatureLabel.COLOR_SCREW);
                                        supPartForCut.__SaveToDebugFile("saveabutmentcutplanea_sup_c.eoff");
                                        // Marks every triangle, unmarks those labelled COLOR_SCREW
                                        // and removes the marked ones. Only the screw-labelled
                                        // region of the support is then merged into the abutment
                                        // copy.
                                        supPartForCut.SetFeatureLabels(FeatureLabel.PRESERVE_FOR_MODEL_BUILDER, FeatureLabel.NONE);
                                        supPartForCut.SetFeatureLabels(FeatureLabel.NONE, FeatureLabel.PRESERVE_FOR_MODEL_BUILDER, FeatureLabel.NONE, FeatureLabel.COLOR_SCREW);
                                        supPartForCut.RemoveTriangles(FeatureLabel.PRESERVE_FOR_MODEL_BUILDER, FeatureLabel.NONE, true, 1, FeatureLabel.NONE);
                                        supPartForCut.__SaveToDebugFile("saveabutmentcutplanea_sup_d.eoff");
                                        saveSecondPart.CopyIntoMesh(supPartForCut, false);
                                        saveSecondPart.__SaveToDebugFile("saveabutmentcutplanea_res.eoff");

                                    }

                                    // The configured suffix is appended to the main file's base
                                    // name, as with the closed abutment file.
                                    string fn = System.IO.Path.GetDirectoryName(saveFileName) + "\\" + System.IO.Path.GetFileNameWithoutExtension(saveFileName) + Config.ApplicationSettings.SaveAbutmentScrewHolePlaneCutSTLFileName;
                                    RaiseOnSaveToFileForProductionEvent(this, saveSecondPart, fn, 0);
                                    saveSecondPart.SaveToFile(MeshFileFormat.EOFF, fn, this.MatrixToProductionCoordinateSystem);
                                    RaiseOnSaveToFileForProductionEvent(this, saveSecondPart, fn, 1);
                                }
                            }
                        }
                    }
                    //file modelscale
                    if (Config.ApplicationSettings.SaveAdditionalEnlargedPartScaleFactorAllowed && !string.IsNullOrWhiteSpace(Config.ApplicationSettings.SaveAdditionalEnlargedPartScaleFactorFileName))
                    {
                        if (cancelationToken?.CancellationPending == true)
                        {
                            return RetVal.ABORTED_REQUEST;
                        }

                        // fn is the base name plus the configured suffix, and fn2 is a ".txt" file
                        // with fn's name. For example, "case.eoff" with "_big.eoff" gives
                        // "case_big.eoff" and "case_big.txt".
                        string fn = Path.GetDirectoryName(saveFileName) + "\\" + Path.GetFileNameWithoutExtension(saveFileName) + Config.ApplicationSettings.SaveAdditionalEnlargedPartScaleFactorFileName;
                        string fn2 = Path.GetDirectoryName(saveFileName) + "\\" + Path.GetFileNameWithoutExtension(fn) + ".txt";

                        // Old output is deleted before anything new is created. A failure to
                        // delete fn is rethrown with its type kept (IOException,
                        // UnauthorizedAccessException or Exception) and leaves the method. A
                        // failure on the text file is ignored.
                        try
                        {
                            if (File.Exists(fn))
                            {
                                File.Delete(fn);
                            }
                            try
                            {
                                if (File.Exists(fn2))
                                {
                                    File.Delete(fn2);
                                }
                            }
                            catch
                            {
                                ;//ignore and overwrite
                            }
                        }
                        catch (IOException ioEx)
                        {
                            throw new IOException("SaveAdditionalEnlargedModelScaleFactorFileName error: " + fn, ioEx);
                        }
                        catch (UnauthorizedAccessException unAccEx)
                        {
                            throw new UnauthorizedAccessException("SaveAdditionalEnlargedModelScaleFactorFileName error: " + fn, unAccEx);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("SaveAdditionalEnlargedModelScaleFactorFileName error: " + fn, ex);
                        }

                        // The name of an earlier enlarged file is read and cleared. If one
                        // existed, every tooth drops its SavedAdditionalEnlargedPart, so a stale
                        // viewer part does not outlive the new save.
                        String alreadyPossiblyCreatedFile = GetMeshData_String("SavedAdditionalEnlargedModelFileName");
                        this.SetMeshData_String("SavedAdditionalEnlargedModelFileName", null);

                        List<Tooth> ts = this.Teeth;
                        if (!string.IsNullOrWhiteSpace(alreadyPossiblyCreatedFile))
                        {
                            foreach (var t2 in ts)
                            {
                                t2.RemovePartByType(ToothPartType.SavedAdditionalEnlargedPart);
                            }
                        }
                        try
                        {
                            // Only MergedWaxupSLM, MergedBridgeSLM and MergedTooth produce an
                            // enlarged mesh. Other types end with the old files deleted and
                            // nothing new written.
                            switch (this.PartType)
                            {
                                case ToothPartType.MergedWaxupSLM:
                                case ToothPartType.MergedBridgeSLM:
                                case ToothPartType.MergedTooth:
                                    {
                                        // Averages over teeth with a positive, non-NaN percentage
                                        // only. For example, 2%, 4% and 0% give factors 1.02 and
                                        // 1.04, so the mean is 1.03. Boundary lengths 0.1 and NaN,
                                        // the NaN read as 0, average to 0.05.
                                        double ensmallen = 0;
                                        double addBoundaryLength = 0;
                                        int countConstructMerge = 0;
                                        foreach (var t2 in ts)
                                        {
                                            double ensmallenAdd = t2.GetConstructionParam(ConstructionParam.SaveAdditionalEnlargedPartUpscalePrecentage, false);
                                            if (ensmallenAdd > 0 && !double.IsNaN(ensmallenAdd))
                                            {
                                                ensmallenAdd = ensmallenAdd / 100 + 1;

                                                double addBoundaryLengthAdd = t2.GetConstructionParam(ConstructionParam.SaveAdditionalEnlargedPartAdditionalBoundaryLength, false);
                                                if (double.IsNaN(addBoundaryLengthAdd))
                                                {
                                                    addBoundaryLengthAdd = 0;
                                                }
                                                addBoundaryLength += addBoundaryLengthAdd;

                                                ensmallen += ensmallenAdd;
                                                countConstructMerge++;
                                            }
                                        }
                                        if (countConstructMerge > 0)
                                        {
                                            addBoundaryLength = addBoundaryLength / countConstructMerge;
                                            ensmallen = ensmallen / countConstructMerge;
                                            if (ensmallen > 0)
                                            {
                                                Matrix4 tr2p = MatrixToProductionCoordinateSystem;
                                                Vec3 axisBridge = Tooth.AxisInsertionForBridge(this);
                                                ViewerObject pscaled = null;
                                                try
                                                {
                                                    {
                                                        // The message records the settings used, with the
                                                        // axis expressed in production coordinates. It is
                                                        // logged now and written to fn2 after a successful
                                                        // save.
                                                        string debugMsg = "Experimental Prototype for CreateEnlargedMeshForShrinkageCompensation by software " + Config.ApplicationSettings.VendorProductNameAndEngineBuild + Environment.NewLine;
                                                        debugMsg += "SaveTime:" + DateTime.Now.ToString("yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture) + Environment.NewLine;
                                                        debugMsg += "Part:" + this.Name + Environment.NewLine;
                                                        debugMsg += "PartFile:" + saveFileName + Environment.NewLine;
                                                        debugMsg += "AxisBridgeInPartFile:" + tr2p.MultDirMatrix(axisBridge).ToString() + Environment.NewLine;
                                                        debugMsg += "EnlargedPartFile:" + fn + Environment.NewLine;
                                                        debugMsg += "ModelScaleFactor:" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.###}", ensmallen) + Environment.NewLine;
                                                        debugMsg += "AdditionalBoundaryLength:" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.###}", addBoundaryLength) + Environment.NewLine;
                                                        ErrorReporting.AddSessionEvent("CreateEnlargedMeshForShrinkageCompensation[" + this.Name + "]: " + debugMsg);

                                                        // A null, disposed or empty result throws. The throw
                                                        // is wrapped at the catch below and reported by the
                                                        // outer handler, so the main save still returns its
                                                        // own result.
                                                        pscaled = ToothObject.ExperimentalCreateEnlargedMeshForShrinkageCompensation(this, axisBridge, ensmallen, addBoundaryLength);

                                                        if (pscaled == null || pscaled.IsDisposedViewerObject || pscaled.TriangleCount == 0)
                                                        {
                                                            ErrorReporting.AddSessionEvent("CreateEnlargedMeshForShrinkageCompensation ERROR FAILED[" + this.Name + "]");
                                                            throw new Exception("Empty result");
                                                        }
                                                        // The enlarged mesh inherits confidential status
                                                        // before it is written.
                                                        if (this.IsConfidential)
                                                        {
                                                            pscaled.IsConfidentialActivateNow();
                                                        }

                                                        // Written with the same production matrix as the
                                                        // main file. A non-OK result is turned into an
                                                        // exception and reported the same way as an empty
                                                        // mesh.
                                                        RetVal r2 = pscaled.SaveToFile(MeshFileFormat.EOFF, fn, tr2p);
                                                        if (r2 != RetVal.OK)
                                                        {
                                                            throw new Exception("Save failed, rv=" + r2.ToString());
                                                        }

                                                        // The same new viewer part is added to every tooth
                                                        // of the part, after each tooth's old enlarged part
                                                        // is removed.
                                                        if (Config.ApplicationSettings.SaveAdditionalEnlargedPartScaleFactorAllowedKeepModelInViewer)
                                                        {
                                                            ToothPart pscaled2 = new ToothPart(this.Scene);
                                                            pscaled2.SetMeshFrom(pscaled, false);
                                                            string extraName = ConfigBase.Translation["SavedAdditionalEnlargedPart"] + "_s=" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.###}", ensmallen) + "_b=" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.###}", addBoundaryLength) + " of " + Name;
                                                            pscaled2.NameOverrideForDisplay = extraName;
                                                            pscaled2.PartType = ToothPartType.SavedAdditionalEnlargedPart;
                                                            foreach (var t2 in ts)
                                                            {
                                                                t2.RemovePartByType(ToothPartType.SavedAdditionalEnlargedPart);
                                                                t2.AddPart(pscaled2);

                                                            }
                                                            pscaled2.IsAddedToViewer = true;
                                                            pscaled2.Visible = true;

                                                        }
                                                        // Only the file name without its directory is
                                                        // stored. It is what the next save reads to know an
                                                        // enlarged part may exist.
                                                        this.SetMeshData_String("SavedAdditionalEnlargedModelFileName", Path.GetFileName(fn));
                                                        try
                                                        {
                                                            // A failure to write the text file is ignored. The
                                                            // enlarged mesh file remains.
                                                            File.WriteAllText(fn2, debugMsg);
                                                        }
                                                        catch { }
                                                    }
                                                    ErrorReporting.AddSessionEvent("Experimental CreateEnlargedMeshForShrinkageCompensation SAVED[" + this.Name + "] to " + fn);
                                                }
                                                catch (Exception ex)
                                                {
                                                    throw new Exception("CreateEnlargedMeshForShrinkageCompensation crash", ex);
                                                }
                                                finally
                                                {
                                                    // The generated mesh is disposed on success and on
                                                    // failure. When it was kept in the viewer, pscaled2
                                                    // was built from it with SetMeshFrom before this
                                                    // point.
                                                    if (pscaled != null)
                                                    {
                                                        pscaled.Dispose();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Reports the failure and ends here. The enlarged-part step never
                            // changes the main save result.
                            ErrorReporting.HandleException(new Exception("CreateEnlargedMeshForShrinkageCompensation error", ex), false, "CreateEnlargedMeshForShrinkageCompensation for Part=" + Name);
                        }
                    }
                    // For an adapted prosthetic base, the oversize generator runs after all other
                    // outputs, with the same file name, matrix and cancellation watchdog.
                    if (savePart.PartType == ToothPartType.AdaptedProstheticBase)
                    {
                        ProstheticToothOversizeGenerator.GenerateAndSaveOversizeSurfaceIfRequiredAndPossible(this, saveFileName, this.MatrixToProductionCoordinateSystem, cancelationToken);
                    }
                }
                else
                {
                    // On a failed write the matrix is set to Matrix4.Zero and the part is flagged
                    // as having output pending. Phase -1 is raised, and FileName keeps its
                    // previous value.
                    ErrorReporting.AddSessionEvent("SaveToFileForProduction(error for " + Path.GetFileNameWithoutExtension(saveFileName) + ")");
                    LastSaveFileForProductionMatrix = Matrix4.Zero;

                    this.SetMeshData_Int(@"SaveModifiedPartsToOutputFilePending", 1);

                    RaiseOnSaveToFileForProductionEvent(this, savePart, saveFileName, -1);
                }
                // Returns the main write result, unless the cancellation checks above returned
                // ABORTED_REQUEST earlier.
                return rv;
            }
            finally
            {
                // Disposes the copy only. The live part is never disposed here, even when savePart
                // fell back to it.
                if (savePart != null && savePart != (ToothPart)this)
                {
                    savePart.Dispose();
                }
            }

        }
    }
}
