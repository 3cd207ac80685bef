/*
 * Imports a jaw project into the scene in several steps. It attaches implant-position parts to a
 * tooth, and it loads an unsegmented overview scan for each jaw half. Every other unsegmented scan
 * on that half is then registered against the overview scan by best-fit registration, with an
 * optional cut of overlapping vertices. Other steps set default occlusal axes and the opening
 * camera view, and rewrite connector flags between neighbouring teeth. Everything works on shared
 * Jaw, Tooth and ToothPart objects and on Config.ApplicationSettings.
 * PerformPreparationScanRegistration calls LoadAdditionalOverviewScan and then PostRegistration
 * once for each floating scan, and ConnectorToMissingToothHack ends by calling
 * DisableConnectorFromHealthyToReconstructionFlags.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.MathUtils;
using EvreNor;
using GalaSoft.MvvmLight.CommandWpf;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

namespace EvreNor
{
    public partial class PritaTrajectImporter
    {

        /// <summary>
        /// Loads the implant parts that one implant-position record describes for tooth dt and
        /// stores the position file on the tooth as a path relative to the project directory. For
        /// coordinate systems other than Zero and IntraoralScan it also makes sure the tooth has a
        /// registration reference part and a scan abutment scan part. Returns null only when
        /// GetImplantPartsFromPosition returns null. An empty list is logged as a failure but still
        /// goes through the rest of the method and is returned.
        /// </summary>
        private static System.Collections.Generic.List<ToothPart> ProcessImplantPosition(Jaw jawToAddTo, Scene sceneToAddTo, ToothPartProvider partProvider, Tooth dt, ProjectFileXML.ImplantPosition ip)
        {
            // The debug file list gets an entry only when a file name is present. A null or empty
            // name is skipped here, but it still reaches the relative-path step below.
            if (!string.IsNullOrEmpty(ip.ImplantPositionFilename))
                jawToAddTo.SceneFileDebugInformation.AddTextFile(ip.ImplantPositionFilename);

            // The using block ties the HourGlassHolder's lifetime to the whole loading step. It is
            // disposed on the early return as well.
            using (new HourGlassHolder())
            {
                var abutmentPositions = PritaTrajectImporter.GetImplantPartsFromPosition(ip, dt, sceneToAddTo);
                // Null and an empty list are both logged as a failure. Only null leaves the
                // method, so an empty result is still stored on the tooth below.
                if (abutmentPositions == null || abutmentPositions.Count == 0)
                    ErrorReporting.AddSessionEvent("ImplantPositionFileProcessForToothFailed(Tooth=" + dt.ToothNumber + ")");
                else
                    ErrorReporting.AddSessionEvent("ImplantPositionFileProcessForToothLoadedParts(Tooth=" + dt.ToothNumber + ", Count=" + abutmentPositions.Count + ")");

                if (abutmentPositions == null)
                    return null;

                // The file name is copied first because MakePathRelativeTo rewrites its argument
                // by ref against the jaw's ProjectDir. The stored pair keeps the relative path
                // together with the full record.
                var relativePath = ip.ImplantPositionFilename;
                ConfigBase.MakePathRelativeTo(ref relativePath, jawToAddTo.ProjectDir);
                dt.PritaTrajectImplantPositionFile = new KeyValuePair<string, ProjectFileXML.ImplantPosition>(relativePath, ip);

                // Only registration-based coordinate systems need the reference geometry. For Zero
                // and IntraoralScan the loaded parts stay visible and are added to the tooth as
                // they are.
                if (ip.CoordinateSystem != CoordinateSystem.Zero && ip.CoordinateSystem != CoordinateSystem.IntraoralScan && abutmentPositions != null)
                {
                    // The loaded parts are hidden but not dropped. They are still added to the
                    // tooth at the end of the method.
                    foreach (var atp in abutmentPositions)
                        atp.Visible = false;

                    // Process Abutment matrices
                    ToothPart abutmentPartForRegistration = dt[ToothPartType.ImplantReferenceObjectForRegistration];
                    // A reference part already on the tooth wins. Otherwise the provider is asked
                    // with isOptional true, so a null result is expected and not an error.
                    if (abutmentPartForRegistration == null)
                    {
                        abutmentPartForRegistration = partProvider.GetPart(dt.ToothNumber, "implantreference", ToothPartType.ImplantReferenceObjectForRegistration, ignoreDefaultLocationCache: false, isOptional: true);
                        if (abutmentPartForRegistration != null)
                            dt.AddPart(abutmentPartForRegistration);
                    }
                    // Still null here means that neither the tooth nor the provider had a
                    // reference part, so the code tries to build one from the implant config's
                    // ScanAbutmentGeometry.
                    if (abutmentPartForRegistration == null)
                    {
                        // This is a special scenario when the import file only includes the abutment position (this is never shipped but sometimes the 
                        // localGeometry.tsdj is shipped alone e.g. by CISX or dataset analysis).
                        // In such case we create "ImplantReferenceObjectForRegistration" from the ScanAbutmentGeometry with the help of TransformMesh data and drag it to te abutment
                        // As a consequence, ReferenceRegistration does not work anymore and InitImplantRegistration is automatically called 
                        // such that the implant position is applied instead (because the chosen implant is automatically changed to a proper config).
                        ToothPart templateAbutmentPart = abutmentPositions.FirstOrDefault(p => p.PartType == ToothPartType.AbutmentSupport);
                        // The fallback needs an AbutmentSupport part among the loaded parts, to
                        // use as the placement template, and an implant config on the tooth.
                        // Without either, the part stays null and is recorded as missing further
                        // down.
                        if (templateAbutmentPart != null && dt.ImplantConfig != null)
                        {
                            ToothPart savedAbutmentPartForRegistration = null;

                            // access ImplantPlatform
                            try
                            {
                                // Any exception while loading the implant geometry is swallowed.
                                // The part then stays null, the placement is skipped and the
                                // reference is recorded as a missing mesh.
                                savedAbutmentPartForRegistration = dt.ImplantConfig.LoadImplantPart(sceneToAddTo, ToothPartType.ScanAbutmentGeometry);

                            }
                            catch (Exception) { }

                            if (savedAbutmentPartForRegistration != null)
                            {
                                System.Diagnostics.Debug.Assert(savedAbutmentPartForRegistration.Visible); // LoadImplantPart with arguments will not return invisible

                                // The new world matrix undoes the loaded part's own load-time
                                // implant matrix, then applies the template's load-time matrix and
                                // the template's current world placement. This puts the geometry
                                // where the template abutment sits. A missing
                                // "ImplantMatrixOnFileLoad" entry counts as identity. If both
                                // entries are missing, the result is simply the template's
                                // MatrixToWorld.
                                savedAbutmentPartForRegistration.MatrixToWorld =
                                        savedAbutmentPartForRegistration.GetMeshData_Matrix4("ImplantMatrixOnFileLoad").GetValueOrDefault(Matrix4.Identity).Inverse()
                                        * templateAbutmentPart.GetMeshData_Matrix4("ImplantMatrixOnFileLoad").GetValueOrDefault(Matrix4.Identity)
                                        * templateAbutmentPart.MatrixToWorld;

                                // Called right after MatrixToWorld is set, so the new placement is
                                // applied to the mesh before the mesh is reused or copied into
                                // another part below.
                                savedAbutmentPartForRegistration.ApplyTransformationToMesh();

                                // Searches the whole jaw side, not only this tooth, for a
                                // reference part and takes the first one found. With several
                                // implant teeth on one side, they can share that first part.
                                abutmentPartForRegistration = jawToAddTo.AllPartsOfType(ToothPartType.ImplantReferenceObjectForRegistration, dt.IsUpper).FirstOrDefault(); // this is probably tricky to use for multiple teeth
                                if (abutmentPartForRegistration == null)
                                {
                                    // When no reference part exists anywhere, the freshly loaded
                                    // part is turned into it: it is retyped, marked as added to
                                    // the viewer and recoloured to match its new type.
                                    savedAbutmentPartForRegistration.PartType = ToothPartType.ImplantReferenceObjectForRegistration;
                                    savedAbutmentPartForRegistration.IsAddedToViewer = true;
                                    savedAbutmentPartForRegistration.SetColorAndOpacityByType();
                                    abutmentPartForRegistration = savedAbutmentPartForRegistration;
                                }
                                else
                                {
                                    // When a reference part already exists, the placed geometry is
                                    // copied into it and the temporary part is disposed, so only
                                    // one instance stays in the scene.
                                    abutmentPartForRegistration.CopyIntoMesh(savedAbutmentPartForRegistration, true);
                                    savedAbutmentPartForRegistration.Dispose();
                                }

                                dt.AddPart(abutmentPartForRegistration);

                            }
                        }
                    }
                    // Reached with null when the tooth, the provider and the geometry fallback all
                    // failed to supply a reference part.
                    if (abutmentPartForRegistration == null)
                    {
                        // loading failed. Likely corrupted.
                        jawToAddTo.AddMissingMesh(ToothPartType.ImplantReferenceObjectForRegistration, dt);
                    }

                    // The marker scan is requested with the provider's default arguments, not as
                    // optional. A null result is recorded as a missing ScanAbutmentScan mesh.
                    var dmm = partProvider.GetPart(dt.ToothNumber, "marker", ToothPartType.ScanAbutmentScan);
                    if (dmm == null)
                        jawToAddTo.AddMissingMesh(ToothPartType.ScanAbutmentScan, dt);
                    else
                        dt.AddPart(dmm);
                }

                // The coordinate system is stored for every system, including Zero and
                // IntraoralScan, which skip the block above.
                dt.ImplantPositionCoordinateSystem = ip.CoordinateSystem;
                // Adds every loaded part to the tooth, including those hidden above.
                foreach (var atp in abutmentPositions)
                    dt.AddPart(atp);

                return abutmentPositions;
            }
        }

        /// <summary>
        /// Walks the non-antagonist teeth of one jaw half and asks the provider for an
        /// UnsegmentedJaw part for each, bypassing the default location cache. A part that the jaw
        /// does not hold yet is attached to a tooth at an end of the tooth row, first trying the
        /// mesial end and then the distal end. Returns the last part found, even one the jaw
        /// already held. Returns null when no tooth yielded a part.
        /// </summary>
        private static ToothPart LoadAdditionalOverviewScan(Jaw jawToAddTo, ToothPartProvider partProvider, bool lowerOnly)
        {
            var teethToRemoveInCaseOfLoadingFailure = new List<Tooth>();
            ToothPart latestToothPart = null;
            // lowerOnly false means the upper teeth are scanned.
            foreach (var dt in lowerOnly ? jawToAddTo.LowerTeeth : jawToAddTo.UpperTeeth)
            {
                if (dt.ReconstructionType == ReconstructionType.Antagonist)
                    continue;

                var partToAdd = partProvider.GetPart(dt.ToothNumber, "", ToothPartType.UnsegmentedJaw, ignoreDefaultLocationCache: true, isOptional: true);
                if (partToAdd != null)
                {
                    latestToothPart = partToAdd;
                    // A part that the jaw already holds is only remembered as the result and is
                    // not reassigned.
                    if (!jawToAddTo.AllParts.Contains(partToAdd))
                    {
                        ErrorReporting.AddSessionEvent("LoadingMissingOverviewScan...");

                        // Set after the first successful assignment. On the distal pass that
                        // follows, a remembered missing tooth is then no longer used as a
                        // fallback.
                        var useMissingToothAsFallback = false;

                        // Pass 0 searches mesially and pass 1 distally, and each pass may attach
                        // the same part to one tooth.
                        for (int i = 0; i <= 1; i++)
                        {
                            var mesial = (i == 0);

                            Tooth neighboringTooth = null, neighboringMissingTooth = null;
                            Vec3 axis = Vec3.NaN;
                            foreach (var dt2 in lowerOnly ? jawToAddTo.LowerTeeth : jawToAddTo.UpperTeeth)
                            {
                                // Only teeth without a neighbour in the current direction are
                                // considered, which means teeth at an end of the row.
                                if ((mesial ? dt2.MesialNeighbor : dt2.DistalNeighbor) == null)
                                {
                                    // When no tooth exists in that direction, the lookup returns
                                    // null and reports a possible tooth number through id. A
                                    // positive id creates and adds a new tooth with that number.
                                    // Any other id skips this candidate.
                                    var id = -1;
                                    if (mesial)
                                        neighboringTooth = dt2.GetNextInMesialDirOrItsPossibleNumber(null, out id);
                                    else
                                        neighboringTooth = dt2.GetNextInDistalDirOrItsPossibleNumber(null, out id);

                                    if (neighboringTooth == null)
                                    {
                                        if (id > 0)
                                        {
                                            neighboringTooth = new Tooth(id);
                                            teethToRemoveInCaseOfLoadingFailure.Add(neighboringTooth);
                                            // Is this dangerous? Will this make teeth appear that should not be there.
                                            jawToAddTo.AddTooth(neighboringTooth);
                                        }
                                        else
                                            continue;
                                    }
                                    else
                                    {
                                        // A neighbour that already carries a reconstruction type
                                        // is never used to hold the overview scan. It is cleared
                                        // so the search goes on.
                                        if ((neighboringTooth != null) && ReconstructionTypeCollection.TeethWithReconstructions.Contains(neighboringTooth.ReconstructionType))
                                        {
                                            neighboringTooth = null;
                                            continue;
                                        }
                                    }

                                    // A missing tooth is only remembered, and only the first one,
                                    // while the search keeps looking for a tooth that is not
                                    // missing.
                                    if (neighboringTooth.ReconstructionType == ReconstructionType.MissingTooth)
                                    {
                                        // the tooth found IS missing but to connect the overview scan we create a healthy tooth
                                        // in this funciton to replace the MissingTooth

                                        if (neighboringMissingTooth == null)
                                            neighboringMissingTooth = neighboringTooth; // found in case of emergeny
                                    }
                                    else
                                    {
                                        // A usable neighbour ends the search. The occlusal axis is
                                        // taken from the end tooth dt2, and the assert requires
                                        // the neighbour to be Unknown or Healthy before it is set
                                        // to Healthy.
                                        axis = dt2.AxisOcclusal;
                                        Trace.Assert(neighboringTooth.ReconstructionType == ReconstructionType.UnknownTooth || neighboringTooth.ReconstructionType == ReconstructionType.HealthyTooth);
                                        neighboringTooth.ReconstructionType = ReconstructionType.HealthyTooth;
                                        ErrorReporting.AddSessionEvent("LoadingMissingOverviewScan CreatedHealthyTooth(" + neighboringTooth.ToothNumber + ")");
                                        break;
                                    }
                                }
                            }

                            // If the loop ended without a break, neighboringTooth holds whatever
                            // the last examined candidate left in it. Only when that is null, and
                            // only before the first successful assignment, does the remembered
                            // missing tooth take its place.
                            if ((neighboringTooth == null) && !useMissingToothAsFallback)
                                neighboringTooth = neighboringMissingTooth;

                            if (neighboringTooth != null)
                            {
                                // A missing tooth used as the holder is retyped to Healthy so that
                                // tooth regions can be drawn for it.
                                if (neighboringTooth.ReconstructionType == ReconstructionType.MissingTooth)
                                {
                                    // we create a healthy tooth for assignment of the overview because then we can draw all teeth regions 
                                    ErrorReporting.AddSessionEvent("LoadingMissingOverviewScan UsingMissingToothButRenamedItToHealthyToAvoidBugs(" + neighboringTooth.ToothNumber + ")");
                                    neighboringTooth.ReconstructionType = ReconstructionType.HealthyTooth;
                                }

                                useMissingToothAsFallback = true;

                                // had to match whole jaw, so be sure to add part to just one tooth
                                neighboringTooth.AddPart(partToAdd);
                                // axis is only set when the search broke on a non-missing tooth.
                                // When the holder came from the missing-tooth fallback, NaN is
                                // passed here.
                                neighboringTooth.SetAxisOcclusalOfJawScanData(axis, true);
                            }
                        }
                        // If neither pass attached the part to any tooth, it goes to the tooth it
                        // was found for.
                        if (partToAdd.Teeth.Count == 0)
                        {
                            ErrorReporting.AddSessionEvent("LoadingMissingOverviewScan AssignedToSameTooth(" + dt.ToothNumber + ")");
                            dt.AddPart(partToAdd);
                        }
                    }
                }
            }

            return latestToothPart;
        }

        /// <summary>
        /// Runs two passes, i 0 for the upper half and i 1 for the lower half. Each pass loads that
        /// half's overview scan as the fixed part and collects the other unsegmented jaw and tooth
        /// scans of the half as floating parts. Each floating part is registered on its own by
        /// PostRegistration. Afterwards, fixed parts that ended up degenerate or fully cut away are
        /// removed.
        /// </summary>
        static private void PerformPreparationScanRegistration(Jaw jawToAddTo, ToothPartProvider partProvider)
        {
            ErrorReporting.AddSessionEvent("PerformPreparationScanRegistration...");

            for (int i=0; i<2; i++)
            {
                var teethToRemoveInCaseOfLoadingFailure = new List<Tooth>();

                // LoadAdditionalOverviewScan may also add new teeth and retype teeth while
                // attaching the scan, before any registration takes place.
                var overviewScan = LoadAdditionalOverviewScan(jawToAddTo, partProvider, lowerOnly: (i == 1));

                var fixedParts = new List<ToothPart>();
                var floatingParts = new List<ToothPart>();

                if (overviewScan != null)
                {
                    fixedParts.Add(overviewScan);
                    // The mustBeLower argument is i==1, the same half as the overview scan.
                    // The IsUpper comparison below skips a candidate only when both sides have a
                    // known jaw side that differs.
                    foreach (var scanIn in jawToAddTo.AllPartsOfType(new ToothPartTypeCollection(ToothPartType.UnsegmentedJaw, ToothPartType.UnsegmentedTooth), mustBeLower: i==1))
                    {
                        if (scanIn != overviewScan)
                        {
                            // A candidate is skipped only when both parts have teeth, both first
                            // teeth know their jaw side and the sides differ. Any unknown side
                            // keeps the candidate.
                            if (scanIn.Teeth.Count > 0 && overviewScan.Teeth.Count > 0)
                            {
                                if (scanIn.Teeth[0].IsUpper.HasValue)
                                {
                                    if(overviewScan.Teeth[0].IsUpper.HasValue)
                                    {
                                        if (scanIn.Teeth[0].IsUpper.Value != overviewScan.Teeth[0].IsUpper.Value)
                                            continue;
                                    }
                                }
                            }
                            floatingParts.Add(scanIn);
                        }
                    }
                }

                // fixedParts holds exactly the overview scan whenever one was found, so this block
                // runs only for a found overview scan with at least one other scan on the same
                // half.
                if (floatingParts.Count > 0 && fixedParts.Count == 1)
                {
                    foreach (var floatingParts2 in floatingParts)
                    {
                        // Each floating part is registered alone, so every part gets its own
                        // best-fit matrix instead of one shared matrix.
                        var floatingParts2List = new List<ToothPart> { floatingParts2 };
                        bool? markFloatingBased = null;
                        // With the cut setting on, false is passed, which keeps the floating scan
                        // and marks the fixed overview scan's vertices near it. With the setting
                        // off, null is passed and nothing is cut.
                        if (Config.ApplicationSettings.PerformPreparationScanRegistrationCut)
                            markFloatingBased = false;
                        
                        // Despite its name, this map records the triangle count of each fixed part
                        // before registration, for the removal check below.
                        var vertexCountInFloatingBeforePostReg = new Dictionary<ToothPart, int>();
                        foreach (var tp in fixedParts)
                            vertexCountInFloatingBeforePostReg[tp] = tp.TriangleCount;
                        
                        PostRegistration(fixedParts, floatingParts2List, markFloatingBased);

                        foreach (var tp in fixedParts) // jaw surface or tooth surface
                        {
                            // A fixed part is removed when it has at most two vertices, or when it
                            // had triangles before and none after. For example, 500 triangles
                            // before and 0 after removes it. 0 before and 0 after keeps it unless
                            // it has at most two vertices.
                            if (tp.VertexCount <= 2 || (tp.TriangleCount == 0 && vertexCountInFloatingBeforePostReg[tp] > 0)) // no spurious small surfaces and not when some wanted surface was completely removed
                            {
                                // The tooth is read before RemovePart so that the now empty tooth
                                // can still be inspected afterwards.
                                var t = tp.Tooth;
                                tp.RemovePart();
                                if (t != null)
                                {
                                    if (t.Parts.Count == 0)
                                    {
                                        if (teethToRemoveInCaseOfLoadingFailure.Contains(t))
                                        {
                                            if (t.Jaw != null)
                                                t.Jaw.RemoveTooth(t);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers all floating parts as one group against the first fixed part and moves each
        /// floating part by the resulting matrix. Every unrelated part is hidden while this runs,
        /// and the saved opacity and visibility of all tooth parts are restored at the end. When
        /// removePartsFromFloatingInsteadOfFixed has a value, vertices close to the other side are
        /// also labelled afterwards. Exceptions are reported and never reach the caller.
        /// </summary>
        static private void PostRegistration(List<ToothPart> fixedParts, List<ToothPart> floatingParts, bool? removePartsFromFloatingInsteadOfFixed)
        {
            // Any missing input ends the method before anything is hidden: no fixed part, a null
            // first fixed part, no floating parts, or a fixed part without triangles.
            if (fixedParts.Count == 0)
                return;

            var fixedPart = fixedParts[0];

            if (fixedPart == null)
                return;

            if (floatingParts == null)
                return;
            if (floatingParts.Count == 0)
                return;

            if (fixedPart.TriangleCount == 0)
                return;

            Trace.WriteLine("Registration of " + floatingParts.Count + " parts against " + fixedPart.ToString());

            ErrorReporting.AddSessionEvent("PostRegistration(" + floatingParts.Count + " parts against " + fixedPart.ToString() + ")");

            // Illumination handles are collected so that the finally block can dispose every one
            // of them, even after an exception.
            var listOfIllumination = new List<ViewerObject.IlluminationAcquiration>();

            using (new HourGlassHolder())
            {
                // hide all parts in the view so we'll see how the applied matrix looks afterwards
                // but save their state to restore it afterwards
                var savedPartsOpacity = new Dictionary<ToothPart, double>();
                // Opacity is saved for every tooth part in the viewer, but only the uninvolved
                // parts are hidden. The finally block restores all saved values.
                foreach (ViewerObject vo in fixedPart.Viewer.ViewerObjects)
                {
                    var tp = vo as ToothPart;
                    if (tp != null)
                    {
                        savedPartsOpacity[tp] = tp.OpacitySignedWithVisibility;
                        if (!floatingParts.Contains(tp) && !fixedParts.Contains(tp))
                            tp.Visible = false;
                    }
                }
                try
                {
                    // Draws at once and pumps WPF redraw events so the hidden state shows on
                    // screen before registration runs.
                    fixedPart.Scene.EnforceDrawNow();
                    VisualTreeConfigurator.DoWPFRedrawEvents();

                    Matrix4 bestmatrix = Matrix4.Identity;
                    // ICP settings: up to 400 iterations, stop when the error improves by less
                    // than 0.001, and rejection scales of 0.4 at the start and 0.2 at the end.
                    Registration3DSettings s = new Registration3DSettings(
                    400,    // number of ICP iterations
                    0.001,   // stop iterations when icp error improves only less than this.
                    0.4,    // default rejection scale  
                    0.2);   // last rejection scale (in percents)
                    // Model sampling is turned off for both the moving and the static side.
                    s.disable_model_sampling_moving = true;
                    s.disable_model_sampling_static = true;

                    var fixedObjects = new List<ViewerObject>();
                    var floatingObjects = new List<ViewerObject>();
                    s.visualizationType = Config.ApplicationSettings.PerformPreparationScanRegistrationVisualize;
                    listOfIllumination.Add(fixedPart.AcquireIllumination(ViewerObject.IlluminationAcquirationType.ModelsForDrawingCutSides)); // ModelsForDrawingCutSides not needed?
                    fixedObjects.Add(fixedPart);
                    foreach (var floatingMesial in floatingParts)
                    {
                        floatingObjects.Add(floatingMesial);
                        listOfIllumination.Add(floatingMesial.AcquireIllumination(ViewerObject.IlluminationAcquirationType.ModelsForScanBodyScans));
                    }

                    // The camera zooms to the floating parts so the visualised registration can be
                    // watched.
                    fixedPart.Scene.ZoomToObjects(floatingObjects);

                    fixedPart.Scene.EnforceDrawNow();
                    VisualTreeConfigurator.DoWPFRedrawEvents();

                    var rmsErrorMesial = 0d;
                    // When every floating part only needs duplicate surfaces removed, no
                    // registration runs and bestmatrix stays Identity. Otherwise only the other
                    // floating parts take part in the fit, but the resulting matrix is applied to
                    // every floating part below.
                    if (floatingParts.All(p => ToothPartProvider.RequireRemoveDuplicateSurfacesOnly(p)))
                    {
                        ErrorReporting.AddSessionEvent("PostRegistration(" + floatingParts.Count + " parts against " + fixedPart.ToString() + "->RequireRemoveDuplicateSurfacesOnly)");
                        rmsErrorMesial = 0; // changes nothing
                    }
                    else
                    {
                        ErrorReporting.AddSessionEvent("PostRegistration(" + floatingParts.Count + " parts against " + fixedPart.ToString() + "->BestFitRegistrationMultipleObjects)");
                        rmsErrorMesial = Registration3D.BestFitRegistrationMultipleObjects(fixedObjects, floatingObjects.Where(vo => !ToothPartProvider.RequireRemoveDuplicateSurfacesOnly(vo as ToothPart)).ToList(), ref bestmatrix, s, new AsyncOperationWatchDog());
                    }

                    // A NaN error or an error of 10000 or more leaves the floating parts where
                    // they were. The vertex cut below still runs in that case.
                    if (!double.IsNaN(rmsErrorMesial) && rmsErrorMesial < 10000)
                    {
                        // The floating parts take the IsUnregistered value of the first fixed part
                        // that has one. If none has a value, they get null.
                        bool? isUnregistered = null;
                        foreach (var fp in fixedParts)
                        {
                            if (fp.IsUnregistered.HasValue)
                            {
                                // use this function also when a floating part is missing (in this case we have two floating parts after the post reg (one marked one not marked)
                                // so the must both have marked ( or non marekd for all)
                                isUnregistered = fp.IsUnregistered;
                                break;
                            }
                        }

                        foreach (var ftp in floatingParts)
                        {
                            // apply the found position to the floating model
                            ftp.MatrixToWorld = ftp.MatrixToWorld * bestmatrix;
                            ftp.ApplyTransformationToMesh();
                            ftp.IsUnregistered = isUnregistered;
                        }
                    }

                    fixedPart.Scene.EnforceDrawNow();
                    VisualTreeConfigurator.DoWPFRedrawEvents();

                    // null means registration only. True and false both also label vertices using
                    // the cut distance from the application settings.
                    if (removePartsFromFloatingInsteadOfFixed != null)
                    {
                        var markFloatingBased2 = removePartsFromFloatingInsteadOfFixed.Value;

                        // True marks vertices in the floating objects close to the fixed ones, and
                        // false does the reverse. The cut distance comes from the application
                        // settings.
                        var stayParts = markFloatingBased2 ? fixedObjects : floatingObjects;
                        var removeParts = markFloatingBased2 ? floatingObjects : fixedObjects;

                        // remove parts already from surface for whose we did registration (and were only using as prep scan for marking)
                        // only do this for the preparation scan registration which issues a true or false.
                        // removing also vertices that  dot close to the vertex boundary?
                        ErrorReporting.AddSessionEvent("PostRegistration(" + floatingParts.Count + " parts against " + fixedPart.ToString() + "->RemoveNearVertices)");
                        // The near vertices on the remove side get the UndefinedRegion label.
                        Registration3D.MarkNearVertices(removeParts, stayParts, Config.ApplicationSettings.PerformPreparationScanRegistrationCutDistance, FeatureLabel.UndefinedRegion);

                        fixedPart.Scene.EnforceDrawNow();
                        VisualTreeConfigurator.DoWPFRedrawEvents();
                    }
                }
                catch (Exception exc)
                {
                    // The failure is wrapped, reported and not rethrown, so the caller carries on.
                    // The finally block still restores the view.
                    ErrorReporting.HandleException(new Exception("PostRegistration failed", exc));
                    fixedPart.Scene.EnforceDrawNow();
                }
                finally
                {
                    // The illumination handles are released before the visibility is restored.
                    foreach(var illu in listOfIllumination)
                        illu.Dispose();

                    // restore visibility and color of all ScanBody jaw and tooth scans no matter if registered or not
                    foreach (var part in savedPartsOpacity.Keys)
                        part.OpacitySignedWithVisibility = savedPartsOpacity[part];

                    fixedPart.Scene.EnforceDrawNow();
                    // The finally block ends with a zoom to the full scene, whatever the
                    // registration did to the camera.
                    fixedPart.Scene.ZoomToFullScene();
                }
            }
        }

        /// <summary>
        /// Assigns default axis and updates teeth with already defined implant or construction parts.
        /// </summary>
        private static void SetApproximateAxes(Jaw jawToAddTo, bool useArticulator)
        {
            // Articulator mode takes the articulator default axes. Upper teeth normally get the
            // upper axis uv1, and lower teeth the lower axis ul1.
            ErrorReporting.AddSessionEvent("ImportingJawSetApproximateAxes...");
            Vec3 uv1, ul1;

            if (useArticulator)
            {
                uv1 = Config.ApplicationSettings.DefaultAxisUpperJawArticulator;
                ul1 = Config.ApplicationSettings.DefaultAxisLowerJawArticulator;
            }
            else
            {
                uv1 = Config.ApplicationSettings.DefaultAxisUpperJaw;
                ul1 = Config.ApplicationSettings.DefaultAxisLowerJaw;
            }

            foreach (var dt in jawToAddTo.UpperTeeth)
            {
                List<ToothPart> toothPartsToUpdate = new List<ToothPart>();
                toothPartsToUpdate.AddRange(dt.GetAllPartsByType(ToothPartType.PostSpace));

                // Teeth that already have an AbutmentSupport part keep their axis. It is only
                // logged.
                if (dt[ToothPartType.AbutmentSupport] != null)
                    Trace.WriteLine("Not setting axis for tooth " + dt.ToothNumber + " because it is already defined as " + dt.AxisOcclusal);
                else
                    try
                    {
                        // Without an articulator, an antagonist tooth gets the negated axis of the
                        // opposite jaw, and only when its axis is still NaN. Example: an upper
                        // antagonist with a NaN axis gets -ul1.
                        if (!useArticulator && dt.ReconstructionType == ReconstructionType.Antagonist)
                        {
                            if (dt.AxisOcclusal.isNaN)
                            {
                                dt.SetAxisOcclusalOfJawScanData(-ul1, true);
                                // PostSpace parts copy the tooth's axis after it is set, so both
                                // stay equal.
                                foreach (var tp in toothPartsToUpdate.Where(tp => tp != null).ToList())
                                    tp.AxisOcclusal = dt.AxisOcclusal;
                            }
                        }
                        else
                        {
                            dt.SetAxisOcclusalOfJawScanData(uv1, true);
                            foreach (var tp in toothPartsToUpdate.Where(tp => tp != null).ToList())
                                tp.AxisOcclusal = dt.AxisOcclusal;
                        }
                    }
                    catch (Exception) { } // no surface
            }

            // Same rules for the lower teeth, with the roles of uv1 and ul1 swapped.
            foreach (var dt in jawToAddTo.LowerTeeth)
            {
                List<ToothPart> toothPartsToUpdate = new List<ToothPart>();
                toothPartsToUpdate.AddRange(dt.GetAllPartsByType(ToothPartType.PostSpace));

                if (dt[ToothPartType.AbutmentSupport] != null)
                    Trace.WriteLine("Not setting axis for tooth " + dt.ToothNumber + " because it is already defined." + dt.AxisOcclusal);
                else
                {

                    try
                    {
                        if (!useArticulator && dt.ReconstructionType == ReconstructionType.Antagonist)
                        {
                            if (dt.AxisOcclusal.isNaN)
                            {
                                dt.SetAxisOcclusalOfJawScanData(-uv1, true);
                                foreach (var tp in toothPartsToUpdate.Where(tp => tp != null).ToList())
                                    tp.AxisOcclusal = dt.AxisOcclusal;
                            }
                        }
                        else
                        {
                            dt.SetAxisOcclusalOfJawScanData(ul1, true);
                            foreach (var tp in toothPartsToUpdate.Where(tp => tp != null).ToList())
                                tp.AxisOcclusal = dt.AxisOcclusal;
                        }
                    }
                    catch (Exception) { } // no surface
                }
            }

        }

        /// <summary>
        /// Picks which jaw to focus on and whether to look from below, gets the view axes for the
        /// default angle from the scene, rotates them by the project tilt, then sets the axes and
        /// zooms to the tooth markers. The work runs between AnimateFrom and AnimateTo when
        /// animating.
        /// </summary>
        public static void SetDefaultViewWhileLoadingProject
            (Jaw jawToAddTo, Scene sceneToAddTo, bool loadForScanWizard, bool? PartsAreSuitableForSettingAxes, bool? redrawFlag, bool? animate = null)
        {
            // An articulator counts as present when the antagonist type is above Without_Type or
            // is an unknown articulator.
            var arti = jawToAddTo.AntagonistType > AntagonistType.Without_Type || jawToAddTo.AntagonistType.IsUnknownArticulator();
            Vec3 uv1, ul1;
            // A jaw side counts as having parts only when at least one of its teeth carries a
            // reconstruction type.
            bool lowerPartsExist = jawToAddTo.Teeth.Any(t => (t.IsLower == true) && ReconstructionTypeCollection.TeethWithReconstructions.Contains(t.ReconstructionType));
            bool upperPartsExist = jawToAddTo.Teeth.Any(t => (t.IsUpper == true) && ReconstructionTypeCollection.TeethWithReconstructions.Contains(t.ReconstructionType));

            // Any visible face scan forces focus on the lower jaw.
            if (jawToAddTo.AllPartsOfTypes(new ToothPartTypeCollection(ToothPartType.FaceScan)).Any(f => f.Visible))
            {
                lowerPartsExist = true;
                upperPartsExist = false;
            }

            if (arti)
            {
                uv1 = Config.ApplicationSettings.DefaultAxisUpperJawArticulator;
                ul1 = Config.ApplicationSettings.DefaultAxisLowerJawArticulator;
                // A tie, meaning both sides or neither, resolves to the lower jaw with an
                // articulator and to the upper jaw without one. After this exactly one side is
                // true.
                if (lowerPartsExist == upperPartsExist)
                {
                    lowerPartsExist = true;
                    upperPartsExist = false;
                }
            }
            else
            {
                uv1 = Config.ApplicationSettings.DefaultAxisUpperJaw;
                ul1 = Config.ApplicationSettings.DefaultAxisLowerJaw;
                if (lowerPartsExist == upperPartsExist)
                {
                    lowerPartsExist = false;
                    upperPartsExist = true;
                }
                // The z components must have opposite signs. When their product is positive, the
                // axis of the side not in focus is flipped. Example: uv1.z 0.9 and ul1.z 0.8 give
                // 0.72, so with the upper side in focus ul1 becomes z -0.8.
                if ((ul1.z * uv1.z) > 0)
                {
                    if (upperPartsExist)
                        ul1 = -ul1;
                    else
                        uv1 = -uv1;
                }
            }
            // Signs of uv1 and ul1 cannot be the same, otherwise the upper jaw is shown twice on screen

            Matrix4 tilt = Matrix4.Identity;
            // The tilt is the inverse of the project matrix times the inverse of
            // TiltProjectMatrix. It is kept only if finite, non-zero and not almost identity,
            // otherwise Identity remains.
            if (jawToAddTo.PritaTrajectMatrixFile.HasValue)
            {
                Matrix4 test = jawToAddTo.PritaTrajectMatrixFile.Value;
                test = test.Inverse();
                test *= jawToAddTo.TiltProjectMatrix.Inverse();
                if (!test.isNaN_Or_Infinity && !test.isZero && !test.isAlmostEqual_SinglePrecision(Matrix4.Identity))
                    tilt = test;
            }

            if (!(lowerPartsExist || upperPartsExist)) lowerPartsExist = true;

            // convert angle to the range used in the viewmodel ViewChangesAngleSettings
            // anticlockwise : negativee , clockwise positive
            var currentAngle = Config.ApplicationSettings.DefaultViewAngleOnStart; // this is dependent on jaw side
            // This flag is always true here, so the direction test below reduces to whether the
            // lower side is in focus.
            var currentAlsoStartAtUpOrDownView = true;
            var currentUpDownValue = Config.ApplicationSettings.DefaultViewAngleOnStartUpDownValue;
            bool viewFromDownwards = false;
            // An active articulator decides directly: a negative value means the view comes from
            // below.
            if (jawToAddTo != null && jawToAddTo.IsArticulatorActive != 0)
                viewFromDownwards = jawToAddTo.IsArticulatorActive < 0;
            else
            {
                var lowerAxis = ul1;
                // The possibly flipped ul1 decides the direction. A zero, non-finite or nearly
                // flat z leaves the view from above. Example: upper focus with ul1.z -0.8 gives
                // -0.8 > 0, which is false, so the view is from above.
                if (!lowerAxis.isZeroVector && !lowerAxis.isNaN_Or_Infinity && !MathExtensions.IsAlmostZero(lowerAxis.z))
                {
                    if (!currentAlsoStartAtUpOrDownView | lowerPartsExist)
                        viewFromDownwards = lowerAxis.z < 0;
                    else
                        viewFromDownwards = lowerAxis.z > 0;
                }
            }
            // uv1 and ul1 are overwritten by the scene's axes for the angle. The defaults above
            // only chose the viewing direction.
            sceneToAddTo.GetDefaultViewByAngleValueAndParameters(currentAngle, viewFromDownwards, currentUpDownValue, out uv1, out ul1, out Vec3 normal);

            // The tilt rotates the two view axes and the normal the same way, so the view follows
            // the project's tilt.
            if (!tilt.isZero && !tilt.isIdentity)
            {
                uv1 = tilt.MultDirMatrix(uv1);
                ul1 = tilt.MultDirMatrix(ul1);
                normal = tilt.MultDirMatrix(normal);
            }

            // An explicit animate argument overrides the viewer setting.
            var animateMe = animate ?? Config.ApplicationSettings.ViewerAnimateViewChanges;
            // AnimateFrom has to come before the axes change and the zoom, because AnimateTo at
            // the end animates towards the result of both. Without animation, any running
            // animation is finished first.
            if (animateMe)
                sceneToAddTo.AnimateFrom();
            else
                sceneToAddTo.AnimateFinishNow();
            sceneToAddTo.SetViewAxes(uv1, ul1, normal);

            {
                // The zoom box covers tooth-number markers and other markers. An empty box leaves
                // the zoom unchanged.
                var sceneBox = sceneToAddTo.DetermineSceneBox(new ToothPartTypeCollection(ToothPartType.Marker_ToothNumber).Join(ToothPartTypeCollection.Marker));
                if (!sceneBox.IsEmpty) // not possible to zoom around teeth because they do not exits
                {
                    // Zoom to teeth is not well working with animations 
                    // as the animation does not follow the arranegn the teeth we should not zoom to them directly after the animation
                    if (sceneToAddTo.AnimateFromIsActive || sceneToAddTo.AnimationOfViewIsGoingOn)
                        sceneToAddTo.ZoomToScene(sceneBox, alignSceneBoxToViewCenterForUpperJaw:true, normal, ul1);
                    else 
                        sceneToAddTo.ZoomToScene(sceneBox);
                }
            }

            if (animateMe)
                sceneToAddTo.AnimateTo(ZoomDollyPanOnly: true);

            // Only an explicit true forces a redraw. Null counts as false.
            if (redrawFlag == true)
                sceneToAddTo.EnforceDrawNow();
        }


        /// <summary>
        /// Bar segments with an abutment, meaning any type except the three WithoutAbutment
        /// variants, that have neither connector set get both connectors turned on. The teeth are
        /// collected first and changed afterwards, so the jaw's tooth collection is not modified
        /// while it is enumerated.
        /// </summary>
        private static void ConnectUnconnectedBarSegmentsIfNecessary(Jaw jaw)
        {
            List<Tooth> barsegmentsToFix = new List<Tooth>();
            foreach (var dt in jaw.Teeth)
            {
                if (dt.ReconstructionType == ReconstructionType.BarSegment &&
                    dt.ImplantType != ImplantType.WithoutAbutment &&
                    dt.ImplantType != ImplantType.WithoutAbutmentManual &&
                    dt.ImplantType != ImplantType.WithoutAbutmentWithImport &&
                    !dt.ConnectToDistalNeighbor &&
                    !dt.ConnectToMesialNeighbor)
                {
                    barsegmentsToFix.Add(dt);
                }
            }
            foreach (var dt in barsegmentsToFix)
            {
                dt.ConnectToMesialNeighbor = true; // will get fixed automaticall when setting the ConstructionType and also with the reduction method which must be changed
                dt.ConnectToDistalNeighbor = true; // will get fixed automaticall when setting the ConstructionType and also with the reduction method which must be changed
            }
        }

        /// <summary>
        /// Sets the mesial connector between every pair of Healthy neighbours and leaves other
        /// flags as they are. It then clears connectors from Healthy teeth toward teeth with
        /// reconstructions, and that step has to run after this one to undo any such link.
        /// </summary>
        private static void ConnectorToMissingToothHack(Jaw jaw)
        {
            foreach (Tooth dt in jaw.Teeth)
            {
                Tooth dtMesial = dt.MesialNeighbor;

                if (dtMesial != null)
                {
                    if ((dt.ReconstructionType == ReconstructionType.HealthyTooth) && (dtMesial.ReconstructionType == ReconstructionType.HealthyTooth))
                    {
                        dt.ConnectToMesialNeighbor = true;
                    }
                }
            }

            DisableConnectorFromHealthyToReconstructionFlags(jaw);
        }

        /// <summary>
        /// For each Healthy tooth, clears a set mesial or distal connector when the next tooth
        /// found in that direction has a reconstruction type. The lookup uses GetNextInMesialDir
        /// and GetNextInDistalDir, not the direct neighbour properties.
        /// </summary>
        public static void DisableConnectorFromHealthyToReconstructionFlags(Jaw jaw)
        {
            foreach (Tooth dt in jaw.Teeth)
            {
                if (dt.ReconstructionType == ReconstructionType.HealthyTooth)
                {
                    if (dt.ConnectToMesialNeighbor)
                    {
                        Tooth dt2 = dt.GetNextInMesialDir(null);
                        if (dt2 != null)
                            if (ReconstructionTypeCollection.TeethWithReconstructions.Contains(dt2.ReconstructionType))
                            {
                                Trace.WriteLine("Warning: DisableConnectorFromHealthyToReconstructionFlags disabled Mesial connector from " + dt.ToothNumber + " to " + dt2.ToothNumber + " because it would connect Healthy teeth to non-Healthy teeth");
                                dt.ConnectToMesialNeighbor = false;
                            }
                    }
                    if (dt.ConnectToDistalNeighbor)
                    {
                        Tooth dt2 = dt.GetNextInDistalDir(null);
                        if (dt2 != null)
                            if (ReconstructionTypeCollection.TeethWithReconstructions.Contains(dt2.ReconstructionType))
                            {
                                Trace.WriteLine("Warning: DisableConnectorFromHealthyToReconstructionFlags disabled Distal connector from " + dt.ToothNumber + " to " + dt2.ToothNumber + " because it would connect Healthy teeth to non-Healthy teeth");
                                dt.ConnectToDistalNeighbor = false;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the message at most once, and only if some tooth whose implant type is exactly
        /// WithoutAbutment connects to an existing neighbour. The Manual and WithImport variants do
        /// not trigger it.
        /// </summary>
        private static void ComplainAboutScrewRetainedBridges(Jaw jaw)
        {
            bool shown = false;
            foreach (Tooth dt in jaw.Teeth)
            {
                if (dt.ImplantType == ImplantType.WithoutAbutment)
                {
                    if ((dt.DistalNeighbor != null) && dt.ConnectToDistalNeighbor)
                        shown = true;
                    else if ((dt.MesialNeighbor != null) && dt.ConnectToMesialNeighbor)
                        shown = true;
                }
            }

            if (shown)
                SolverenMessageBox.Show(ConfigBase.Translation["ScrewRetainedBridgesCantBeProduced"]);
        }

        /// <summary>
        /// Every tooth with a mesial neighbour has its mesial connector overwritten: true when
        /// either tooth is a pontic, false otherwise. Teeth without a mesial neighbour keep their
        /// flag.
        /// </summary>
        private static void AutodetectRequiredConnectors(Jaw jaw)
        {
            ErrorReporting.AddSessionEvent("AutodetectRequiredConnectors...");
            foreach (Tooth dt in jaw.Teeth)
            {
                Tooth dtMesial = dt.MesialNeighbor;

                if (dtMesial != null)
                {
                    if (ReconstructionTypeCollection.Pontics.Contains(dt.ReconstructionType) || ReconstructionTypeCollection.Pontics.Contains(dtMesial.ReconstructionType))
                    {
                        dt.ConnectToMesialNeighbor = true;
                    }
                    else
                    {
                        dt.ConnectToMesialNeighbor = false;
                    }
                }
            }
        }

        /// <summary>
        /// Works on a local copy of Material, so the caller's string is left unchanged even though
        /// the helper strips the colour from its ref argument. out_color_if_exists is passed by ref
        /// to the helper, which may set it.
        /// </summary>
        public static bool TryParseColorFromMaterial(string Material, ref string out_color_if_exists)
        {
            var inout = Material;
            return TryParseColorFromMaterialAndStripFromMaterial(ref inout, ref out_color_if_exists);
        }
    }
}
