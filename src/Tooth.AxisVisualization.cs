/*
 * Rebuilds the 3D axis markers of one tooth from its parts and its AxisVisualization flags. These
 * markers cover the anatomic, segmented, ortho-planned, overpress, telescope, implant,
 * screw-channel, insertion, bar, scan-orientation, bridge, prosthetic-base and virtual-preparation
 * directions. UpdateAxisVisualization sends calls from a thread other than the dispatcher's to
 * UpdateAxisVisualizationDeferred. It also blocks nested runs with an interlocked counter, which
 * its finally block decrements. Each section either creates marker parts, through CreateAxisMarker
 * or through temporary sphere, box and angle objects, or removes them with RemoveMarkerParts, so a
 * cleared flag also clears stale markers. Early sections leave an anchor position and flags that
 * the implant and insertion sections reuse, and a redraw is forced at the end only when a deferred
 * request was waiting.
 */
using DentalBaseDotNet;
using DentalConfig;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Color = System.Drawing.Color;

namespace EvreNor
{
    #region Tooth
    public partial class Tooth
    {
        /// <summary>
        /// The result is the set of Marker_* parts on this tooth; nothing is returned. The sections
        /// run in a fixed order because later ones read locals set by earlier ones.
        /// markerPositionAbsLast and its flag come from the anatomic, segmented and ortho sections,
        /// abutmentSupportOrImplantShown comes from the implant section, and
        /// axisOcclusalForInsertionAxis with vectorSize comes from the insertion section for the
        /// primary insertion marker. Moving a section changes where the following markers are
        /// placed.
        /// </summary>
        public void UpdateAxisVisualization()
        {
            // Dispatcher.CheckAccess is false on any thread other than the dispatcher's. The
            // request is then queued at Input priority through UpdateAxisVisualizationDeferred,
            // and this call returns without touching any part.
            if (!this.Dispatcher.CheckAccess())//may happen when scripts are executed asynchronous
            {
                this.UpdateAxisVisualizationDeferred(System.Windows.Threading.DispatcherPriority.Input);
                return;
            }

            // A positive counter means another run of this method on this tooth has not yet
            // reached its finally block. The nested call returns at once instead of rebuilding
            // markers that the outer run is still building.
            if (this._TriggerAxisVisualizationAndToothNumberUpdate_ignoreUpdateEvent > 0)
                return;

            // The three axes are read once, before any part changes. The anatomic section indexes
            // them 0 to 2 in the same order as the marker types counted from Marker_AxisO.
            Vec3[] axes = this.Axes;

            // Captured before the pending flag is cleared below. The finally block forces a redraw
            // only if a deferred request was waiting when this run began.
            bool hadUpdateAxisVisualizationDeferredPending = this._updateAxisVisualizationDeferredPending;
            bool hasChanges = false;

            // This receives the scene that gets EnforceDrawSoon in the finally block. On the
            // early-exit path it is the scene of a removed marker, otherwise it is the scene of
            // the highest-level part. If it stays null, no redraw is requested.
            Scene sceneOfHiddenPartsRequestedBySetVisibility = null;
            try
            {
                // Incremented inside try so that the matching decrement in finally runs on every
                // exit, including the early return and the catch path. Without that decrement the
                // guard above would block every later update of this tooth.
                Interlocked.Increment(ref this._TriggerAxisVisualizationAndToothNumberUpdate_ignoreUpdateEvent);

                // This run satisfies any deferred request, so the pending flag is cleared before
                // any marker work starts.
                this._updateAxisVisualizationDeferredPending = false;

                // Because the update is happening now, a request that was waiting for
                // AsyncTasksFinished is withdrawn. The handler is detached and its flag reset
                // together, so the two stay consistent.
                if (this._updateAxisVisualizationDeferredPendingAsyncAwait)
                {
                    AsyncAwaitHelperBase.AsyncTasksFinished -= UpdateAxisVisualizationDeferred_AsyncAwaitHelperBase_AsyncTasksFinished;
                    this._updateAxisVisualizationDeferredPendingAsyncAwait = false;
                }

                // Read once for the whole run. When it is false, every legend text below is null
                // and CreateAxisMarker gets no label.
                bool showLegend = this.AxisVisualizationShowLegendIn3D;

                // Debug marker: any earlier box marker is removed first, then a half-transparent
                // box is rebuilt from the oriented box stored under ToothModelInitialOBox3 in the
                // model part's mesh data. A missing entry falls back to OBox3.EmptyBox, which
                // skips the rebuild, and the removal alone counts as a change.
                if (Config.ApplicationSettings.DebugShow_Marker_ToothModelInitialOBox3)
                {
                    if (this.RemovePartByType(ToothPartType.Marker_ToothModelInitialOBox3) > 0)
                        hasChanges = true;
                    // The model part is searched among library model, anatomic crown and anatomic
                    // pontic. If none is present, only the removal above takes place.
                    ToothPart partModel = this.GetPartByType(new ToothPartTypeCollection(ToothPartType.LibraryModel, ToothPartType.AnatomicCrown, ToothPartType.AnatomicPontic));
                    if (partModel != null)
                    {
                        OBox3 obox3 = partModel.GetMeshData_OBox3("ToothModelInitialOBox3") ?? OBox3.EmptyBox;
                        if (!obox3.IsEmpty)
                        {
                            // The box object only carries the geometry into SetObject3D and is
                            // disposed right after being handed to the part. The sphere and angle
                            // objects further down follow the same pattern.
                            BoxObject boxObject = new BoxObject(partModel.Viewer);
                            boxObject.Box = obox3;
                            ToothPart tp1 = new ToothPart(ToothPartType.Marker_ToothModelInitialOBox3, partModel.Scene);
                            tp1.SetObject3D(boxObject);
                            boxObject.Dispose();
                            // The fill color comes from FalseColorHSL applied to the tooth number,
                            // so the box color varies with ToothNumber. Both specular and diffuse
                            // are set to it.
                            Color colorInsertion = DentalBaseNatives.FalseColorHSL(this.ToothNumber, 10, 50);

                            RenderMaterial rndm = RenderMaterial.Default;
                            rndm.ColorSpecular = colorInsertion;
                            rndm.ColorDiffuse = colorInsertion;

                            tp1.DrawStyle3D = DrawStyle3D.BoundingBoxTransparent;
                            tp1.RenderMaterial = rndm;
                            tp1.SerializationDisabled = true;
                            tp1.Opacity = 0.5;
                            tp1.IsAddedToViewer = true;
                            AddPart(tp1);
                            hasChanges = true;
                        }
                    }
                }

                // The highest-level part decides whether anything is drawn at all. With no such
                // part, a part without triangles or no requested type, every axis-visualization
                // marker is removed and the method exits.
                ToothPart part1 = this.PartOfHighestLevel;
                AxisVisualizationType typeToShow = AxisVisualization;
                // ImplantReferencePoints is implied by Implant while the
                // ShowImplantReferencePoints setting is on, so the reference-point section below
                // runs even when that flag was not set itself. Example: AxisVisualization =
                // Implant with the setting on gives Implant | ImplantReferencePoints.
                if (Config.ApplicationSettings.ShowImplantReferencePoints && typeToShow.HasFlag(AxisVisualizationType.Implant))
                    typeToShow |= AxisVisualizationType.ImplantReferencePoints;

                if ((part1 == null || part1.TriangleCount == 0) || typeToShow == AxisVisualizationType.None)
                {
                    // RemoveMarkerParts returns the removed parts. That list, which can be null or
                    // empty, decides below whether visibility handlers are detached and whether a
                    // redraw is requested. BridgeInsertionInfo is cleared on this path as well.
                    List<ToothPart> partsOfType = RemoveMarkerParts(ToothPartTypeCollection.MarkerPartsAxisVisualization);
                    if (this.BridgeInsertionInfo != null)
                        this.BridgeInsertionInfo = null;
                    // Visibility handlers are detached from non-marker parts only when auto-hide
                    // is enabled and at least one marker was actually removed. Otherwise the
                    // existing subscriptions stay in place.
                    if (Config.ApplicationSettings.ShowAxisAutoHideByToothPartVisibility && partsOfType != null && partsOfType.Count > 0)
                    {
                        foreach (ToothPart x in this.Parts)
                        {
                            if (!ToothPartTypeCollection.Marker.Contains(x.PartType))
                                x.OnVisibilityChanged -= this.TriggerAxisVisualizationFromVisibility;
                        }
                    }
                    // The scene of the first removed marker is kept so that the finally block can
                    // redraw after markers disappear.
                    if (partsOfType != null && partsOfType.Count > 0 && partsOfType[0] != null)
                    {
                        sceneOfHiddenPartsRequestedBySetVisibility = partsOfType[0].Scene;
                        hasChanges = true;
                    }
                    // The custom insertion delegate is still invoked on this path, with its return
                    // value ignored. The return below still runs the finally block, which
                    // decrements the guard.
                    if (this.AxisVisualizationInsertionCustomMarkerDelegate != null)
                        this.AxisVisualizationInsertionCustomMarkerDelegate(this);
                    return;
                }

                sceneOfHiddenPartsRequestedBySetVisibility = part1.Scene;
                // markerPositionAbsLast holds the position of the last anatomic, segmented or
                // ortho marker that was created, and the IndicateMarkerPositionAbsLast flag says
                // it is valid. The implant and insertion sections then anchor their markers there
                // instead of computing a position. abutmentSupportOrImplantShown is set only when
                // the implant axis marker is created.
                Vec3 markerPositionAbsLast = Vec3.NaN;
                bool abutmentSupportOrImplantShown = false, abutmentSupportOrImplantShownIndicateMarkerPositionAbsLast=false;
                // getInsertionDirectionIncludeFullArch gates most of the sections below.
                // showAxisInsertionAsFullArch gates the occlusal scan orientation marker, and both
                // insertion sections accept either flag. Both are true unless auto-hide by part
                // visibility is enabled.
                bool getInsertionDirectionIncludeFullArch = true;
                bool showAxisInsertionAsFullArch = true;

                if (!Config.ApplicationSettings.ShowAxisAutoHideByToothPartVisibility)
                {
                    showAxisInsertionAsFullArch = true;
                    getInsertionDirectionIncludeFullArch = true;
                }
                else
                {
                    // With auto-hide, both flags start false and are raised by the tooth's parts.
                    // A visible imported margin raises both, and a constructed or implant-related
                    // part with positive signed opacity raises only the first. Visible jaw scan
                    // data or a visible segmented tooth raises only the second. Example: with only
                    // jaw scan data visible, anatomic and implant markers are hidden, while the
                    // insertion marker can still show.
                    getInsertionDirectionIncludeFullArch = false;
                    showAxisInsertionAsFullArch = false;
                    foreach(ToothPart tp in Parts)
                    {
                        ToothPartType partType = tp.PartType;
                        if (ToothPartTypeCollection.ImportedMarginsOfAllTypes.Contains(partType))
                        {
                            if (tp.Visible)
                                getInsertionDirectionIncludeFullArch = showAxisInsertionAsFullArch = true;
                        }
                        else if (ToothPartTypeCollection.ConstructedPartsOrPartsThatAreLoadedFromImplantOrAttachedToImplants.Contains(partType))
                        {
                            if (!getInsertionDirectionIncludeFullArch && tp.OpacitySignedWithVisibility > 0)
                                getInsertionDirectionIncludeFullArch = true;
                        }
                        else if (ToothPartTypeCollection.ScanDataOfJaw.Contains(partType)
                            || ToothPartTypeCollection.SegmentedToothPartTypesIncludingOrthoPlannedTooth.Contains(partType))
                        {
                            if (!showAxisInsertionAsFullArch && tp.OpacitySignedWithVisibility > 0)
                                showAxisInsertionAsFullArch = true;
                        }

                        // Removing before adding keeps a single subscription per part however
                        // often this method runs, so repeated updates do not stack handlers.
                        tp.OnVisibilityChanged -= this.TriggerAxisVisualizationFromVisibility;
                        tp.OnVisibilityChanged += this.TriggerAxisVisualizationFromVisibility;
                    }
                    // With this setting, visible scan data alone enables the sections gated by
                    // getInsertionDirectionIncludeFullArch.
                    if (Config.ApplicationSettings.ShowAxisAutoHideByToothPartVisibilityScanDataIsSufficient)
                        getInsertionDirectionIncludeFullArch |= showAxisInsertionAsFullArch;
                }

                #region Anatomic 
                // The three marker types are reached by adding i to Marker_AxisO, so the enum must
                // keep the three anatomic marker types consecutive and in the order of Axes. The
                // translation keys end in 0, 1 and 2 in the same way.
                if (typeToShow.HasFlag(AxisVisualizationType.Anatomic) && getInsertionDirectionIncludeFullArch)
                {
                    for (int i = 0; i < 3; ++i)
                    {
                        ToothPartType partType = ToothPartType.Marker_AxisO + i;
                        Vec3 orientation = axes[i];
                        Vec3 markerPositionAbs = Vec3.NaN;
                        string text = showLegend ? DentalConfig.ConfigBase.Translation[string.Format("ShowAxis.AnatomicMarker{0}", i)] : null;
                        // The position enters as NaN and is passed by ref to CreateAxisMarker. A
                        // non-null result means the marker exists, and the position it left
                        // becomes the anchor reused by the implant and insertion markers. Unlike
                        // the segmented and ortho cases, it is not checked for NaN here.
                        if (this.CreateAxisMarker(orientation, partType, ref markerPositionAbs, 10.0, double.NaN, text) != null)
                        {
                            markerPositionAbsLast = markerPositionAbs;
                            abutmentSupportOrImplantShownIndicateMarkerPositionAbsLast = true;
                        }
                    }

                    // estimate a M axis:
                    if (part1.PartType == ToothPartType.AnatomicWaxup || part1.PartType == ToothPartType.ReducedWaxup)
                    {
                        // Only waxup parts get this marker: a smaller marker (length 6 instead of
                        // 10) at the center estimated from scan data. If the mesial estimate is
                        // missing, NaN, infinite or zero, the occlusal axis is used as the
                        // direction, so the marker still appears at that center.
                        Vec3? markerEstimatedCenter = this.EstimatedCenterFromScanData;
                        if (markerEstimatedCenter.HasValue && !markerEstimatedCenter.Value.isNaN_Or_Infinity)
                        {
                            ToothPartType partType = ToothPartType.Marker_AxisEstimatedMAndCenterFromScanData;
                            Vec3 orientation = this.EstimatedAxisMesialFromScanData ?? Vec3.NaN;
                            if (orientation.isNaN_Or_Infinity || orientation.isZeroVector)
                                orientation = this.AxisOcclusal;
                            Vec3 markerPositionAbs = markerEstimatedCenter.Value;
                            this.CreateAxisMarker(orientation, partType, ref markerPositionAbs, 6.0, double.NaN, null);
                        }
                    }
                }
                else
                {
                    // Runs when the anatomic flag is off or visibility gating is false. The three
                    // anatomic markers and the estimated-center marker are removed in one call.
                    this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisB, ToothPartType.Marker_AxisM, ToothPartType.Marker_AxisO, ToothPartType.Marker_AxisEstimatedMAndCenterFromScanData));
                }
                #endregion

