/*
 * Rebuilds the tooth's axis marker parts in the 3D scene from the current axis visualization
 * flags. UpdateAxisVisualization runs only on the dispatcher thread and guards itself against
 * nested calls with an interlocked counter. It then works through one block per flag, each either
 * building arrow, angle or sphere marker parts (through CreateAxisMarker, or by creating ToothPart
 * objects and calling SetObject3D and AddPart) or removing the matching marker types. Locals carry
 * results between blocks: the anatomic marker location and the implant marker flag choose where
 * the insertion markers start, and the insertion marker's position and length shape the primary
 * insertion marker. Visibility of scan and constructed parts can switch most blocks off, and a
 * scene redraw is requested at the end only when a deferred update was pending and something
 * changed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Newtonsoft.Json;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using DentalBaseDotNet;
using DentalConfig;
using System.Threading;
using System.Windows.Threading;

namespace EvreNor
{
    public partial class Tooth
    {        
        /// <summary>
        /// Brings every axis marker of this tooth in line with AxisVisualization and the
        /// application settings. Each flag block either builds its markers or removes them, so
        /// calling it again after a change replaces stale markers. It can be called from any
        /// thread: off the dispatcher it only schedules the deferred variant. Exceptions from any
        /// block are reported in the catch, and the blocks after the failing one are skipped for
        /// that run.
        /// </summary>
        public void UpdateAxisVisualization()
        {
            // Scene parts may only be touched on the dispatcher thread, so calls from other
            // threads hand off to UpdateAxisVisualizationDeferred and return without changing
            // anything.
            if (!Dispatcher.CheckAccess())
            {
                UpdateAxisVisualizationDeferred();
                return;
            }
            // A positive counter means an update of this tooth is already running further up the
            // stack, so nested calls return at once instead of rebuilding markers in the middle of
            // that update.
            if (_TriggerAxisVisualizationAndToothNumberUpdate_ignoreUpdateEvent > 0)
            {
                return;
            }
            // Axes is read once into a local. The anatomic block indexes entries 0, 1 and 2, so
            // the array must hold at least three vectors whenever that block runs.
            Vec3[] axes = Axes;

            // Whether a deferred update was waiting is captured before the flag is cleared below.
            // Only this captured value decides in the finally block whether a redraw is requested.
            bool updatePending = _updateAxisVisualizationDeferredPending;
            bool triggerRedraw = false;
            Scene scene = null;

            try
            {
                // The counter is raised inside the try so that the decrement in finally always
                // pairs with it, even when a block throws. Without the decrement the early check
                // above would block every later update.
                Interlocked.Increment(ref _TriggerAxisVisualizationAndToothNumberUpdate_ignoreUpdateEvent);
                _updateAxisVisualizationDeferredPending = false;

                // A deferred update that was waiting for async tasks to finish is now covered by
                // this run, so its handler is unsubscribed and the flag cleared. This keeps the
                // handler from starting another update later.
                if (_updateAxisVisualizationDeferredPendingAsyncAwait)
                {
                    AsyncAwaitHelperBase.AsyncTasksFinished -= UpdateAxisVisualizationDeferred_AsyncAwaitHelperBase_AsyncTasksFinished;
                    _updateAxisVisualizationDeferredPendingAsyncAwait = false;
                }

                // The legend setting is read once. Every marker below gets its translated legend
                // text only when this is true, and passes null otherwise.
                bool showLedgenIn3D = AxisVisualizationShowLegendIn3D;

                // Debug aid: the old initial-box marker is removed first and then rebuilt, so
                // repeated updates do not pile up boxes. Removing at least one part already counts
                // as a visible change.
                if (Config.ApplicationSettings.DebugShow_Marker_ToothModelInitialOBox3)
                {
                    if (RemovePartByType(ToothPartType.Marker_ToothModelInitialOBox3) > 0)
                    {
                        triggerRedraw = true;
                    }

                    // The owner is whichever library model, anatomic crown or anatomic pontic part
                    // GetPartByType returns for this collection. Its stored initial box is the box
                    // that gets drawn.
                    var ownerPart = GetPartByType(new ToothPartTypeCollection(ToothPartType.LibraryModel, ToothPartType.AnatomicCrown, ToothPartType.AnatomicPontic));
                    if (ownerPart != null)
                    {
                        // Missing mesh data is replaced by the empty box, so a null result and a
                        // stored empty box both skip the marker.
                        var toothModelInitialOBox3 = ownerPart.GetMeshData_OBox3(nameof(ToothPart.ToothModelInitialOBox3)) ?? OBox3.EmptyBox;
                        if (!toothModelInitialOBox3.IsEmpty)
                        {
                            BoxObject boxObject = new BoxObject(ownerPart.Viewer);
                            boxObject.Box = toothModelInitialOBox3;

                            // The box part belongs to the owner's scene and is given the box
                            // object. The local box object is disposed directly after being handed
                            // to the part, the same pattern used below for spheres and angle
                            // objects.
                            ToothPart toothModelInitialOBox3Part = new ToothPart(ToothPartType.Marker_ToothModelInitialOBox3, ownerPart.Scene);
                            toothModelInitialOBox3Part.SetObject3D(boxObject);
                            boxObject.Dispose();

                            // The colour is derived from ToothNumber alone, so the box of a given
                            // tooth number keeps the same colour across updates. The same colour
                            // is used for the specular and diffuse terms.
                            var color = DentalBaseNatives.FalseColorHSL((double)ToothNumber, 10, 50);
                            var renderMaterial = RenderMaterial.Default;
                            renderMaterial.ColorSpecular = color;
                            renderMaterial.ColorDiffuse = color;

                            toothModelInitialOBox3Part.DrawStyle3D = DrawStyle3D.Shaded3D_FrontOface1;
                            toothModelInitialOBox3Part.RenderMaterial = renderMaterial;
                            // Debug boxes are excluded from serialization and drawn half
                            // transparent, so they do not hide the tooth model behind them.
                            toothModelInitialOBox3Part.SerializationDisabled = true;
                            toothModelInitialOBox3Part.Opacity = 0.5;
                            toothModelInitialOBox3Part.IsAddedToViewer = true;
                            AddPart(toothModelInitialOBox3Part);

                            triggerRedraw = true;
                        }
                    }
                }

                // Both values are read once. axisVisualization is a local copy, so the flag added
                // just below never changes the tooth's own setting.
                var partOfHighestLevel = this.PartOfHighestLevel;
                var axisVisualization = this.AxisVisualization;

                // With the reference point setting enabled, the Implant flag brings
                // ImplantReferencePoints along. For example, Implant alone becomes Implant |
                // ImplantReferencePoints for this run only.
                if (Config.ApplicationSettings.ShowImplantReferencePoints && (axisVisualization & AxisVisualizationType.Implant) != 0)
                {
                    axisVisualization |= AxisVisualizationType.ImplantReferencePoints;
                }                

                // There is nothing to draw when no part of highest level exists, when that part
                // has no triangles, or when no flag is set. In each of these cases all axis
                // visualization markers are removed, bridge insertion info is dropped, and the
                // method leaves early, still passing through finally.
                if (partOfHighestLevel == null || partOfHighestLevel.TriangleCount == 0 || axisVisualization == AxisVisualizationType.None)
                {
                    var removeMarkerParts = RemoveMarkerParts(ToothPartTypeCollection.MarkerPartsAxisVisualization);
                    if (BridgeInsertionInfo != null)
                    {
                        BridgeInsertionInfo = null;
                    }
                    // With auto-hide on, non-marker parts were subscribed to visibility changes
                    // when markers were built. Once markers have actually been removed, those
                    // handlers are dropped, so visibility changes no longer start updates.
                    if (Config.ApplicationSettings.ShowAxisAutoHideByToothPartVisibility && removeMarkerParts != null && removeMarkerParts.Count > 0)
                    {
                        foreach (var part in Parts)
                        {
                            if (!ToothPartTypeCollection.Marker.Contains(part.PartType))
                            {
                                part.OnVisibilityChanged -= TriggerAxisVisualizationFromVisibility;
                            }
                        }
                    }
                    // The scene is taken from the first removed marker because partOfHighestLevel
                    // may be null here. This lets finally request a redraw of the scene the
                    // markers disappeared from.
                    if (removeMarkerParts != null && removeMarkerParts.Count > 0 && removeMarkerParts[0] != null)
                    {
                        scene = removeMarkerParts[0].Scene;
                        triggerRedraw = true;
                    }
                    // The custom insertion marker delegate is still called on this early path. Its
                    // boolean result is ignored here, unlike the call near the end of the method.
                    var ci = AxisVisualizationInsertionCustomMarkerDelegate;
                    if (ci != null)
                    {
                        ci(this);
                    }
                    return;
                }

                // From here on, the scene of the highest-level part is the one redrawn in finally.
                scene = partOfHighestLevel.Scene;

                // showMarkerAnatomic is set only by the implant block, when the implant axis
                // marker has been created. It later makes insertion markers start at the abutment
                // support location.
                bool showMarkerAnatomic = false;
                Vec3 axisAnatomicPoint = Vec3.NaN;
                bool axisAnatomicFound = false;

                bool jaw3d_enable = true;
                bool jaw3d_enableConstructed = true;

                // Without auto-hide both gates stay open, so visibility of parts never suppresses
                // markers.
                if (!Config.ApplicationSettings.ShowAxisAutoHideByToothPartVisibility)
                {
                    jaw3d_enableConstructed = true;
                    jaw3d_enable = true;
                }
                else
                {
                    // With auto-hide both gates start closed and are opened by visible parts.
                    // jaw3d_enable gates most blocks, and jaw3d_enableConstructed gates the scan
                    // orientation marker and, together with jaw3d_enable, the insertion markers.
                    jaw3d_enable = false;
                    jaw3d_enableConstructed = false;
                    // deactivate markers by visibility
                    foreach (var part in Parts)
                    {
                        ToothPartType type = part.PartType;
                        // A visible imported margin opens both gates at once, whatever the other
                        // parts show.
                        if (type == ToothPartType.ImportedMargin)
                        {
                            if (part.Visible)
                            {
                                jaw3d_enable = true;
                                jaw3d_enableConstructed = true;
                            }
                        }
                        else if (ToothPartTypeCollection.ConstructedPartsOrPartsThatAreLoadedFromImplantOrAttachedToImplants.Contains(type))
                        {
                            // A shown constructed part, or one loaded from or attached to an
                            // implant, opens jaw3d_enable. OpacitySignedWithVisibility must be
                            // above zero, so hidden or fully transparent parts do not count.
                            if (!jaw3d_enable && part.OpacitySignedWithVisibility > 0)
                            {
                                jaw3d_enable = true;
                            }
                        }
                        else if (!ToothPartTypeCollection.ScanDataOfJaw.Contains(type))
                        {
                            // Parts in none of the three groups do not influence the gates and are
                            // not subscribed to visibility changes.
                            continue;
                        }
                        else
                        {
                            // A shown scan-data part opens jaw3d_enableConstructed, the gate
                            // checked by the scan orientation and insertion blocks.
                            if (!jaw3d_enableConstructed && part.OpacitySignedWithVisibility > 0)
                            {
                                jaw3d_enableConstructed = true;
                            }
                        }
                        // The handler is removed before it is added, so each relevant part holds
                        // exactly one subscription no matter how often this method runs. Toggling
                        // such a part's visibility then reruns the marker update.
                        part.OnVisibilityChanged -= TriggerAxisVisualizationFromVisibility;
                        part.OnVisibilityChanged += TriggerAxisVisualizationFromVisibility;
                    }

                    // When scan data alone is sufficient, a shown scan part also opens
                    // jaw3d_enable. For example, with only scan data visible, jaw3d_enable goes
                    // from false to true.
                    if (Config.ApplicationSettings.ShowAxisAutoHideByToothPartVisibilityScanDataIsSufficient)
                    {
                        jaw3d_enable |= jaw3d_enableConstructed;
                    }
                }

                // The three anatomic axes get one marker each. The marker location of the last
                // pass that succeeds becomes the anchor point for the insertion markers.
                if ((axisVisualization & AxisVisualizationType.Anatomic) != 0 && jaw3d_enable)
                {
                    for (int pass = 0; pass < 3; pass++)
                    {
                        // The marker type is an offset from Marker_AxisB, so passes 0, 1 and 2
                        // give Marker_AxisB, Marker_AxisB + 1 and Marker_AxisB + 2. This relies on
                        // the three anatomic marker types being consecutive enum values.
                        ToothPartType partMarkerType = (ToothPartType)((int)ToothPartType.Marker_AxisB + pass);
                        var axis = axes[pass];

                        Vec3 lastCreatedMarkerLocation = Vec3.NaN;

                        // The translation key carries the pass number, for example
                        // "ShowAxis.AnatomicMarker2" on the last pass.
                        var showLegendMarkerText = showLedgenIn3D ? ConfigBase.Translation[$"ShowAxis.AnatomicMarker{pass}"] : null;

                        // The location starts as NaN and comes back through ref from
                        // CreateAxisMarker. A non-null result records that location, so a later
                        // successful pass overwrites an earlier one.
                        if (CreateAxisMarker(axis, partMarkerType, ref lastCreatedMarkerLocation, AxisVisualizationScale, double.NaN, showLegendMarkerText) != null)
                        {
                            axisAnatomicPoint = lastCreatedMarkerLocation;
                            axisAnatomicFound = true;
                        }
                    }

                    // Only waxup parts of highest level get the extra marker at the centre
                    // estimated from scan data.
                    if (partOfHighestLevel.PartType == ToothPartType.AnatomicWaxup || partOfHighestLevel.PartType == ToothPartType.ReducedWaxup)
                    {
                        var estimatedCenterFromScanData = this.EstimatedCenterFromScanData;
                        if (estimatedCenterFromScanData != null)
                        {
                            var estimatedCenterFromScanDataValue = estimatedCenterFromScanData.Value;
                            if (!estimatedCenterFromScanDataValue.isNaN_Or_Infinity)
                            {
                                var partMarkerType = ToothPartType.Marker_AxisEstimatedMAndCenterFromScanData;
                                // The estimated mesial axis falls back to the occlusal axis when
                                // it is missing, NaN, infinite or zero, so the marker always gets
                                // a usable direction.
                                var axis = EstimatedAxisMesialFromScanData ?? Vec3.NaN;

                                if (axis.isNaN_Or_Infinity || axis.isZeroVector)
                                {
                                    axis = this.AxisOcclusal;
                                }
                                // Unlike the other markers, this one starts at a given point, the
                                // estimated centre, and uses a fixed length of 6 instead of
                                // AxisVisualizationScale.
                                Vec3 lastCreatedMarkerLocation = EstimatedCenterFromScanData.Value;

                                CreateAxisMarker(axis, partMarkerType, ref lastCreatedMarkerLocation, 6, double.NaN);
                            }
                        }
                    }
                }
                else
                {
                    // When the anatomic flag is off or jaw3d_enable is closed, the three anatomic
                    // markers and the estimated-centre marker are all removed.
                    RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisB, ToothPartType.Marker_AxisM, ToothPartType.Marker_AxisO, ToothPartType.Marker_AxisEstimatedMAndCenterFromScanData));
                }

                ToothPart axisOverpreessPart = null;

                // The overpress marker needs the flag, an OverPressed part and a positive signed
                // opacity. Otherwise the marker is removed.
                if ((axisVisualization & AxisVisualizationType.Overpress) != 0)
                {
                    // The part lookup is assigned inside the condition so the opacity test and the
                    // axis below use the same part.
                    if ((axisOverpreessPart = this[ToothPartType.OverPressed]) != null && axisOverpreessPart.OpacitySignedWithVisibility > 0)
                    {
                        var partMarkerType = ToothPartType.Marker_AxisOverpress;
                        var axis = axisOverpreessPart.AxisOcclusal;

                        Vec3 lastCreatedMarkerLocation = Vec3.NaN;

                        CreateAxisMarker(axis, partMarkerType, ref lastCreatedMarkerLocation, AxisVisualizationScale, double.NaN);
                    }
                    else
                    {
                        RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisOverpress));
                    }
                }
                else
                {
                    RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisOverpress));
                }

                // The telescope marker also requires a finite AxisTelescope. NaN or infinity
                // removes the marker instead of drawing it.
                if ((axisVisualization & AxisVisualizationType.Telescope) != 0 && !AxisTelescope.isNaN_Or_Infinity && jaw3d_enable)
                {
                    var partMarkerType = ToothPartType.Marker_AxisTelescope;
                    var axis = AxisTelescope;

                    Vec3 lastCreatedMarkerLocation = Vec3.NaN;
                    var showLegendMarkerText = showLedgenIn3D ? ConfigBase.Translation["ShowAxis.TelescopeInsertion"] : null;

                    CreateAxisMarker(axis, partMarkerType, ref lastCreatedMarkerLocation, AxisVisualizationScale, double.NaN, showLegendMarkerText);
                }
                else
                {
                    RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisTelescope));
                }

                if ((axisVisualization & AxisVisualizationType.HybridCrownBottom) != 0 && !AxisHybridCrownBottom.isNaN_Or_Infinity && jaw3d_enable)
                {
                    var partMarkerType = ToothPartType.Marker_AxisHybridCrownBottom;
                    var axis = AxisHybridCrownBottom;

                    Vec3 lastCreatedMarkerLocation = Vec3.NaN;
                    // The thimble crown legend is shown only when a ThimbleCrown part exists.
                    // Otherwise the marker has no legend even with legends enabled.
                    var showLegendMarkerText = showLedgenIn3D && this[ToothPartType.ThimbleCrown] != null ? ConfigBase.Translation["ShowAxis.ThimbleCrownOcclusal"] : null;
                    CreateAxisMarker(axis, partMarkerType, ref lastCreatedMarkerLocation, AxisVisualizationScale, double.NaN, showLegendMarkerText);
                }
                else
                {
                    RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisHybridCrownBottom));
                }
                // The implant axis starts by default at NaN with the scale length. A reference
                // point from the implant config replaces both, and without one a position derived
                // from the support geometry can replace them.
                if ((axisVisualization & AxisVisualizationType.Implant) != 0 && jaw3d_enable)
                {
                    var axisImplantSupport = GetImplantSupportPart();
                    var axisImplant = GetAxisImplant(axisImplantSupport);
                    var axisImplantPoint = Vec3.NaN;

                    bool axisImplantPointSet = false;
                    double axisImplantLength = AxisVisualizationScale;
                    var axisImplantOrientation = Vec3.NaN;

                    // The reference point path applies to implant supports other than
                    // AbutmentSupport. An abutment support goes straight to the geometric fallback
                    // below.
                    if (axisImplantSupport != null && axisImplantSupport.PartType != ToothPartType.AbutmentSupport)
                    {
                        // A planning implant takes its config from ImplantConfigSetup when that
                        // exists. Every other case uses ImplantConfig.
                        var implantConfig = this.ImplantConfigSetup != null && axisImplantSupport.PartType == ToothPartType.ImplantForImplantPlanning ? this.ImplantConfigSetup.GetConfig(ToothPartType.ImplantForImplantPlanning) : this.ImplantConfig;

                        if (implantConfig != null)
                        {
                            var implantPoint = implantConfig.CalculateReferencePointForImplant(axisImplantSupport);

                            if (!implantPoint.isNaN_Or_Infinity)
                            {
                                axisImplantOrientation = implantConfig.SelectedAxisImplantOrientation;
                                if (!axisImplantOrientation.isNaN_Or_Infinity && !axisImplantOrientation.isZeroVector)
                                {
                                    // The selected orientation is stored relative to the part at
                                    // file load. It is mapped by the load matrix times
                                    // MatrixToWorld. A zero load matrix throws, which the outer
                                    // catch reports, and all blocks after this one are skipped for
                                    // this run.
                                    var matrixToWorldDuringLoad = axisImplantSupport.GetMeshData_Matrix4(nameof(ImplantMatrixOnFileLoad)) ?? Matrix4.Zero;
                                    if (matrixToWorldDuringLoad.isZero)
                                    {
                                        throw new Exception("ImplantMatrixOnFileLoad was zero when trying to adjust axisImplantOrientation.");
                                    }
                                    var matrixToWorldForOrientationAxis = matrixToWorldDuringLoad * (axisImplantSupport.MatrixToWorld);
                                    // The orientation is mapped with MultDirMatrix, while
                                    // reference points further down are mapped with the plain
                                    // matrix product.
                                    axisImplantOrientation = matrixToWorldForOrientationAxis.MultDirMatrix(axisImplantOrientation);
                                }

                                axisImplantPoint = implantPoint;
                                axisImplantPointSet = true;
                                // With a reference point, the implant marker length comes from its
                                // own setting instead of AxisVisualizationScale.
                                axisImplantLength = Config.ApplicationSettings.ShowImplantAxisFromReferencePointLength;
                            }
                        }
                    }

                    // The geometric fallback runs only when no anatomic marker was placed, no
                    // reference point was found, and the support has triangles and a usable
                    // implant axis. It starts from the support's location.
                    if (!axisAnatomicFound && !axisImplantPointSet && axisImplantSupport != null && axisImplantSupport.TriangleCount > 0 && !axisImplant.isNaN_Or_Infinity && !axisImplant.isZeroVector)
                    {
                        axisImplantPoint = axisImplantSupport.Location;

                        var obox = axisImplantSupport.BoundingBoxO;
                        // The plane of the oriented box facing against the axis is the support's
                        // bottom. lengthBelow is the distance to it minus the below-support
                        // setting. For example, a distance of 1 with a setting of 3 gives -2, and
                        // the point moves 2 units against the axis.
                        var plane = obox.GetPlane(-axisImplant);
                        var lengthBelow = plane.GetDistance(axisImplantPoint) - Config.ApplicationSettings.ShowImplantAxisBelowSupportDistance;
                        if (lengthBelow < 0)
                        {
                            axisImplantPoint += axisImplant * lengthBelow; // relocate the axis, so it has a distance of exactly to the "parallelTop" plane
                        }

                        // If a screw channel is found, the point is replaced by its nearest point
                        // on the line through the channel location along the implant axis, which
                        // puts the marker on the channel.
                        if (ImplantLibrary.FindImplantScrewChannel(axisImplantSupport, out var screwChannelLocation, out var screwChannelDiameter) && !screwChannelLocation.isNaN_Or_Infinity)
                        {
                            LineSegment lineSegment = new LineSegment(screwChannelLocation, screwChannelLocation + axisImplant);
                            axisImplantPoint = lineSegment.nearestPoint(axisImplantPoint, true);
                        }

                        // The box plane facing along the axis is the support's top. The marker
                        // length is the distance from the point to that plane's projection,
                        // shifted by the above-support setting. For a unit axis with the top 8
                        // units above the point and a setting of 2, the length is 10.
                        obox = axisImplantSupport.BoundingBoxO;
                        plane = obox.GetPlane(axisImplant);
                        var axisPointOnPlaneAboveObox = plane.projectPoint(axisImplantPoint) + Config.ApplicationSettings.ShowImplantAxisAboveSupportDistance * axisImplant;
                        axisImplantLength = axisPointOnPlaneAboveObox.distanceTo(axisImplantPoint);
                    }

                    {
                        // The implant marker is requested in every case of this branch. When no
                        // start point was found it stays NaN, and whether a marker results is up
                        // to CreateAxisMarker.
                        var axis = axisImplant;

                        Vec3 lastCreatedMarkerLocation = axisImplantPoint;
                        var showLegendMarkerText = showLedgenIn3D ? ConfigBase.Translation["Occlusal"] : null;

                        if (CreateAxisMarker(axis, ToothPartType.Marker_AxisImplant, ref lastCreatedMarkerLocation, axisImplantLength, 0.02, showLegendMarkerText) != null)
                        {
                            // A created implant marker sets showMarkerAnatomic, so the insertion
                            // markers later start at the AbutmentSupport location when no anatomic
                            // marker exists.
                            showMarkerAnatomic = true;
                            if (axisImplantPointSet && !axisImplantOrientation.isNaN_Or_Infinity && !axisImplantOrientation.isZeroVector)
                            {
                                showLegendMarkerText = showLedgenIn3D ? ConfigBase.Translation["ShowAxis.ImplantOrientation"] : null;
                                // The orientation marker is created only on the reference point
                                // path. Through the ref argument it starts wherever the implant
                                // marker call left lastCreatedMarkerLocation.
                                CreateAxisMarker(axisImplantOrientation, ToothPartType.Marker_AxisImplantOrientation, ref lastCreatedMarkerLocation, Config.ApplicationSettings.ShowImplantOrientationAxisFromReferencePointLength, 0.02, showLegendMarkerText);
                            }
                        }
                    }

                    // For a planning implant the reference point sphere is removed and rebuilt on
                    // each update, so it follows the implant's current placement.
                    if (axisImplantSupport != null && axisImplantSupport.PartType == ToothPartType.ImplantForImplantPlanning)
                    {
                        RemovePartByType(ToothPartType.Marker_AxisImplantReferencePoint);

                        var implantConfig = this.ImplantConfigSetup != null && axisImplantSupport.PartType == ToothPartType.ImplantForImplantPlanning ? this.ImplantConfigSetup.GetConfig(ToothPartType.ImplantForImplantPlanning) : this.ImplantConfig;

                        var matrixToWorldDuringLoad = axisImplantSupport.GetMeshData_Matrix4(nameof(ImplantMatrixOnFileLoad))??Matrix4.Zero;
                        // The config's selected reference point is mapped by the load matrix times
                        // the implant's MatrixToWorld, the same chain used for the orientation
                        // above.
                        var referencePoint = matrixToWorldDuringLoad * (axisImplantSupport.MatrixToWorld) * implantConfig.SelectedReferencePoint;
                        
                        var implantReferencePointMarkerSphere = new SphereObject(axisImplantSupport.Scene,
                            referencePoint, 0.2);
                        implantReferencePointMarkerSphere.RadiusRelativeToViewMaximum = 1;
                        ToothPart implantReferencePointMarkerPart = new ToothPart(ToothPartType.Marker_AxisImplantReferencePoint, axisImplantSupport.Scene);
                        implantReferencePointMarkerPart.SetObject3D(implantReferencePointMarkerSphere);
                        implantReferencePointMarkerPart.SerializationDisabled = true;
                        implantReferencePointMarkerPart.IsAddedToViewer = true;
                        // The sphere part takes its colour and opacity from its marker type, is
                        // excluded from serialization and is shown at once.
                        implantReferencePointMarkerPart.SetColorAndOpacityByType();
                        implantReferencePointMarkerPart.Visible = true;

                        AddPart(implantReferencePointMarkerPart);
                        implantReferencePointMarkerSphere.Dispose();
                    }
                }
                else
                {
                    RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisImplant, ToothPartType.Marker_AxisImplantOrientation, ToothPartType.Marker_AxisImplantReferencePoint));
                }

                // The secondary connection markers need a planning implant, an abutment config and
                // a load matrix on the abutment prep part. Only then are the two arrows and the
                // sphere rebuilt.
                if ((axisVisualization & AxisVisualizationType.ImplantSecondary) != 0 && jaw3d_enable)
                {
                    var implant = this[ToothPartType.ImplantForImplantPlanning];

                    if (implant != null)
                    {

                        var implantConfig = GetAbutmentConfig();

                        var abutmentInterfacePart = GetAbutmentPrepPart();

                        if (implantConfig != null)
                        {
                            var matrixToWorldDuringLoad = abutmentInterfacePart.GetMeshData_Matrix4(nameof(ImplantMatrixOnFileLoad));
                            // MatrixToWorld is used because tooth is attached to an implant
                            if (matrixToWorldDuringLoad != null)
                            {
                                var matrixToSecondaryConnection = implantConfig.SelectedMatrixToSecondaryConnection;
                                if (matrixToSecondaryConnection != null)
                                {
                                    // Only the sphere is removed before rebuilding, and it is
                                    // recreated below. The two arrows are handed to
                                    // CreateAxisMarker with their marker types.
                                    RemoveMarkerParts(ToothPartType.Marker_AxisImplantSecondaryReferencePoint);

                                    // The nullable load matrix is already known to be non-null
                                    // here, so GetValueOrDefault returns the stored matrix. That
                                    // matrix times the implant's MatrixToWorld maps the point and
                                    // both directions.
                                    var matrixToWorldForSecondaryConnectionPoint = matrixToWorldDuringLoad.GetValueOrDefault(Matrix4.Zero) * implant.MatrixToWorld;
                                    var secondaryConnectionAxisPoint = matrixToWorldForSecondaryConnectionPoint * implantConfig.SelectedSecondaryConnectionReferencePoint;

                                    var secondaryConnectionAxisImplantOrientation = matrixToWorldForSecondaryConnectionPoint.MultDirMatrix(implantConfig.SelectedSecondaryConnectionAxisImplantOrientation);
                                    var secondaryConnectionAxisOcclusal = matrixToWorldForSecondaryConnectionPoint.MultDirMatrix(implantConfig.SelectedSecondaryConnectionAxisOcclusal);

                                    var showLegendMarkerText = showLedgenIn3D ? ConfigBase.Translation["ShowAxis.ImplantSecondaryOrientation"] : null;
                                    // Both arrows are half the abutment prep part's estimated
                                    // height along the occlusal direction. They share
                                    // secondaryConnectionAxisPoint by ref, and the sphere uses the
                                    // value it holds after both calls.
                                    CreateAxisMarker(secondaryConnectionAxisImplantOrientation, ToothPartType.Marker_AxisImplantSecondaryOrientation, ref secondaryConnectionAxisPoint, abutmentInterfacePart.EstimateHeight(secondaryConnectionAxisOcclusal) / 2, 0.02, showLegendMarkerText);

                                    showLegendMarkerText = showLedgenIn3D ? ConfigBase.Translation["Occlusal"] : null;
                                    CreateAxisMarker(secondaryConnectionAxisOcclusal, ToothPartType.Marker_AxisImplantSecondary, ref secondaryConnectionAxisPoint, abutmentInterfacePart.EstimateHeight(secondaryConnectionAxisOcclusal) / 2, 0.02, showLegendMarkerText);

                                    var implantReferencePointMarkerSphere = new SphereObject(abutmentInterfacePart.Scene,
                                        secondaryConnectionAxisPoint, 0.2);
                                    implantReferencePointMarkerSphere.RadiusRelativeToViewMaximum = 1;
                                    ToothPart implantReferencePointMarkerPart = new ToothPart(ToothPartType.Marker_AxisImplantSecondaryReferencePoint, abutmentInterfacePart.Scene);

                                    implantReferencePointMarkerPart.SetObject3D(implantReferencePointMarkerSphere);
                                    implantReferencePointMarkerPart.SerializationDisabled = true;
                                    implantReferencePointMarkerPart.IsAddedToViewer = true;
                                    implantReferencePointMarkerPart.SetColorAndOpacityByType();
                                    implantReferencePointMarkerPart.Visible = true;
                                    AddPart(implantReferencePointMarkerPart);
                                    implantReferencePointMarkerSphere.Dispose();
                                }
                            }

                        }
                    }
                }
                else
                {
                    RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisImplantSecondaryOrientation, ToothPartType.Marker_AxisImplantSecondary, ToothPartType.Marker_AxisImplantSecondaryReferencePoint));
                }

                // For stock abutment and abutment interface each, an orientation arrow, an
                // occlusal arrow and a reference sphere are built. Each superstructure part needs
                // its own config from ImplantConfigSetup and a load matrix.
                if ((axisVisualization & AxisVisualizationType.ImplantSuperstructures) != 0 && jaw3d_enable)
                {
                    var implant = this[ToothPartType.ImplantForImplantPlanning];
                    if (implant != null)
                    {
                        var implantConfigAbutment = this.ImplantConfig;
                        implantConfigAbutment.CalculateReferencePointForImplant(implant);

                        // The loop maps each superstructure type to its three marker types.
                        // StockAbutment uses the StockAbutment markers, and AbutmentInterface uses
                        // the AbutmentInterface markers.
                        foreach (var checkStockAbutment in new ToothPartTypeCollection(ToothPartType.StockAbutment, ToothPartType.AbutmentInterface))
                        {
                            var superstructurePart = this[checkStockAbutment];

                            if (superstructurePart != null)
                            {
                                var partMarkerType = (checkStockAbutment == ToothPartType.StockAbutment) ? ToothPartType.Marker_AxisStockAbutment : ToothPartType.Marker_AxisAbutmentInterface;
                                var partMarkerTypeOrientation = (checkStockAbutment == ToothPartType.StockAbutment) ? ToothPartType.Marker_AxisStockAbutmentOrientation : ToothPartType.Marker_AxisAbutmentInterfaceOrientation;
                                var partMarkerTypeReferencePoint = (checkStockAbutment == ToothPartType.StockAbutment) ? ToothPartType.Marker_AxisStockAbutmentReferencePoint : ToothPartType.Marker_AxisAbutmentInterfaceReferencePoint;

                                ImplantConfig implantConfigSuperstructure = null;
                                // Without ImplantConfigSetup there is no config for the part, and
                                // this branch neither builds nor removes its markers.
                                if (this.ImplantConfigSetup != null)
                                {
                                    implantConfigSuperstructure = this.ImplantConfigSetup.GetConfig(checkStockAbutment);
                                }

                                // MatrixToWorld is used because tooth is attached to an implant
                                if (implantConfigSuperstructure != null && superstructurePart != null)
                                {
                                    var matrixToWorldDuringLoad = superstructurePart.GetMeshData_Matrix4(nameof(ImplantMatrixOnFileLoad));
                                    if (matrixToWorldDuringLoad != null)
                                    {
                                        // Only the reference sphere is removed before being
                                        // rebuilt below. The arrows are passed to CreateAxisMarker
                                        // with their own types.
                                        RemoveMarkerParts(partMarkerTypeReferencePoint);

                                        var matrixToWorldForCearingAxis = matrixToWorldDuringLoad.GetValueOrDefault(Matrix4.Zero) * implant.MatrixToWorld;
                                        // The reference point and the orientation are mapped from
                                        // load coordinates into the world through the
                                        // superstructure's load matrix and the implant's
                                        // MatrixToWorld.
                                        var abutmentInterfaceMarkerPoint = matrixToWorldForCearingAxis * implantConfigSuperstructure.SelectedReferencePoint;
                                        var superstructureCeraingAxis = matrixToWorldForCearingAxis.MultDirMatrix(implantConfigSuperstructure.SelectedAxisImplantOrientation);

                                        // A missing library occlusal axis becomes the default
                                        // vector. The same baseAxis sets both the occlusal arrow's
                                        // direction and the height used for both arrow lengths.
                                        var baseAxis = superstructurePart.AxisOcclusalFromLibrary(implantConfigSuperstructure).GetValueOrDefault();



                                        var showLegendMarkerText = showLedgenIn3D ? (checkStockAbutment == ToothPartType.StockAbutment ? ConfigBase.Translation["ShowAxis.StockAbutmentOrientation"] : ConfigBase.Translation["ShowAxis.AbutmentInterfaceOrientation"]) : null;
                                        CreateAxisMarker(superstructureCeraingAxis, partMarkerTypeOrientation, ref abutmentInterfaceMarkerPoint, superstructurePart.EstimateHeight(baseAxis) / 2, 0.02, showLegendMarkerText);

                                        showLegendMarkerText = showLedgenIn3D ? ConfigBase.Translation["Occlusal"] : null;
                                        CreateAxisMarker(baseAxis, partMarkerType, ref abutmentInterfaceMarkerPoint, superstructurePart.EstimateHeight(baseAxis) / 2, 0.02, showLegendMarkerText);

                                        var referencePointMarkerSphere = new SphereObject(superstructurePart.Scene,
                                            abutmentInterfaceMarkerPoint, 0.2);
                                        referencePointMarkerSphere.RadiusRelativeToViewMaximum = 1;
                                        ToothPart referencePointMarkerPart = new ToothPart(partMarkerTypeReferencePoint, superstructurePart.Scene);
                                        referencePointMarkerPart.SetObject3D(referencePointMarkerSphere);
                                        referencePointMarkerPart.SerializationDisabled = true;
                                        referencePointMarkerPart.IsAddedToViewer = true;
                                        referencePointMarkerPart.SetColorAndOpacityByType();
                                        referencePointMarkerPart.Visible = true;
                                        AddPart(referencePointMarkerPart);
                                        referencePointMarkerSphere.Dispose();
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    RemoveMarkerParts(new ToothPartTypeCollection(ToothPartType.Marker_AxisAbutmentInterface, ToothPartType.Marker_AxisAbutmentInterfaceOrientation, ToothPartType.Marker_AxisAbutmentInterfaceReferencePoint, ToothPartType.Marker_AxisStockAbutment, ToothPartType.Marker_AxisStockAbutmentOrientation, ToothPartType.Marker_AxisStockAbutmentReferencePoint));
                }

                // The screw channel marker is an angle object comparing the channel axis with the
                // AbutmentSupport axis. It is removed when no usable channel axis exists.
                if ((axisVisualization & AxisVisualizationType.ScrewChannel) != 0 && jaw3d_enable)
                {
                    var abutment = this[ToothPartType.AbutmentScrewChannel] ?? this[ToothPartType.AbutmentScrewChannelManual];
                    // Without a screw channel part the axis is Vec3.Zero, which the zero-vector
                    // test below turns into a removal.
                    var axisScrewChannelOccalusal = (abutment == null) ? Vec3.Zero : abutment.AxisOcclusal;
                    if (axisScrewChannelOccalusal.isNaN_Or_Infinity || axisScrewChannelOccalusal.isZeroVector)
                    {
                        RemoveMarkerParts(ToothPartType.Marker_AxisScrewChannel);
                    }
                    else
                    {
                        var angleArrowLength = 10.0;
                        var secondData = this[ToothPartType.AbutmentSupport];

                        // The marker starts at the abutment's location, projected onto its
                        // bounding box plane for the channel axis and then lifted 0.5 along that
                        // axis.
                        Vec3 lastCreatedMarkerLocation = abutment.Location;
                        {
                            var boundingBox = (abutment as ToothPart).GetBoundingBoxO_XY(axisScrewChannelOccalusal);
                            lastCreatedMarkerLocation = boundingBox.GetPlane(axisScrewChannelOccalusal).projectPoint(lastCreatedMarkerLocation) + axisScrewChannelOccalusal * 0.5f;
                        }

                        AngleObject angleObject = new AngleObject(abutment.Scene);

                        angleObject.Location = lastCreatedMarkerLocation;

                        // Without AbutmentSupport or a usable support axis, the channel axis is
                        // compared with itself, which gives an angle of zero.
                        var axisScrewChannelOccalusalSecond = secondData?.AxisOcclusal ?? Vec3.Zero;

                        if (axisScrewChannelOccalusalSecond.isNaN_Or_Infinity || axisScrewChannelOccalusalSecond.isZeroVector)
                        {
                            axisScrewChannelOccalusalSecond = axisScrewChannelOccalusal;
                        }

                        // The first arrow points along the channel axis, and a basis vector of the
                        // plane normal to it fixes the roll. The test direction is the support's
                        // axis.
                        angleObject.SetOrientation(axisScrewChannelOccalusal, new CPlane(axisScrewChannelOccalusal).BasisVector0);
                        angleObject.TestDirection = axisScrewChannelOccalusalSecond;
                        angleObject._ArrowLength = angleArrowLength;
                        angleObject._ColorArrow1 = System.Drawing.Color.Yellow;
                        angleObject._ColorArrowTestDir = System.Drawing.Color.Blue;
                        angleObject._ColorText = System.Drawing.Color.Yellow;
                        angleObject._ColorTextByMaxAngleFalseColor = 0;

                        if (this.ImplantConfig != null)
                        {
                            // The user maximum from the implant config takes precedence over the
                            // settings default. Text colour changes only for limits strictly
                            // between 0 and 90 degrees.
                            double? opeeningAngle = this.ImplantConfig.SelectedAxisScrewChannelMaxUserAngle ?? Config.ApplicationSettings.ImplantLibraryAllowScrewChannelAnglesByUserDefaultMaxAngle;
                            if (opeeningAngle != null)
                            {
                                if (opeeningAngle.Value > 0 && opeeningAngle.Value < 90)
                                {
                                    // The angle in degrees comes from the dot product, clamped to
                                    // 1 so Acos stays defined when rounding gives a value just
                                    // above 1. A dot of 0.5 gives 60 degrees. With a limit of 25,
                                    // more than 25.01 turns the text pink, 24.99 to 25.01 turns it
                                    // red, and anything lower stays yellow.
                                    var angle = Math.Acos(Math.Min(axisScrewChannelOccalusal.Dot(axisScrewChannelOccalusalSecond), 1)) / Math.PI * 180;
                                    if (angle > opeeningAngle.Value + 0.01)
                                    {
                                        angleObject._ColorText = System.Drawing.Color.Pink;
                                    }
                                    else if (angle > opeeningAngle.Value - 0.01)
                                    {
                                        angleObject._ColorText = System.Drawing.Color.Red;
                                    }
                                }
                            }
                        }

                        angleObject._TestDirectionInverted = false;
                        angleObject._TextSize = 6;
                        angleObject._AngleTestMode = 1; //Calculate in 3D and show 3D Angle
                        angleObject._AngleDrawMode = 1; //Normale plane direction is "from arrow1 zu arrow2"
                        angleObject.UpdateGUI();

                        // Legends sit at the tips of both arrows: the channel axis scaled by
                        // LengthArrow1 and the support axis scaled by LengthArrowTest.
                        if (showLedgenIn3D)
                        {
                            CreateAxisScrewChannelLegendMarker(angleObject, abutment.Scene, lastCreatedMarkerLocation + axisScrewChannelOccalusal.GetNormalized() * angleObject.LengthArrow1, ConfigBase.Translation["ShowAxis.ScrewChannelOrientation"], angleObject._ColorArrow1);
                            CreateAxisScrewChannelLegendMarker(angleObject, abutment.Scene, lastCreatedMarkerLocation + axisScrewChannelOccalusalSecond.GetNormalized() * angleObject.LengthArrowTest, ConfigBase.Translation["ShowAxis.ImplantOcclusal"], angleObject._ColorArrowTestDir);

                        }
                        else
                        {
                            // Without legends, any legend parts left from an earlier run are
                            // removed.
                            RemoveMarkerLegendParts(ToothPartType.Marker_AxisScrewChannel);
                        }

                        ToothPart axisScrewChannel = this[ToothPartType.Marker_AxisScrewChannel];
                        // An existing marker is reused. If its viewer object was disposed, the
                        // part is first removed through RemovePart and then set up again with the
                        // new angle object.
                        if (axisScrewChannel != null && axisScrewChannel.IsDisposedViewerObject)
                        { // reinit
                            RemovePart(axisScrewChannel);
                        }
                        if (axisScrewChannel == null)
                        {
                            axisScrewChannel = new ToothPart(ToothPartType.Marker_AxisScrewChannel, abutment.Scene);
                        }
                        axisScrewChannel.SetObject3D(angleObject);
                        axisScrewChannel.SerializationDisabled = true;
                        axisScrewChannel.IsAddedToViewer = true;
                        axisScrewChannel.OpacitySignedWithVisibility = 1;
                        axisScrewChannel.SetColorAndOpacityByType();
                        // AddPart runs only when the part belongs to no tooth, so a marker that is
                        // already attached is updated in place instead of being added twice.
                        if (axisScrewChannel.Tooth == null)
                        {
                            AddPart(axisScrewChannel);
                        }
                        angleObject.Dispose();
                    }
                }
                else
                {
                    RemoveMarkerParts(ToothPartType.Marker_AxisScrewChannel);
                }

                // This angle marker compares the screw channel axis with the abutment top axis. It
                // needs the flag and its own application setting.
                if ((axisVisualization & AxisVisualizationType.AngulatedScrewChannelRelativeToAbutmentTop) != 0 && Config.ApplicationSettings.AbutmentDesignShowAngulatedScrewChannelRelativeToAbutmentTop && jaw3d_enable)
                {
                    var abutmentPart = this[ToothPartType.AbutmentScrewChannel] ?? this[ToothPartType.AbutmentScrewChannelManual];
                    var axisScrewChannelOccalusal = (abutmentPart == null) ? Vec3.Zero : abutmentPart.AxisOcclusal;
                    var axisAbutmentTop = this.AxisAbutmentTop;

                    var secondData = this[ToothPartType.AbutmentSupport];
                    var axisScrewChannelOccalusalSecond = Vec3.Zero;

                    if (secondData != null)
                    {
                        axisScrewChannelOccalusalSecond = secondData.AxisOcclusal;
                    }

                    // Besides missing or zero axes, the marker is removed when the support and
                    // channel axes are nearly parallel. A dot of 0.9999 or more is about 0.81
                    // degrees or less.
                    if (axisScrewChannelOccalusal.isNaN_Or_Infinity || axisScrewChannelOccalusal.isZeroVector || axisAbutmentTop.isNaN_Or_Infinity || axisAbutmentTop.isZeroVector || axisScrewChannelOccalusalSecond.isNaN_Or_Infinity || axisScrewChannelOccalusalSecond.isZeroVector || axisScrewChannelOccalusalSecond.Dot(axisScrewChannelOccalusal) >= 0.9999)
                    {
                        RemoveMarkerParts(ToothPartType.Marker_AxisScrewChannelRelativeToAbutmentTop);
                    }
                    else
                    {
                        var boundingBoxParts = new ToothPartTypeCollection(ToothPartType.AbutmentTop, ToothPartType.AbutmentEditInterface, ToothPartType.AbutmentBottom, ToothPartType.AbutmentSupport, ToothPartType.AbutmentScrewChannel);

                        ToothPart boundingBoxPart = this.GetPartByType(boundingBoxParts);

                        // The location comes from the first abutment part found by GetPartByType,
                        // projected onto its bounding box plane for the top axis and lifted 0.5.
                        Vec3 lastCreatedMarkerLocation = boundingBoxPart.Location;
                        {
                            var boundingBox = (boundingBoxPart as ToothPart).GetBoundingBoxO_XY(axisAbutmentTop);
                            lastCreatedMarkerLocation = boundingBox.GetPlane(axisAbutmentTop).projectPoint(lastCreatedMarkerLocation) + axisAbutmentTop * 0.5f;
                        }

                        AngleObject angleObject = new AngleObject(abutmentPart.Scene);
                        angleObject.Location = lastCreatedMarkerLocation;

                        angleObject.SetOrientation(axisAbutmentTop, new CPlane(axisAbutmentTop).BasisVector0);

                        angleObject.TestDirection = axisScrewChannelOccalusal;
                        angleObject._ColorArrow1 = System.Drawing.Color.LightBlue;
                        angleObject._ColorArrowTestDir = System.Drawing.Color.Yellow;
                        angleObject._ColorText = System.Drawing.Color.Yellow;
                        angleObject._ColorTextByMaxAngleFalseColor = 0;

                        // The limit is a construction parameter, and NaN means there is none.
                        // Unlike the screw channel block, a limit of exactly 0 is accepted here.
                        var maxScrewChannelAngle = this.GetConstructionParam(ConstructionParam.MaxScrewChannelAngleAdditionalLimitToAbutmentTop, false);
                        double? opeeningAngle = null;
                        if (!double.IsNaN(maxScrewChannelAngle))
                        {
                            opeeningAngle = maxScrewChannelAngle;
                        }
                        bool dangerousAngle = false;
                        if (opeeningAngle != null)
                        {
                            if (opeeningAngle.Value >= 0 && opeeningAngle.Value < 90)
                            {
                                // Here the angle is taken between the channel axis and the
                                // abutment top axis. With a limit of 20 and an angle of 30, the
                                // text turns pink and the marker is flagged as dangerous.
                                var angle = Math.Acos(Math.Min(axisScrewChannelOccalusal.Dot(axisAbutmentTop), 1)) / Math.PI * 180;
                                if (angle > opeeningAngle.Value + 0.01)
                                {
                                    angleObject._ColorText = System.Drawing.Color.Pink;
                                    dangerousAngle = true;
                                }
                                else if (angle > opeeningAngle.Value - 0.01)
                                {
                                    angleObject._ColorText = System.Drawing.Color.Red;
                                }
                            }
                        }

                        angleObject._TestDirectionInverted = false;
                        // A dangerous angle is drawn larger, with text size 6 and arrow length 10
                        // instead of 3 and 4, so it stands out.
                        angleObject._TextSize = dangerousAngle ? 6 : 3;
                        var arrowLength = dangerousAngle ? 10 : 4;
                        angleObject._ArrowLength = arrowLength;
                        angleObject._AngleTestMode = 1; //Calculate in 3D and show 3D Angle
                        angleObject._AngleDrawMode = 1; //Normale plane direction is "from arrow1 zu arrow2"
                        angleObject.UpdateGUI();

                        if (showLedgenIn3D)
                        {
                            CreateAxisScrewChannelLegendMarker(angleObject, abutmentPart.Scene, lastCreatedMarkerLocation + axisAbutmentTop.GetNormalized() * angleObject.LengthArrow1, ConfigBase.Translation["ShowAxis.AbutmentTopAxis"], angleObject._ColorArrow1);
                            CreateAxisScrewChannelLegendMarker(angleObject, abutmentPart.Scene, lastCreatedMarkerLocation + axisScrewChannelOccalusal.GetNormalized() * angleObject.LengthArrowTest, ConfigBase.Translation["ShowAxis.ScrewChannelOrientation"], angleObject._ColorArrowTestDir);
                        }
                        else
                        {
                            RemoveMarkerLegendParts(ToothPartType.Marker_AxisScrewChannelRelativeToAbutmentTop);
                        }

                        // The existing marker is reused or re-initialised the same way as the
                        // screw channel marker above.
                        ToothPart axisScrewChannelRelativeToAbutmentTop = this[ToothPartType.Marker_AxisScrewChannelRelativeToAbutmentTop];
                        if (axisScrewChannelRelativeToAbutmentTop != null && axisScrewChannelRelativeToAbutmentTop.IsDisposedViewerObject)
                        { // reinit
                            RemovePart(axisScrewChannelRelativeToAbutmentTop);
                        }
                        if (axisScrewChannelRelativeToAbutmentTop == null)
                        {
                            axisScrewChannelRelativeToAbutmentTop = new ToothPart(ToothPartType.Marker_AxisScrewChannelRelativeToAbutmentTop, abutmentPart.Scene);
                        }
                        axisScrewChannelRelativeToAbutmentTop.SetObject3D(angleObject);
                        axisScrewChannelRelativeToAbutmentTop.SerializationDisabled = true;
                        axisScrewChannelRelativeToAbutmentTop.IsAddedToViewer = true;
                        axisScrewChannelRelativeToAbutmentTop.OpacitySignedWithVisibility = 1;
                        axisScrewChannelRelativeToAbutmentTop.SetColorAndOpacityByType();
                        if (axisScrewChannelRelativeToAbutmentTop.Tooth == null)
                        {
                            AddPart(axisScrewChannelRelativeToAbutmentTop);
                        }
                        angleObject.Dispose();
                    }
                }
                else
                {
                    RemoveMarkerParts(ToothPartType.Marker_AxisScrewChannelRelativeToAbutmentTop);
                }




                // The insertion block records the marker's start position and signed length here.
                // The primary insertion block reads both to place its own marker.
                Vec3 axisLastCratedInsertionMarkerPosition = Vec3.NaN;
                double axisInslastCratedInsertionMarkerLength = 0;

                // A custom delegate that returns true has drawn the insertion marker itself. The
                // built-in insertion marker is then neither created nor removed.
                var ci3 = AxisVisualizationInsertionCustomMarkerDelegate;
                if (ci3 == null || !ci3(this))
                {
                    // Either gate is enough for the insertion marker, so visible scan data alone
                    // can show it.
                    if (HasInsertionAxisVisualization && (jaw3d_enable || jaw3d_enableConstructed))
                    {

                        var axis = GetInsertionDirection(out var implantPartWithInsertionDirection);

                        Vec3 lastCreatedMarkerLocation = Vec3.NaN;
                        var length = (double)AxisVisualizationScale;

                        if (!axis.isNaN_Or_Infinity)
                        {
                            // Without a part that supplies the insertion direction, the imported
                            // margin is used to place the marker.
                            if (implantPartWithInsertionDirection == null)
                            {
                                implantPartWithInsertionDirection = this[ToothPartType.ImportedMargin];
                            }

                            var implantSupport = this[ToothPartType.AbutmentSupport];

                            // The start point is taken from the first source that applies: the
                            // anatomic marker location, then the AbutmentSupport location after an
                            // implant marker, then a point derived from the direction part's
                            // bounding box.
                            if (axisAnatomicFound)
                            {
                                lastCreatedMarkerLocation = axisAnatomicPoint;
                            }
                            else if (showMarkerAnatomic && implantSupport != null)
                            {
                                // Implant case
                                lastCreatedMarkerLocation = implantSupport.Location;
                            }
                            else if (implantPartWithInsertionDirection != null)
                            {
                                // && binds tighter than ||, so the part qualifies when it has
                                // triangles, or when it is the imported margin with more than 5
                                // vertices.
                                if (implantPartWithInsertionDirection.TriangleCount > 0 || implantPartWithInsertionDirection.PartType == ToothPartType.ImportedMargin && implantPartWithInsertionDirection.VertexCount > 5)
                                {
                                    // only parts with the same number as the tooth or the imported margin may influence this calculation
                                    var boundignBox = implantPartWithInsertionDirection.GetBoundingBoxO_XY(axis);
                                    var plane = boundignBox.GetPlane(axis);
                                    // The line starts on the bounding box plane for the insertion
                                    // axis, at the projection of the part's location.
                                    var lineStart = plane.projectPoint(implantPartWithInsertionDirection.Location);

                                    // if "this part" touches another part, make sure that the start point does not influence the results of that other part.
                                    foreach (var t in PartPriorities)
                                    {
                                        var part = this[t];
                                        if (part != null && part.Teeth.Count == 1 && part.TriangleCount != 0)
                                        {
                                            boundignBox = part.GetBoundingBoxO_XY(axis);
                                            plane = boundignBox.GetPlane(axis);
                                            var distanceBelowStart = plane.projectPoint(lineStart) - lineStart;

                                            // When the start lies below another part's plane along
                                            // the axis, it is lifted onto that plane. For example,
                                            // a projected offset of 1.5 along the axis moves
                                            // lineStart 1.5 upward. Each part of this tooth with
                                            // triangles is checked.
                                            if (distanceBelowStart.Dot(axis) > 0)
                                            {
                                                // Imported insertion axis of this tooth might touch the part. Therefore we move the axis marker start "up".
                                                lineStart += axis * distanceBelowStart.Dot(axis);
                                            }
                                        }
                                    }

                                    // The marker starts 6 units above lineStart with a length of
                                    // -4. A negative length marks this bounding box case for the
                                    // code below.
                                    lastCreatedMarkerLocation = lineStart + axis * 6;
                                    length = -4;
                                }
                            }
                        }

                        // With a non-negative length the stored position is the start itself. With
                        // the -4 above it is start + axis * -4, which is 2 units above lineStart.
                        if (length >= 0)
                        {
                            axisLastCratedInsertionMarkerPosition = lastCreatedMarkerLocation;
                        }
                        else
                        {
                            axisLastCratedInsertionMarkerPosition = lastCreatedMarkerLocation + axis * length;
                        }
                        axisInslastCratedInsertionMarkerLength = length;

                        var showLegendMarkerText = showLedgenIn3D ? ConfigBase.Translation["Insertion"] : null;
                        CreateAxisMarker(axis, ToothPartType.Marker_AxisInsertion, ref lastCreatedMarkerLocation, length, double.NaN, showLegendMarkerText);
                    }
                    else
                    {
                        RemoveMarkerParts(ToothPartType.Marker_AxisInsertion);
                    }
                }

                // The primary insertion marker is shown only when the tooth has a part with a
                // secondary insertion axis. Its length defaults to 10.
                if ((axisVisualization & AxisVisualizationType.InsertionPrimary) != 0 && GetPartByType(ToothPartTypeCollection.PartsWithSecondaryInsertionAxis) != null && (jaw3d_enable || jaw3d_enableConstructed))
                {
                    ToothPart implantPartWithInsertionDirection;
                    var axis = GetPrimaryInsertionDirection(out implantPartWithInsertionDirection);

                    Vec3 lastCreatedMarkerLocation = Vec3.NaN;
                    double length = 10;

                    if (!axis.isNaN_Or_Infinity)
                    {
                        var implantSupport = this[ToothPartType.AbutmentSupport];

                        if (axisAnatomicFound)
                        {
                            lastCreatedMarkerLocation = axisAnatomicPoint;
                        }
                        else if (showMarkerAnatomic && implantSupport != null)
                        {
                            // Implant case
                            lastCreatedMarkerLocation = implantSupport.Location;
                        }
                        else if ((implantPartWithInsertionDirection != null) && implantPartWithInsertionDirection.TriangleCount > 0)
                        {
                            var plane = implantPartWithInsertionDirection.GetBoundingBoxO_XY(axis).GetPlane(axis);
                            var lineStart = plane.projectPoint(implantPartWithInsertionDirection.Location);

                            // if "this part" touches another part, make sure that the start point does not influence the results of that other part.
                            foreach (var t in PartPriorities)
                            {
                                var part = this[t];
                                if (part != null && part.Teeth.Count == 1 && part.TriangleCount != 0)
                                {
                                    plane = part.GetBoundingBoxO_XY(axis).GetPlane(axis);
                                    var distanceBelowStart = plane.projectPoint(lineStart) - lineStart;

                                    if (distanceBelowStart.Dot(axis) > 0)
                                    {
                                        // Imported insertion axis of this tooth might touch the part. Therefore we move the axis marker start "up".
                                        lineStart += axis * distanceBelowStart.Dot(axis);
                                    }
                                }
                            }

                            // When an insertion marker was placed, the primary marker is aligned
                            // with it. A non-positive length, which is the bounding box case, puts
                            // the start 6 units below that position along the primary axis with
                            // length 6. Otherwise the start and length are copied from it.
                            if (!axisLastCratedInsertionMarkerPosition.isNaN_Or_Infinity)
                            {
                                if (axisInslastCratedInsertionMarkerLength <= 0)
                                {
                                    // use Library axis as secondary insertion axis
                                    lastCreatedMarkerLocation = axisLastCratedInsertionMarkerPosition - axis * 6;
                                    length = 6;
                                }
                                else
                                {
                                    // reverse axis
                                    lastCreatedMarkerLocation = axisLastCratedInsertionMarkerPosition;
                                    length = axisInslastCratedInsertionMarkerLength;
                                }
                            }
                        }
                    }

                    {
                        // The primary marker is requested even when the axis is NaN, and
                        // CreateAxisMarker decides what happens with such input.
                        var showLegendMarkerText = showLedgenIn3D ? ConfigBase.Translation["Insertion (bottom)"] : null;
                        CreateAxisMarker(axis, ToothPartType.Marker_AxisInsertionPrimary, ref lastCreatedMarkerLocation, length, double.NaN, showLegendMarkerText);
                    }
                }
                else
                {
                    RemoveMarkerParts(ToothPartType.Marker_AxisInsertionPrimary);
                }

                // This sphere marks the reference point used for abutment limits. Outside implant
                // planning mode the lookup falls back from the planning implant to AbutmentSupport
                // and then to Implant.
                if ((axisVisualization & AxisVisualizationType.ImplantReferencePoints) != 0 && jaw3d_enable)
                {
                    var checkImplantReferencePoint = this[ToothPartType.ImplantForImplantPlanning];
                    if (!Config.ApplicationSettings.ImplantPlanningMode)
                    {
                        if (checkImplantReferencePoint == null)
                        {
                            checkImplantReferencePoint = this[ToothPartType.AbutmentSupport];
                        }
                        if (checkImplantReferencePoint == null)
                        {
                            checkImplantReferencePoint = this[ToothPartType.Implant];
                        }
                    }
                    var implantConfig = this.ImplantConfig;

                    // Planning implants are left out here because their sphere is built in the
                    // implant block. Implant types that use a manual screw channel definition get
                    // no sphere either.
                    if (checkImplantReferencePoint != null && implantConfig != null && !ImplantTypeForManualScrewChannelDefinition && checkImplantReferencePoint.PartType != ToothPartType.ImplantForImplantPlanning)
                    {
                        // The abutment-limit point applies only to AbutmentSupport. Every other
                        // part type gets the implant reference point instead.
                        var implantReferencePoint = implantConfig.CalculateReferencePointForAbutmentLimits(checkImplantReferencePoint);
                        if (checkImplantReferencePoint.PartType != ToothPartType.AbutmentSupport)
                        {
                            implantReferencePoint = implantConfig.CalculateReferencePointForImplant(checkImplantReferencePoint);
                        }

                        if (implantReferencePoint.isNaN_Or_Infinity)
                        {
                            // A NaN point is reported, and the old sphere stays because the
                            // removal below is skipped.
                            ErrorReporting.HandleException(new Exception("CalculateReferencePointForAbutmentLimits returned NaN for tooth"), false);
                        }
                        else
                        {
                            RemovePartByType(ToothPartType.Marker_AxisImplantReferencePointForAbutmentLimits);

                            var implantReferencePointMarkerSphere = new SphereObject(checkImplantReferencePoint.Scene,
                                implantReferencePoint, 0.02, true);
                            implantReferencePointMarkerSphere.RadiusRelativeToViewMaximum = 1;
                            // The minimum radius relative to the view is set only while the
                            // implant axis is also shown.
                            if ((axisVisualization & AxisVisualizationType.Implant) != 0)
                            {
                                implantReferencePointMarkerSphere.RadiusRelativeToViewMinimum = 0.3;
                            }
                            ToothPart implantReferencePointMarkerPart = new ToothPart(ToothPartType.Marker_AxisImplantReferencePointForAbutmentLimits, checkImplantReferencePoint.Scene);

                            implantReferencePointMarkerPart.SetObject3D(implantReferencePointMarkerSphere);
                            implantReferencePointMarkerPart.SerializationDisabled = true;
                            implantReferencePointMarkerPart.IsAddedToViewer = true;
                            implantReferencePointMarkerPart.SetColorAndOpacityByType();
                            implantReferencePointMarkerPart.Visible = true;

                            AddPart(implantReferencePointMarkerPart);
                            implantReferencePointMarkerSphere.Dispose();
                        }
                    }
                    else
                    {
                        RemoveMarkerParts(ToothPartType.Marker_AxisImplantReferencePointForAbutmentLimits);
                    }
                }
                else
                {
                    RemoveMarkerParts(ToothPartType.Marker_AxisImplantReferencePointForAbutmentLimits);
                }

                // Without the angle tab setting, without jaw3d_enableConstructed or without the
                // flag, the scan orientation marker is removed. When everything is enabled but no
                // segmentation axis is defined in the scan data, nothing is created or removed.
                if ((!Config.ApplicationSettings.ShowAxisIncludeAngleTabe || !jaw3d_enableConstructed) || (axisVisualization & AxisVisualizationType.OcclusalScanOrientation) == 0)
                {
                    RemoveMarkerParts(ToothPartType.Marker_OcclusalScanOrientation);
                }
                else
                {
                    if (AxisOcclusalForSegmentationDefinedInScandata)
                    {
                        Vec3 lastCreatedMarkerLocation = Vec3.NaN;

                        var showLegendMarkerText = showLedgenIn3D ? ConfigBase.Translation["Marker_OcclusalScanOrientation"] : null;

                        CreateAxisMarker(AxisOcclusalForSegmentation, ToothPartType.Marker_OcclusalScanOrientation, ref lastCreatedMarkerLocation, AxisVisualizationScale, double.NaN, showLegendMarkerText);
                    }
                }

                // The average bridge insertion marker needs the angle tab setting, membership in
                // more than one bridge, jaw3d_enable and the flag. Failing any of these also
                // clears BridgeInsertionInfo.
                if ((!Config.ApplicationSettings.ShowAxisIncludeAngleTabe || (!IsToothPartOfMultipleBridges || !jaw3d_enable)) || (axisVisualization & AxisVisualizationType.AverageBridgeInsertion) == 0)
                {
                    RemoveMarkerParts(ToothPartType.Marker_AxisAverageBridgeInsertion);
                    BridgeInsertionInfo = null;

                }
                else
                {
                    // The marker is drawn only while BridgeInsertionInfo exists. The axis is taken
                    // from it for this tooth.
                    if (BridgeInsertionInfo != null)
                    {
                        Vec3 lastCreatedMarkerLocation = Vec3.NaN;

                        var showLegendMarkerText = showLedgenIn3D ? ConfigBase.Translation["Marker_AxisAverageBridgeInsertion"] : null;

                        CreateAxisMarker(BridgeInsertionInfo.GetAxis(this), ToothPartType.Marker_AxisAverageBridgeInsertion, ref lastCreatedMarkerLocation, AxisVisualizationScale, double.NaN, showLegendMarkerText);
                    }
                }

                // The bottom part is looked up in order: ProstheticBaseBottom, then
                // ProstheticBase, then VirtualGingivaDesignBottom, the last only for partial
                // frameworks.
                var insertionProstheticBaseBottom = this[ToothPartType.ProstheticBaseBottom];
                if (insertionProstheticBaseBottom == null)
                {
                    insertionProstheticBaseBottom = this[ToothPartType.ProstheticBase];
                }
                if (insertionProstheticBaseBottom == null && this.ReconstructionType == ReconstructionType.PartialFramework)
                {
                    insertionProstheticBaseBottom = this[ToothPartType.VirtualGingivaDesignBottom];
                }
                if (((axisVisualization & AxisVisualizationType.InsertionProstheticBaseBottom) == 0) || insertionProstheticBaseBottom == null || !jaw3d_enable)
                {
                    RemoveMarkerParts(ToothPartType.Marker_AxisInsertionProstheticBaseBottom);
                }
                else
                {
                    var axis = insertionProstheticBaseBottom.AxisOcclusal;
                    Vec3 lastCreatedMarkerLocation = Vec3.NaN;
                    // This marker has a fixed length of 10. Its legend key is the marker type's
                    // enum name.
                    var length = 10;
                    var partMarkerType = ToothPartType.Marker_AxisInsertionProstheticBaseBottom;
                    var showLegendMarkerText = showLedgenIn3D ? ConfigBase.Translation[ToothPartType.Marker_AxisInsertionProstheticBaseBottom.ToString()] : null;
                    CreateAxisMarker(axis, partMarkerType, ref lastCreatedMarkerLocation, length, double.NaN, showLegendMarkerText);
                }

                // The same steps run for crown and veneer preparations. Each pass selects its own
                // flag, marker type, preparation part type and original-teeth part type.
                foreach (var pass in new[] { AxisVisualizationType.InsertionVirtualPreparationForCrown, AxisVisualizationType.InsertionVirtualPreparationForVeneer })
                {
                    ToothPartType partMarkerType = ((pass == AxisVisualizationType.InsertionVirtualPreparationForCrown) ? ToothPartType.Marker_AxisInsertionVirtualPreparationForCrown : ToothPartType.Marker_AxisInsertionVirtualPreparationForVeneer);
                    ToothPartType partVpType = ((pass == AxisVisualizationType.InsertionVirtualPreparationForCrown) ? ToothPartType.VirtualPreparationForCrown : ToothPartType.VirtualPreparationForVeneer);
                    ToothPartType partOriginalTeethType = ((pass == AxisVisualizationType.InsertionVirtualPreparationForCrown) ? ToothPartType.OriginalTeethforCrown : ToothPartType.OriginalTeethForVeneer);

                    // The virtual preparation part is preferred. When it is missing, the original
                    // teeth part of the same kind is used.
                    var insertionVirtualPrepararion = this[partVpType] ?? this[partOriginalTeethType];
                    if ((axisVisualization & pass) == 0 || insertionVirtualPrepararion == null)
                    {
                        RemoveMarkerParts(partMarkerType);
                    }
                    else
                    {
                        Vec3 axis = GetVirtualPreparationInsertionDirection(insertionVirtualPrepararion);

                        // An unusable axis or a part without triangles removes the marker instead
                        // of drawing it.
                        if (axis.isNaN_Or_Infinity || axis.isZeroVector || insertionVirtualPrepararion.TriangleCount == 0)
                        {
                            RemoveMarkerParts(partMarkerType);
                        }
                        else
                        {
                            Vec3 currentMarkerOriginPosition = Vec3.NaN;
                            // The setting is negated, so a positive setting such as 5 gives -5.
                            // The branch below then keeps the origin at lineStart and makes the
                            // length 5. A setting of -5 gives 5, which moves the origin 5 along
                            // the axis and reverses the axis, so the arrow points back at
                            // lineStart.
                            double length = -Config.ApplicationSettings.VirtualPreparationAxisMarkerLength;

                            var plane = insertionVirtualPrepararion.GetBoundingBoxO_XY(axis).GetPlane(axis);
                            var lineStart = plane.projectPoint(insertionVirtualPrepararion.Location);

                            // The start is lifted above the other parts of this tooth the same way
                            // as for the insertion markers.
                            foreach (var t in PartPriorities)
                            {
                                var part = this[t];
                                if (part != null && part.Teeth.Count == 1 && part.TriangleCount != 0)
                                {
                                    plane = part.GetBoundingBoxO_XY(axis).GetPlane(axis);
                                    var distanceBelowStart = plane.projectPoint(lineStart) - lineStart;

                                    if (distanceBelowStart.Dot(axis) > 0)
                                    {
                                        // Imported insertion axis of this tooth might touch the part. Therefore we move the axis marker start "up".
                                        lineStart += axis * distanceBelowStart.Dot(axis);
                                    }
                                }
                            }

                            {
                                if (length < 0)
                                {
                                    currentMarkerOriginPosition = lineStart;
                                    length = -length;
                                }
                                else
                                {
                                    currentMarkerOriginPosition = lineStart + axis * length;
                                    axis = -axis;
                                }
                            }

                            var bodyRatio = Config.ApplicationSettings.VirtualPreparationAxisMarkerBodyRatio;

                            // The legend key is "Legend" followed by the marker type's enum name.
                            var showLegendMarkerText = showLedgenIn3D ? ConfigBase.Translation["Legend" + partMarkerType.ToString()] : null;
                            var marker = CreateAxisMarker(axis, (ToothPartType)partMarkerType, ref currentMarkerOriginPosition, length, bodyRatio, showLegendMarkerText);

                            if (marker != null)
                            {
                                // The created marker becomes a child object of the preparation
                                // part.
                                insertionVirtualPrepararion.ChildObjectAdd(marker, true);
                            }
                        }
                    }
                }

                if (Config.ApplicationSettings.ShowAxisAutoRemoveToothNumberByToothPartVisibility)
                {
                    if (this[ToothPartType.Marker_ToothNumber] != null && partOfHighestLevel == null && this[ToothPartType.ImportedMargin] == null)
                    {
                        var removeMarkerParts = RemovePartByType(ToothPartType.Marker_ToothNumber);
                        if (removeMarkerParts > 0)
                        {
                            triggerRedraw = true;
                        }
                    }
                }


                // The field m_AxisVisualizationType is tested here, not the local copy. Any flag
                // at all counts as a change that needs a redraw.
                if (m_AxisVisualizationType != AxisVisualizationType.None)
                {
                    triggerRedraw = true;
                }
            }
            catch (Exception e)
            {
                // Failures are wrapped and reported. The second argument is true when
                // IsPrototypeRelease is false or null, and false when it is true.
                ErrorReporting.HandleException(new Exception("UpdateAxisVisualization crash", e), !Config.ApplicationSettings.IsPrototypeRelease??true);
            }
            finally
            {
                // The counter is lowered on every exit path, including the early return and
                // exceptions, so later updates are not blocked.
                Interlocked.Decrement(ref _TriggerAxisVisualizationAndToothNumberUpdate_ignoreUpdateEvent);
                // A redraw is requested only if a deferred update was pending when this run
                // started, something changed, a scene is known, and no hard shutdown has begun.
                if (updatePending && triggerRedraw && scene != null && !ConfigBase.HasHardShutdownStarted)
                {
                    scene.EnforceDrawSoon();
                }
            }
            return;
        }
    }
}
