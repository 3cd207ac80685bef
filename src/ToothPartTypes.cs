/*
 * Computes, for one tooth part, the matrix that moves it from scene coordinates into the
 * production coordinate system. Through an out string it also reports a comma-separated descriptor
 * of the applied steps, so a later import can reproduce the matrix. Some parts take another part's
 * frame: ModelBuilder results go to a helper, monoblocks follow their adapted base, and thimble
 * substructures, denture bases and post-and-core parts are reached by recursive calls on sibling
 * parts. Otherwise an insertion axis and center are chosen from part type and
 * Config.ApplicationSettings, rotated onto the production direction, optionally turned toward the
 * midline or longest axis, moved to the origin, and finally labelled when still in scan-data
 * coordinates.
 */
using DentalBaseDotNet;
using DentalConfig;
using GalaSoft.MvvmLight;
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Linq;
using AlphaFS = Alphaleonis.Win32.Filesystem;
using Serialization = System.Runtime.Serialization;

namespace EvreNor
{
    /// <summary>
    /// tooth part of specific parttype
    /// </summary>
    public partial class ToothPart : ViewerObject
    {

        /// <summary>
        /// This function calculates the matrix that should be applied to the part so that
        /// it is in production coordinates. Production parts of ModelBuilder are handled by
        /// ModelBuilderEvreNorHelper.CalculateMatrixToProductionCoordinateSystem.
        /// </summary>        
        public Matrix4 CalculateMatrixToProductionCoordinateSystem(out string export_descriptor)
        {
            // The three guard exceptions are raised only when Viewer.CustomerID is zero. For any
            // other value, a part without a tooth, with a jaw transformation or of a scan-data
            // type continues into the calculation below.
            if (Viewer.CustomerID==0)
            {
                if (Tooth == null)
                {
                    throw new Exception("Dear Developer, Please Do Not use MatrixToProductionCoordinateSystem when the Part is not in a tooth!");
                }

                if (this.CurrentJawTransformation != Matrix4.Identity)
                {
                    throw new Exception("Dear Developer, Please Do Not use MatrixToProductionCoordinateSystem when the CurrentJawTransformation is used!");
                }

                // Scan-data parts are refused here, so in this mode the method only serves
                // restorations and other derived parts.
                if (ToothPartTypeCollection.ScanData.Contains(PartType))
                {
                    throw new Exception("Dear Developer, Please Do Not use MatrixToProductionCoordinateSystem on Scan-Data!");
                }
            }

            // Deformable mode is switched off on this part before anything is read, so the
            // centers, axes and bounding boxes used below come from the part with deformable mode
            // off. This changes the part's state as a side effect and only leaves a trace warning.
            if (DeformableModeActive)
            {
                System.Diagnostics.Trace.WriteLine("Warning: CalculateMatrixToProductionCoordinateSystem was called on part with DeformableModeActive, switching it off now!");
                base.DisableDeformableModeNow();
            }

            // export descriptor describes the processes applied to the matrix that can be later imported
            // to reproduce the original matrix.
            // Examples: "" and
            // "RotateToAxisInsertion,MoveToOrigin"            
            export_descriptor = "";
            // ModelBuilder results and both digital wax-up model types are delegated entirely to
            // the helper. The two settings are tested in order, so when both are true the
            // base-plate variant wins with descriptor 'ModelRelativeToBase'. With neither set,
            // scene coordinates are requested and the descriptor stays empty.
            if (ToothPartTypeCollection.ModelBuilderResults.Contains(PartType) || PartType==ToothPartType.ModelDigitalWaxup || PartType == ToothPartType.ModelDigitalWaxupWithVirtualPreparedTeeth)
            {
                ModelBuilderEvreNorHelper.ToProductionCoordinateSystemType coordinateSystemType;                
                if (Config.ApplicationSettings.ModelBuilderSaveModelRelativeToLibraryBasePlate == true)
                {
                    export_descriptor = "ModelRelativeToBase";
                    coordinateSystemType = ModelBuilderEvreNorHelper.ToProductionCoordinateSystemType.RelativeToBase;
                }
                else if (Config.ApplicationSettings.ModelBuilderSaveModelRelativeToOriginalScanData == true)
                {
                    export_descriptor = "ModelRelativeToOriginalScanData";
                    coordinateSystemType = ModelBuilderEvreNorHelper.ToProductionCoordinateSystemType.RelatveToOriginalScans;
                }
                else
                {
                    coordinateSystemType = ModelBuilderEvreNorHelper.ToProductionCoordinateSystemType.InSceneCoordinates;
                }

                return ModelBuilderEvreNorHelper.CalculateMatrixToProductionCoordinateSystem(this, coordinateSystemType);
            }
            else if (this.PartType == ToothPartType.ProstheticMonoblock 
                || this.PartType == ToothPartType.ProstheticBaseWithTeeth)
            {
                // A monoblock or base-with-teeth reuses the frame of the first tooth that holds a
                // non-empty adapted prosthetic base. If no such tooth exists, execution falls
                // through to the generic calculation below.
                Tooth t = this.Teeth.FirstOrDefault(ta => ta[ToothPartType.AdaptedProstheticBase] != null && ta[ToothPartType.AdaptedProstheticBase].TriangleCount > 0);

                if (t != null)
                {
                    ToothPart tp = t[ToothPartType.AdaptedProstheticBase];
                    if (tp != null)
                    {
                        Matrix4 m = tp.CalculateMatrixToProductionCoordinateSystem(out export_descriptor);
                        // When both parts share a world pose, the base's matrix applies unchanged
                        // and its descriptor passes straight through the out parameter.
                        if (this.MatrixToWorld.isAlmostEqual(tp.MatrixToWorld))
                        {
                            // No extra transformation necessary
                            return m;
                        }
                        else
                        {
                            // A pose mismatch is passed to ErrorReporting.HandleException with
                            // false as second argument, and a composed matrix is still returned
                            // rather than failing.
                            DentalConfig.ErrorReporting.HandleException(new Exception(
                                "CalculateMatrixToProductionCoordinateSystem AdaptedProstheticBase vs. ProstheticMonoblock mismatch"), false);
                            // If the monoblock and base have different world poses, the part is
                            // first moved onto the base's pose: from world into this local, then
                            // by the base's world matrix, then through the base matrix.
                            return this.MatrixFromWorld * tp.MatrixToWorld * m;
                        }
                    }
                }
            }

            // Defaults for the generic path are production direction +Z, an identity rotation,
            // this part's own center, and no reference part yet. The branches below overwrite them
            // as needed.
            Vec3 productionDirection;           // vector that describes rotation to production direction
            Matrix4 matrix;                     // resulting matrix
            ToothPart referrencePart = null;    // part that is needed for rotation information, may be other part in same tooth on different sceneobject
            Vec3 center;
            center = this.GetCenter();           // center to rotate around
            matrix = Matrix4.Identity;          // no rotation in beginning
            productionDirection = Vec3.AxisZ;

            var t1 = this.Tooth;
            // True for prosthetic teeth, and for merged pontics or merged bridges/waxups on a
            // tooth that also carries an adapted prosthetic base. It gates the
            // RotateDentureTeethToDentureBase alternative of the main rotation condition further
            // down.
            bool isAdaptedProstheticBaseOrInTooth = PartType == ToothPartType.ProstheticTooth || (t1[ToothPartType.AdaptedProstheticBase] != null && (PartType == ToothPartType.MergedPontic || ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(PartType)));

            // merged bridge or waxup of the tooth, used for the insertion axis of bridges
            ToothPart bridgePart = ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(PartType) ? this : this.Tooth != null ? this.Tooth.GetPartByType(ToothPartTypeCollection.MergedBridgesOrWaxups) : null;
            // A prosthetic tooth whose tooth has both a bridge part and an adapted base takes the
            // bridge part's complete result, descriptor included.
            if (PartType == ToothPartType.ProstheticTooth && bridgePart != null && t1[ToothPartType.AdaptedProstheticBase] != null)
            {
                return bridgePart.CalculateMatrixToProductionCoordinateSystem(out export_descriptor);                
            }

            // The adapted base uses the stored production-blank alignment of the aligner object
            // for its jaw, read under the upper or lower key. IsUpper must have a value here,
            // since .Value is read directly. When no valid alignment is found, the generic path
            // continues with bridgePart cleared.
            if (PartType == ToothPartType.AdaptedProstheticBase)
            {
                // adapted prosthetic base has been created on ModelBuilder: Also apply the same rotation!
                bridgePart = null;
                // The aligner object is looked up per jaw and side. Without one, or without a
                // stored matrix under the key, nothing is returned from this block.
                ToothPart prostheticBaseAlignerNegativ = ProstheticToothPreset.ProductionBlankAlignment.GetProstheticProductionBlankAlignmentObject(this.Jaw, this.IsUpper.Value);
                if (prostheticBaseAlignerNegativ != null)
                {
                    string keyprada = this.IsUpper == true ? "ProstheticToothPresetProductionBlankAlignmentUpperMatrix" : "ProstheticToothPresetProductionBlankAlignmentLowerMatrix";
                    Matrix4? prostheticBaseAlignment = prostheticBaseAlignerNegativ.GetMeshData_Matrix4(keyprada);

                    if (prostheticBaseAlignment != null)
                    {
                        // Only a finite, non-zero alignment with a positive 3x3 determinant is
                        // accepted, which excludes collapsed and mirrored matrices.
                        if (!(prostheticBaseAlignment.Value.isNaN_Or_Infinity ||
                            prostheticBaseAlignment.Value.isZero || prostheticBaseAlignment.Value.Det3 <= 0))
                        {
                            // The appending pattern used throughout adds a comma only when
                            // something is already present; for example 'RotateToAxisInsertion'
                            // becomes 'RotateToAxisInsertion,RotateToDentalMidline', while an
                            // empty descriptor simply becomes the new step name.
                            if ((export_descriptor == null) || (export_descriptor == ""))
                            {
                                export_descriptor = "";
                            }
                            else
                            {
                                export_descriptor = export_descriptor + ",";
                            }
                            export_descriptor = export_descriptor + "DentureProductionBlankAligned";
                            // The inverse of the alignment combined with the aligner's world
                            // matrix is returned directly, so none of the later midline, origin or
                            // scan-data steps apply to this result.
                            return ((prostheticBaseAlignment.Value * prostheticBaseAlignerNegativ.MatrixToWorld).Inverse());
                        }
                    }
                }
            }

            // When the tooth has a merged thimble substructure, other parts adopt its frame. The
            // substructure itself, offset substructures and abutments are excluded, which also
            // keeps this method from calling itself on the same part again.
            ToothPart ttsub = t1[ToothPartType.MergedThimbleSubstructure];
            if (ttsub != null &&
                !(
                  // to avoid circular reference out exception!
                  ReferenceEquals(this, ttsub) || PartType == ToothPartType.MergedThimbleSubstructure || PartType == ToothPartType.OffsetSubstructure || PartType == ToothPartType.MergedOffsetSubstructure
                  // a bit risky, but abutments will contain the mesh data view axis - this should not be used if bit exists!
                  || PartType == ToothPartType.Abutment
                 )
                 )
            {
                // The substructure's own descriptor is written into export_descriptor by this
                // recursive call and then wrapped below.
                Matrix4 matrixSubstructure = ttsub.CalculateMatrixToProductionCoordinateSystem(out export_descriptor);

                // only use valid results, if null result then current calculation:
                if (!matrixSubstructure.isNaN_Or_Infinity && !matrixSubstructure.isZero)
                {
                    // Example: an inner descriptor 'RotateToAxisInsertion' becomes
                    // 'RotateToMergedThimbleSubstructureCoordinateSystem(RotateToAxisInsertion)'.
                    if (export_descriptor == null) { export_descriptor = ""; }
                    export_descriptor = "RotateToMergedThimbleSubstructureCoordinateSystem" + "(" + export_descriptor + ")";
                    return matrixSubstructure;
                }
                // A NaN, infinite or all-zero substructure result is discarded; its descriptor is
                // cleared and the part's own calculation continues.
                export_descriptor = "";
            }

            // These settings are also used for getting the insertion axis
            bool rotateEveryTeeth = Config.ApplicationSettings.RotateRestorationsToZAxis || Config.ApplicationSettings.RotateAbutmentsToZAxis || Config.ApplicationSettings.RotateAbutmentsToImplantLibrary
                  || Config.ApplicationSettings.RotateAbutmentsToSecondaryAxis;
            // Tri-state flag that only the surgical-guide branch sets, to true or false. Null lets
            // the scan-data undo step at the end depend on its setting alone, false blocks that
            // step, and true forces it.
            bool? centerToDentalMidline = null;

            // Master switch for rotation. RotateNothingToZAxis clears it, and so does any
            // partial-framework tooth in the jaw when the matching setting is on. Clearing it also
            // clears rotateEveryTeeth and later blocks MoveToOrigin.
            bool rotateRestorationToZAxis = true;
            if (Config.ApplicationSettings.RotateNothingToZAxis)
            {
                rotateRestorationToZAxis = false;
            }
            else
            {
                // rotate to z axis is ok, but it has to be set back, if partial frameworks exist:
                if (Config.ApplicationSettings.RotateNothingToZAxisIfPartialFrameworkReconstructionTypeExists)
                {
                    if (this.Tooth != null && this.Tooth.Jaw != null)
                    {
                        // Any single partial-framework tooth anywhere in the jaw is enough to
                        // disable rotation for every part on that jaw.
                        if (this.Tooth.Jaw.Teeth.Any(tj => tj.ReconstructionType == ReconstructionType.PartialFramework) == true)
                        {
                            rotateRestorationToZAxis = false;
                        }
                    }
                }
            }

            if (rotateRestorationToZAxis == false)
            {
                rotateEveryTeeth = false;
            }

            // Selects the per-tooth occlusal-axis branch. It is always set for abutments. Other
            // parts qualify only under the listed rotation settings and only as single-tooth,
            // non-over-pressed parts on an abutment support without crown bottom, whose implant
            // type has no abutment.
            bool useTeethAxisMaybe;
            if (PartType == ToothPartType.Abutment)
            {
                useTeethAxisMaybe = true;
            }
            else if (((Config.ApplicationSettings.RotateAbutmentsApplyToSingleTeethOnImplants == true) && (rotateEveryTeeth == true))
                    || (Config.ApplicationSettings.RotateRestorationsToZAxis == true))
            {
                // Teeth.Count == 1 restricts this to single-tooth parts, so bridges never take the
                // per-tooth implant axis through this flag.
                useTeethAxisMaybe = ((Teeth.Count == 1) && (t1[ToothPartType.AbutmentSupport] != null) && (t1[ToothPartType.CrownBottom] == null) && (this.Tooth.ImplantTypeHasAbutment == false)
                    && (!ToothPartTypeCollection.OverPressed.Contains(PartType)));
            }
            else
            {
                useTeethAxisMaybe = false;
            }

            // Names the tooth whose telescope axis may define the rotation. It is the own tooth
            // for a primary telescope, or for a single non-over-pressed part on a
            // primary-telescope tooth.
            Tooth telescopedTooth = null;
            if (PartType == ToothPartType.PrimaryTelescope)
            {
                telescopedTooth = t1;
            }
            else if ((Teeth.Count == 1 && t1.ReconstructionType == ReconstructionType.PrimaryTelescope) && !(ToothPartTypeCollection.OverPressed.Contains(PartType)))
            {
                // single secondary telescope
                telescopedTooth = t1;
            }

            // For a bridge spanning several teeth this choice is recomputed and overrides the one
            // above. The first telescoped tooth along the jaw is taken after ToothSorter ordering.
            // It is cleared again when several exist and
            // RotateTelescopesToSecondaryAxisButNotTelescopeBridges is set, and it is null when
            // none exist.
            if (useTeethAxisMaybe == false && (!ToothPartTypeCollection.OverPressed.Contains(PartType))
                && bridgePart != null && bridgePart.Teeth.Count > 1)
            {
                // only makes sense if more than 1 tooth: a primary telescope on one of the teeth of the bridge defines the axis
                List<Tooth> telescopedTeeth = bridgePart.Teeth.Where(mt => mt.ReconstructionType == ReconstructionType.PrimaryTelescope && mt[ToothPartType.PrimaryTelescope] != null).ToList();

                if (telescopedTeeth.Count > 0)
                {
                    // Sorting along the jaw makes the choice of telescopedTeeth[0] independent of
                    // the order in which the bridge lists its teeth.
                    ToothSorter.SortTeethAlongJaw(telescopedTeeth);
                    telescopedTooth = telescopedTeeth[0];
                    // If more than one primary telescope is available on the bridge, do not rotate to the primary telescope axis
                    // but use the bridge axis to avoid a over-trimmed occlusal surface
                    if (telescopedTeeth.Count > 1 && Config.ApplicationSettings.RotateTelescopesToSecondaryAxisButNotTelescopeBridges)
                    {
                        telescopedTooth = null;
                    }
                }
                else
                {
                    telescopedTooth = null;
                }
            }

            // Surgical and fixation guides take their center from the guide top, falling back to
            // the extracted prosthesis mesh and then to this part when the candidate is missing or
            // has no triangles. This branch returns nothing itself: its matrix goes straight to
            // the MoveToOrigin and scan-data steps at the end, skipping the insertion-axis chain.
            if (PartType == ToothPartType.MergedSurgicalGuide || PartType == ToothPartType.MergedFixationGuide || PartType == ToothPartType.SurgicalGuideTop)
            {
                ToothPart tpInfo = this;
                if (Tooth != null)
                {
                    // Without a tooth, tpInfo stays this part, so the center and reference come
                    // from the guide itself.
                    tpInfo = Tooth[ToothPartType.SurgicalGuideTop];
                    if (tpInfo == null)
                    {
                        // Export of 'Preplanning SG' results
                        tpInfo = Tooth[ToothPartType.DualScanExtractedProsthesisMesh];
                    }
                    if ((tpInfo == null) || (tpInfo.TriangleCount==0))
                    {
                        tpInfo = this;
                    }
                }
                referrencePart = tpInfo;

                center = tpInfo.GetCenter();                
                matrix = Matrix4.Identity;          // no rotation in beginning
                export_descriptor = "";             // do not use it

                // SurgicalGuideRotateOutputToZAxis is tri-state. Null keeps tooth/jaw scene
                // coordinates and blocks the scan-data undo. True rotates the occlusal axis onto
                // +Z about the guide center. False disables rotation and forces the scan-data undo
                // through centerToDentalMidline.
                if (Config.ApplicationSettings.SurgicalGuideRotateOutputToZAxis == null)
                {
                    centerToDentalMidline = false;
                    rotateRestorationToZAxis = false; // export in tooth / jaw sceneobject
                }
                else if (Config.ApplicationSettings.SurgicalGuideRotateOutputToZAxis == true)
                {
                    centerToDentalMidline = false;
                    rotateRestorationToZAxis = true;
                    Vec3 vAxisO = AxisOcclusal;
                    // there are no settings for surgical guides available, so try to also take bottom part since this defines the settings for surgical guides
                    if (vAxisO.isNaN_Or_Infinity || vAxisO.isZeroVector)
                    {
                        if (Tooth != null)
                        {
                            var part = Tooth[ToothPartType.SurgicalGuideBottom];
                            if (part != null)
                            {
                                vAxisO = part.AxisOcclusal;
                            }
                        }
                    }

                    if (!vAxisO.isNaN_Or_Infinity && !vAxisO.isZeroVector)
                    {
                        // there is a axisO available, rotate this vector to axis z and use this matrix for future rotation
                        matrix = Matrix4.Rotation(vAxisO, Vec3.AxisZ, center);
                        // With no usable axis, the matrix stays identity and the descriptor stays
                        // empty, so the later scan-data labelling decides the final descriptor.
                        export_descriptor = "RotateToSurgicalGuideAxis";
                    }
                    else export_descriptor = "";
                }
                else
                {
                    // Surgical guide: Rotate to teeth is false
                    rotateRestorationToZAxis = false;
                    rotateEveryTeeth = false;
                    centerToDentalMidline = true;
                }
            }
            else if (t1[ToothPartType.OrthoSegmentedTooth] != null || t1[ToothPartType.OrthoPlannedTooth] != null)
            {
                // brackets and attachments: We need the matrix on load to get the original placement
                if (this.PartType == ToothPartType.OrthoBracket || this.PartType == ToothPartType.Attachment)
                {
                    // Ortho brackets and attachments invert their world pose combined with the
                    // AttachmentMatrixOnLoad mesh data, which returns them to their placement at
                    // load. A missing entry defaults to zero, so the check below catches it. Other
                    // part types on ortho teeth skip all rotation and keep the identity matrix.
                    Matrix4 m0 = this.GetMeshData_Matrix4("AttachmentMatrixOnLoad").GetValueOrDefault(Matrix4.Zero) * MatrixToWorld;
                    // When saving relative to scan data is configured, or the load matrix is
                    // unusable, the scan-data part's LoadToothPartMatrix times its world matrix is
                    // inverted instead. Without a scan-data part, the identity is inverted.
                    if (Config.ApplicationSettings.OrthoBracketsSavedRelativeToScanData || m0.isNaN_Or_Infinity || m0.isZero)
                    {
                        // placement relative to the scan data of the jaw
                        Matrix4 m0a = Matrix4.Identity;
                        var scanDataPart = this.Tooth.GetPartByType(ToothPartTypeCollection.ScanDataOfJaw);
                        if (scanDataPart != null)
                        {
                            m0a = scanDataPart.GetMeshData_Matrix4("LoadToothPartMatrix").GetValueOrDefault(Matrix4.Identity) *
                                scanDataPart.MatrixToWorld;
                        }

                        return m0a.Inverse();
                    }
                    else
                    {                      
                        return m0.Inverse();
                    }
                }
            }
            else if (((rotateRestorationToZAxis == true) && VertexCount > 0 && (Config.ApplicationSettings.RotateRestorationsToZAxis || (rotateEveryTeeth && rotateRestorationToZAxis && useTeethAxisMaybe || 
                (telescopedTooth != null && Config.ApplicationSettings.RotateTelescopesToSecondaryAxis)))) ||
                // NOTE: the Config.ApplicationSettings.RotateDentureTeethToDentureBase parameter is only used for denture teeth
                (Config.ApplicationSettings.RotateDentureTeethToDentureBase && isAdaptedProstheticBaseOrInTooth))
            {
                // rotate long axis/main axis of the tooth to the z

                // axisInsertion: a vector in "direction" of long axis of tooth - not checked yet, we need insertion direction only
                Vec3 axisInsertion = Vec3.AxisZ; // default, is overwritten later
                // The default axis is +Z. For parts on a bridge, Tooth.AxisInsertionForBridge
                // gives the common insertion axis, which the branches below may replace.
                // bridgePart is null for an adapted prosthetic base.
                if (bridgePart != null)
                {
                    // needed for MergedBridges, base plates etc.
                    axisInsertion = Tooth.AxisInsertionForBridge(bridgePart);
                }

                // Telescope branch: rotate to the telescoped tooth's AxisTelescope about the
                // telescope part's center. The bridge, when present, stays the reference part for
                // the midline and longest-axis steps.
                if (telescopedTooth != null && Config.ApplicationSettings.RotateTelescopesToSecondaryAxis)
                {
                    // use secondary telescope and rotate to this telescope instead of to whole bridge
                    ToothPart telescopedPart = telescopedTooth[ToothPartType.PrimaryTelescope];
                    if (telescopedPart == null && this.PartType == ToothPartType.PrimaryTelescope)
                    {
                        telescopedPart = this;
                    }
                    if (telescopedPart != null)
                    {
                        if (bridgePart != null)
                        {
                            referrencePart = bridgePart;
                        }
                        else
                        {
                            referrencePart = telescopedPart;
                        }

                        center = telescopedPart.GetCenter();
                    }

                    // If AxisTelescope is NaN, infinite or zero, the telescope's occlusal axis is
                    // tried, then the tooth's insertion axis.
                    axisInsertion = telescopedTooth.AxisTelescope;
                    export_descriptor = "RotateToAxisTelescope";
                    if (axisInsertion.isNaN_Or_Infinity || axisInsertion.isZeroVector)
                    {
                        // AxisTelescope is NaN, try to use AxisOcclusal
                        if (telescopedPart != null)
                        {
                            Vec3 occlusalAxisDir;
                            occlusalAxisDir = telescopedPart.AxisOcclusal;
                            // Only NaN and infinity are tested here. A zero occlusal axis is
                            // therefore accepted with the descriptor still
                            // 'RotateToAxisTelescope', and EarlyOut later replaces it with the
                            // production direction.
                            if (!occlusalAxisDir.isNaN_Or_Infinity)
                            {
                                axisInsertion = telescopedPart.AxisOcclusal;                                
                            }
                            else if (telescopedTooth != null)
                            {
                                axisInsertion = telescopedTooth.AxisInsertion;
                                export_descriptor = "RotateToAxisInsertion";
                            }
                        }
                    }
                }
                else if (rotateEveryTeeth == true && useTeethAxisMaybe == true)
                {
                    // Per-tooth branch: starts from the own occlusal axis. Depending on settings
                    // it then prefers the abutment support, a manual screw channel, the implant
                    // library or abutment axes.
                    axisInsertion = AxisOcclusal;                    
                    if (this.Tooth != null)
                    {
                        export_descriptor = "RotateToAxisO";
                        Vec3 occlusalAxisDir = axisInsertion;

                        // With an abutment support, the support becomes reference and center and
                        // its occlusal axis the candidate. The implant counts as a manual screw
                        // channel when its implant type says so or when the support ran
                        // SetScrewChannelProcessor.
                        var abutmentSupport = this.Tooth[ToothPartType.AbutmentSupport];
                        bool isImplantWithManualScrewChannel = false;
                        if (abutmentSupport != null)
                        {
                            referrencePart = abutmentSupport;
                            occlusalAxisDir = abutmentSupport.AxisOcclusal;
                            center = referrencePart.GetCenter();
                            isImplantWithManualScrewChannel = this.Tooth.ImplantTypeForManualScrewChannelDefinition ||
                                abutmentSupport.GetProcessorsUsed("PritaTracessors.SetScrewChannelProcessor");
                            // For manual screw channels, the channel bottom's occlusal axis
                            // replaces the support axis only when it is finite, non-zero, and
                            // differs from the support axis beyond the 0.01 tolerance of isEqual.
                            // When the jaw's oldest history token has EngineBuild above 7090, that
                            // difference is also reported as an error.
                            if (isImplantWithManualScrewChannel && this.Tooth[ToothPartType.AbutmentScrewChannelManualBottom] != null)
                            {
                                // ImplantWithManualScrewChannel: The rotation to the last canal is applied using this tooth parts
                                // The function GetManualScrewChannelSegmentationPositionFromItsBottom now
                                // provides the same OccAxis for all sides of the central channel.
                                Vec3 OccAxisCentral = this.Tooth[ToothPartType.AbutmentScrewChannelManualBottom].AxisOcclusal;
                                if (!OccAxisCentral.isNaN_Or_Infinity)
                                {
                                    OccAxisCentral = this.Tooth[ToothPartType.AbutmentScrewChannelManualBottom].AxisOcclusal;
                                    if (!OccAxisCentral.isZeroVector)
                                    {
                                        // Detect old DTIs
                                        Vec3 OccAxis = abutmentSupport.AxisOcclusal;
                                        if (!OccAxis.isEqual((this.Tooth[ToothPartType.AbutmentScrewChannelManualBottom].AxisOcclusal),0.01))
                                        {
                                            if (this.Tooth.Jaw != null && this.Tooth.Jaw.JawSceneHistoryTokenOldest.EngineBuild > 7090)
                                            {
                                                DentalConfig.ErrorReporting.HandleException(
                                                    new Exception("AbutmentScrewChannelManualBottom.AxisOcclusal should be same as AbutmentSupport.AxisOcclusal since fix of ticket 12408"),
                                                    true);
                                            }
                                            OccAxisCentral = this.Tooth[ToothPartType.AbutmentScrewChannelManualBottom].AxisOcclusal;
                                            occlusalAxisDir = OccAxisCentral.GetNormalized();
                                        }                                        
                                    }
                                }
                            }

                            // Implant-library rotation returns directly. The inverse of the stored
                            // ImplantMatrixOnFileLoad times the support's world matrix brings the
                            // implant back to its library pose. A missing entry defaults to zero
                            // and is rejected, and the axis logic below then runs instead.
                            if (Config.ApplicationSettings.RotateAbutmentsToImplantLibrary && !isImplantWithManualScrewChannel)
                            {
                                // axis occlusal and center are not relevant here - since we use implant library information
                                // default is that the implant is rotated to its standard position based on the
                                // implant library.
                                Matrix4 matImplantFromFileLoad = this.Tooth[ToothPartType.AbutmentSupport].GetMeshData_Matrix4("ImplantMatrixOnFileLoad").GetValueOrDefault(Matrix4.Zero);
                                if ((matImplantFromFileLoad.isZero == false) && (matImplantFromFileLoad.isNaN_Or_Infinity == false))
                                {
                                    Matrix4 resMatrix;
                                    resMatrix = (matImplantFromFileLoad * this.Tooth[ToothPartType.AbutmentSupport].MatrixToWorld).Inverse();

                                    // Post rotation on top of the implant library?
                                    export_descriptor = "RotateToImplantLibrary";
                                    // Optional post rotations about X, Y and Z are given in
                                    // degrees and converted to radians; for example 90 becomes
                                    // 90/180*π = π/2. Each rotation turns about the point
                                    // resMatrix*origin, and the descriptor records the angles,
                                    // e.g. 'RotateToImplantLibraryWithAng(0,0,15)'.
                                    if (Config.ApplicationSettings.RotateAbutmentsToImplantLibraryPostRotationAngleX != 0
                                    || Config.ApplicationSettings.RotateAbutmentsToImplantLibraryPostRotationAngleY != 0
                                    || Config.ApplicationSettings.RotateAbutmentsToImplantLibraryPostRotationAngleZ != 0)
                                    {                                        
                                        Vec3 center2 = Vec3.Zero;
                                        Matrix4 mPost = Matrix4.Rotation(Vec3.AxisX, Config.ApplicationSettings.RotateAbutmentsToImplantLibraryPostRotationAngleX / 180 * Math.PI, resMatrix * center2) *
                                                Matrix4.Rotation(Vec3.AxisY, Config.ApplicationSettings.RotateAbutmentsToImplantLibraryPostRotationAngleY / 180 * Math.PI, resMatrix * center2) *
                                                Matrix4.Rotation(Vec3.AxisZ, Config.ApplicationSettings.RotateAbutmentsToImplantLibraryPostRotationAngleZ / 180 * Math.PI, resMatrix * center2);
                                        // The post rotation is appended after resMatrix. With all
                                        // three angles zero, resMatrix is returned as is with
                                        // descriptor 'RotateToImplantLibrary'.
                                        resMatrix = resMatrix * mPost;
                                        // Calculate the post rotation for the facial cut in ModelBuilder
                                        productionDirection = mPost.MultDirMatrix(productionDirection);
                                        export_descriptor =
                                            "RotateToImplantLibraryWithAng(" +
                                            Config.ApplicationSettings.RotateAbutmentsToImplantLibraryPostRotationAngleX.ToString() + "," +
                                            Config.ApplicationSettings.RotateAbutmentsToImplantLibraryPostRotationAngleY + "," +
                                            Config.ApplicationSettings.RotateAbutmentsToImplantLibraryPostRotationAngleZ + ")";
                                    }
                                    return resMatrix;
                                }
                            }
                        }
                        else
                        {
                            // without abutment support the abutment bottom defines the axis
                            if (this.Tooth[ToothPartType.AbutmentBottom] != null)
                            {
                                // Same manual-screw-channel test as for the support, applied to
                                // the abutment bottom, whose axis and center replace the defaults.
                                isImplantWithManualScrewChannel = this.Tooth.ImplantTypeForManualScrewChannelDefinition ||
                                    this.Tooth[ToothPartType.AbutmentBottom].GetProcessorsUsed("PritaTracessors.SetScrewChannelProcessor");
                                occlusalAxisDir = this.Tooth[ToothPartType.AbutmentBottom].AxisOcclusal;
                                center = this.Tooth[ToothPartType.AbutmentBottom].GetCenter();
                                export_descriptor = "RotateToAbutmentBottomAxisO";
                            }
                        }

                        // Secondary-axis setting: a finite, non-zero abutment-top axis wins and
                        // jumps straight to EarlyOut, skipping the assignments that would
                        // overwrite it. Otherwise the tooth's insertion axis is used, and if that
                        // is NaN or infinite, the collected occlusal direction.
                        if (Config.ApplicationSettings.RotateAbutmentsToSecondaryAxis)
                        {
                            // use "abutment top" axis if available
                            ToothPart abutmentTop = this.Tooth[ToothPartType.AbutmentTop];
                            if (abutmentTop != null)
                            {
                                Vec3 occlusalAxisDirAbutment;
                                occlusalAxisDirAbutment = abutmentTop.AxisOcclusal;
                                if (!occlusalAxisDirAbutment.isNaN_Or_Infinity)
                                {
                                    occlusalAxisDirAbutment = abutmentTop.AxisOcclusal;
                                    if (!occlusalAxisDirAbutment.isZeroVector)
                                    {
                                        axisInsertion = abutmentTop.AxisOcclusal;
                                        export_descriptor = "RotateToAbutmentAxis";
                                        goto EarlyOut;
                                    }
                                }
                            }

                            // implants without abutment support: Use implant axis
                            Vec3 occlusalAxisDirIns;
                            occlusalAxisDirIns = this.Tooth.AxisInsertion;
                            if (!occlusalAxisDirIns.isNaN_Or_Infinity)
                            {
                                axisInsertion = this.Tooth.AxisInsertion;
                                export_descriptor = "RotateToAxisInsertion";
                            }
                            else
                            {
                                axisInsertion = occlusalAxisDir;
                                if (isImplantWithManualScrewChannel == true)
                                {
                                    export_descriptor = "RotateToAxisImplantManual";
                                }
                                else
                                {
                                    export_descriptor = "RotateToAxisImplant";
                                }
                            }
                        }
                        else if (Config.ApplicationSettings.RotateRestorationsToZAxis == true || Config.ApplicationSettings.RotateAbutmentsToZAxis == true ||
                          (isImplantWithManualScrewChannel == true && abutmentSupport != null && Config.ApplicationSettings.RotateAbutmentsToImplantLibrary == true))
                        {
                            // axisInsertion is already the abutment or restoration axis!
                            axisInsertion = occlusalAxisDir;
                            // This branch applies when restorations or abutments rotate to Z, or
                            // when a manual-screw-channel implant with support uses the library
                            // setting; the collected occlusal direction then becomes the axis. If
                            // no condition holds, axisInsertion keeps the own AxisOcclusal with
                            // 'RotateToAxisO'.
                            if (isImplantWithManualScrewChannel)
                            {
                                export_descriptor = "RotateToAxisImplantManual";
                            }
                            else
                            {
                                export_descriptor = "RotateToAxisImplant";
                            }
                        }
                    }
                }

                else if (PartType == ToothPartType.OverPressed)
                {
                    // Over-pressed parts simply use their own occlusal axis.
                    axisInsertion = AxisOcclusal;
                    export_descriptor = "RotateToAxisInsertion";
                }
                else if (PartType == ToothPartType.AdaptedProstheticBase || PartType == ToothPartType.ProstheticBase || PartType == ToothPartType.ProstheticMonoblock
                    || ToothPartType.ProstheticBaseWithTeeth == PartType)
                {
                    // Denture bases keep +Z with an empty descriptor when rotation is disabled.
                    // They use the negated occlusal axis for upside-down output, and the occlusal
                    // axis otherwise.
                    if (Config.ApplicationSettings.RotateDentureBaseToZAxisDisabled)
                    {
                        axisInsertion = Vec3.AxisZ;
                        export_descriptor = "";
                    }
                    else if (Config.ApplicationSettings.RotateDentureToZAxisUpsideDown)
                    {
                        axisInsertion = -AxisOcclusal;
                        export_descriptor = "RotateToAxisInsertionUpsideDown";
                    }
                    else
                    {
                        axisInsertion = AxisOcclusal;
                        export_descriptor = "RotateToAxisInsertion";
                    }

                    referrencePart = this;
                    // Other denture parts use their tooth's adapted base, then monoblock, then
                    // base-with-teeth, as reference part and center source.
                    if (referrencePart.PartType != ToothPartType.AdaptedProstheticBase && this.Tooth != null)
                    {
                        ToothPart prostheticBase = this.Tooth[ToothPartType.AdaptedProstheticBase];
                        if (prostheticBase == null)
                        {
                            prostheticBase = this.Tooth[ToothPartType.ProstheticMonoblock];
                        }
                        if (prostheticBase == null)
                        {
                            prostheticBase = this.Tooth[ToothPartType.ProstheticBaseWithTeeth];
                        }
                        if (prostheticBase != null)
                        {
                            referrencePart = prostheticBase;
                        }
                    }                       
                    if (referrencePart != null)
                    {
                        if (referrencePart.PartType == ToothPartType.AdaptedProstheticBase)
                        {
                            // the production center of the adapted prosthetic base is stored once and reused afterwards
                            var pbac = referrencePart.GetMeshData_Point("ProstheticBaseAdaptCenterForProduction", true);
                            // A missing or NaN stored center is computed once and written back
                            // into the base's mesh data. Later calls reuse it unchanged, even if
                            // the base geometry changes afterwards.
                            center = (pbac == null) ? Vec3.NaN : pbac.Value;
                            if (center.isNaN_Or_Infinity)
                            {
                                center = referrencePart.GetCenter();
                                referrencePart.SetMeshData_Point("ProstheticBaseAdaptCenterForProduction", center, true);
                            }
                        }
                        else
                        {
                            center = referrencePart.GetCenter();
                        }
                    }                        
                }
                else if (PartType == ToothPartType.ProstheticTooth || isAdaptedProstheticBaseOrInTooth)
                {
                    // Denture teeth: with RotateDentureTeethToDentureBase and an adapted base on
                    // the tooth, the base's full result is returned, with descriptors joined by a
                    // semicolon, e.g. 'RotateToAxisInsertion;RotateToDentureBase'. Otherwise the
                    // own occlusal axis is used.
                    if (Config.ApplicationSettings.RotateDentureBaseToZAxisDisabled)
                    {
                        axisInsertion = Vec3.AxisZ;
                        export_descriptor = "";
                    }
                    else
                    {
                        if (Config.ApplicationSettings.RotateDentureTeethToDentureBase && t1[ToothPartType.AdaptedProstheticBase] != null)
                        {
                            export_descriptor = "RotateToDentureBase";
                            string export_descriptor2;
                            Matrix4 m2 = t1[ToothPartType.AdaptedProstheticBase].CalculateMatrixToProductionCoordinateSystem(out export_descriptor2);
                            export_descriptor = export_descriptor2 + ";" + export_descriptor;
                            return m2;
                        }
                        axisInsertion = AxisOcclusal;
                        export_descriptor = "RotateToToothAxis";
                    }
                }
                else
                {
                    // Crown-like parts on a post-and-core tooth with a non-empty post-and-core
                    // part return that part's result, with descriptor
                    // '<inner>;RotateToPostAndCore'. The post-and-core part itself is excluded, so
                    // this does not recurse onto itself.
                    if (t1.ImplantType == ImplantType.PostAndCore && this.PartType != ToothPartType.PostAndCore && t1[ToothPartType.PostAndCore] != null && t1[ToothPartType.PostAndCore].TriangleCount > 0)
                    {
                        // special case: if we have a post and core crown then the post is used to determine the axis.
                        if (PartType == ToothPartType.MergedTooth || PartType == ToothPartType.CrownBottom || PartType == ToothPartType.PostBottom
                            || PartType == ToothPartType.CrownBottom || PartType == ToothPartType.InlayBottom)
                        {
                            export_descriptor = "RotateToPostAndCore";
                            string export_descriptor2;
                            Matrix4 m2 = t1[ToothPartType.PostAndCore].CalculateMatrixToProductionCoordinateSystem(out export_descriptor2);
                            export_descriptor = export_descriptor2 + ";" + export_descriptor;
                            return m2;
                        }
                    }
                    // The post-and-core part rotates its own bridge insertion axis about its own
                    // center.
                    if (PartType == ToothPartType.PostAndCore)
                    {
                        // For loading a PostAndCore from file the restorations axis is used instead
                        axisInsertion = Tooth.AxisInsertionForBridge(this);
                        center = GetCenter();
                        export_descriptor = "RotateToAxisInsertion";
                    }
                    else
                    {
                        // General case: the insertion axis is first computed from this part.
                        // Thimble or offset substructures remain their own reference; other parts
                        // take the tooth's merged bridge or waxup, and the axis is recomputed from
                        // it.
                        axisInsertion = Tooth.AxisInsertionForBridge(this);
                        export_descriptor = "RotateToAxisInsertion";

                        if (this.Tooth != null)
                        {
                            if (PartType == ToothPartType.MergedThimbleSubstructure)
                            {
                                referrencePart = this;
                            }
                            else if (PartType == ToothPartType.MergedOffsetSubstructure)
                            {
                                referrencePart = this;
                            }
                            else
                            {
                                referrencePart = this.Tooth.GetPartByType(ToothPartTypeCollection.MergedBridgesOrWaxups);
                            }
                            // The merged-part fallback only supplies the center; the axis stays
                            // the one computed from this part.
                            if (referrencePart == null)
                            {
                                referrencePart = this.Tooth.GetPartByType(ToothPartTypeCollection.MergedParts);
                            }
                            else
                            {
                                axisInsertion = Tooth.AxisInsertionForBridge(referrencePart);
                            }
                            if (referrencePart != null)
                            {
                                center = referrencePart.GetCenter();
                            }
                        }
                    }
                }


            // Every path of the rotation branch ends here. A NaN, infinite or zero axis leaves the
            // identity matrix and clears the descriptor. Otherwise the axis is rotated onto
            // productionDirection about center.
            EarlyOut:
                matrix = Matrix4.Identity;
                if ((axisInsertion.isNaN_Or_Infinity) || axisInsertion.isZeroVector)
                {
                    axisInsertion = productionDirection;
                    export_descriptor = "";
                }
                else
                {
                    // calculate matrix that rotates axisInsertion vector on standard production direction
                    matrix = Matrix4.Rotation(axisInsertion, productionDirection, center);                    
                    // A real rotation (not identity, axis not nearly parallel, dot below 0.9999)
                    // with no descriptor set is reported as an error, and 'RotateToAxisInsertion'
                    // is used so the export still names the rotation.
                    if (matrix.isIdentity == false && (axisInsertion.Dot(productionDirection) < 0.9999))
                    {
                        if (export_descriptor == "")
                        {
                            DentalConfig.ErrorReporting.HandleException(new Exception("export_descriptor was empty in this case, please define above the source of axisInserion"), true);
                            export_descriptor = export_descriptor + "RotateToAxisInsertion";
                        }
                    }
                }

                // Ensures that at most one in-plane refinement, dental midline or longest axis, is
                // applied after the axis rotation.
                bool matrixDone = false;

                // Midline alignment needs a reference part that spans several teeth or is a merged
                // bridge or waxup. The direction comes from mesh data on this part (slot _0, then
                // _1), then on the tooth's merged bridge, merged tooth or merged part, unless that
                // is this part.
                if (Config.ApplicationSettings.RotateRestorationsToDentalMidline != RotateRestorationsToMesialMidlineType.Disabled && referrencePart != null)
                {
                    // only makes sense if more than 1 tooth or a merged bridge
                    if ((referrencePart.Teeth.Count > 1) || ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(referrencePart.PartType))
                    {
                        Vec3? dvm0 = GetMeshData_Direction("SubObject_EstimatedDirectionOfDentalMidline_0", true);
                        Vec3 vDentalMidline = dvm0 != null ? dvm0.Value : Vec3.Zero;
                        if (vDentalMidline.isNaN_Or_Infinity || vDentalMidline.isZeroVector)
                        {
                            dvm0 = GetMeshData_Direction("SubObject_EstimatedDirectionOfDentalMidline_1", true);
                            vDentalMidline = (dvm0 != null) ? dvm0.Value : Vec3.Zero;
                        }

                        if (vDentalMidline.isNaN_Or_Infinity || vDentalMidline.isZeroVector)
                        {
                            if (this.Tooth != null)
                            {
                                var theT = this.Tooth.GetPartByType(ToothPartTypeCollection.MergedBridgesOrWaxups);
                                if (theT == null)
                                {
                                    theT = this.Tooth.GetPartByType(ToothPartType.MergedTooth);
                                }
                                if (theT == null)
                                {
                                    theT = this.Tooth.GetPartByType(ToothPartTypeCollection.MergedParts);
                                }
                                if ((theT != null) && !ReferenceEquals(theT, this))
                                {
                                    if (vDentalMidline.isNaN_Or_Infinity || vDentalMidline.isZeroVector)
                                    {
                                        dvm0 = theT.GetMeshData_Direction("SubObject_EstimatedDirectionOfDentalMidline_0", true);
                                        vDentalMidline = dvm0 != null ? dvm0.Value : Vec3.Zero;
                                    }
                                    if (vDentalMidline.isNaN_Or_Infinity || vDentalMidline.isZeroVector)
                                    {
                                        dvm0 = theT.GetMeshData_Direction("SubObject_EstimatedDirectionOfDentalMidline_1", true);
                                        vDentalMidline = dvm0 != null ? dvm0.Value : Vec3.Zero;
                                    }
                                }
                            }
                        }
                        // The midline is projected onto the plane perpendicular to the insertion
                        // axis. Its cross product with the axis gives x and the projection gives
                        // y, both mapped through the current rotation; the rotated insertion axis
                        // becomes z.
                        if (!(vDentalMidline.isNaN_Or_Infinity || vDentalMidline.isZeroVector))
                        {
                            vDentalMidline = vDentalMidline.ProjectThisVectorOnPlaneWithGivenNormal(axisInsertion);
                            Vec3 vDentalMidlineProjN = vDentalMidline.GetNormalized();
                            if ((!(vDentalMidlineProjN.isNaN_Or_Infinity || vDentalMidlineProjN.isZeroVector)))
                            {
                                if ((export_descriptor == null) || (export_descriptor == ""))
                                {
                                    export_descriptor = "";
                                }
                                else
                                {
                                    export_descriptor = export_descriptor + ",";
                                }
                                export_descriptor = export_descriptor + "RotateToDentalMidline";
                                if (referrencePart == null)
                                {
                                    referrencePart = this;
                                }

                                Vec3 xaxis = matrix.MultDirMatrix(vDentalMidlineProjN.Cross(axisInsertion));
                                Vec3 xaxisN = xaxis.GetNormalized();

                                Vec3 yaxis = matrix.MultDirMatrix(vDentalMidlineProjN);

                                Trace.Assert((int)Config.ApplicationSettings.RotateRestorationsToDentalMidline >= 1
                                    || !((int)Config.ApplicationSettings.RotateRestorationsToDentalMidline > 4));

                                // Each pass turns the in-plane axes by 90 degrees, (x, y) becoming
                                // (y, -x). A setting value of 3 runs two passes, giving (-x, -y),
                                // i.e. 180, and the descriptor becomes e.g.
                                // 'RotateToAxisInsertion,RotateToDentalMidline180'. Value 1 runs
                                // no pass and adds no number.
                                int counter = 0;
                                for (int entry = 2; entry <= (int) Config.ApplicationSettings.RotateRestorationsToDentalMidline; entry++)
                                {
                                    Vec3 tmp = -xaxisN;
                                    xaxisN = yaxis;
                                    yaxis = tmp;
                                    counter = counter + 90;
                                }
                                if (counter > 0)
                                {
                                    export_descriptor = export_descriptor + counter.ToString();
                                }

                                Vec3 tsx = xaxisN;
                                Vec3 tsy = yaxis;
                                Vec3 zaxis = matrix.MultDirMatrix(axisInsertion);
                                // tt is built from the three axes; the asserts check that the
                                // frame is right-handed (Det3 > 0) and nearly orthogonal.
                                Matrix4 tt = Matrix4.TransformationFromCoordinateSystem(tsx, tsy, zaxis.GetNormalized());

                                Trace.Assert(tt.Det3 > 0);

                                Trace.Assert(Math.Abs(tt.EstimateNonOrthogonality3(true)) < 0.001);

                                // Translating by -center, applying tt and translating back makes
                                // the refinement act about center, so the point chosen above stays
                                // fixed.
                                matrix = matrix * (Matrix4.Translation(-center) * tt * Matrix4.Translation(center));

                                matrixDone = true;
                            }
                        }
                        else
                        {
                            // With no midline data found anywhere, this is reported and matrixDone
                            // stays false, so the longest-axis refinement may still run.
                            DentalConfig.ErrorReporting.HandleException(
                                new Exception("RotateRestorationsToDentalMidline setting was configured for ToothPart that has no meta data EstimatedDirectionOfDentalMidline. PartType=" + PartType.ToString()), false);
                        }
                    }
                }

                // Longest-axis refinement: an oriented XY box of the reference part around the
                // insertion axis is transformed by the current matrix, and its first two axes
                // become the new x and y.
                if (!matrixDone &&
                    Config.ApplicationSettings.RotateRestorationsToLongestAxis != RotateRestorationsToLongestAxisType.Disabled && referrencePart != null)
                {
                    // only makes sense if more than 1 tooth or a merged bridge
                    if ((referrencePart.Teeth.Count > 1) || ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(referrencePart.PartType))
                    {
                        if ((export_descriptor == null) || (export_descriptor == ""))
                        {
                            export_descriptor = "";
                        }
                        else
                        {
                            export_descriptor = export_descriptor + ",";
                        }
                        export_descriptor = export_descriptor + "RotateToLongestAxis";

                        if (referrencePart == null)
                        {
                            referrencePart = this;
                        }

                        OBox3 box;
                        box = referrencePart.GetBoundingBoxO_XY(axisInsertion);

                        // now rotate this way.
                        box = box.GetTransformed(matrix);

                        Vec3 u = box.GetAxis(0);
                        Vec3 v = box.GetAxis(1);

                        Matrix4 transformation = Matrix4.Identity;
                        // u and v are swapped, with the new v negated to keep handedness, when
                        // exactly one of 'u shorter than v' and 'setting greater than Disabled'
                        // holds. With the setting above Disabled, the longer box axis therefore
                        // ends up as v.
                        if (u.Length < v.Length ^ (Config.ApplicationSettings.RotateRestorationsToLongestAxis > RotateRestorationsToLongestAxisType.Disabled))
                        {
                            Vec3 tmp = u;
                            u = v;
                            v = -tmp;
                        }

                        u.Normalize();
                        v.Normalize();

                        // for a single tooth u or v may be empty, then the rotation done above is not modified
                        if (v.Length > 0 && u.Length > 0)
                        {
                            Vec3 zaxis = box.GetAxis(2);
                            Vec3 xaxis = u;
                            Vec3 yaxis = v;
                            transformation = Matrix4.TransformationFromCoordinateSystem(xaxis, yaxis, zaxis.GetNormalized());
                        }
                        
                        // Applied about center like the midline step. The descriptor already holds
                        // 'RotateToLongestAxis', even when transformation stayed identity.
                        matrix = matrix * (Matrix4.Translation(-center) * transformation * Matrix4.Translation(center));
                        matrixDone = true;
                    }
                }
            }
            else
            {
                // Parts that meet no rotation condition keep the identity matrix and an empty
                // descriptor.
                export_descriptor = "";
            }

            // MoveToOrigin translates the reference part's rotated location, bc, to the origin by
            // appending a translation by -bc. It is skipped whenever rotateRestorationToZAxis was
            // cleared above.
            if (Config.ApplicationSettings.MoveRestorationsToOrigin && rotateRestorationToZAxis)
            {
                if (referrencePart == null)
                {
                    referrencePart = this;
                }
                Vec3 bc = matrix * referrencePart.Location;
                matrix = matrix * Matrix4.Translation(-bc);
                if ((export_descriptor == null) || (export_descriptor == ""))
                {
                    export_descriptor = "";
                }
                else
                {
                    export_descriptor = export_descriptor + ",";
                }

                export_descriptor = export_descriptor + "MoveToOrigin";
            }

            Matrix4 mcs = Matrix4.Zero;
            bool jawScanDataOrientationMatrixIsTiltProjectMatrix = false;

            // mcs is the scan-data-to-scene matrix; the out flag only selects between the
            // 'UsingScanMatrix' and 'UsingJawMatrix' labels below.
            mcs = CalculateMatrixFromScanDataToScene(out jawScanDataOrientationMatrixIsTiltProjectMatrix);

            // This step runs only when no earlier step was recorded. Prefixing the inverse of mcs
            // undoes the scan-data orientation and is labelled 'RotateToScanData'. If mcs is NaN,
            // zero or identity, the matrix is unchanged and 'WasInScanDataCS' is recorded instead.
            if (export_descriptor == "" || export_descriptor == null)
            {
                if (Config.ApplicationSettings.RotateRestorationsToZAxisUndoScanDataOrientationIfDisabled || centerToDentalMidline == true)
                {
                    if (this.Jaw != null && (centerToDentalMidline != false))
                    {
                        if ((mcs.isNaN_Or_Infinity == false) && (mcs.isZero == false) && mcs.isIdentity == false)
                        {
                            matrix = mcs.Inverse() * matrix;

                            if ((export_descriptor == null) || (export_descriptor == ""))
                            {
                                export_descriptor = "";
                            }
                            else
                            {
                                export_descriptor = export_descriptor + ",";
                            }

                            export_descriptor = export_descriptor + "RotateToScanData";
                        }
                        else
                        {
                            if ((export_descriptor == null) || (export_descriptor == ""))
                            {
                                export_descriptor = "";
                            }
                            else
                            {
                                export_descriptor = export_descriptor + ",";
                            }

                            export_descriptor = export_descriptor + "WasInScanDataCS";
                        }
                    }
                }
            }

            // mark results that are still in the scan data coordinate system
            if (this.Jaw != null)
            {
                // An unusable mcs is treated as identity. A result that cancels the scan-to-scene
                // matrix marks the part as exported in scan-data coordinates, ending the
                // descriptor with e.g. 'UsingScanMatrix,ResultIsInScanDataCS'. With identity mcs,
                // an identity result also qualifies.
                Matrix4 msnz = mcs;
                msnz = (msnz.isNaN_Or_Infinity || msnz.isZero) ? Matrix4.Identity : msnz;
                if ((matrix * msnz).isAlmostEqual(Matrix4.Identity) || matrix.isAlmostEqual(msnz.Inverse()))
                {
                    if ((export_descriptor == null) || (export_descriptor == ""))
                    {
                        export_descriptor = "";
                    }
                    else
                    {
                        export_descriptor = export_descriptor + ",";
                    }

                    if (jawScanDataOrientationMatrixIsTiltProjectMatrix == false) {
                        export_descriptor = export_descriptor + "UsingScanMatrix,";
                    }
                    else
                    {
                        export_descriptor = export_descriptor + "UsingJawMatrix,";
                    }

                    export_descriptor = export_descriptor + "ResultIsInScanDataCS";
                }
            }

            // The trace records the part, the reference part used for the center if any, the
            // center, and the final matrix.
            if (referrencePart == null)
            {
                System.Diagnostics.Trace.WriteLine("MatrixToProductionCalledFor:" + this.ToString() + " (noCenter)  rotMat=" + matrix.ToString());
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("MatrixToProductionCalledFor:" + this.ToString() + " tpCenter:" + referrencePart.ToString() + " center=" + center.ToString() + " rotMat=" + matrix.ToString());
            }

            return matrix;
        }
    }
}