                ToothPart tpSegmented = null;
                if (typeToShow.HasFlag(AxisVisualizationType.Segmented))
                {
                    // The first visible segmented part is used. A hidden segmented tooth counts as
                    // absent, and the segmented markers are removed.
                    tpSegmented = this.GetAllPartsByType(ToothPartTypeCollection.SegmentedToothPartTypes)
                        .Where(x => x.Visible)
                        .FirstOrDefault();
                }
                if (tpSegmented != null)
                {
                    Vec3[] axises = tpSegmented.Axes;
                    for (int i = 0; i < 3; ++i)
                    {
                        ToothPartType partType = ToothPartType.Marker_AxisSegmentedO + i;
                        Vec3 orientation = axises[i];
                        // Each axis is handled on its own. A NaN, infinite or zero axis removes
                        // just that marker, while the others are still drawn from the part's
                        // location.
                        if (orientation.isNaN_Or_Infinity || orientation.isZeroVector)
                            this.RemovePartByType(partType);
                        else
                        {
                            Vec3 markerPositionAbs = tpSegmented.Location;
                            string text = showLegend ? DentalConfig.ConfigBase.Translation[string.Format("ShowAxis.SegmentedMarker{0}", i)] : null;
                            // A segmented marker becomes the reuse anchor only when the position
                            // returned through ref is finite.
                            if (this.CreateAxisMarker(orientation, partType, ref markerPositionAbs, 10.0, double.NaN, text) != null && !markerPositionAbs.isNaN_Or_Infinity)
                            {
                                markerPositionAbsLast = markerPositionAbs;
                                abutmentSupportOrImplantShownIndicateMarkerPositionAbsLast = true;
                            }
                        }
                    }
                }
                else
                {
                    this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisSegmentedO, ToothPartType.Marker_AxisSegmentedM, ToothPartType.Marker_AxisSegmentedB));
                }
                {
                    ToothPart tpOrtho = null;
                    if (typeToShow.HasFlag(AxisVisualizationType.OrthoPlannedTooth))
                        tpOrtho = this.GetPartByType(ToothPartType.OrthoPlannedTooth);
                    // Ortho-planned markers need the flag, the part and its visibility. If any of
                    // these is missing, all three ortho markers are removed.
                    if (tpOrtho == null || !tpOrtho.Visible)
                    {
                        this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisOrthoPlannedToothO, ToothPartType.Marker_AxisOrthoPlannedToothM, ToothPartType.Marker_AxisOrthoPlannedToothB));
                    }
                    else
                    {
                        // The segmented or ortho-segmented tooth serves as the reference for the
                        // angle readout. Without one, the reference axes fall back to the planned
                        // tooth's own axes, but the angle is then not computed.
                        ToothPart tpOrthoSegmented = this.GetPartByType(new ToothPartTypeCollection(ToothPartType.OrthoSegmentedTooth, ToothPartType.SegmentedTooth));
                        Vec3[] axisCollectionOrtho = tpOrtho.Axes;
                        Vec3[] axisCollectionOrthoSegmented = tpOrthoSegmented != null ? tpOrthoSegmented.Axes : axisCollectionOrtho;
                        for (int i = 0; i < 3; ++i)
                        {
                            ToothPartType partType = ToothPartType.Marker_AxisOrthoPlannedToothO + i;
                            Vec3 orientation = axisCollectionOrtho[i];
                            if (orientation.isNaN_Or_Infinity || orientation.isZeroVector)
                                this.RemovePartByType(partType);
                            else
                            {
                                Vec3 markerPositionAbs = tpOrtho.Location;
                                string text = showLegend ? DentalConfig.ConfigBase.Translation[string.Format("ShowAxis.OrthoPlannedToothMarker{0}", i)] : null;
                                // The angle readout is appended only when a legend exists, the
                                // setting allows it and a segmented reference exists. Rounding
                                // happens before the zero test, so angles that round to zero add
                                // nothing. With 1 digit, 0.04° becomes 0.0 and is dropped, while
                                // 3.27° appends "[3.3°]".
                                if (text != null && Config.ApplicationSettings.ShowAxisAllowOrthoPlannedToothShowAngle && tpOrthoSegmented != null)
                                {
                                    // CalculateInnerAngle returns radians, which are converted to
                                    // degrees. A NaN result adds no text.
                                    double angleRad = orientation.CalculateInnerAngle(axisCollectionOrthoSegmented[i]);
                                    double angleDeg = Conversions.RadToDeg(angleRad);
                                    if (!double.IsNaN(angleDeg) && angleDeg != 0.0)
                                    {
                                        int digits = Config.ApplicationSettings.ShowAxisAllowOrthoPlannedToothShowAngleDigits;
                                        angleDeg = Math.Round(angleDeg, digits);
                                        if (angleDeg != 0.0)
                                            text += "[" + angleDeg.ToString("F" + digits) + "°]";
                                    }
                                }
                                if (this.CreateAxisMarker(orientation, partType, ref markerPositionAbs, 10.0, double.NaN, text) != null && !markerPositionAbs.isNaN_Or_Infinity)
                                {
                                    markerPositionAbsLast = markerPositionAbs;
                                    abutmentSupportOrImplantShownIndicateMarkerPositionAbsLast = true;
                                }
                            }
                        }
                    }
                }

                ToothPart tpOver = null;
                if (typeToShow.HasFlag(AxisVisualizationType.Overpress))
                    tpOver = this[ToothPartType.OverPressed];
                // The overpress marker is not gated by the visibility flags. It depends only on
                // its flag and on the overpressed part having a positive signed opacity.
                if (tpOver == null || tpOver.OpacitySignedWithVisibility <= 0)
                {
                    this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisOverpress));
                }
                else
                {
                    ToothPartType partType = ToothPartType.Marker_AxisOverpress;
                    Vec3 orientation = tpOver.AxisOcclusal;
                    Vec3 markerPositionAbs = Vec3.NaN;
                    this.CreateAxisMarker(orientation, partType, ref markerPositionAbs, 10.0, double.NaN, null);
                }
                // Telescope and hybrid-crown markers also need a finite axis on the tooth. A NaN
                // axis removes the marker as if the flag were off.
                if (typeToShow.HasFlag(AxisVisualizationType.Telescope) && !this.AxisTelescope.isNaN_Or_Infinity && getInsertionDirectionIncludeFullArch)
                {
                    ToothPartType partType = ToothPartType.Marker_AxisTelescope;
                    Vec3 orientation = this.AxisTelescope;
                    Vec3 markerPositionAbs = Vec3.NaN;
                    string text = showLegend ? DentalConfig.ConfigBase.Translation["ShowAxis.TelescopeInsertion"] : null;
                    this.CreateAxisMarker(orientation, partType, ref markerPositionAbs, 10.0, double.NaN, text);
                }
                else
                    this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisTelescope));
                if (typeToShow.HasFlag(AxisVisualizationType.HybridCrownBottom) && !this.AxisHybridCrownBottom.isNaN_Or_Infinity && getInsertionDirectionIncludeFullArch)
                {
                    ToothPartType partType = ToothPartType.Marker_AxisHybridCrownBottom;
                    Vec3 orientation = this.AxisHybridCrownBottom;
                    Vec3 markerPositionAbs = Vec3.NaN;
                    // The hybrid-crown legend is shown only when a thimble crown part exists.
                    // Otherwise the marker is drawn without text.
                    string text = showLegend && this[ToothPartType.ThimbleCrown] != null ? DentalConfig.ConfigBase.Translation["ShowAxis.ThimbleCrownOcclusal"] : null;
                    this.CreateAxisMarker(orientation, partType, ref markerPositionAbs, 10.0, double.NaN, text);
                }
                else
                    this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisHybridCrownBottom));

                #region Implant
                #region Abutment or Implant
                if (typeToShow.HasFlag(AxisVisualizationType.Implant) && getInsertionDirectionIncludeFullArch)
                {
                    // The support part comes from GetImplantSupportPart and its axis from
                    // GetAxisImplant. Supports other than an abutment support may take their start
                    // from the implant configuration's reference point. In that case the length
                    // comes from ShowImplantAxisFromReferencePointLength, and the configured
                    // orientation axis is prepared for a second marker.
                    ToothPart partSupport = this.GetImplantSupportPart();
                    ToothPartType partType = ToothPartType.Marker_AxisImplant;
                    Vec3 axisImplant = GetAxisImplant(partSupport);
                    Vec3 markerPositionAbs = Vec3.NaN;
                    bool overrideAxisImplantOrientation = false;
                    double minimumVisibleLength = 10;
                    Vec3 positionToMoveAbutmentOrientationAxisTo = Vec3.NaN;
                    if (partSupport != null && partSupport.PartType!=ToothPartType.AbutmentSupport)
                    {
                        // A planning implant reads its config from ImplantConfigSetup. Every other
                        // case, including a null setup, uses ImplantConfig.
                        ImplantConfig config = this.ImplantConfigSetup!= null && partSupport.PartType == ToothPartType.ImplantForImplantPlanning ? this.ImplantConfigSetup.GetConfig(ToothPartType.ImplantForImplantPlanning) : this.ImplantConfig;
                        if(config != null)
                        {
                            Vec3 cameraPosForReferencePoint = config.CalculateReferencePointForImplant(partSupport);
                            if (!cameraPosForReferencePoint.isNaN_Or_Infinity)
                            {
                                positionToMoveAbutmentOrientationAxisTo = config.SelectedAxisImplantOrientation;
                                if (!positionToMoveAbutmentOrientationAxisTo.isNaN_Or_Infinity && !positionToMoveAbutmentOrientationAxisTo.isZeroVector)
                                {
                                    // The configured orientation is in the implant's library
                                    // frame. It is mapped to world space by the load matrix times
                                    // MatrixToWorld through MultDirMatrix, which transforms a
                                    // direction rather than a point. A missing or zero load matrix
                                    // throws, and that ends the whole update through the catch
                                    // block below.
                                    Matrix4? matrixImplantFromFileLoad = partSupport.GetMeshData_Matrix4("ImplantMatrixOnFileLoad");
                                    Matrix4 m = matrixImplantFromFileLoad ?? Matrix4.Zero;
                                    if (m.isZero)
                                        throw new System.Exception("ImplantMatrixOnFileLoad was zero when trying to adjust axisImplantOrientation.");
                                    Matrix4 transform = m * partSupport.MatrixToWorld;
                                    positionToMoveAbutmentOrientationAxisTo = transform.MultDirMatrix(positionToMoveAbutmentOrientationAxisTo);
                                }
                                markerPositionAbs = cameraPosForReferencePoint;
                                overrideAxisImplantOrientation = true;
                                minimumVisibleLength = Config.ApplicationSettings.ShowImplantAxisFromReferencePointLength;
                            }
                        }
                    }
                    // Geometric placement applies only if no earlier anchor exists, no reference
                    // point took over, and the support has triangles and a usable axis. The point
                    // is pushed below the support's oriented box, moved onto the screw channel
                    // line when one is found, and given a length that reaches past the top of the
                    // box.
                    if (!abutmentSupportOrImplantShownIndicateMarkerPositionAbsLast && !overrideAxisImplantOrientation && partSupport != null && partSupport.TriangleCount > 0 && !axisImplant.isNaN_Or_Infinity && !axisImplant.isZeroVector)
                    {
                        markerPositionAbs = partSupport.Location;
                        OBox3 box = partSupport.BoundingBoxO;

                        CPlane plane = box.GetPlane(-axisImplant);
                        // planeDist is the signed distance to the box plane taken for
                        // -axisImplant, minus ShowImplantAxisBelowSupportDistance. Example: a
                        // distance of 3 with a setting of 5 gives -2, so the point moves 2 units
                        // against axisImplant. A distance of 7 gives 2 and leaves the point where
                        // it is.
                        double planeDist = plane.GetDistance(markerPositionAbs) - Config.ApplicationSettings.ShowImplantAxisBelowSupportDistance;
                        if (planeDist < 0)
                        {
                            markerPositionAbs += axisImplant * planeDist;
                        }
                        // When a screw channel start is found, the point is replaced by the result
                        // of nearestPoint on the segment from that start along axisImplant. This
                        // puts the marker on the channel line.
                        if(ImplantLibrary.FindImplantScrewChannel(partSupport, out Vec3 posImplantScrewChannelStart, out double implantScrewChannelStartDistance) && !posImplantScrewChannelStart.isNaN_Or_Infinity)
                        {
                            LineSegment lineSegment = new LineSegment(posImplantScrewChannelStart, posImplantScrewChannelStart + axisImplant);
                            markerPositionAbs = lineSegment.nearestPoint(markerPositionAbs, true);
                        }

                        box = partSupport.BoundingBoxO;
                        CPlane planeO = box.GetPlane(axisImplant);
                        Vec3 end = planeO.projectPoint(markerPositionAbs) + axisImplant * Config.ApplicationSettings.ShowImplantAxisAboveSupportDistance;
                        // The length runs from the marker to the box plane taken for axisImplant,
                        // plus ShowImplantAxisAboveSupportDistance. Example: with a unit axis, a
                        // marker 4 units below that plane and an above distance of 3 give a
                        // minimum visible length of 7.
                        minimumVisibleLength = end.distanceTo(markerPositionAbs);
                    }

                    string text = showLegend ? DentalConfig.ConfigBase.Translation["Occlusal"] : null;
                    // Body ratio 0.02 is used here, where most other markers get NaN. The position
                    // may be updated through ref and then serves as the start of the orientation
                    // marker. The shown flag set on success lets the insertion section fall back
                    // to the abutment support's location.
                    if (this.CreateAxisMarker(axisImplant, partType, ref markerPositionAbs, minimumVisibleLength, 0.02, text) != null)
                    {
                        abutmentSupportOrImplantShown = true;
                        if (overrideAxisImplantOrientation && !positionToMoveAbutmentOrientationAxisTo.isNaN_Or_Infinity && !positionToMoveAbutmentOrientationAxisTo.isZeroVector)
                        {
                            Vec3 typedAxis = positionToMoveAbutmentOrientationAxisTo;
                            text = showLegend ? DentalConfig.ConfigBase.Translation["ShowAxis.ImplantOrientation"] : null;
                            // The orientation arrow starts where the implant marker ended up, with
                            // its own length setting. It is drawn only when a reference point
                            // overrode the placement and the transformed orientation is usable.
                            this.CreateAxisMarker(typedAxis, ToothPartType.Marker_AxisImplantOrientation, ref markerPositionAbs, Config.ApplicationSettings.ShowImplantOrientationAxisFromReferencePointLength, 0.02, text);
                        }
                    }

                    if (partSupport != null && partSupport.PartType == ToothPartType.ImplantForImplantPlanning)
                    {
                        // For a planning implant, the reference-point sphere is rebuilt on every
                        // run. The old one is removed first, then a sphere of radius 0.2 is placed
                        // at SelectedReferencePoint mapped through the load matrix and
                        // MatrixToWorld. Without a load matrix or config, the old sphere is still
                        // removed and none is added.
                        this.RemovePartByType(ToothPartType.Marker_AxisImplantReferencePoint);
                        ImplantConfig config = this.ImplantConfigSetup != null && partSupport.PartType == ToothPartType.ImplantForImplantPlanning ? this.ImplantConfigSetup.GetConfig(ToothPartType.ImplantForImplantPlanning) : this.ImplantConfig;

                        Matrix4? matrixOnFileLoadStored = partSupport.GetMeshData_Matrix4("ImplantMatrixOnFileLoad");
                        if (config != null && matrixOnFileLoadStored.HasValue)
                        {
                            Matrix4 matrixOnFileLoad = matrixOnFileLoadStored.Value;
                            Vec3 referencePointView = matrixOnFileLoad* partSupport.MatrixToWorld * config.SelectedReferencePoint;

                            SphereObject markerObject = new SphereObject(partSupport.Scene, referencePointView, 2.0 / 10.0, false);
                            markerObject.RadiusRelativeToViewMaximum = 1.0;
                            ToothPart markerPart = new ToothPart(ToothPartType.Marker_AxisImplantReferencePoint, partSupport.Scene);
                            markerPart.SetObject3D(markerObject);
                            markerPart.SerializationDisabled = true;
                            markerPart.IsAddedToViewer = true;
                            markerPart.SetColorAndOpacityByType();
                            markerPart.Visible = true;
                            AddPart(markerPart);
                            markerObject.Dispose();
                        }
                    }
                }
                else
                {
                    this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisImplant, ToothPartType.Marker_AxisImplantOrientation, ToothPartType.Marker_AxisImplantReferencePoint));
                }
                if (typeToShow.HasFlag(AxisVisualizationType.ImplantSecondary) && getInsertionDirectionIncludeFullArch)
                {
                    ToothPart partImplantForSetup = this[ToothPartType.ImplantForImplantPlanning];

                    if (partImplantForSetup != null)
                    {
                        // Secondary connection markers: the abutment's load matrix combined with
                        // the planning implant's MatrixToWorld maps the secondary reference point
                        // and two directions into world space. Both arrows start at that point,
                        // with half the abutment's estimated height along the occlusal direction
                        // as their length, and a sphere marks the point.
                        ImplantConfig configSecondary = GetAbutmentConfig();
                        ToothPart partAbutment = GetAbutmentPrepPart();
                        if (configSecondary != null)
                        {
                            Matrix4? matrixOnFileLoad = partAbutment.GetMeshData_Matrix4("ImplantMatrixOnFileLoad");
                            if (matrixOnFileLoad.HasValue)
                            {
                                Matrix4? matSecondaryConnection = configSecondary.SelectedMatrixToSecondaryConnection;
                                if (matSecondaryConnection.HasValue)
                                {
                                    // The old secondary reference sphere is removed here, right
                                    // before its replacement is built.
                                    this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisImplantSecondaryReferencePoint));
                                    Matrix4? matrixOnFileLoad2 = partAbutment.GetMeshData_Matrix4("ImplantMatrixOnFileLoad");
                                    Matrix4 mat = (matrixOnFileLoad2 ?? Matrix4.Zero) * partImplantForSetup.MatrixToWorld;
                                    Vec3 referencePointView = mat * configSecondary.SelectedSecondaryConnectionReferencePoint;
                                    Vec3 direction = mat.MultDirMatrix(configSecondary.SelectedSecondaryConnectionAxisImplantOrientation);
                                    Vec3 direction2 = mat.MultDirMatrix(configSecondary.SelectedSecondaryConnectionAxisOcclusal);

                                    {
                                        ToothPartType partType = ToothPartType.Marker_AxisImplantSecondaryOrientation;

                                        string text = showLegend ? DentalConfig.ConfigBase.Translation["ShowAxis.ImplantSecondaryOrientation"] : null;
                                        this.CreateAxisMarker(direction, partType, ref referencePointView, partAbutment.EstimateHeight(direction2) / 2.0, 0.02, text);
                                    }
                                    {
                                        ToothPartType partType = ToothPartType.Marker_AxisImplantSecondary;

                                        string text = showLegend ? DentalConfig.ConfigBase.Translation["Occlusal"] : null;
                                        this.CreateAxisMarker(direction2, partType, ref referencePointView, partAbutment.EstimateHeight(direction2) / 2.0, 0.02, text);
                                    }
                                    SphereObject markerObject = new SphereObject(partAbutment.Scene, referencePointView, 2.0 / 10.0, false);
                                    markerObject.RadiusRelativeToViewMaximum = 1.0;
                                    ToothPart markerPart = new ToothPart(ToothPartType.Marker_AxisImplantSecondaryReferencePoint, partAbutment.Scene);
                                    markerPart.SetObject3D(markerObject);
                                    markerPart.SerializationDisabled = true;
                                    markerPart.IsAddedToViewer = true;
                                    markerPart.SetColorAndOpacityByType();
                                    markerPart.Visible = true;
                                    AddPart(markerPart);
                                    markerObject.Dispose();
                                }
                            }
                        }
                    }
                }
                else
                {
                    this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisImplantSecondaryOrientation, ToothPartType.Marker_AxisImplantSecondary, ToothPartType.Marker_AxisImplantSecondaryReferencePoint));
                }
                if (typeToShow.HasFlag(AxisVisualizationType.ImplantSuperstructures) && getInsertionDirectionIncludeFullArch)
                {
                    ToothPart partImplantForSetup = this[ToothPartType.ImplantForImplantPlanning];

                    if (partImplantForSetup != null)
                    {
                        this.ImplantConfig?.CalculateReferencePointForImplant(partImplantForSetup);
                        foreach (ToothPartType ptypePart in new ToothPartTypeCollection(ToothPartType.StockAbutment, ToothPartType.AbutmentInterface))
                        {
                            ToothPart part = this[ptypePart];
                            if (part != null)
                            {
                                // These mappings pick the marker types from the part type. Only
                                // StockAbutment and AbutmentInterface reach this point, so every
                                // other value lands on the abutment-interface markers.
                                ToothPartType ptypeMarker = ptypePart == ToothPartType.StockAbutment ? ToothPartType.Marker_AxisStockAbutment : ToothPartType.Marker_AxisAbutmentInterface;
                                ToothPartType ptypeOrientationMarker = ptypePart == ToothPartType.StockAbutment ? ToothPartType.Marker_AxisStockAbutmentOrientation : ToothPartType.Marker_AxisAbutmentInterfaceOrientation;
                                ToothPartType ptypeReferencePointMarker = ptypePart == ToothPartType.StockAbutment ? ToothPartType.Marker_AxisStockAbutmentReferencePoint : ToothPartType.Marker_AxisAbutmentInterfaceReferencePoint;
                                ImplantConfig configSecondary = null;
                                if (this.ImplantConfigSetup != null)
                                    configSecondary = this.ImplantConfigSetup.GetConfig(ptypePart);
                                if (configSecondary != null && part != null)
                                {
                                    // Each part's config comes from ImplantConfigSetup, and its
                                    // own load matrix is combined with the planning implant's
                                    // MatrixToWorld to place the reference point and orientation.
                                    // The old reference sphere is removed just before the new one
                                    // is built.
                                    Matrix4? matrixOnFileLoad = part.GetMeshData_Matrix4("ImplantMatrixOnFileLoad");

                                    if (matrixOnFileLoad.HasValue)
                                    {
                                        this.RemoveMarkerParts(new ToothPartTypeCollection(ptypeReferencePointMarker));

                                        Matrix4 mat = matrixOnFileLoad.Value * partImplantForSetup.MatrixToWorld;

                                        Vec3 referencePointView = mat * configSecondary.SelectedReferencePoint;
                                        Vec3 direction = mat.MultDirMatrix(configSecondary.SelectedAxisImplantOrientation);
                                        // The occlusal direction comes from
                                        // AxisOcclusalFromLibrary. A null result becomes
                                        // default(Vec3), the zero vector, and is passed to
                                        // EstimateHeight and CreateAxisMarker as it is.
                                        Vec3 direction2 = part.AxisOcclusalFromLibrary(configSecondary, false) ?? default(Vec3);

                                        {
                                            ToothPartType partType = ptypeOrientationMarker;

                                            string text = showLegend ? DentalConfig.ConfigBase.Translation[ptypePart == ToothPartType.StockAbutment ? "ShowAxis.StockAbutmentOrientation" : "ShowAxis.AbutmentInterfaceOrientation"] : null;
                                            this.CreateAxisMarker(direction, partType, ref referencePointView, part.EstimateHeight(direction2) / 2.0, 0.02, text);
                                        }
                                        {
                                            ToothPartType partType = ptypeMarker;

                                            string text = showLegend ? DentalConfig.ConfigBase.Translation["Occlusal"] : null;
                                            this.CreateAxisMarker(direction2, partType, ref referencePointView, part.EstimateHeight(direction2) / 2.0, 0.02, text);
                                        }

                                        SphereObject markerObject = new SphereObject(part.Scene, referencePointView, 2.0 / 10.0, false);
                                        
                                        markerObject.RadiusRelativeToViewMaximum = 1.0;
                                        ToothPart markerPart = new ToothPart(ptypeReferencePointMarker, part.Scene);
                                        markerPart.SetObject3D(markerObject);
                                        markerPart.SerializationDisabled = true;
                                        markerPart.IsAddedToViewer = true;
                                        markerPart.SetColorAndOpacityByType();
                                        markerPart.Visible = true;
                                        AddPart(markerPart);
                                        markerObject.Dispose();
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisAbutmentInterface, ToothPartType.Marker_AxisAbutmentInterfaceOrientation, ToothPartType.Marker_AxisAbutmentInterfaceReferencePoint, ToothPartType.Marker_AxisStockAbutment, ToothPartType.Marker_AxisStockAbutmentOrientation, ToothPartType.Marker_AxisStockAbutmentReferencePoint));
                }
                #endregion
                #region ScrewChannel
                if (typeToShow.HasFlag(AxisVisualizationType.ScrewChannel) && getInsertionDirectionIncludeFullArch)
                {
                    // Uses the automatic screw channel part, or the manual one if the automatic
                    // one is absent. Without either, the axis is zero and the marker is removed.
                    ToothPart partImplant = this[ToothPartType.AbutmentScrewChannel] ?? this[ToothPartType.AbutmentScrewChannelManual];
                    Vec3 axisImplant = partImplant != null ? partImplant.AxisOcclusal : Vec3.Zero;
                    if (axisImplant.isNaN_Or_Infinity || axisImplant.isZeroVector)
                        this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisScrewChannel));
                    else
                    {
                        Vec3 markerPositionAbs = partImplant.Location;
                        double length = 10.0;
                        // The angle object sits 0.5 units along the channel axis from the
                        // projection of the channel location onto the box plane taken for
                        // axisImplant.
                        OBox3 box = partImplant.GetBoundingBoxO_XY(axisImplant);
                        CPlane plane = box.GetPlane(axisImplant);
                        markerPositionAbs = plane.projectPoint(markerPositionAbs) + axisImplant * 0.5;

                        object consoleO = new AngleObject(partImplant.Scene)
                        {
                            Location = markerPositionAbs
                        };
                        AngleObject console = (AngleObject)consoleO;
                        ToothPart impla = this[ToothPartType.AbutmentSupport];
                        Vec3 axisForImplant = Vec3.Zero;
                        if (impla != null)
                        {
                            axisForImplant = impla.AxisOcclusal;
                        }
                        // Without an abutment support, or with an unusable support axis, the test
                        // direction equals the channel axis, so the two arrows coincide.
                        if (axisForImplant.isNaN_Or_Infinity || axisForImplant.isZeroVector)
                            axisForImplant = axisImplant;
                        plane = new CPlane(axisImplant, 0.0);
                        // SetOrientation receives the channel axis and a basis vector of a plane
                        // whose normal is the channel axis.
                        console.SetOrientation(axisImplant, plane.BasisVector0);
                        console.TestDirection = axisForImplant;
                        console._ArrowLength = length;
                        console._ColorArrow1 = Color.Yellow;
                        console._ColorArrowTestDir = Color.Blue;
                        console._ColorText = Color.Yellow;
                        console._ColorTextByMaxAngleFalseColor = 0.0;
                        // The text color compares the angle with a maximum taken from the config
                        // or, if that is unset, from the application default. Only maxima strictly
                        // between 0 and 90 are checked. The dot product is clamped to 1 so that
                        // Acos cannot return NaN from a value just above 1. With a maximum of 30,
                        // 30.5° turns pink, 29.995° to 30.01° turn red, and 29.98° stays yellow.
                        if(this.ImplantConfig != null)
                        {
                            double? maximumAngle = this.ImplantConfig.SelectedAxisScrewChannelMaxUserAngle;
                            if (maximumAngle == null)
                                maximumAngle = Config.ApplicationSettings.ImplantLibraryAllowScrewChannelAnglesByUserDefaultMaxAngle;
                            if (maximumAngle != null && maximumAngle.Value>0&& maximumAngle.Value<90)
                            {
                                double angle = Math.Acos(Math.Min(axisImplant.Dot(axisForImplant), 1));
                                double angleDeg = angle * (180.0 / Math.PI);
                                if (angleDeg > maximumAngle.Value + 0.01)
                                    console._ColorText = Color.Pink;
                                else if (angleDeg > maximumAngle.Value - 0.01)
                                    console._ColorText = Color.Red;
                            }
                        }
                        
                        console._TestDirectionInverted = false;
                        console._TextSize = 6;
                        console._AngleTestMode= (int)AngleObject.CalculateAngleTestModeType.CalculateInnerAngle;
                        console._AngleDrawMode = (int)AngleObject.CalculateAngleTestModeType.CalculateInnerAngle;
                        console.UpdateGUI();
                        // Legend labels are placed at the tips of the two arrows, each in its
                        // arrow's color. Without a legend, the old label parts are removed.
                        if (showLegend)
                        {
                            this.CreateAxisScrewChannelLegendMarker(console, partImplant.Scene, markerPositionAbs + axisImplant.GetNormalized() * console.LengthArrow1, DentalConfig.ConfigBase.Translation["ShowAxis.ScrewChannelOrientation"], console._ColorArrow1);
                            this.CreateAxisScrewChannelLegendMarker(console, partImplant.Scene, markerPositionAbs + axisForImplant.GetNormalized() * console.LengthArrowTest, DentalConfig.ConfigBase.Translation["ShowAxis.ImplantOcclusal"], console._ColorArrowTestDir);
                        }
                        else
                            this.RemoveMarkerLegendParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisScrewChannel));

                        // An existing marker part is reused. If its viewer object was disposed,
                        // the part is removed from the tooth but the same instance is still filled
                        // below. AddPart runs only when the part reports no owning tooth.
                        ToothPart tpL = this[ToothPartType.Marker_AxisScrewChannel];
                        if (tpL != null && tpL.IsDisposedViewerObject)
                            RemovePart(tpL);
                        if (tpL == null)
                            tpL = new ToothPart(ToothPartType.Marker_AxisScrewChannel, partImplant.Scene);
                        tpL.SetObject3D(console);
                        tpL.SerializationDisabled = true;
                        tpL.IsAddedToViewer = true;
                        tpL.OpacitySignedWithVisibility = 1;
                        tpL.SetColorAndOpacityByType();
                        if (tpL.Tooth == null)
                            AddPart(tpL);
                        // The angle object is disposed once the marker part holds it, as with the
                        // other temporary objects in this method.
                        console.Dispose();
                        console = null;
                    }
                }
                else
                {
                    this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisScrewChannel));
                }
                #endregion
                #region ScrewChannelRelativeToAbutmentTop
                // Abutment Top to Screw Channel Angle
                if (typeToShow.HasFlag(AxisVisualizationType.AngulatedScrewChannelRelativeToAbutmentTop) && Config.ApplicationSettings.AbutmentDesignShowAngulatedScrewChannelRelativeToAbutmentTop && getInsertionDirectionIncludeFullArch)
                {
                    ToothPart partImplant = this[ToothPartType.AbutmentScrewChannel] ?? this[ToothPartType.AbutmentScrewChannelManual];
                    Vec3 axisImplant = partImplant != null ? partImplant.AxisOcclusal : Vec3.Zero;
                    Vec3 axisAbutmentTop = this.AxisAbutmentTop;
                    ToothPart partSupport = this[ToothPartType.AbutmentSupport];
                    Vec3 implantSupportAxis = Vec3.Zero;
                    if(partSupport!=null)
                        implantSupportAxis = partSupport.AxisOcclusal;
                    // The marker is removed when any of the three axes is unusable or when the
                    // channel is nearly parallel to the support axis. For unit vectors, a dot
                    // product of 0.9999 is about 0.81 degrees.
                    if (axisImplant.isNaN_Or_Infinity || axisImplant.isZeroVector
                        || axisAbutmentTop.isNaN_Or_Infinity || axisAbutmentTop.isZeroVector
                        || implantSupportAxis.isNaN_Or_Infinity || implantSupportAxis.isZeroVector
                        || implantSupportAxis.Dot(axisImplant) >= 0.9999)
                        this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisScrewChannelRelativeToAbutmentTop));
                    else
                    {
                        ToothPartTypeCollection partOnRings=new ToothPartTypeCollection(ToothPartType.AbutmentTop, ToothPartType.AbutmentEditInterface, ToothPartType.AbutmentBottom, ToothPartType.AbutmentSupport, ToothPartType.AbutmentScrewChannel);
                        // The marker is anchored on a part found among abutment top, edit
                        // interface, bottom, support and screw channel. It sits 0.5 units along
                        // the abutment-top axis from that part's box plane.
                        ToothPart part=GetPartByType(partOnRings);
                        Vec3 markerPositionAbs = part.Location;
                        OBox3 box = part.GetBoundingBoxO_XY(axisAbutmentTop);
                        CPlane plane = box.GetPlane(axisAbutmentTop);
                        markerPositionAbs = plane.projectPoint(markerPositionAbs) + axisAbutmentTop * 0.5;

                        object consoleO = new AngleObject(partImplant.Scene)
                        {
                            Location = markerPositionAbs
                        };
                        AngleObject console = (AngleObject)consoleO;
                        
                        plane = new CPlane(axisAbutmentTop, 0.0);
                        console.SetOrientation(axisAbutmentTop, plane.BasisVector0);
                        console.TestDirection = axisImplant;
                        console._ColorArrow1 = Color.LightBlue;
                        console._ColorArrowTestDir = Color.Yellow;
                        console._ColorText = Color.Yellow;
                        console._ColorTextByMaxAngleFalseColor = 0.0;
                        // The limit comes from the construction parameter, and NaN means no limit.
                        // Unlike the screw channel section, a limit of 0 is also checked here.
                        // Exceeding it turns the text pink and enlarges the readout: text size 6
                        // instead of 3 and arrow length 10 instead of 4.
                        double maximumAngleValue = GetConstructionParam(ConstructionParam.MaxScrewChannelAngleAdditionalLimitToAbutmentTop, false);
                        double? maximumAngle = null;
                        if (!double.IsNaN(maximumAngleValue))
                            maximumAngle = maximumAngleValue;
                        bool maximumAngleExceeded = false;
                        if (maximumAngle != null && maximumAngle.Value >= 0 && maximumAngle.Value < 90)
                        {
                            double angle = Math.Acos(Math.Min(axisImplant.Dot(axisAbutmentTop), 1));
                            double angleDeg = angle * (180.0 / Math.PI);
                            if (angleDeg > maximumAngle.Value + 0.01)
                            {
                                console._ColorText = Color.Pink;
                                maximumAngleExceeded = true;
                            }
                            else if (angleDeg > maximumAngle.Value - 0.01)
                                console._ColorText = Color.Red;
                        }
                        console._TestDirectionInverted = false;
                        console._TextSize = maximumAngleExceeded?6.0:3.0;
                        double length = maximumAngleExceeded ?10.0: 4.0;
                        console._ArrowLength = length;
                        console._AngleTestMode = (int)AngleObject.CalculateAngleTestModeType.CalculateInnerAngle;
                        console._AngleDrawMode = (int)AngleObject.CalculateAngleTestModeType.CalculateInnerAngle;
                        console.UpdateGUI();
                        if (showLegend)
                        {
                            this.CreateAxisScrewChannelLegendMarker(console, partImplant.Scene, markerPositionAbs + axisAbutmentTop.GetNormalized() * console.LengthArrow1, DentalConfig.ConfigBase.Translation["ShowAxis.AbutmentTopAxis"], console._ColorArrow1);
                            this.CreateAxisScrewChannelLegendMarker(console, partImplant.Scene, markerPositionAbs + axisImplant.GetNormalized() * console.LengthArrowTest, DentalConfig.ConfigBase.Translation["ShowAxis.ScrewChannelOrientation"], console._ColorArrowTestDir);
                        }
                        else
                            this.RemoveMarkerLegendParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisScrewChannelRelativeToAbutmentTop));

                        ToothPart tpL = this[ToothPartType.Marker_AxisScrewChannelRelativeToAbutmentTop];
                        if (tpL != null && tpL.IsDisposedViewerObject)
                            RemovePart(tpL);
                        if (tpL == null)
                            tpL = new ToothPart(ToothPartType.Marker_AxisScrewChannelRelativeToAbutmentTop, partImplant.Scene);
                        tpL.SetObject3D(console);
                        tpL.SerializationDisabled = true;
                        tpL.IsAddedToViewer = true;
                        tpL.OpacitySignedWithVisibility = 1;
                        tpL.SetColorAndOpacityByType();
                        if (tpL.Tooth == null)
                            AddPart(tpL);
                        console.Dispose();
                        console = null;
                    }
                }
                else
                {
                    this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisScrewChannelRelativeToAbutmentTop));
                }
                #endregion
                #region Insertion
                // These two values are handed on to the primary insertion section, which aligns
                // its marker with this one. They stay NaN and 0 when no insertion marker position
                // is computed.
                Vec3 axisOcclusalForInsertionAxis = Vec3.NaN;
                double vectorSize = 0.0;
                // A custom delegate that returns true takes over the insertion marker. The
                // built-in marker is then neither created nor removed here.
                if (AxisVisualizationInsertionCustomMarkerDelegate==null || AxisVisualizationInsertionCustomMarkerDelegate(this)==false)
                {
                    // The marker is removed when the tooth has no insertion visualization or when
                    // auto-hide left both visibility flags false.
                    if (HasInsertionAxisVisualization==false || (getInsertionDirectionIncludeFullArch==false&& showAxisInsertionAsFullArch==false))
                        this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisInsertion));
                    else
                    {
                        ToothPart partObjectForShow;
                        // GetInsertionDirection may also supply the part to anchor on. If it
                        // supplies none, an imported margin part is looked up below.
                        Vec3 insertionDir = this.GetInsertionDirection(out partObjectForShow, false);

                        Vec3 markerPositionAbs = Vec3.NaN;
                        
                        double vecSize = 10.0;
                        if (!insertionDir.isNaN_Or_Infinity)
                        {
                            if (partObjectForShow == null)
                                partObjectForShow = GetPartByType(ToothPartTypeCollection.ImportedMarginsOfAllTypes);
                            ToothPart support = this[ToothPartType.AbutmentSupport];
                            // Anchor priority: first the last anatomic, segmented or ortho marker
                            // position, then the abutment support location if the implant marker
                            // was shown, then a position computed from the part's geometry.
                            // Imported margins qualify with more than 5 vertices even without
                            // triangles.
                            if(abutmentSupportOrImplantShownIndicateMarkerPositionAbsLast)
                            {
                                markerPositionAbs = markerPositionAbsLast;
                            }
                            else if(abutmentSupportOrImplantShown && support!=null)
                            {
                                markerPositionAbs = support.Location;
                            }else if (partObjectForShow != null)
                            {
                                if (partObjectForShow.TriangleCount > 0 || (ToothPartTypeCollection.ImportedMarginsOfAllTypes.Contains(partObjectForShow.PartType) && partObjectForShow.VertexCount > 5))
                                {
                                    // The anchor is projected onto the box plane taken for the
                                    // insertion direction. It is then raised past the same plane
                                    // of every single-tooth part with a mesh listed in
                                    // PartPriorities. Only positive offsets move it. Example with
                                    // a unit direction: an anchor at height 2 and a part reaching
                                    // 5 give a plus of 3, moving the anchor to 5.
                                    OBox3 box = partObjectForShow.GetBoundingBoxO_XY(insertionDir);
                                    CPlane plane = box.GetPlane(insertionDir);
                                    markerPositionAbs = plane.projectPoint(partObjectForShow.Location);
                                    foreach (ToothPartType ptAll in PartPriorities)
                                    {
                                        ToothPart partInside = this[ptAll];
                                        if (partInside != null && partInside.Teeth.Count == 1 && partInside.TriangleCount != 0)
                                        {
                                            box = partInside.GetBoundingBoxO_XY(insertionDir);
                                            plane = box.GetPlane(insertionDir);
                                            Vec3 nearestPointOnPlane = (plane.projectPoint(markerPositionAbs) - markerPositionAbs);
                                            double plus = nearestPointOnPlane.Dot(insertionDir);
                                            if (plus > 0)
                                                markerPositionAbs = markerPositionAbs + insertionDir * plus;
                                        }
                                    }
                                    // After all tops are cleared, the anchor is lifted 6 more
                                    // units and the size is set to -4. The occlusal end handed on
                                    // is markerPositionAbs + insertionDir * -4. Example: a top at
                                    // 5 gives an anchor at 11 and an end at 7.
                                    markerPositionAbs = markerPositionAbs + insertionDir * 6;
                                    vecSize = -4;
                                }
                            }
                        }

                        // When a stored anchor or the support location is used, vecSize stays 10
                        // and the end handed on is the anchor itself. If no position was found,
                        // both stay NaN.
                        if (vecSize >= 0)
                            axisOcclusalForInsertionAxis = markerPositionAbs;
                        else
                            axisOcclusalForInsertionAxis = markerPositionAbs + insertionDir * vecSize;
                        vectorSize = vecSize;
                        string text = showLegend ? DentalConfig.ConfigBase.Translation["Insertion"] : null;

                        ToothPartType partType = ToothPartType.Marker_AxisInsertion;
                        this.CreateAxisMarker(insertionDir, partType, ref markerPositionAbs, vecSize, double.NaN, text);
                    }
                }
                #endregion
                #region Insertion Primary
                // in some cases also the primary insertion axis is present. In such cases a secondary axis is shown.
                if (typeToShow.HasFlag(AxisVisualizationType.InsertionPrimary) && GetPartByType(ToothPartTypeCollection.PartsWithSecondaryInsertionAxis) is ToothPart && (showAxisInsertionAsFullArch || getInsertionDirectionIncludeFullArch))
                {
                    ToothPart partObjectForShow;
                    // Primary insertion needs its flag, a part of a type with a secondary
                    // insertion axis (the is-pattern acts as a null test) and either visibility
                    // flag. Its anchor follows the same priority as the insertion marker.
                    Vec3 insertionDirPrimary = this.GetPrimaryInsertionDirection(out partObjectForShow);

                    Vec3 markerPositionAbs = Vec3.NaN;

                    double vecSize = 10.0;
                    if (!insertionDirPrimary.isNaN_Or_Infinity)
                    {
                        ToothPart support=this[ToothPartType.AbutmentSupport];
                        if(abutmentSupportOrImplantShownIndicateMarkerPositionAbsLast)
                        {
                            markerPositionAbs=markerPositionAbsLast;
                        }
                        else if(abutmentSupportOrImplantShown && support!=null)
                        {
                            markerPositionAbs=support.Location;
                        }
                        else if (partObjectForShow != null && partObjectForShow.TriangleCount > 0)
                        {
                            OBox3 box = partObjectForShow.GetBoundingBoxO_XY(insertionDirPrimary);
                            CPlane plane = box.GetPlane(insertionDirPrimary);
                            Vec3 markerPositionBase = plane.projectPoint(partObjectForShow.Location);

                            foreach (ToothPartType ptAll in PartPriorities)
                            {
                                ToothPart partInside = this[ptAll];
                                if (partInside != null && partInside.Teeth.Count == 1 && partInside.TriangleCount != 0)
                                {
                                    box = partInside.GetBoundingBoxO_XY(insertionDirPrimary);
                                    plane = box.GetPlane(insertionDirPrimary);
                                    Vec3 nearestPointOnPlane = (plane.projectPoint(markerPositionBase) - markerPositionBase);
                                    double plus = nearestPointOnPlane.Dot(insertionDirPrimary);
                                    if (plus > 0)
                                        markerPositionBase = markerPositionBase + insertionDirPrimary * plus;
                                }
                            }

                            // On the geometry path, the primary marker is aligned with the
                            // insertion marker's occlusal end. After a negative insertion size, it
                            // starts 6 units before that end along the primary direction with size
                            // 6. Otherwise it reuses the end and the insertion size. Example: an
                            // end at height 7 gives a start at height 1. If the end is NaN,
                            // markerPositionAbs stays NaN.
                            if (!axisOcclusalForInsertionAxis.isNaN_Or_Infinity)
                            {
                                if (vectorSize <= 0)
                                {
                                    markerPositionAbs = axisOcclusalForInsertionAxis - insertionDirPrimary * 6;
                                    vecSize = 6;// 6mm bottom to bottom
                                }
                                else
                                {
                                    markerPositionAbs = axisOcclusalForInsertionAxis;
                                    vecSize = vectorSize;
                                }
                            }
                        }
                    }

                    string text = showLegend ? DentalConfig.ConfigBase.Translation["Insertion (bottom)"] : null;

                    {
                        ToothPartType partType = ToothPartType.Marker_AxisInsertionPrimary;
                        this.CreateAxisMarker(insertionDirPrimary, partType, ref markerPositionAbs, vecSize, double.NaN, text);
                    }
                }
                else
                {
                    this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisInsertionPrimary));
                }
                #endregion
                #region BarTop
                // The bar-top marker is drawn only when the bar part belongs to this very tooth. A
                // bar owned by another tooth, or no bar, removes it here.
                if (typeToShow.HasFlag(AxisVisualizationType.BarTop) == false || GetPartByType(ToothPartType.Bar)?.Tooth != this)
                {
                    this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisBarTop));
                }
                else
                {
                    ToothPart part = GetPartByType(ToothPartType.Bar);
                    Vec3 insertionDirPrimary = part?.AxisOcclusal ?? Vec3.NaN;
                    Vec3 markerPositionAbs = Vec3.NaN;
                    double vecSize = 10.0;
                    // The direction is the bar's occlusal axis. With a mesh, the anchor is
                    // projected onto the bar's box plane and raised past every single-tooth part
                    // in PartPriorities, as in the insertion section, but without the extra lift.
                    if (!insertionDirPrimary.isNaN_Or_Infinity && part != null && part.TriangleCount > 0)
                    {
                        OBox3 box = part.GetBoundingBoxO_XY(insertionDirPrimary);
                        CPlane plane = box.GetPlane(insertionDirPrimary);
                        markerPositionAbs = plane.projectPoint(part.Location);

                        foreach (ToothPartType ptAll in PartPriorities)
                        {
                            ToothPart partInside = this[ptAll];
                            if (partInside != null && partInside.Teeth.Count == 1 && partInside.TriangleCount != 0)
                            {
                                box = partInside.GetBoundingBoxO_XY(insertionDirPrimary);
                                plane = box.GetPlane(insertionDirPrimary);
                                Vec3 nearestPointOnPlane = (plane.projectPoint(markerPositionAbs) - markerPositionAbs);
                                double plus = nearestPointOnPlane.Dot(insertionDirPrimary);
                                if (plus > 0)
                                    markerPositionAbs = markerPositionAbs + insertionDirPrimary * plus;
                            }
                        }
                    }

                    string text = showLegend ? DentalConfig.ConfigBase.Translation["LegendMarker_AxisBarTop"] : null;

                    {
                        ToothPartType partType = ToothPartType.Marker_AxisBarTop;
                        this.CreateAxisMarker(insertionDirPrimary, partType, ref markerPositionAbs, vecSize, double.NaN, text);
                    }
                }
                #endregion
                #region ImplantReferencePointForAbutmentLimit Marker
                if (typeToShow.HasFlag(AxisVisualizationType.ImplantReferencePoints) && getInsertionDirectionIncludeFullArch)
                {
                    // Target: the planning implant or, outside implant-planning mode, the abutment
                    // support and then the implant. The condition below excludes a
                    // planning-implant target and implant types with manual screw channel
                    // definition.
                    ToothPart itpTarget = this[ToothPartType.ImplantForImplantPlanning];
                    if (!Config.ApplicationSettings.ImplantPlanningMode)
                    {
                        if (itpTarget == null)
                            itpTarget = this[ToothPartType.AbutmentSupport];
                        if (itpTarget == null)
                            itpTarget = this[ToothPartType.Implant];
                    }
                    ImplantConfig config = this.ImplantConfig;

                    if (itpTarget != null && config != null && !ImplantTypeForManualScrewChannelDefinition && itpTarget.PartType != ToothPartType.ImplantForImplantPlanning)
                    {
                        // For an abutment support, the abutment-limit reference point is used. For
                        // any other target it is replaced by the implant reference point. A NaN
                        // result is reported through HandleException, and any existing sphere is
                        // left in place.
                        Vec3 cameraPosForBlue = config.CalculateReferencePointForAbutmentLimits(itpTarget);
                        if (itpTarget.PartType != ToothPartType.AbutmentSupport)
                            cameraPosForBlue = config.CalculateReferencePointForImplant(itpTarget);
                        if (cameraPosForBlue.isNaN_Or_Infinity)
                            DentalConfig.ErrorReporting.HandleException(new System.Exception("CalculateReferencePointForAbutmentLimits returned NaN for tooth"), false);
                        else
                        {
                            this.RemovePartByType(ToothPartType.Marker_AxisImplantReferencePointForAbutmentLimits);
                            SphereObject markerObject = new SphereObject(itpTarget.Scene, cameraPosForBlue, 0.02, true);
                            markerObject.RadiusRelativeToViewMaximum = 1.0;
                            
                            // The sphere gets a view-relative maximum radius. When the implant
                            // axis is also requested, it gets a view-relative minimum of 0.3 as
                            // well.
                            if (typeToShow.HasFlag(AxisVisualizationType.Implant))
                                markerObject.RadiusRelativeToViewMinimum = 0.3;
                            ToothPart markerPart = new ToothPart(ToothPartType.Marker_AxisImplantReferencePointForAbutmentLimits, itpTarget.Scene);
                            markerPart.SetObject3D(markerObject);
                            
                            markerPart.SerializationDisabled = true;
                            markerPart.IsAddedToViewer = true;
                            markerPart.SetColorAndOpacityByType();
                            markerPart.Visible = true;
                            AddPart(markerPart);
                            markerObject.Dispose();
                        }
                    }
                    else
                        this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisImplantReferencePointForAbutmentLimits));
                }
                else
                {
                    this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisImplantReferencePointForAbutmentLimits));
                }
                #endregion
                #region Occlusal Scan Orientation 
                if (typeToShow.HasFlag(AxisVisualizationType.OcclusalScanOrientation) && Config.ApplicationSettings.ShowAxisIncludeAngleTabe && showAxisInsertionAsFullArch)
                {
                    // If the scan data define no occlusal axis for segmentation, nothing happens
                    // here: an existing marker is neither rebuilt nor removed.
                    if (AxisOcclusalForSegmentationDefinedInScandata)
                    {
                        Vec3 markerPositionAbs = Vec3.NaN;
                        string text = showLegend ? DentalConfig.ConfigBase.Translation["Marker_OcclusalScanOrientation"] : null;

                        ToothPartType partType = ToothPartType.Marker_OcclusalScanOrientation;
                        this.CreateAxisMarker(this.AxisOcclusalForSegmentation, partType, ref markerPositionAbs, 10.0, double.NaN, text);
                    }
                }
                else
                {
                    this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_OcclusalScanOrientation));
                }
                #endregion
                #region AverageBridgeInsertion
                if (typeToShow.HasFlag(AxisVisualizationType.AverageBridgeInsertion) && Config.ApplicationSettings.ShowAxisIncludeAngleTabe && IsToothPartOfMultipleBridges && getInsertionDirectionIncludeFullArch)
                {
                    // Drawn only while BridgeInsertionInfo exists, with its per-tooth axis from
                    // GetAxis(this). When this section is off, the info object is cleared together
                    // with the marker.
                    if (this.BridgeInsertionInfo != null)
                    {
                        Vec3 markerPositionAbs = Vec3.NaN;
                        string text = showLegend ? DentalConfig.ConfigBase.Translation["Marker_AxisAverageBridgeInsertion"] : null;

                        ToothPartType partType = ToothPartType.Marker_AxisAverageBridgeInsertion;
                        this.CreateAxisMarker(this.BridgeInsertionInfo.GetAxis(this), partType, ref markerPositionAbs, 10.0, double.NaN, text);
                    }
                }
                else
                {
                    this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisAverageBridgeInsertion));
                    this.BridgeInsertionInfo = null;
                }
                #endregion
                #region InsertionForResultObject For Prosthetic Base Bottom and VirtualGingivaDesignBottom
                // Base part priority: ProstheticBaseBottom, then ProstheticBase, then
                // VirtualGingivaDesignBottom for partial frameworks. The marker uses that part's
                // occlusal axis, and the legend key is the marker type's enum name.
                ToothPart? pot = this[ToothPartType.ProstheticBaseBottom];
                if (pot == null)
                    pot = this[ToothPartType.ProstheticBase];
                if (pot == null && this.ReconstructionType== ReconstructionType.PartialFramework)
                    pot = this[ToothPartType.VirtualGingivaDesignBottom];
                if (typeToShow.HasFlag(AxisVisualizationType.InsertionProstheticBaseBottom) && pot != null && getInsertionDirectionIncludeFullArch)
                {
                    {
                        ToothPartType partType = ToothPartType.Marker_AxisInsertionProstheticBaseBottom;
                        Vec3 pos = Vec3.NaN;
                        string text = showLegend ? DentalConfig.ConfigBase.Translation[ToothPartType.Marker_AxisInsertionProstheticBaseBottom.ToString()] : null;

                        this.CreateAxisMarker(pot.AxisOcclusal, partType, ref pos, 10.0, double.NaN, text);
                    }
                }
                else
                {
                    this.RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisInsertionProstheticBaseBottom));
                }
                #endregion

                #region InsertionForResultObject For Virtual Preparations
                foreach (AxisVisualizationType areaShow in new AxisVisualizationType[] { AxisVisualizationType.InsertionVirtualPreparationForCrown, AxisVisualizationType.InsertionVirtualPreparationForVeneer })
                {
                    // Runs once for the crown and once for the veneer. Each picks the scan-result
                    // outcome part first and falls back to the plain outcome part.
                    ToothPartType partTypeVP = areaShow == AxisVisualizationType.InsertionVirtualPreparationForCrown ? ToothPartType.VirtualCrownPreparationTopOutcomeScanResult : ToothPartType.VirtualVeneerPreparationTopOutcomeScanResult;
                    ToothPartType partTypeVPOrg = areaShow == AxisVisualizationType.InsertionVirtualPreparationForCrown ? ToothPartType.VirtualCrownPreparationTopOutcome : ToothPartType.VirtualVeneerPreparationTopOutcome;
                    ToothPartType partTypeMarker = areaShow == AxisVisualizationType.InsertionVirtualPreparationForCrown ? ToothPartType.Marker_InsertionVirtualCrownPreparationMarker : ToothPartType.Marker_InsertionVirtualVeneerPreparationMarker;
                    if ((typeToShow.HasFlag(areaShow) == false) || (this[partTypeVP] == null && this[partTypeVPOrg] == null))
                    {
                        this.RemoveMarkerParts(new ToothPartTypeCollection(partTypeMarker));
                    }
                    else
                    {
                        ToothPart? pTVP = this[partTypeVP];
                        if (pTVP == null)
                            pTVP = this[partTypeVPOrg];
                        Vec3 diOut = this.GetVirtualPreparationInsertionDirection(pTVP);
                        // A usable insertion direction and a non-empty mesh are required.
                        // Otherwise that preparation's marker is removed.
                        if (diOut.isNaN_Or_Infinity || diOut.isZeroVector || pTVP.TriangleCount == 0)
                        {
                            this.RemoveMarkerParts(new ToothPartTypeCollection(partTypeMarker));
                        }
                        else
                        {
                            // The configured length is negated, so vecSize < 0 is the usual case.
                            // Example: a length of 8 gives -8, and the marker sits at the anchor
                            // pointing along diOut with size 8. A setting of -8 gives 8, moving
                            // the start 8 units out along diOut and pointing back at the anchor.
                            double vecSize = -Config.ApplicationSettings.VirtualPreparationAxisMarkerLength;

                            OBox3 box = pTVP.GetBoundingBoxO_XY(diOut);
                            CPlane plane = box.GetPlane(diOut);
                            Vec3 markerPositionAbs = plane.projectPoint(pTVP.Location);

                            foreach (ToothPartType ptAll in PartPriorities)
                            {
                                ToothPart partInside = this[ptAll];
                                if (partInside != null && partInside.Teeth.Count == 1 && partInside.TriangleCount != 0)
                                {
                                    box = partInside.GetBoundingBoxO_XY(diOut);
                                    plane = box.GetPlane(diOut);
                                    Vec3 nearestPointOnPlane = (plane.projectPoint(markerPositionAbs) - markerPositionAbs);
                                    double plus = nearestPointOnPlane.Dot(diOut);
                                    if (plus > 0)
                                        markerPositionAbs = markerPositionAbs + diOut * plus;
                                }
                            }
                            Vec3 markerPosTarget;
                            Vec3 markerDirection;
                            if (vecSize < 0)
                            {
                                markerPosTarget = markerPositionAbs;
                                markerDirection = diOut;
                                vecSize = -vecSize;
                            }
                            else
                            {
                                markerPosTarget = markerPositionAbs + diOut * vecSize;
                                markerDirection = -diOut;
                            }

                            double markerBodyLengthRatioMax = Config.ApplicationSettings.VirtualPreparationAxisMarkerBodyRatio;
                            string text = showLegend ? DentalConfig.ConfigBase.Translation["Legend" + partTypeMarker.ToString()] : null;

                            // The body ratio comes from VirtualPreparationAxisMarkerBodyRatio. A
                            // created marker is attached to the preparation part through
                            // ChildObjectAdd.
                            ToothPart markerAxisPart = this.CreateAxisMarker(markerDirection, partTypeMarker, ref markerPosTarget, vecSize, markerBodyLengthRatioMax, text);
                            if (markerAxisPart != null)
                                pTVP.ChildObjectAdd(markerAxisPart, true); // to show child on position
                        }
                    }
                }
                #endregion
                #endregion

                // hasChanges is set whenever the stored visualization type is not None, even if no
                // marker changed. The finally redraw then depends on the pending flag and the
                // scene.
                if (this.m_AxisVisualizationType != AxisVisualizationType.None)
                    hasChanges = true;
            }
            catch (System.Exception _e_)
            {
                // Any exception is wrapped and reported, including the one thrown for a zero load
                // matrix. The second argument is true only when IsPrototypeRelease is explicitly
                // false, and a null setting counts as a prototype. The return still runs the
                // finally block.
                DentalConfig.ErrorReporting.HandleException(new System.Exception("UpdateAxisVisualization crash", _e_), !(Config.ApplicationSettings.IsPrototypeRelease ?? true));
                return;
            }
            finally
            {
                // This decrement pairs with the increment at the start of try. It runs on the
                // normal path, the early return and the catch path alike.
                Interlocked.Decrement(ref this._TriggerAxisVisualizationAndToothNumberUpdate_ignoreUpdateEvent);
                // A redraw happens only if a deferred request was pending at entry, something
                // changed, a scene is known and no hard shutdown has started. EnforceDrawSoon is
                // requested on that single scene.
                if (hadUpdateAxisVisualizationDeferredPending && hasChanges && sceneOfHiddenPartsRequestedBySetVisibility != null && !DentalConfig.ConfigBase.HasHardShutdownStarted)
                {
                    sceneOfHiddenPartsRequestedBySetVisibility.EnforceDrawSoon();
                }
            }
        }
    }
    #endregion
}
