/*
 * Writes one tooth part to its production mesh file, optionally reducing and relabelling a private
 * copy first, then writes side files next to it. SaveToFileForProduction first applies the
 * settings that disable output, then picks a reduction factor by part category. It runs either the
 * full-denture reduction paths or the generic three-pass reduction on a copy t1, and sets export
 * feature labels on that copy. t1 is written with MatrixToProductionCoordinateSystem. On success
 * the method updates the part's last-save state and hashes, and may delete an SLM counterpart file
 * and write screw-channel, closed or outer-shell abutment, plane-cut, enlarged prototype and
 * oversize files. A save event brackets each write, and the last finally disposes t1 whenever it
 * is a copy.
 */
using DentalBaseDotNet;
using DentalConfig;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using System.Xml.Serialization;
using welnodor.Maintenance;
using DentalConfig.Utils;

namespace EvreNor
{
    public partial class ToothPart : ViewerObject
    {
        /// <summary>
        /// Returns NO_ERROR on success and CANCELLED when the watchdog reports a pending cancel at
        /// one of its checkpoints. Returns INVALID_PARAMS for an empty name or a blocked part.
        /// Otherwise it returns the result of the primary SaveToFile. The watchdog may be null, and
        /// each check here tests it for null first. Apart from a late cancellation, only the
        /// primary write decides the result. Side-file failures are reported and swallowed, except
        /// a failed cleanup of the enlarged file, which is thrown out of the method.
        /// </summary>
        public RetVal SaveToFileForProduction(string saveFileName, AsyncOperationWatchDog cancelationToken)
        {
            // For an empty name nothing is touched, so FileName and the last-save state keep their
            // previous values.
            if (string.IsNullOrEmpty(saveFileName)) return RetVal.INVALID_PARAMS;
            // A cancel that is already pending stops the method before any state changes, so
            // FileName is not updated either.
            if (cancelationToken != null && cancelationToken.CancellationPending) return RetVal.CANCELLED;
            // When the viewer disables output writing, the part only remembers the target name and
            // reports success without writing any file, so callers carry on as if the save had
            // happened.
            if (Viewer.CustomerDisableOutputWriting)
            {
                this.FileName = saveFileName;
                return RetVal.NO_ERROR;
            }
            // A part blocked for production export also keeps the requested name. With the global
            // setting on, it adds a session event and shows a notification under one consolidation
            // key, so several blocked parts produce one merged warning instead of a dialog each.
            if (SaveFileForProductionDisabledForThisPart)
            {
                this.FileName = saveFileName;
                if (Config.ApplicationSettings.SaveFileToProductionDisabled)
                {
                    DentalConfig.ErrorReporting.AddSessionEvent($"SaveFileToProductionDisabled(PartName=\"${Name}\", FileName=\"{saveFileName}\")");
                    DentalGUIHelper.SolverenNotification.ShowOrConsolidate(DentalConfig.ConfigBase.Translation.StringFormat("SaveFileToProductionDisabled.Notification", new object[] { this.Name + "(" + saveFileName + ")" + Environment.NewLine}), DentalConfig.ConfigBase.Translation["SaveFileToProductionDisabled.Notification.Title"], System.Windows.MessageBoxImage.Warning, "SaveFileToProductionDisabledFileList", DentalGUIHelper.SolverenNotification.ConsolidationMode.AllFilesPerDayWithCollectionSorted);
                }
                // Either setting turns the block into a reported success. With neither set, the
                // blocked save returns INVALID_PARAMS so the caller can treat it as not done.
                if (Config.ApplicationSettings.SaveFileToProductionDisabled || Config.ApplicationSettings.SaveFileToProductionDisableReturnSuccessInsteadOfIgnored)
                {
                    return RetVal.NO_ERROR;
                }
                else
                {
                    return RetVal.INVALID_PARAMS;
                }
            }
            // meshReductionInfo stays empty unless a reduction path runs, and it is stored as
            // LastSaveFileForProductionExportInfo only after a successful write. t1 starts as this
            // and is replaced by a copy whenever the mesh or its labels must change, so reduction
            // and labelling work on the copy.
            string meshReductionInfo = "";
            ToothPart t1 = this;
            // These three categories choose the reduction factor below. A merged part counts as
            // provisional when any of its teeth is a provisional crown or pontic, not only by its
            // own part type.
            bool isMergedBarOrAbutment = PartType == ToothPartType.MergedBar || PartType == ToothPartType.MergedBarSLM || PartType == ToothPartType.Abutment;
            bool isProvisional = PartType == ToothPartType.ProvisionalCrownBottom || PartType == ToothPartType.ProvisionalCrownTop  || PartType == ToothPartType.ProvisionalPontic
                  || ((PartType == ToothPartType.MergedTooth || ToothPartTypeCollection.MergedParts.Contains(PartType)) && this.Teeth.Any((j => j.ReconstructionType == ReconstructionType.ProvisionalCrown || j.ReconstructionType == ReconstructionType.ProvisionalPontic )));
            bool isModelByBuilder = ToothPartTypeCollection.ModelBuilderResults.Contains(PartType);
            // The overrides are applied in the order base, bar or abutment, provisional, model
            // builder, so a later matching override wins. For example, a merged provisional part
            // with base 0.1 and provisional override 0.3 uses 0.3. A null result leaves the
            // generic reduction off.
            double? reductionFactor = Config.ApplicationSettings.SaveToFileForProductionMeshReduction;
            if (isMergedBarOrAbutment && Config.ApplicationSettings.SaveToFileForProductionMeshReductionBarOrAbutments.HasValue)
            {
                reductionFactor = Config.ApplicationSettings.SaveToFileForProductionMeshReductionBarOrAbutments.Value;
            }
            if (Config.ApplicationSettings.SaveToFileForProductionMeshReductionProvisionalCrown.HasValue )
            {
                if (isProvisional)
                {
                   reductionFactor = Config.ApplicationSettings.SaveToFileForProductionMeshReductionProvisionalCrown;                  
                }
            }
            if (isModelByBuilder && Config.ApplicationSettings.SaveToFileForProductionMeshReductionModel.HasValue)
            {
                reductionFactor = Config.ApplicationSettings.SaveToFileForProductionMeshReductionModel.Value;
            }
            // Worked out once from the teeth. Used both by the generic labelling and by the
            // telescope export labels further down.
            bool hasTelescopePrimaryTopPart = this.Teeth.Find(cb => cb.ReconstructionType == ReconstructionType.PrimaryTelescope) != null;
            // A null factor compares as false. Reduction therefore runs only for a positive factor
            // or when the full-denture mode is enabled for this part.
            if (reductionFactor > 0 || SaveToFileForProductionMeshReductionForFullDentureEnabled)
            {
                // Any exception in the reduction discards the copy, reports the error and falls
                // back to writing this part unreduced, so a failed reduction does not block the
                // save.
                try
                {
                    // The copy is kept out of the viewer and receives both the mesh and its mesh
                    // data from this. Its warning-surface label is then reset, so the steps below
                    // rebuild it from surface types.
                    t1 = new ToothPart(this.PartType, this.Scene);
                    t1.IsAddedToViewer = false;
                    t1.CopyMeshFrom(this);
                    t1.SetMeshData_FromMesh(this);
                    t1.SetFeatureLabels(FeatureLabel.NONE, FeatureLabel.ADJUSTED_WARNING_SURFACE);

                    // Original triangle count, used in the "orig->new" text stored as export info.
                    int origCnt = t1.TriangleCount;
                    // Any full-denture branch that does its own reduction sets handled. If no
                    // branch matches the part type, the generic labelling and reduction below
                    // still run, even in full-denture mode.
                    bool handled = false;
                    if (SaveToFileForProductionMeshReductionForFullDentureEnabled)
                    {
                        // Each full-denture tolerance, edge length and triangle cap is read
                        // through GetCommonParamFromTeeth, with the application setting of the
                        // same name as second argument. A tolerance of zero or less skips the pass
                        // that uses it.
                        double saveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnBaseBottom = GetCommonParamFromTeeth(ConstructionParam.SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnBaseBottom, Config.ApplicationSettings.SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnBaseBottom);
                        double saveToFileForProductionMeshReductionForFullDentureToleranceBaseBottom = GetCommonParamFromTeeth(ConstructionParam.SaveToFileForProductionMeshReductionForFullDentureToleranceBaseBottom, Config.ApplicationSettings.SaveToFileForProductionMeshReductionForFullDentureToleranceBaseBottom);
                        double saveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnBaseTop = GetCommonParamFromTeeth(ConstructionParam.SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnBaseTop, Config.ApplicationSettings.SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnBaseTop);
                        double saveToFileForProductionMeshReductionForFullDentureToleranceBaseTop = GetCommonParamFromTeeth(ConstructionParam.SaveToFileForProductionMeshReductionForFullDentureToleranceBaseTop, Config.ApplicationSettings.SaveToFileForProductionMeshReductionForFullDentureToleranceBaseTop);
                        double saveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnPockets = GetCommonParamFromTeeth(ConstructionParam.SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnPockets, Config.ApplicationSettings.SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnPockets);
                        double saveToFileForProductionMeshReductionForFullDentureTolerancePockets = GetCommonParamFromTeeth(ConstructionParam.SaveToFileForProductionMeshReductionForFullDentureTolerancePockets, Config.ApplicationSettings.SaveToFileForProductionMeshReductionForFullDentureTolerancePockets);
                        double saveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnTeethAndBridges = GetCommonParamFromTeeth(ConstructionParam.SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnTeethAndBridges, Config.ApplicationSettings.SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnTeethAndBridges);
                        double saveToFileForProductionMeshReductionForFullDentureToleranceTeethAndBridges = GetCommonParamFromTeeth(ConstructionParam.SaveToFileForProductionMeshReductionForFullDentureToleranceTeethAndBridges, Config.ApplicationSettings.SaveToFileForProductionMeshReductionForFullDentureToleranceTeethAndBridges);
                        int savePartTriangleReductionMaxTrianglesOnTeethAndBridges = (int)GetCommonParamFromTeeth(ConstructionParam.SavePartTriangleReductionMaxTrianglesOnTeethAndBridgesOfFullDenture, Config.ApplicationSettings.SavePartTriangleReductionMaxTrianglesOnTeethAndBridgesOfFullDenture);
                        // Merged bridges or waxups get the teeth-and-bridges reduction only when
                        // they contain a prosthetic tooth. The triangle cap is scaled by tooth
                        // count out of fourteen: a cap of 140000 with 4 teeth gives 140000 / (14 /
                        // 4) = 40000 triangles.
                        if (ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(PartType))
                        {
                            if (this.Teeth.Any(cs => cs.ReconstructionType == ReconstructionType.ProstheticTooth))
                            {
                                if (saveToFileForProductionMeshReductionForFullDentureToleranceTeethAndBridges > 0)
                                {
                                    var tl = this.Teeth;
                                    t1.MeshSimplificationQuadricEdgeCollapse(saveToFileForProductionMeshReductionForFullDentureToleranceTeethAndBridges, saveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnTeethAndBridges, (int)(savePartTriangleReductionMaxTrianglesOnTeethAndBridges / (14.0 / tl.Count )), true, FeatureLabel.NONE, FeatureLabel.NONE, FeatureLabel.NONE, int.MaxValue, cancelationToken);
                                    // Cancellation is checked right after the reduction, so a
                                    // cancelled run never reaches the write.
                                    if (cancelationToken != null && cancelationToken.CancellationPending)
                                    {
                                        return RetVal.CANCELLED;
                                    }
                                    Trace.WriteLine("SaveToFileForProductionMeshReductionForFullDenture_MergedBridge:" + t1.TriangleCount );
                                    meshReductionInfo = "MeshReductionOnFullDenture_MergedBridge " + t1.Name + ":" + origCnt + "->" + t1.TriangleCount + ")";
                                    handled = true;
                                }
                               
                            }
                        }
                        // A single prosthetic tooth gets one fourteenth of the teeth-and-bridges
                        // cap, for example 140000 / 14 = 10000 triangles. Both the tolerance and a
                        // prosthetic-tooth reconstruction are still required.
                        if (PartType == ToothPartType.ProstheticTooth)
                        {
                            if (this.Teeth.Any(cs => cs.ReconstructionType == ReconstructionType.ProstheticTooth))
                            {
                                if (saveToFileForProductionMeshReductionForFullDentureToleranceTeethAndBridges > 0)
                                {
                                    t1.MeshSimplificationQuadricEdgeCollapse(saveToFileForProductionMeshReductionForFullDentureToleranceTeethAndBridges, saveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnTeethAndBridges, (int)(savePartTriangleReductionMaxTrianglesOnTeethAndBridges / 14.0), true, FeatureLabel.NONE, FeatureLabel.NONE, FeatureLabel.NONE, int.MaxValue, cancelationToken);
                                    if (cancelationToken != null && cancelationToken.CancellationPending)
                                    {
                                        return RetVal.CANCELLED;
                                    }
                                    Trace.WriteLine("SaveToFileForProductionMeshReductionForFullDenture_ProstheticTooth:" + t1.TriangleCount);
                                    meshReductionInfo = "MeshReductionOnFullDenture_ProstheticTooth " + t1.Name + ":" + origCnt + "->" + t1.TriangleCount + ")";
                                    handled = true;
                                }
                            }
                        }
                        // GreenBody reduces the adapted base with separate tolerance and
                        // edge-length pairs for top, bottom and pockets, and one triangle cap for
                        // the whole base. Unlike the other branches, no tolerance check is made
                        // here before the call.
                        if (PartType == ToothPartType.AdaptedProstheticBase)
                        {
                            int savePartTriangleReductionMaxTrianglesOnBase = (int)GetCommonParamFromTeeth(ConstructionParam.SavePartTriangleReductionMaxTrianglesOnBaseOfFullDenture, Config.ApplicationSettings.SavePartTriangleReductionMaxTrianglesOnBaseOfFullDenture);

                            GreenBody.SimplifyAdaptedProstheticBase(t1, saveToFileForProductionMeshReductionForFullDentureToleranceBaseTop, saveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnBaseTop, saveToFileForProductionMeshReductionForFullDentureToleranceBaseBottom, saveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnBaseBottom, saveToFileForProductionMeshReductionForFullDentureTolerancePockets, saveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnPockets,
                                savePartTriangleReductionMaxTrianglesOnBase, cancelationToken);
                            if (cancelationToken != null && cancelationToken.CancellationPending)
                            {
                                return RetVal.CANCELLED;
                            }
                            Trace.WriteLine("SaveToFileForProductionMeshReductionForFullDenture_Base:" + t1.TriangleCount);
                            meshReductionInfo = "MeshReductionOnFullDenture_Base " + t1.Name + ":" + origCnt + "->" + t1.TriangleCount + ")";
                            handled = true;
                        }
                        // Monoblock and base-with-teeth parts first label base bottom, base top
                        // and pockets from their surface types. The first pass uses the
                        // teeth-and-bridges settings, with those three labels in the first label
                        // argument. Each later pass names one region in the second label argument
                        // with its own tolerance and edge length. All passes share the monoblock
                        // triangle cap.
                        if (PartType == ToothPartType.ProstheticMonoblock || PartType==ToothPartType.ProstheticBaseWithTeeth)
                        {
                            t1.SetFeatureLabels(FeatureLabel.ADJUSTED_BASE_BOTTOM, FeatureLabel.NONE, SurfaceType.NONE, SurfaceType.ADJUSTED_BASE_BOTTOM);
                            t1.SetFeatureLabels(FeatureLabel.ADJUSTED_BASE_TOP, FeatureLabel.NONE, SurfaceType.NONE, SurfaceType.ADJUSTED_BASE_TOP);
                            t1.SetFeatureLabels(FeatureLabel.DENTURE_BASE_POCKETS, FeatureLabel.NONE, SurfaceType.NONE, SurfaceType.DENTURE_BASE_POCKETS);
                            int savePartTriangleReductionMaxTrianglesOnMonoblock = (int)GetCommonParamFromTeeth(ConstructionParam.SavePartTriangleReductionMaxTrianglesOnMonoblock, Config.ApplicationSettings.SavePartTriangleReductionMaxTrianglesOnMonoblock);

                            if (saveToFileForProductionMeshReductionForFullDentureToleranceTeethAndBridges > 0)
                            {
                                t1.MeshSimplificationQuadricEdgeCollapse(saveToFileForProductionMeshReductionForFullDentureToleranceTeethAndBridges, saveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnTeethAndBridges, savePartTriangleReductionMaxTrianglesOnMonoblock, true, FeatureLabel.ADJUSTED_BASE_BOTTOM | FeatureLabel.ADJUSTED_BASE_TOP | FeatureLabel.DENTURE_BASE_POCKETS, FeatureLabel.NONE, FeatureLabel.NONE, int.MaxValue, cancelationToken);
                                if (cancelationToken != null && cancelationToken.CancellationPending)
                                {
                                    return RetVal.CANCELLED;
                                }
                            }

                            if (saveToFileForProductionMeshReductionForFullDentureToleranceBaseTop > 0)
                            {
                                t1.MeshSimplificationQuadricEdgeCollapse(saveToFileForProductionMeshReductionForFullDentureToleranceBaseTop, saveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnBaseTop, savePartTriangleReductionMaxTrianglesOnMonoblock, true, FeatureLabel.NONE, FeatureLabel.ADJUSTED_BASE_TOP, FeatureLabel.NONE, int.MaxValue, cancelationToken);
                                if (cancelationToken != null && cancelationToken.CancellationPending)
                                {
                                    return RetVal.CANCELLED;
                                }
                            }

                            if (saveToFileForProductionMeshReductionForFullDentureToleranceBaseBottom > 0)
                            {
                                t1.MeshSimplificationQuadricEdgeCollapse(saveToFileForProductionMeshReductionForFullDentureToleranceBaseBottom, saveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnBaseBottom, savePartTriangleReductionMaxTrianglesOnMonoblock, true, FeatureLabel.NONE, FeatureLabel.ADJUSTED_BASE_BOTTOM, FeatureLabel.NONE, int.MaxValue, cancelationToken);
                                if (cancelationToken != null && cancelationToken.CancellationPending)
                                {
                                    return RetVal.CANCELLED;
                                }
                            }

                            if (saveToFileForProductionMeshReductionForFullDentureTolerancePockets > 0)
                            {
                                t1.MeshSimplificationQuadricEdgeCollapse(saveToFileForProductionMeshReductionForFullDentureTolerancePockets, saveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnPockets, savePartTriangleReductionMaxTrianglesOnMonoblock, true, FeatureLabel.NONE, FeatureLabel.DENTURE_BASE_POCKETS, FeatureLabel.NONE, int.MaxValue, cancelationToken);
                                if (cancelationToken != null && cancelationToken.CancellationPending)
                                {
                                    return RetVal.CANCELLED;
                                }
                            }

                            // Reported once after all passes, whichever of them ran.
                            Trace.WriteLine("SaveToFileForProductionMeshReductionForFullDenture_Monoblock:" + t1.TriangleCount);
                            meshReductionInfo = "MeshReductionOnFullDenture_Monoblock " + t1.Name + ":" + origCnt + "->" + t1.TriangleCount + ")";
                            handled = true;
                        }
                    }
                    // Generic path. Warning labels are rebuilt from the bonding, undercut and
                    // generic warning surface types. Exploration warnings are added only when the
                    // generic call returned a positive count. Model-builder results add their
                    // added-geometry surface types, and a part with a primary telescope adds its
                    // refine-intaglio top surface.
                    if (!handled)
                    {
                        t1.SetFeatureLabels(FeatureLabel.ADJUSTED_WARNING_SURFACE, FeatureLabel.NONE, SurfaceType.NONE, SurfaceType.ADJUSTED_WARNING_BONDING);
                        t1.SetFeatureLabels(FeatureLabel.ADJUSTED_WARNING_SURFACE, FeatureLabel.NONE, SurfaceType.NONE, SurfaceType.ADJUSTED_WARNING_UNDERCUT);
                        var cntWarnings = t1.SetFeatureLabels(FeatureLabel.ADJUSTED_WARNING_SURFACE, FeatureLabel.NONE, SurfaceType.NONE, SurfaceType.ADJUSTED_WARNING_GENERIC);
                        if (cntWarnings > 0)
                        {
                            t1.SetFeatureLabels(FeatureLabel.ADJUSTED_WARNING_SURFACE, FeatureLabel.NONE, SurfaceType.NONE, SurfaceType.ADJUSTED_WARNING_EXPLORATION);
                        }
                        if (isModelByBuilder )
                        {
                            t1.SetFeatureLabels(FeatureLabel.ADJUSTED_WARNING_SURFACE, FeatureLabel.NONE, SurfaceType.NONE, SurfaceType.ADJUSTED_WARNING_ADDED_MEMBRANE);
                            t1.SetFeatureLabels(FeatureLabel.ADJUSTED_WARNING_SURFACE, FeatureLabel.NONE, SurfaceType.NONE, SurfaceType.ADJUSTED_WARNING_ADDED_OCCLUSALSQUARELID);
                            t1.SetFeatureLabels(FeatureLabel.ADJUSTED_WARNING_SURFACE, FeatureLabel.NONE, SurfaceType.NONE, SurfaceType.ADJUSTED_WARNING_ADDED_OCCLUSALRECESSFILL);
                            t1.SetFeatureLabels(FeatureLabel.ADJUSTED_WARNING_SURFACE, FeatureLabel.NONE, SurfaceType.NONE, SurfaceType.ADJUSTED_WARNING_ADDED_REVERSEVENTING);
                            t1.SetFeatureLabels(FeatureLabel.ADJUSTED_WARNING_SURFACE, FeatureLabel.NONE, SurfaceType.NONE, SurfaceType.ADJUSTED_WARNING_ADDED_OCCLUSALSOFTEN);
                        }
                        if (hasTelescopePrimaryTopPart)
                        {
                            t1.SetFeatureLabels(FeatureLabel.ADJUSTED_WARNING_SURFACE, FeatureLabel.NONE, FeatureLabel.NONE, FeatureLabel.PT_PRIMARY_TOP, SurfaceType.NONE, SurfaceType.PT_PRIMARY_TOP_REFINE_INTAGLIO);
                        }
                        // Three passes with growing tolerance and edge length, each timed by a
                        // BenchmarkToken. With val 0.2 the tolerances are 0.005, 0.01 and 0.02, at
                        // edge lengths 0.05, 0.2 and 0.35. Merged bars and abutments use 0.005 in
                        // every pass.
                        double val = reductionFactor ?? 0;
                        if (val > 0)
                        {
                            Trace.WriteLine("SaveToFileForProductionMeshReduction_TrisA:" + t1.TriangleCount);

                            // First pass. The temporary label is rebuilt from base bottom, base
                            // top, pockets and, when warnings exist, the warning surface, then
                            // grown by one step. It is passed as the second label argument, with
                            // the warning surface as the first. The triangle cap is 0.
                            using (var _ = new BenchmarkToken("SaveToFileForProductionMeshReduction_b"))
                            {
                                // preserve warning color
                                t1.SetFeatureLabels(FeatureLabel.NONE, FeatureLabel._9_TEMP_INTERNALONLY_SaveToFileForProduction);
                                t1.__SaveToDebugFile("a.eoff");
                                t1.CopyFeatureLabels(FeatureLabel.ADJUSTED_BASE_BOTTOM | FeatureLabel.ADJUSTED_BASE_TOP | FeatureLabel.DENTURE_BASE_POCKETS | (cntWarnings > 0 ? FeatureLabel.ADJUSTED_WARNING_SURFACE : FeatureLabel.NONE), FeatureLabel._9_TEMP_INTERNALONLY_SaveToFileForProduction);
                                t1.__SaveToDebugFile("b.eoff");
                                t1.RegionGrowingOfFeatureLabels(FeatureLabel._9_TEMP_INTERNALONLY_SaveToFileForProduction, 1, FeatureLabel.NONE, FeatureLabel.NONE, 1);
                                t1.__SaveToDebugFile("c.eoff");
                                t1.MeshSimplificationQuadricEdgeCollapse(val / 40, 0.05, 0, false, FeatureLabel.ADJUSTED_WARNING_SURFACE, FeatureLabel._9_TEMP_INTERNALONLY_SaveToFileForProduction, FeatureLabel.NONE, int.MaxValue, cancelationToken);
                                t1.__SaveToDebugFile("d.eoff");
                            }

                            Trace.WriteLine("SaveToFileForProductionMeshReduction_TrisC:" + t1.TriangleCount);
                            // Second pass. The temporary label now covers exploration warnings
                            // grown by one step, with the base and pocket labels as the third
                            // argument of the growing call. Cancellation is checked after this
                            // pass and the third, but not after the first.
                            using (var _ = new BenchmarkToken("SaveToFileForProductionMeshReduction_c"))
                            { 
                                t1.SetFeatureLabels(FeatureLabel.NONE, FeatureLabel._9_TEMP_INTERNALONLY_SaveToFileForProduction);
                                t1.__SaveToDebugFile("a.eoff");
                                t1.CopyFeatureLabels(FeatureLabel.ADJUSTED_WARNING_EXPLORATION, FeatureLabel._9_TEMP_INTERNALONLY_SaveToFileForProduction);
                                t1.__SaveToDebugFile("b.eoff");
                                t1.RegionGrowingOfFeatureLabels(FeatureLabel._9_TEMP_INTERNALONLY_SaveToFileForProduction, 1, FeatureLabel.ADJUSTED_BASE_BOTTOM | FeatureLabel.ADJUSTED_BASE_TOP | FeatureLabel.DENTURE_BASE_POCKETS, FeatureLabel.NONE, 1);
                                t1.__SaveToDebugFile("c.eoff");
                                {
                                    t1.MeshSimplificationQuadricEdgeCollapse(val / (isMergedBarOrAbutment ? 40 : (20)), 0.2, 0, false, FeatureLabel.ADJUSTED_WARNING_SURFACE, FeatureLabel._9_TEMP_INTERNALONLY_SaveToFileForProduction, FeatureLabel.NONE, int.MaxValue, cancelationToken);
                                    if (cancelationToken != null && cancelationToken.CancellationPending)
                                    {
                                        return RetVal.CANCELLED;
                                    }
                                }
                                 t1.__SaveToDebugFile("d.eoff");
                            }

                            Trace.WriteLine("SaveToFileForProductionMeshReduction_TrisD:" + t1.TriangleCount);
                            // Third pass, with no temporary region. The warning surface and the
                            // three base labels all go in the first label argument.
                            using (var _ = new BenchmarkToken("SaveToFileForProductionMeshReduction_d"))
                            { 
                                t1.MeshSimplificationQuadricEdgeCollapse(val / (isMergedBarOrAbutment ? 40 : (10)), 0.35, 0, false, FeatureLabel.ADJUSTED_WARNING_SURFACE | FeatureLabel.ADJUSTED_BASE_BOTTOM | FeatureLabel.ADJUSTED_BASE_TOP | FeatureLabel.DENTURE_BASE_POCKETS, FeatureLabel.NONE, FeatureLabel.NONE, int.MaxValue, cancelationToken);
                                if (cancelationToken != null && cancelationToken.CancellationPending)
                                {
                                    return RetVal.CANCELLED;
                                }
                            }

                            Trace.WriteLine("SaveToFileForProductionMeshReduction_TrisE:" + t1.TriangleCount);
                            // The factor is rounded to three places for the info text, for example
                            // "MeshReduction(0.2:50000->18000)".
                            meshReductionInfo = "MeshReduction(" + Math.Round(val, 3) + ":" + origCnt + "->" + t1.TriangleCount + ")";
                        }
                    }
                }
                catch (Exception e)
                {
                    // After a failure the partial copy is disposed and t1 points back to this, so
                    // the later steps and the final write use the unreduced part. The wrapper
                    // message depends on which reduction mode was active.
                    t1.Dispose();
                    t1 = this;
                    if (SaveToFileForProductionMeshReductionForFullDentureEnabled)
                    {
                        ErrorReporting.HandleException(new Exception("SavePartTriangleReductionTalmeviaAllowed-error", e));
                    }
                    else
                    {
                        ErrorReporting.HandleException(new Exception("SaveToFileForProductionMeshReduction-error", e));
                    }
                }
            }

            // Telescope refine labels are written only for merged teeth, merged bridges or waxups,
            // monoblocks and bases with teeth, excluding waxups, SLM waxups and abutments. A copy
            // is made here if no reduction produced one, because the labels are set on t1.
            if (Config.ApplicationSettings.SaveToFileForProductionExportAnatomicFeatureLabelsToSTL && PartType != ToothPartType.MergedWaxup && PartType != ToothPartType.MergedWaxupSLM && PartType != ToothPartType.Abutment)
            {
                if (PartType == ToothPartType.MergedTooth || ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(PartType) || PartType == ToothPartType.ProstheticMonoblock || PartType == ToothPartType.ProstheticBaseWithTeeth)
                {
                    if (t1 == null || t1 == this)
                    {
                        t1 = new ToothPart(this.PartType, this.Scene);
                        t1.IsAddedToViewer = false;
                        t1.CopyMeshFrom(this);
                        t1.SetMeshData_FromMesh(this);
                    }
                    // fl2 stays NONE unless three things hold: the part has a primary telescope,
                    // telescope export is enabled, and the merge sources include a primary
                    // telescope part. The two calls then use fixed value and mask pairs for the
                    // extaglio and intaglio refine labels.
                    FeatureLabel fl2 = FeatureLabel.NONE;
                    if (hasTelescopePrimaryTopPart && Config.ApplicationSettings.SaveToFileForProductionExportTelescopeGeometryFeatureLabelsToSTL && this.MergedPartSourceToothPartsGetByType(ToothPartType.PrimaryTelescope).Count > 0)
                    {
                        fl2 = FeatureLabel.PT_PRIMARY_TOP_REFINE_EXTAGLIO | FeatureLabel.PT_PRIMARY_TOP_REFINE_INTAGLIO;
                    }
                    t1.SetTriangleFeaturesByVertexFeatureLabels(0xC900, 0xff00, FeatureLabel.PT_PRIMARY_TOP_REFINE_EXTAGLIO, 2, fl2, 1);
                    t1.SetTriangleFeaturesByVertexFeatureLabels(0xca00, 0xff00, FeatureLabel.PT_PRIMARY_TOP_REFINE_INTAGLIO, 1, fl2, 1);
                    if (cancelationToken != null && cancelationToken.CancellationPending) return RetVal.CANCELLED;
                }
            }

            // GreenBody writes the implant geometry and emergence profile output flags onto t1,
            // again creating a copy first when t1 is still this.
            if (Config.ApplicationSettings.SaveToFileForProductionExportImplantGeometryFeatureLabelsToSTL)
            {
                if (t1 == null || t1 == this)
                {
                    t1 = new ToothPart(this.PartType, this.Scene);
                    t1.IsAddedToViewer = false;
                    t1.CopyMeshFrom(this);
                    t1.SetMeshData_FromMesh(this);
                }
                GreenBody.WriteSTLTriangleOutputFlagsForImplantGeometryAndEmergenceProfile(t1);
                if (cancelationToken != null && cancelationToken.CancellationPending) return RetVal.CANCELLED;
            }

            // Attachment output flags follow the same copy-if-needed rule, so enabling several of
            // these options shares a single copy.
            if (Config.ApplicationSettings.SaveToFileForProductionExportAttachmentGeometryFeatureLabelsToSTL)
            {
                if (t1 == null || t1 == this)
                {
                    t1 = new ToothPart(this.PartType, this.Scene);
                    t1.IsAddedToViewer = false;
                    t1.CopyMeshFrom(this);
                    t1.SetMeshData_FromMesh(this);
                }
                GreenBody.WriteSTLTriangleOutputFlagsForAttachments(t1);
                if (cancelationToken != null && cancelationToken.CancellationPending) return RetVal.CANCELLED;
            }
            // rvPrimary stays NOT_INITIALIZED only if something throws before the write. The
            // finally of this try disposes the copy on every path.
            RetVal rvPrimary = RetVal.NOT_INITIALIZED;
            try
            {
                // The event is raised with 0 before writing, 1 after success and -1 after failure.
                // It passes both this and the object actually written.
                this.RaiseOnSaveToFileForProductionEvent(this, t1, saveFileName, 0);
                // Hashes are cleared before writing, so a failed write never leaves hashes of an
                // older file on the part.
                this.LastSaveFileForProductionHash = null;
                this.LastSaveFileForProductionHashSHA256 = null;
                if (cancelationToken != null && cancelationToken.CancellationPending) return RetVal.CANCELLED;
                // Existence is checked before the write, because afterwards the file exists. The
                // flag only feeds the session event and the usage statistics.
                var fileExisted = File.Exists(saveFileName);
                // The copy or this is written in EOFF format, transformed by
                // MatrixToProductionCoordinateSystem. Apart from later cancellation, this result
                // is what the method returns.
                rvPrimary = t1.SaveToFile(MeshFileFormat.EOFF, saveFileName, this.MatrixToProductionCoordinateSystem);
                if (rvPrimary == RetVal.NO_ERROR)
                {
                    ErrorReporting.AddSessionEvent($"SaveToFileForProduction({Path.GetFileNameWithoutExtension(saveFileName)}, FileExists={fileExisted})");
                    welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartForProduction");
                    welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartForProduction_PartType_" + PartType);   
                    
                    // Usage counters are logged per part type. When an extension can be read from
                    // the path, they are also logged per extension and per type-and-extension
                    // pair. Coloured parts are counted when the settings say the extension can
                    // carry colour.
                    string mFileExt=PritaTrajectImporter.GetMeshFileExtensionFromMeshPath(saveFileName);
                    if(!string.IsNullOrWhiteSpace(mFileExt))
                    {
                        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartForProduction_FileExt_" + mFileExt);
                        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartForProduction_PartTypeAndFileExt_" + PartType+"_" + mFileExt);
                    }
                    if (HasVertexColoringLike2DTexture || Show2DTexturing != null)
                    {
                        if (Config.ApplicationSettings.SaveExtensionsForColorMeshWouldWork(mFileExt))
                        {
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartForProduction_ColorFileExt_" + mFileExt);
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartForProduction_ColorPartType_" + PartType);
                        }
                    }
                    if (fileExisted)
                    {
                        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartForProduction_ExistingFile");
                        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartForProduction_ExistingFilePartType_" + PartType);
                    }

                    // The last-save state records the reduction info, the time, the settings
                    // snapshot and the matrix, which together describe what was written.
                    this.LastSaveFileForProductionExportInfo = meshReductionInfo;
                    this.LastSaveFileForProductionTime = System.DateTime.Now;
                    _SaveToFileForProductionWasCalledAtLeastOnceInThisSession = true;
                    this.LastSaveToFileForProductionOptions = ApplicationSettingsRelevantForSaveToFileForProduction.Current;
                    this.LastSaveFileForProductionMatrix = this.MatrixToProductionCoordinateSystem;
                    // The pending-save counter is cleared on both objects, because t1 may be a
                    // separate copy that received this part's mesh data through
                    // SetMeshData_FromMesh.
                    int? waitCnt;
                    waitCnt = t1.GetMeshData_Int("SaveModifiedPartsToOutputFilePending");
                    if (waitCnt != null) t1.SetMeshData_Int("SaveModifiedPartsToOutputFilePending", null);
                    waitCnt = this.GetMeshData_Int("SaveModifiedPartsToOutputFilePending");
                    if (waitCnt != null) this.SetMeshData_Int("SaveModifiedPartsToOutputFilePending", null);
                    this.FileName = saveFileName;
                    // Hash failures are stored as "<ERROR>" instead of aborting, since the file
                    // has already been written. Only the SHA-256 failure is reported.
                    try
                    {
                        this.LastSaveFileForProductionHashSHA256 = DentalConfig.Utils.FileUtil.GetSHA256Hash(saveFileName);
                    }
                    catch (Exception hashException)
                    {
                        ErrorReporting.AddSessionEvent($"ErrorGeneratingLastSaveFileForProductionHashSHA256({saveFileName})");
                        ErrorReporting.HandleException(new Exception("ErrorGeneratingLastSaveFileForProductionHashSHA256", hashException), false);
                        this.LastSaveFileForProductionHashSHA256 = "<ERROR>";
                    }
                    try
                    {
                        this.LastSaveFileForProductionHash = PritaTrajectFileWriter.GetSHA1Hash(saveFileName);
                    }
                    catch (Exception)
                    {
                        this.LastSaveFileForProductionHash = "<ERROR>";
                    }
                    // When the part type has an SLM or non-SLM counterpart, files named for the
                    // counterpart are deleted. If the lowercased name ends with the translated
                    // suffix for this type, that suffix is replaced by the counterpart's
                    // translated suffix plus ".*". With suffixes "_x" and "_y", "case_x" gives the
                    // pattern "case_y.*" in the same folder.
                    if (Config.ApplicationSettings.SaveToFileForProductionAutoDeleteSLMvsNonSLMPendant)
                    {
                        if (File.Exists(saveFileName))
                        {
                            var arg = ToothPartTypeCollection.MergedPartsSLMOptimizedConvertBackAndForth(t1.PartType);
                            if (arg != null && arg != t1.PartType)
                            {
                                var nameOnly = Path.GetFileNameWithoutExtension(saveFileName).ToLowerInvariant();
                                var suffix1 = ConfigBase.Translation[t1.PartType.ToString() + "Filename"].ToLowerInvariant();
                                if (nameOnly.EndsWith(suffix1))
                                {
                                    var suffix = nameOnly.Substring(0, nameOnly.Length - suffix1.Length) + ConfigBase.Translation[arg.Value.ToString() + "Filename"] + ".*";
                                    try
                                    {
                                        var filesAffected = Directory.GetFiles(Path.GetDirectoryName(saveFileName), suffix);
                                        foreach (var fi in filesAffected)
                                        {
                                            try
                                            {
                                                // The comparison ignores case, so the file just
                                                // written is not deleted even if the pattern matches
                                                // it. Each failed delete is only traced and the loop
                                                // goes on.
                                                if (fi.ToLowerInvariant() != saveFileName.ToLowerInvariant())
                                                {
                                                    Trace.WriteLine("SaveToFileForProductionAutoDeleteSLMvsNonSLMPendant after successfully writing saveFileName = " + saveFileName + " deleting old file " + fi);
                                                    File.Delete(fi);
                                                }
                                            }
                                            catch (Exception zz)
                                            {
                                                Trace.WriteLine("SaveToFileForProductionAutoDeleteSLMvsNonSLMPendant FAILED after successfully writing  saveFileName = " + saveFileName + " with filespec =" + suffix + " CouldNotDelete:" + fi + ". ErrorExceptionMessage=" + DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(zz));
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.WriteLine("SaveToFileForProductionAutoDeleteSLMvsNonSLMPendant FAILED after successfully writing  saveFileName = " + saveFileName + " with filespec =" + suffix + ". ErrorExceptionMessage=" + DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
                                    }
                                }
                            }
                        }
                    }

                    this.RaiseOnSaveToFileForProductionEvent(this, t1, saveFileName, 1);
                    // An abutment part uses all its teeth and always needs the abutment side
                    // files. Other parts, except over-pressed types, collect teeth that have an
                    // abutment support, no crown bottom and an implant type without its own
                    // abutment. They need the side files only when the part has exactly one tooth.
                    var teethWithAbutments = new List<Tooth>();
                    var t = this.Tooth;
                    bool isAbutmentSaveNeeded = false;
                    if (t1.PartType == ToothPartType.Abutment)
                    {
                        isAbutmentSaveNeeded = true;
                        teethWithAbutments = this.Teeth;
                    }
                    else if (!(ToothPartTypeCollection.OverPressed.Contains(t1.PartType)))
                    {
                        teethWithAbutments = this.Teeth.Where(t2 => t2[ToothPartType.AbutmentSupport] != null && t2[ToothPartType.CrownBottom] == null && !t2.ImplantTypeHasAbutment).ToList();
                        if (teethWithAbutments.Count > 0 && this.Teeth.Count == 1)
                        {
                            isAbutmentSaveNeeded = true;
                        }
                    }
                    if (teethWithAbutments.Count > 0)
                    {

                        // Screw channels are written whenever such teeth exist, even when the
                        // abutment files are not needed. Only teeth flagged to save the extra
                        // channel part and holding a non-empty channel mesh take part.
                        List<Tooth> teethWithScrewChannel = new List<Tooth>();
                        foreach (var t2 in this.Teeth)
                        {
                            var ac = t2[ToothPartType.AbutmentScrewChannel];
                            if (ac != null && ac.TriangleCount > 0 && t2.ImplantSaveAdditionalScrewChannelPart )
                            {
                                teethWithScrewChannel.Add(t2);
                            }
                        }
                        if (teethWithScrewChannel.Count > 0)
                        {
                            // All channels are merged into one temporary part, which takes the
                            // world matrix of the first channel added.
                            using (var tp = new ToothPart(t1.PartType, t1.Scene))
                            {
                                tp.IsAddedToViewer = false;
                                foreach (Tooth t2 in teethWithScrewChannel)
                                {
                                    ToothPart ac = t2[ToothPartType.AbutmentScrewChannel];
                                    if (ac != null && ac.TriangleCount > 0)
                                    {
                                        if (tp.TriangleCount == 0)
                                        {
                                            tp.MatrixToWorld = ac.MatrixToWorld;
                                        }
                                        tp.CopyIntoMesh(ac, false);
                                    }
                                }
                                if (tp.TriangleCount > 0)
                                {
                                    // Naming example: "case_cad.stl" becomes
                                    // "case_screwchannel_cad.stl", and "case.stl" becomes
                                    // "casescrewchannel_cad.stl". The channel file uses the same
                                    // production matrix, and its save result is not checked.
                                    string toBeAdded = "screwchannel_cad";
                                    string prefix = Path.GetFileNameWithoutExtension(saveFileName);
                                    if (prefix.EndsWith("_cad"))
                                    {
                                        prefix = prefix.Substring(0, prefix.Length - 4) + "_" + toBeAdded;
                                    }
                                    else
                                    {
                                        prefix += toBeAdded;
                                    }
                                    toBeAdded = Path.GetDirectoryName(saveFileName) + "\\" + prefix + Path.GetExtension(saveFileName);
                                    tp.SaveToFile(MeshFileFormat.EOFF, toBeAdded, this.MatrixToProductionCoordinateSystem);
                                }
                            }
                        }
                    }
                    // A cancel here returns CANCELLED even though the primary file is already
                    // written and the last-save state updated.
                    if (cancelationToken != null && cancelationToken.CancellationPending)
                    {
                        rvPrimary = RetVal.CANCELLED;
                        return rvPrimary;
                    }
                    if (isAbutmentSaveNeeded)
                    {
                        // The closed-abutment file needs its setting and a non-empty suffix. The
                        // outer-shell option alone also enters this block, and it then decides the
                        // naming and which triangles are removed.
                        if ((Config.ApplicationSettings.SaveAbutmentClosedSTLFile && (Config.ApplicationSettings.SaveAbutmentClosedSTLFileName != null) && (Config.ApplicationSettings.SaveAbutmentClosedSTLFileName != ""))
                            || Config.ApplicationSettings.SaveToFileForProductionAlsoOuterShellsOnImplants)
                        {
                            // Works on a fresh copy of t1, so the written production mesh is left
                            // as it is. The temporary label marks the screw-hole inner and outer
                            // surfaces and is grown when outer shells are requested. Those
                            // triangles are removed and the holes closed, with the larger fill
                            // type in the outer case.
                            using (ToothPart tp = new ToothPart(t1.PartType, t1.Scene))
                            {
                                tp.IsAddedToViewer = false;
                                tp.CopyMeshFrom(t1);
                                tp.SetMeshData_FromMesh(this);
                                tp.SetFeatureLabels(FeatureLabel.NONE, FeatureLabel.ADJUSTED_WARNING_SURFACE | FeatureLabel.CUSTOMENTITY_0_ABC_9_TEMP_INTERNALONLY_ABUTMENT_CLOSED);
                                tp.SetFeatureLabels(FeatureLabel.CUSTOMENTITY_0_ABC_9_TEMP_INTERNALONLY_ABUTMENT_CLOSED, FeatureLabel.NONE, SurfaceType.NONE, SurfaceType.CLOSED_ABUTMENT_SCREWHOLE_INNERSURFACE);
                                tp.SetFeatureLabels(FeatureLabel.CUSTOMENTITY_0_ABC_9_TEMP_INTERNALONLY_ABUTMENT_CLOSED, FeatureLabel.NONE, SurfaceType.NONE, SurfaceType.CLOSED_ABUTMENT_SCREWHOLE_OUTERSURFACE);
                                tp.__SaveToDebugFile("a.eoff");
                                bool isOuter = false;
                                if (Config.ApplicationSettings.SaveToFileForProductionAlsoOuterShellsOnImplants)   
                                {
                                    isOuter = true;
                                    tp.RegionGrowingOfFeatureLabels(FeatureLabel.CUSTOMENTITY_0_ABC_9_TEMP_INTERNALONLY_ABUTMENT_CLOSED, 1, FeatureLabel.NONE, FeatureLabel.NONE, double.MaxValue);
                                    tp.RegionGrowingOfFeatureLabels(FeatureLabel.CUSTOMENTITY_0_ABC_9_TEMP_INTERNALONLY_ABUTMENT_CLOSED, 3, FeatureLabel.NONE, FeatureLabel.NONE, 0.1);
                                }
                                tp.RemoveTriangles(FeatureLabel.CUSTOMENTITY_0_ABC_9_TEMP_INTERNALONLY_ABUTMENT_CLOSED, FeatureLabel.NONE, true, 2, FeatureLabel.ADJUSTED_ENTITY_PARTFLAG_LOCKED);
                                tp.__SaveToDebugFile("b.eoff");
                                tp.SetFeatureLabels(FeatureLabel.NONE, FeatureLabel.CUSTOMENTITY_0_ABC_9_TEMP_INTERNALONLY_ABUTMENT_CLOSED);
                                tp.SetFeatureLabels(FeatureLabel.CUSTOMENTITY_0_ABC_9_TEMP_INTERNALONLY_ABUTMENT_CLOSED, FeatureLabel.NONE, SurfaceType.NONE, SurfaceType.CLOSED_ABUTMENT_SCREWHOLE_OUTERSURFACE);
                                tp.RemoveTriangles(FeatureLabel.CUSTOMENTITY_0_ABC_9_TEMP_INTERNALONLY_ABUTMENT_CLOSED, FeatureLabel.NONE, true, 1, FeatureLabel.ADJUSTED_ENTITY_PARTFLAG_LOCKED);
                                tp.__SaveToDebugFile("c.eoff");                                
                                if (cancelationToken != null && cancelationToken.CancellationPending)
                                {
                                    rvPrimary = RetVal.CANCELLED;
                                    return rvPrimary;
                                }

                                tp.CloseHoles(FeatureLabel.ADJUSTED_ENTITY_PARTFLAG_LOCKED, FeatureLabel.NONE, isOuter ? CloseHoleType.FillAndColor_ExtraHuge : CloseHoleType.FillAndColor_Big, FeatureLabel.ADJUSTED_ENTITY_PARTFLAG_LOCKED);
                                tp.__SaveToDebugFile("d.eoff");
                                // Without outer shells, the closed file name is directory plus
                                // base name plus the configured suffix. With outer shells, both
                                // "case_cad.stl" and "case.stl" become "case_outershell_cad.stl",
                                // since an underscore is added in either case.
                                string partNameClosed = null;
                                if (!Config.ApplicationSettings.SaveToFileForProductionAlsoOuterShellsOnImplants)
                                {
                                    partNameClosed = Path.GetDirectoryName(saveFileName) + "\\" + Path.GetFileNameWithoutExtension(saveFileName) + Config.ApplicationSettings.SaveAbutmentClosedSTLFileName;
                                }
                                else
                                {
                                    var prefix = Path.GetFileNameWithoutExtension(saveFileName);
                                    if (prefix.EndsWith("_cad"))
                                    {
                                        prefix = prefix.Substring(0, prefix.Length - 4) + "_" + "outershell_cad";
                                    }
                                    else
                                    {
                                        prefix += "_" + "outershell_cad";
                                    }
                                    partNameClosed = Path.GetDirectoryName(saveFileName) + "\\" + prefix + Path.GetExtension(saveFileName);

                                    // only outer part -> remove surface type close hole part
                                    tp.SetFeatureLabels(FeatureLabel.NONE, FeatureLabel.ADJUSTED_ENTITY_PARTFLAG_LOCKED | FeatureLabel.CUSTOMENTITY_0_ABC_9_TEMP_INTERNALONLY_ABUTMENT_CLOSED);
                                    tp.SetFeatureLabels(FeatureLabel.CUSTOMENTITY_0_ABC_9_TEMP_INTERNALONLY_ABUTMENT_CLOSED, FeatureLabel.NONE, SurfaceType.NONE, SurfaceType.CLOSED_ABUTMENT_SCREWHOLE_INNERSURFACE);
                                    tp.SetFeatureLabels(FeatureLabel.CUSTOMENTITY_0_ABC_9_TEMP_INTERNALONLY_ABUTMENT_CLOSED, FeatureLabel.NONE, SurfaceType.NONE, SurfaceType.CLOSED_ABUTMENT_SCREWHOLE_OUTERSURFACE);
                                    int openClosedInnerOuterParts = Config.ApplicationSettings.SaveToFileForProductionAlsoOuterShellsOnRemoveParam; 
                                    // if =2 then also inner part is generated 
                                    // =1 -> correspondes to cadprep merge of implant base/abutment/screw if parts are processed in closed abutment dent_rebuild screw ext
                                    tp.RemoveTriangles(FeatureLabel.CUSTOMENTITY_0_ABC_9_TEMP_INTERNALONLY_ABUTMENT_CLOSED, FeatureLabel.NONE, true, openClosedInnerOuterParts, FeatureLabel.ADJUSTED_ENTITY_PARTFLAG_LOCKED);

                                }
                                // The side file gets its own 0 and 1 events around its write,
                                // carrying the side file's name.
                                this.RaiseOnSaveToFileForProductionEvent(this, tp, partNameClosed, 0);
                                tp.SaveToFile(MeshFileFormat.EOFF, partNameClosed, this.MatrixToProductionCoordinateSystem);
                                this.RaiseOnSaveToFileForProductionEvent(this, tp, partNameClosed, 1);
                            }
                        }
                        // The plane-cut file needs its setting, a non-empty suffix, and an
                        // abutment support on this part's Tooth; otherwise nothing is written.
                        if (Config.ApplicationSettings.SaveAbutmentScrewHolePlaneCutSTL && (Config.ApplicationSettings.SaveAbutmentScrewHolePlaneCutSTLFileName != null) && (Config.ApplicationSettings.SaveAbutmentScrewHolePlaneCutSTLFileName != ""))
                        {
                            if (cancelationToken != null && cancelationToken.CancellationPending)
                            {
                                rvPrimary = RetVal.CANCELLED;
                                return rvPrimary;
                            }
                            if (this.Tooth!=null && this.Tooth[ToothPartType.AbutmentSupport] != null)
                            {
                                using (ToothPart tp = new ToothPart(t1.PartType, t1.Scene))
                                {
                                    tp.IsAddedToViewer = false;
                                    tp.CopyMeshFrom(t1);
                                    tp.SetMeshData_FromMesh(this);
                                    tp.__SaveToDebugFile("saveabutmentcutplanea.eoff");
                                    ToothPart toothPartSupport = this.Tooth[ToothPartType.AbutmentSupport];
                                    // The support is copied and its holes closed. With a finite
                                    // positive distance, the copy is cut by a plane taken from its
                                    // occlusally oriented bounding box and moved against the
                                    // occlusal axis by that distance. The cut result replaces the
                                    // copy only when closing its holes returned a positive count.
                                    using (var sp = new ToothPart(toothPartSupport.Scene))
                                    {
                                        sp.CopyMeshFrom(toothPartSupport);
                                        sp.CloseHoles(FeatureLabel.NONE|FeatureLabel.ADJUSTED_ENTITY_PARTFLAG_VISIBLE| FeatureLabel.ADJUSTED_OUTPUTFLAG_DENTALSUPPORT_SCREW_HOLE, FeatureLabel.ADJUSTED_OUTPUTFLAG_DENTALSUPPORT_SCREW_HOLEPARTIALNORMAL, CloseHoleType.FillAndColor_Big, FeatureLabel.ADJUSTED_ENTITY_PARTFLAG_LOCKED);
                                        sp.__SaveToDebugFile("saveabutmentcutplanea_sup.eoff");

                                        double abutmentScrewHolePlaneCutDistance = Config.ApplicationSettings.SaveAbutmentScrewHolePlaneCutDistance;
                                        if (!double.IsNaN(abutmentScrewHolePlaneCutDistance) && !double.IsInfinity(abutmentScrewHolePlaneCutDistance) && abutmentScrewHolePlaneCutDistance > 0)
                                        {
                                            var dir = toothPartSupport.AxisOcclusal;
                                            OBox3 obox = toothPartSupport.GetBoundingBoxO_XY(dir);
                                            CPlane plane = obox.GetPlane(dir).GetTransformed(Matrix4.Translation((dir) * -abutmentScrewHolePlaneCutDistance));
                                            sp.SetFeatureLabels(FeatureLabel.NONE, FeatureLabel.CUSTOMENTITY_0_ABC_9_TEMP_INTERNALONLY_ABUTMENT_CLOSED);
                                            var cutResultTop = sp.CutMeshByPlane(-plane, 0, FeatureLabel.CUSTOMENTITY_0_ABC_9_TEMP_INTERNALONLY_ABUTMENT_CLOSED);
                                            if (cutResultTop!=null)
                                            {
                                                if (cutResultTop.TriangleCount > 0)
                                                {
                                                    cutResultTop.__SaveToDebugFile("saveabutmentcutplanea_sup_b_cut.eoff");
                                                    var cntCloseHole=cutResultTop.CloseHoles(FeatureLabel.ADJUSTED_OUTPUTFLAG_DENTALSUPPORT_SCREW_HOLEPARTIALNORMAL, FeatureLabel.CUSTOMENTITY_0_ABC_9_TEMP_INTERNALONLY_ABUTMENT_CLOSED | FeatureLabel.ADJUSTED_ENTITY_PARTFLAG_VISIBLE | FeatureLabel.ADJUSTED_OUTPUTFLAG_DENTALSUPPORT_SCREW_HOLE, CloseHoleType.FillAndColor_Big, FeatureLabel.NONE);
                                                    if (cntCloseHole > 0)
                                                    {
                                                        cutResultTop.SetFeatureLabels(FeatureLabel.NONE, FeatureLabel.ADJUSTED_OUTPUTFLAG_DENTALSUPPORT_SCREW_HOLEPARTIALNORMAL);
                                                        cutResultTop.CopyFeatureLabels(FeatureLabel.CUSTOMENTITY_0_ABC_9_TEMP_INTERNALONLY_ABUTMENT_CLOSED, FeatureLabel.ADJUSTED_OUTPUTFLAG_DENTALSUPPORT_SCREW_HOLEPARTIALNORMAL);
                                                        sp.CopyMeshFrom(cutResultTop);
                                                    }
                                                }
                                                cutResultTop.Dispose();
                                            }
                                        }
                                        sp.__SaveToDebugFile("saveabutmentcutplanea_sup_b.eoff");
                                        // The partial-normal holes are closed again. The save-part
                                        // delete flag is then set and cleared from triangles
                                        // chosen by the partial-normal label, so RemoveTriangles
                                        // drops the rest. What remains of the support is merged
                                        // into the copy of t1 and saved under the configured
                                        // suffix.
                                        sp.SetFeatureLabels(FeatureLabel.ADJUSTED_OUTPUTFLAG_DENTALSUPPORT_SCREW_HOLE, FeatureLabel.NONE|FeatureLabel.ADJUSTED_ENTITY_PARTFLAG_VISIBLE);
                                        sp.CloseHoles(FeatureLabel.ADJUSTED_OUTPUTFLAG_DENTALSUPPORT_SCREW_HOLEPARTIALNORMAL, FeatureLabel.ADJUSTED_ENTITY_PARTFLAG_VISIBLE | FeatureLabel.ADJUSTED_OUTPUTFLAG_DENTALSUPPORT_SCREW_HOLE, CloseHoleType.FillAndColor_Big, FeatureLabel.ADJUSTED_ENTITY_PARTFLAG_LOCKED);
                                        sp.SetFeatureLabels(FeatureLabel.ADJUSTED_OUTPUTFLAG_DENTALSUPPORT_SCREW_HOLEPARTIALNORMAL, FeatureLabel.NONE, FeatureLabel.NONE, FeatureLabel.NONE | FeatureLabel.ADJUSTED_ENTITY_PARTFLAG_VISIBLE);
                                        sp.__SaveToDebugFile("saveabutmentcutplanea_sup_c.eoff");
                                        // ADJUSTED_ENTITY_PARTFLAG_DELFLAG_SAVEPART
                                        sp.SetFeatureLabels(FeatureLabel.ADJUSTED_ENTITY_PARTFLAG_DELFLAG_SAVEPART, FeatureLabel.NONE);
                                        sp.SetFeatureLabels(FeatureLabel.NONE, FeatureLabel.ADJUSTED_ENTITY_PARTFLAG_DELFLAG_SAVEPART, FeatureLabel.NONE, FeatureLabel.ADJUSTED_OUTPUTFLAG_DENTALSUPPORT_SCREW_HOLEPARTIALNORMAL);
                                        sp.RemoveTriangles(FeatureLabel.ADJUSTED_ENTITY_PARTFLAG_DELFLAG_SAVEPART,
                                            FeatureLabel.NONE,
                                            true, 1,
                                            FeatureLabel.NONE);
                                        sp.__SaveToDebugFile("saveabutmentcutplanea_sup_d.eoff");

                                        tp.CopyIntoMesh(sp);
                                        tp.__SaveToDebugFile("saveabutmentcutplanea_res.eoff");
                                    }
                                    var partNameScrewHoleCut = Path.GetDirectoryName(saveFileName) + "\\" + Path.GetFileNameWithoutExtension(saveFileName) + Config.ApplicationSettings.SaveAbutmentScrewHolePlaneCutSTLFileName;

                                    this.RaiseOnSaveToFileForProductionEvent(this, tp, partNameScrewHoleCut, 0);
                                    tp.SaveToFile(MeshFileFormat.EOFF, partNameScrewHoleCut, this.MatrixToProductionCoordinateSystem);
                                    this.RaiseOnSaveToFileForProductionEvent(this, tp, partNameScrewHoleCut, 1);
                                }
                            }
                        }
                    }

                    // Section for Experimental Prototype (EP) if input conditions are met.
                    if (Config.ApplicationSettings.SaveAdditionalEnlargedPartScaleFactorAllowed && !string.IsNullOrWhiteSpace(Config.ApplicationSettings.SaveAdditionalEnlargedPartScaleFactorFileName))
                    {
                        if (cancelationToken != null && cancelationToken.CancellationPending)
                        {
                            rvPrimary = RetVal.CANCELLED;
                            return rvPrimary;
                        }
                        // The enlarged name is the base name plus the configured suffix, and the
                        // text info file shares that name with ".txt". Old files are deleted
                        // first. A failed delete of the enlarged file is rethrown with its name
                        // and leaves this method. A failed delete of the text file is ignored.
                        var partNameEnlarged = Path.GetDirectoryName (saveFileName) + "\\" + Path.GetFileNameWithoutExtension (saveFileName) + Config.ApplicationSettings.SaveAdditionalEnlargedPartScaleFactorFileName;
                        var ftxt = Path.GetDirectoryName(saveFileName) + "\\" + Path.GetFileNameWithoutExtension(partNameEnlarged) + ".txt";
                        try
                        {
                            if (File.Exists(partNameEnlarged))
                            {
                                File.Delete(partNameEnlarged);
                            }
                            try {
                                if (File.Exists(ftxt))
                                {
                                    File.Delete(ftxt);
                                }
                            } catch 
                            {
                            }
                        }
                        catch (IOException ioex)
                        {
                            throw new IOException("SaveAdditionalEnlargedModelScaleFactorFileName error: " + partNameEnlarged, ioex);
                        }
                        catch (UnauthorizedAccessException uaex)
                        {
                            throw new UnauthorizedAccessException("SaveAdditionalEnlargedModelScaleFactorFileName error: " + partNameEnlarged, uaex);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("SaveAdditionalEnlargedModelScaleFactorFileName error: " + partNameEnlarged, ex);
                        }
                        // This mesh data string holds the last enlarged file name. It is cleared
                        // now and set again only after a new file is written. When a previous name
                        // existed, the earlier enlarged part is removed from every tooth.
                        string prevFile = this.GetMeshData_String("SavedAdditionalEnlargedModelFileName");
                        this.SetMeshData_String("SavedAdditionalEnlargedModelFileName", null);
                        var teethEP = this.Teeth;
                        if (!string.IsNullOrWhiteSpace(prevFile)) 
                        {
                            foreach (var tx in teethEP)
                            {
                                tx.RemovePartByType(ToothPartType.SavedAdditionalEnlargedPart);
                            }
                        }
                        try                        
                        {
                            // Only SLM waxups, SLM bridges and merged teeth get an enlarged part;
                            // other part types skip it.
                            switch (PartType)
                            {
                                case ToothPartType.MergedWaxupSLM:
                                case ToothPartType.MergedBridgeSLM:
                                case ToothPartType.MergedTooth:
                                    double factorTotal = 0;
                                    double radiusOff = 0;
                                    int cnt = 0;
                                    // Teeth with a positive percentage are averaged, and NaN or
                                    // non-positive percentages are skipped. A NaN boundary counts
                                    // as 0. Teeth at 2% with boundary 0.1 and at 4% with NaN give
                                    // factor (1.02 + 1.04) / 2 = 1.03 and boundary (0.1 + 0) / 2 =
                                    // 0.05.
                                    foreach (var tk in teethEP)
                                    {
                                        double factor1 = tk.GetConstructionParam(ConstructionParam.SaveAdditionalEnlargedPartUpscalePrecentage , false);
                                        if (factor1 > 0 && !double.IsNaN(factor1))
                                        {
                                            factor1 = factor1 / 100.0 + 1.0; // e.g 2% => 102% => 1.02
                                            double radiusOff1 = tk.GetConstructionParam(ConstructionParam.SaveAdditionalEnlargedPartAdditionalBoundaryLength, false);
                                            if (double.IsNaN(radiusOff1))
                                            {
                                                radiusOff1 = 0;
                                            }
                                            radiusOff += radiusOff1;
                                            factorTotal += factor1;
                                            cnt++;
                                        }
                                    }
                                    if (cnt > 0)
                                    {
                                        radiusOff /= cnt;
                                        factorTotal /= cnt;
                                        if (factorTotal > 0)
                                        {
                                            // The info text records the bridge insertion axis in
                                            // production coordinates, the averaged factor and
                                            // boundary with up to three decimals, and a timestamp
                                            // to the minute. It is logged as a session event and
                                            // later written to the text file.
                                            var matrixToProductionCoordinateSystem = this.MatrixToProductionCoordinateSystem;
                                            var axisBridgeInPartFile = Tooth.AxisInsertionForBridge(this);
                                            ViewerObject voExtendedMesh = null;
                                            try
                                            {
                                                try
                                                {
                                                    var additionalInfo = "Experimental Prototype for CreateEnlargedMeshForShrinkageCompensation by software " + Config.ApplicationSettings.VendorProductNameAndEngineBuild + Environment.NewLine;
                                                    var timeString = System.DateTime.Now.ToString("yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture);
                                                    additionalInfo += "SaveTime:" + timeString + Environment.NewLine;
                                                    additionalInfo += "Part:" + this.Name + Environment.NewLine;
                                                    additionalInfo += "PartFile:" + saveFileName + Environment.NewLine;
                                                    additionalInfo += "AxisBridgeInPartFile:" + matrixToProductionCoordinateSystem.MultDirMatrix(axisBridgeInPartFile).ToString() + Environment.NewLine;
                                                    additionalInfo += "EnlargedPartFile:" + partNameEnlarged + Environment.NewLine;
                                                    additionalInfo += "ModelScaleFactor:" + String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.###}", factorTotal) + Environment.NewLine;
                                                    additionalInfo += "AdditionalBoundaryLength:" + String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.###}", radiusOff) + Environment.NewLine;
                                                    ErrorReporting.AddSessionEvent("CreateEnlargedMeshForShrinkageCompensation[" + Name + "]: " + additionalInfo);
                                                    // A null, disposed or empty result counts as
                                                    // failure. Every failure inside is rewrapped and
                                                    // then reported by the outer catch without changing
                                                    // rvPrimary. The finally disposes the enlarged mesh
                                                    // on all paths.
                                                    voExtendedMesh = ToothObject.ExperimentalCreateEnlargedMeshForShrinkageCompensation(this, axisBridgeInPartFile, factorTotal, radiusOff);
                                                    if (voExtendedMesh == null || voExtendedMesh.IsDisposedViewerObject || voExtendedMesh.TriangleCount == 0)
                                                    {
                                                        ErrorReporting.AddSessionEvent("CreateEnlargedMeshForShrinkageCompensation ERROR FAILED[" + Name + "]");
                                                        throw new Exception("Empty result");
                                                    }
                                                    // A confidential part passes its confidential state
                                                    // on to the enlarged mesh before the mesh is
                                                    // written.
                                                    if (this.IsConfidential)
                                                    {
                                                        voExtendedMesh.IsConfidentialActivateNow();
                                                    }
                                                    var rv = voExtendedMesh.SaveToFile(MeshFileFormat.EOFF, partNameEnlarged, matrixToProductionCoordinateSystem);
                                                    if (rv != RetVal.NO_ERROR)
                                                    {
                                                        throw new Exception("Save failed, rv=" + rv);
                                                    }
                                                    // Optionally a viewer part holding the enlarged mesh
                                                    // is created and named with the factor and boundary.
                                                    // The same instance is added to every tooth after
                                                    // older enlarged parts are removed.
                                                    if (Config.ApplicationSettings.SaveAdditionalEnlargedPartScaleFactorAllowedKeepModelInViewer)                                                   
                                                    {
                                                        // KeepInViewer
                                                        var addtionalToothPart = new ToothPart(this.Scene);
                                                        addtionalToothPart.SetMeshFrom(voExtendedMesh);
                                                        var nameForDisplay = ConfigBase.Translation["SavedAdditionalEnlargedPart"] + "_s=" + String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.###}", factorTotal)
                                                        + "_b=" + String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.###}", radiusOff)
                                                            + " of " + Name + "";
                                                        addtionalToothPart.NameOverrideForDisplay = nameForDisplay;
                                                        addtionalToothPart.PartType =ToothPartType.SavedAdditionalEnlargedPart;
                                                        foreach (var tk in teethEP)
                                                        {
                                                            tk.RemovePartByType(ToothPartType.SavedAdditionalEnlargedPart);
                                                            tk.AddPart(addtionalToothPart);
                                                        }
                                                        addtionalToothPart.IsAddedToViewer = true;
                                                        addtionalToothPart.Visible = true;
                                                        
                                                    }

                                                    // store saveinfo so the scan data file can store it for editing purposes
                                                    this.SetMeshData_String("SavedAdditionalEnlargedModelFileName", Path.GetFileName(partNameEnlarged));

                                                    // Failures writing the text file are ignored; the
                                                    // enlarged mesh file has already been saved by then.
                                                    try {
                                                        File.WriteAllText(ftxt, additionalInfo);
                                                    }
                                                    catch 
                                                    {
                                                    }
                                                    ErrorReporting.AddSessionEvent("Experimental CreateEnlargedMeshForShrinkageCompensation SAVED[" + Name + "] to " + partNameEnlarged);
                                                }
                                                catch (Exception ex)
                                                {
                                                    throw new Exception("CreateEnlargedMeshForShrinkageCompensation crash", ex);
                                                }
                                            }
                                            finally
                                            {
                                                if (voExtendedMesh != null)
                                                {
                                                    voExtendedMesh.Dispose();
                                                }
                                            }
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                            ErrorReporting.HandleException(new Exception("CreateEnlargedMeshForShrinkageCompensation error", e), false, "CreateEnlargedMeshForShrinkageCompensation for Part=" + this.Name);
                        }
                    }
                    // An adapted prosthetic base may also get an oversize surface file from
                    // ProstheticToothOversizeGenerator, using the same name, matrix and watchdog.
                    if (PartType == ToothPartType.AdaptedProstheticBase)
                    {
                        ProstheticToothOversizeGenerator.GenerateAndSaveOversizeSurfaceIfRequiredAndPossible(this, saveFileName, this.MatrixToProductionCoordinateSystem, cancelationToken);
                    }
                }
                else
                {
                    // On a failed primary write, the saved matrix becomes Matrix4.Zero and the
                    // pending counter is set to 1, marking the part as still needing output.
                    // FileName is not updated and the hashes stay null.
                    ErrorReporting.AddSessionEvent($"SaveToFileForProduction(error for {Path.GetFileNameWithoutExtension(saveFileName)})");
                    this.LastSaveFileForProductionMatrix = Matrix4.Zero;

                    this.SetMeshData_Int("SaveModifiedPartsToOutputFilePending", 1);
                    this.RaiseOnSaveToFileForProductionEvent(this, t1, saveFileName, -1);
                }
                return rvPrimary;
            }
            finally
            {
                // Runs on every exit from this try, including CANCELLED returns and thrown
                // exceptions. Only a copy is disposed here, never this part.
                if (t1 != null && t1 != (this))
                {
                    t1.Dispose();
                }
            }
        }
    }
}
