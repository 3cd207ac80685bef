/*
 * Keeps a Scene viewer drawn, oriented, zoomed and fed with files. Two dispatcher timers turn
 * queued redraw requests into real draws: the fast tick draws once, and the slow tick forces that
 * draw when the queue waits too long. The default-view methods derive camera axes from the jaw's
 * tooth occlusal axes, articulator state and settings, then hand them to SetDefaultViewByAxes,
 * which wraps axis change and zoom in an optional animation. Static dialog helpers remember the
 * last used folders and offer them as custom places. Image helpers build Image2DPart objects from
 * a file or the clipboard and dispose empty results.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Runtime.InteropServices;
using System.IO;
using DentalConfig;
using DentalConfig.Utils.Filesys;
using DentalConfig.DataModelReadable;
using System.Windows.Forms;
using System.ComponentModel;

using DentalBaseDotNet;
using WinForms = System.Windows.Forms;
using System.Windows.Media.Imaging;
using DentalBaseDotNet.MathUtils;
using DentalConfig.Utils;
using DentalConfig.MathUtils;
namespace EvreNor {
    public partial class Scene : Viewer, IScene, IPartialViewerNativeSupplements {

        /// <summary>
        /// Runs one pending redraw. Each early return above the Stop call leaves the timer enabled,
        /// so the request is retried on the next tick rather than lost.
        /// </summary>
        private void _sceneDirtyTimer_Tick(object sender, EventArgs e) {
            if(IsTemporaryOrBackgroundThreadSceneThatWillNeverBeShown) {
                return;
            }
            if(ErrorReporting.IsExceptionHandlingRunningNow) {
                return;
            }

            // With the field cleared, a tick can still arrive from the old timer; stopping the
            // sender keeps it from firing forever.
            if(_sceneDirtyTimer == null) {
                if(sender is System.Windows.Threading.DispatcherTimer dt && dt.IsEnabled) {
                    dt.Stop();
                }
                return;
            }
            if(!_sceneDirtyTimer.IsEnabled) {
                return;
            }

            if(IsDisposed || !IsInitialized || Disposing || SuppressDraw) {
                return;
            }
            // Tag may hold the request time as a ulong in milliseconds. The timer is stopped
            // before that check, so a request counts as handled even when no draw follows.
            object tag = _sceneDirtyTimer.Tag;
            _sceneDirtyTimer.Stop();

            if(tag != null) {
                try {
                    // If a draw already happened after the request time, that draw covered it, so
                    // nothing is drawn. If the cast fails, the exception is swallowed and the draw
                    // goes ahead.
                    if((ulong)tag < GetLastDrawTimeInMs()) {
                        return;
                    }
                } catch(Exception) {
                }
            }

            EnforceDrawNow(); // this is the actual draw
        }

        /// <summary>
        /// Acts as a deadline for the fast timer. Tag is expected to hold the DateTime the wait
        /// began, and Interval is the longest wait allowed.
        /// </summary>
        private void _sceneDirtyTimerSlowButHighPriority_Tick(object sender, EventArgs e) {
            // Some render requests in the queue...

            if(_sceneDirtyTimerSlowButHighPriority != null && _sceneDirtyTimerSlowButHighPriority.IsEnabled) {
                if(ErrorReporting.IsExceptionHandlingRunningNow) {
                    return;
                }

                if(IsDisposed || !IsInitialized || SuppressDraw || SuppressUserInput || !Visible) {
                    return;
                }
                // Returning without stopping keeps this timer running, so it checks again on its
                // next tick once the tasks are done.
                if(DentalConfig.AsyncAwaitHelperBase.TotalAsyncTasksRunning > 0) {
                    // We do not want to render if (async) tasks are running this viewer, because by drawing the system becomes slow and can get in some deadlocking/synchronization issues.
                    // We will recheck foe tasks.
                    return;
                }
                // No pending fast-timer request means nothing is left to force, so this timer
                // shuts itself off.
                if(_sceneDirtyTimer == null || !_sceneDirtyTimer.IsEnabled) {
                    _sceneDirtyTimerSlowButHighPriority.Stop();
                    return;
                }
                // For example, with a 500 ms interval and a Tag 600 ms old, the timer stops and
                // the fast handler runs directly. That handler still applies its own guards and
                // timestamp check.
                if((DateTime.UtcNow - (DateTime)_sceneDirtyTimerSlowButHighPriority.Tag).TotalMilliseconds >= _sceneDirtyTimerSlowButHighPriority.Interval.TotalMilliseconds) {
                    _sceneDirtyTimerSlowButHighPriority.Stop();
                    _sceneDirtyTimer_Tick(sender, e);
                }
            }
        }


        /// <summary>
        /// Passes null for animate, so whether to animate is left to the callee's setting lookup.
        /// </summary>
        public void SetDefaultView() {
            SetDefaultView(null);
        }
        public void SetDefaultView(bool? animate) {
            // Double.MaxValue lands in the "no angle" branch of
            // GetDefaultViewByAngleValueAndParameters. Because it is positive, that branch uses
            // DefaultYAxisRotationLower.
            SetDefaultViewByAngleValue(Double.MaxValue, true, true, false, 0, animate);
        }

        public void SetDefaultViewOnStart() {
            SetDefaultViewOnStart(null);
        }

        /// <summary>
        /// Picks the view shown when a scene first opens. The animate flag is settled in order: a
        /// disabled setting forces false; an animation still running with time left forces true;
        /// otherwise the configured start default is used; an empty scene box cancels animation.
        /// </summary>
        public void SetDefaultViewOnStart(bool? animate) {
            if(!Config.ApplicationSettings.ViewerAnimateViewChanges) {
                animate = false;
            }
            if(!animate.HasValue && AnimationOfViewIsGoingOn && AnimationOfViewMillisecondsRemaining > 0) {
                animate = true;
            }

            if(!animate.HasValue) {
                animate = Config.ApplicationSettings.DefaultViewAngleOnStartAnimateByDefault;
            }

            if(animate == true) { // not false, not null but true
                if(SceneBox.IsEmpty) {
                    // there is nothing still in the scene, so we ensure to not animate.
                    animate = false;
                }
            }

            // A tagged smile-design image, when present, takes priority over every angle setting
            // and ends the method.
            if(Config.ApplicationSettings.DefaultViewAngleOnStartUseSmileDesignImageIfAvailable) {
                var ret = SetDefaultViewBySmileDesignImageIfAvailable();
                if(ret != null) {
                    return;
                }
            }

            // NaN in the start-angle setting means "use the plain default view". Any other value
            // is used with its up/down tilt, and visibility is ignored when finding the jaw axis.
            if(Double.IsNaN(Config.ApplicationSettings.DefaultViewAngleOnStart)) {
                SetDefaultView(animate);
            } else {
                SetDefaultViewByAngleValue(Config.ApplicationSettings.DefaultViewAngleOnStart, true, true, true, Config.ApplicationSettings.DefaultViewAngleOnStartUpDownValue, animate);
            }
            // Without animation, nothing else runs the final zoom, so the full-scene zoom is done
            // here.
            if(!(animate ?? Config.ApplicationSettings.ViewerAnimateViewChanges)) { // if we do not animate, we need to do the zoom manually too!
                ZoomToFullScene();
            }
        }

        /// <summary>
        /// Looks for a visible 2D image part with triangles whose mesh data marks it as the smile
        /// image, or failing that as the retracted image. A missing mesh-data value counts as 0, so
        /// untagged images never match.
        /// </summary>
        public Image2DPart SetDefaultViewBySmileDesignImageIfAvailable() {
            // We return null if there is no such image.
            var scales = ViewerObjects;
            if(scales == null || scales.Count == 0) {
                return null;
            }
            var scale = scales.FirstOrDefault(x => x is Image2DPart && x.TriangleCount > 0 && x.IsAddedToViewer && (x.GetMeshData_Int("SmileDesign.SmileImage") ?? 0) == 1) as Image2DPart;
            if(scale == null) {
                scale = scales.FirstOrDefault(x => x is Image2DPart && x.TriangleCount > 0 && x.IsAddedToViewer && (x.GetMeshData_Int("SmileDesign.RetractedImage") ?? 0) == 1) as Image2DPart;
            }
            // The image's own zoom runs first and the full-scene zoom second. The returned part
            // tells SetDefaultViewOnStart to skip the angle-based view.
            if(scale != null) {
                // This should be the smile image.
                scale.ZoomToImage(true);
                ZoomToFullScene();
                return scale;
            }
            return null;
        }


        /// <summary>
        /// Non-ToothPart objects are always kept. Tooth parts are dropped only when their type is
        /// in ignoreTheseTypes.
        /// </summary>
        public ABox3 DetermineSceneBox(ToothPartTypeCollection ignoreTheseTypes, bool ignoreVisibility = false) => DetermineSceneBox(ViewerObjects.Where(vo => !(vo is ToothPart) || !ignoreTheseTypes.Contains((vo as ToothPart).PartType)), true, !ignoreVisibility);


        /// <summary>
        /// Returns a unit vector for the lower jaw's occlusal direction, or the zero vector.
        /// hasLower reports whether lower-jaw evidence was found. A null jaw gives zero with
        /// hasLower still true.
        /// </summary>
        public Vec3 determineAxisOfLower(Jaw jaw, bool ignoreVisibilityOnAxisDetermination, out bool hasLower) {
            hasLower = true;

            if(jaw == null) {
                return Vec3.Zero;
            }
            var allParts = jaw.AllParts;

            // now we determine the ytaw axes (teeth: OcclusalNorm, Antagonist: Normal)
            var lowerParts0 = allParts.Where(tp => (tp.IsUpper != null && !tp.IsInBothJaws && !tp.IsUpper.Value && (ignoreVisibilityOnAxisDetermination || tp.Visible) && tp.PartType != ToothPartType.Antagonist && tp.PartType != ToothPartType.HealthyTooth));
            var upperParts0 = allParts.Where(tp => (tp.IsUpper != null && !tp.IsInBothJaws && tp.IsUpper.Value && (ignoreVisibilityOnAxisDetermination || tp.Visible) && tp.PartType != ToothPartType.Antagonist && tp.PartType != ToothPartType.HealthyTooth));
            // Distinct removes a tooth reached through several parts, so each tooth adds its axis
            // once. Only finite, non-zero axes of teeth with a reconstruction type count.
            var lowerAxes = lowerParts0.SelectMany(tp => tp.Teeth).Distinct().Where(t => !t.AxisOcclusal.isNaN_Or_Infinity && !t.AxisOcclusal.isZeroVector && ReconstructionTypeCollection.TeethWithReconstructions.Contains(t.ReconstructionType)).Select(t => t.AxisOcclusal);
            var upperAxes = upperParts0.SelectMany(tp => tp.Teeth).Distinct().Where(t => !t.AxisOcclusal.isNaN_Or_Infinity && !t.AxisOcclusal.isZeroVector && ReconstructionTypeCollection.TeethWithReconstructions.Contains(t.ReconstructionType)).Select(t => t.AxisOcclusal);

            bool firstUpperIsEmpty = upperAxes.Count() == 0;
            bool firstLowerIsEmpty = lowerAxes.Count() == 0;
            // Sums the axes. An empty sequence yields the type's default value instead of an
            // Aggregate exception.
            Vec3 axisOfLower = lowerAxes.Count() > 1 ? lowerAxes.Aggregate((axisA, axisB) => axisA + axisB) : lowerAxes.FirstOrDefault();
            Vec3 axisOfUpper = upperAxes.Count() > 1 ? upperAxes.Aggregate((axisA, axisB) => axisA + axisB) : upperAxes.FirstOrDefault();
            hasLower = !axisOfLower.isNaN_Or_Infinity && !axisOfLower.isZeroVector;

            // Subtracts the upper sum from the lower sum. For example, a lower sum of (0,0,2) and
            // an upper sum of (0,0,-2) give (0,0,4) before normalizing.
            axisOfLower -= axisOfUpper;
            // If the difference cancels out or no axes exist, the direction falls back to ±Z.
            // hasLower is true unless only upper teeth supplied axes.
            if(axisOfLower.isNaN_Or_Infinity || axisOfLower.isZeroVector) {

                hasLower = true;
                if(firstLowerIsEmpty && !firstUpperIsEmpty) {
                    hasLower = false;
                }
                // The fallback checks all single-jaw parts of any type. Any lower part gives +Z;
                // otherwise -Z is used.
                axisOfLower = allParts.Where(tp => (tp.IsUpper != null && !tp.IsInBothJaws && !tp.IsUpper.Value && (ignoreVisibilityOnAxisDetermination || tp.Visible))).Any() ? Vec3.AxisZ : -Vec3.AxisZ; // this is a fallback for an edental situation. Any roation would be okay because the teeth are not really visible.

            }

            return axisOfLower.GetNormalizedOrDefault(Vec3.Zero);
        }

        /// <summary>
        /// Transformation will be applied after the usual default view transformation has been determined.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Matrix4 TemporaryDefaultViewTransformCoordinateSystemChange { get => _temporaryDefaultViewTransform; set => _temporaryDefaultViewTransform = value; }

        /// <summary>
        /// Computes camera axes without applying them. It mainly decides whether the camera should
        /// look from below; the jaw comes from the first viewer tooth part that has a tooth and a
        /// jaw. With no such jaw, the view is never flipped.
        /// </summary>
        public bool GetDefaultViewByAngleValue(double angleInDegrees, bool zoomToFullScene, bool findPreparations, bool ignoreVisibilityOnAxisDetermination, double rotUpDown, out Vec3 axisX, out Vec3 axisY, out Vec3 axisZ) {
            var jaw = ViewerObjects.Select(vo => vo as ToothPart).Where(tp => tp != null && tp.Tooth != null && tp.Jaw != null).Select(tp => tp.Jaw).FirstOrDefault();

            bool needToFlipCameraToLower = false;
            if(jaw != null) {
                // A visible face scan, ortho or SyriBex mode, or any ortho segmented or planned
                // tooth all count as markers. Markers cancel the flip for lower-only cases below.
                bool hasFacescanVisible = jaw.AllPartsOfTypes(ToothPartType.FaceScan).Any(f => f.Visible);
                bool hasMarkerVisible = false;

                if(hasFacescanVisible) {
                    hasMarkerVisible = true;
                } else if(Config.ApplicationSettings.OrthoMode || Config.ApplicationSettings.SyriBexMode || jaw.Teeth.Any(t => (t[ToothPartType.OrthoSegmentedTooth] != null || (t[ToothPartType.OrthoPlannedTooth] != null)))) {
                    hasMarkerVisible = true;
                }

                needToFlipCameraToLower = false;
                // A non-zero articulator state overrides axis analysis: negative means flip,
                // positive means no flip.
                if(jaw != null && jaw.IsArticulatorActive != 0) {
                    needToFlipCameraToLower = jaw.IsArticulatorActive < 0;
                } else {
                    bool hasLower = false;
                    var axisOfLower = determineAxisOfLower(jaw, ignoreVisibilityOnAxisDetermination, out hasLower);

                    if(!axisOfLower.isZeroVector && !axisOfLower.isNaN_Or_Infinity && !axisOfLower.z.IsAlmostZero()) {
                        // Without preparation search, or when lower evidence exists, the flip
                        // follows a downward-pointing lower axis. When only upper-side evidence
                        // exists, an upward lower axis triggers the flip.
                        if(!findPreparations || hasLower) {
                            needToFlipCameraToLower = axisOfLower.z < 0; // if we only have upper parts, we do NOT need to look from the lower view to it.
                        } else {
                            needToFlipCameraToLower = axisOfLower.z > 0; // if we only have lower parts, we NEED to look from the lower view to it.
                            if(needToFlipCameraToLower && hasMarkerVisible) {
                                needToFlipCameraToLower = false;
                            }
                        }
                    } else {
                        // A valid axis lying in the horizontal plane gives no usable up/down
                        // choice, so the view is built unflipped. A zero or invalid axis throws.
                        if(!axisOfLower.isZeroVector && !axisOfLower.isNaN_Or_Infinity && axisOfLower.z.IsAlmostZero()) {
                            return GetDefaultViewByAngleValueAndParameters(angleInDegrees, false, rotUpDown, out axisX, out axisY, out axisZ);
                        }
                        throw new Exception("SetDefaultViewByAngleValueNew axisOfLower is zero or undefined. That should not happen.");
                    }
                }
            }

            return GetDefaultViewByAngleValueAndParameters(angleInDegrees, needToFlipCameraToLower, rotUpDown, out axisX, out axisY, out axisZ);
        }

        /// <summary>
        /// Builds the axes from fixed world directions and then rotates them. It always returns
        /// true.
        /// </summary>
        public bool GetDefaultViewByAngleValueAndParameters(double angleInDegrees, bool needToFlipCamera, double rotUpDown, out Vec3 axisX, out Vec3 axisY, out Vec3 axisZ) {
            // Base frame: camera up (axisY) is world ±Z, flipped when looking from below, and
            // axisZ is world -Y.
            axisY = needToFlipCamera ? -Vec3.AxisZ : Vec3.AxisZ;
            axisZ = -Vec3.AxisY;
            axisX = axisZ.Cross(axisY);

            var defaultViewTransform = Matrix4.Identity;
            // Angles of float.MaxValue magnitude or more, or NaN, select a preset frame instead.
            // It uses world Y as up, ±Z as axisZ, and a configured spin about Y. A positive value
            // picks DefaultYAxisRotationLower; negative values and NaN pick
            // DefaultYAxisRotationUpper.
            if(Math.Abs(angleInDegrees) >= float.MaxValue || double.IsNaN(angleInDegrees)) {
                axisY = Vec3.AxisY;
                axisZ = needToFlipCamera ? -Vec3.AxisZ : Vec3.AxisZ;
                axisX = axisY.Cross(axisZ);
                double rotationAngle = angleInDegrees > 0 ? Config.ApplicationSettings.DefaultYAxisRotationLower : Config.ApplicationSettings.DefaultYAxisRotationUpper;
                // Degrees become radians through /180*π. For example, 90 becomes π/2.
                defaultViewTransform *= Matrix4.Rotation(axisY, rotationAngle / 180 * Math.PI);
            } else {
                if(!Double.IsNaN(angleInDegrees) && !Double.IsInfinity(angleInDegrees) && angleInDegrees != 0) {
                    // Rotating the camera around the occlusal direction with a certain angle.
                    defaultViewTransform *= Matrix4.Rotation(axisY, -angleInDegrees / 180 * Math.PI);
                }
                // The tilt axis is axisX after the first rotation, so the tilt follows the already
                // turned camera. Applying it to the raw axisX would tilt around the wrong
                // direction.
                if(!Double.IsNaN(rotUpDown) && !Double.IsInfinity(rotUpDown) && rotUpDown != 0) {
                    // Rotating the camera around the mesial-distal direction (center of the jaw) with a certain angle -> Tilt
                    // The rotation vector must be transformed by the first part of the camra location transformation
                    defaultViewTransform *= Matrix4.Rotation(defaultViewTransform.MultDirMatrix(axisX), -rotUpDown / 180 * Math.PI);
                }
            }
            // Apply additional coordinate system change
            defaultViewTransform *= TemporaryDefaultViewTransformCoordinateSystemChange;

            // Apply camera transformation on the camera axes
            axisX = defaultViewTransform.MultDirMatrix(axisX);
            // MultDirMatrix applies the combined transform to directions. Each of the three axes
            // gets the same rotation, so their relative layout is kept.
            axisY = defaultViewTransform.MultDirMatrix(axisY);
            axisZ = defaultViewTransform.MultDirMatrix(axisZ);

            return true;
        }

        /// <summary>
        /// Computes the axes and applies them only when the computation reports success.
        /// </summary>
        public void SetDefaultViewByAngleValue(double angleInDegrees, bool zoomToFullScene, bool findPreparations, bool ignoreVisibilityOnAxisDetermination, double rotUpDown, bool? animate = null) {
            Vec3 axisX;
            Vec3 axisY;
            Vec3 axisZ;
            if(!GetDefaultViewByAngleValue(angleInDegrees, zoomToFullScene, findPreparations, ignoreVisibilityOnAxisDetermination, rotUpDown, out axisX, out axisY, out axisZ)) {
                return;
            }
            SetDefaultViewByAxes(axisX, axisY, axisZ, zoomToFullScene, animate);
        }

        /// <summary>
        /// With an empty scene box, only the axes are set: no animation, zoom or immediate draw.
        /// </summary>
        public void SetDefaultViewByAxes(Vec3 axisX, Vec3 axisY, Vec3 axisZ, bool zoomToFullScene, bool? animate = null) {
            if(SceneBox.IsEmpty) {
                SetViewAxes(axisX, axisY, axisZ);
            } else {
                // AnimateFrom has to run before SetViewAxes so the start of the animation is the
                // old view. Without animation, any running animation is finished first, so it
                // cannot carry on over the new axes.
                if(animate ?? Config.ApplicationSettings.ViewerAnimateViewChanges) {
                    AnimateFrom();
                } else {
                    AnimateFinishNow();
                }

                SetViewAxes(axisX, axisY, axisZ);
                if(zoomToFullScene) {
                    // Despite its name, markerBox is the box of everything except tooth-number
                    // markers and marker types, because the overload drops the listed types. When
                    // nothing remains, the full scene is used instead.
                    ABox3 markerBox = DetermineSceneBox(new ToothPartTypeCollection(ToothPartType.Marker_ToothNumber).Join(ToothPartTypeCollection.Marker), false);
                    if(markerBox.IsEmpty) {
                        ZoomToFullScene();
                    } else if(AnimateFromIsActive || AnimationOfViewIsGoingOn) {
                        ZoomToScene(markerBox, true, axisZ, axisY);
                    } else {
                        ZoomToScene(markerBox);
                    }
                }
                if(animate ?? Config.ApplicationSettings.ViewerAnimateViewChanges) {
                    AnimateTo(true); // second time -> leads to full zoom only
                }
                EnforceDrawNow();
            }
        }

        /// <summary>
        /// Zooms to the union of the bounding boxes of the given objects, looking along
        /// viewDirection. Null and disposed objects are skipped. If no box results, the full scene
        /// is shown.
        /// </summary>
        public void SetViewToObjects(IEnumerable<ViewerObject> objects, Vec3 viewDirection, bool? animate = null) {
            if(animate ?? Config.ApplicationSettings.ViewerAnimateViewChanges) {
                AnimateFrom();
            }

            ABox3 box = ABox3.EmptyBox;
            foreach(ViewerObject vo in objects) {
                if(vo != null && !vo.IsDisposedViewerObject) {
                    box.ExtendBy(vo.BoundingBox);
                }
            }

            if(box.IsEmpty) {
                ZoomToFullScene();
            } else {
                ZoomToBox(box, viewDirection);
            }

            // The transition duration comes from settings here, while SetDefaultViewByAxes uses
            // AnimateTo's own default.
            if(animate ?? Config.ApplicationSettings.ViewerAnimateViewChanges) { // second time -> leads to full zoom only
                AnimateTo(Config.ApplicationSettings.AnimateViewTransitionDuration, true);
            }
            EnforceDrawNow();
        }



        /// <summary>
        /// Builds a new list on each call from the remembered folders that are not blank, in fixed
        /// order. Entries may repeat, and they are not checked for existence.
        /// </summary>
        public static List<string> LastKnownCustomPlaceDirs {
            get {
                List<string> ret = new();
                if(!string.IsNullOrWhiteSpace(LastGetMeshFilenamesFromDialogDir)) {
                    ret.Add(LastGetMeshFilenamesFromDialogDir);
                }
                if(!string.IsNullOrWhiteSpace(LastSaveMeshFilenamesFromDialogDir)) {
                    ret.Add(LastSaveMeshFilenamesFromDialogDir);
                }
                if(!string.IsNullOrWhiteSpace(LastSaveMeshSceneDir)) {
                    ret.Add(LastSaveMeshSceneDir);
                }
                if(!string.IsNullOrWhiteSpace(LastSaveMeshProjectDir)) {
                    ret.Add(LastSaveMeshProjectDir);
                }
                if(!string.IsNullOrWhiteSpace(LastLoadImage2DByDialogDir)) {
                    ret.Add(LastLoadImage2DByDialogDir);
                }
                if(!string.IsNullOrWhiteSpace(DentalGUIHelper.SaveFileDialog.LastSelectedDirectory)) {
                    ret.Add(DentalGUIHelper.SaveFileDialog.LastSelectedDirectory);
                }

                return ret;
            }
        }

        /// <summary>
        /// Select a group of files from dialog.
        /// </summary>
        public static string[] GetMeshFilenamesFromDialog(string title, bool allowMultiSelect, bool defaultSelectionShowsTriangulatedFiles = true, string projectDir = null,
            string additionalExtensionFilter = null, bool overrideByAdditionalExtensionFilter = false) {
            // Dialogs must run on the UI thread. A call from another thread re-invokes this method
            // there, waits for it, and returns its result.
            if(System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null && !System.Windows.Application.Current.Dispatcher.CheckAccess()) {
                return System.Windows.Application.Current.Dispatcher.Invoke((Func<string, bool, bool, string, string, bool, string[]>)GetMeshFilenamesFromDialog, title, allowMultiSelect, defaultSelectionShowsTriangulatedFiles, projectDir, additionalExtensionFilter, overrideByAdditionalExtensionFilter) as string[];
            }
            var ofd = new OpenFileDialog { Multiselect = allowMultiSelect, Filter = ExtensionManager.GetLoadMeshDialogFilter(Config.ApplicationSettings.LoadPointClouds, defaultSelectionShowsTriangulatedFiles), Title = title };
            // A filter string is a list of description|pattern pairs joined by "|". The extra
            // filter either replaces the mesh filter or is appended as more pairs.
            if(!string.IsNullOrEmpty(additionalExtensionFilter)) {
                if(overrideByAdditionalExtensionFilter) {
                    ofd.Filter = additionalExtensionFilter;
                } else {
                    ofd.Filter += "|" + additionalExtensionFilter;
                }
            }
            // The custom-place list can already hold the folders added again below, so the dialog
            // may show duplicates.
            foreach(var customPlace in LastKnownCustomPlaceDirs) {
                ofd.CustomPlaces.Add(customPlace);
            }
            try {
                // Each folder is checked inside its own try so that one bad path does not stop the
                // dialog. Later assignments overwrite InitialDirectory. Priority runs: last
                // mesh-open folder, then last mesh-save folder, then projectDir.
                if(!string.IsNullOrEmpty(projectDir) && Directory.Exists(projectDir)) {
                    ofd.CustomPlaces.Add(projectDir);
                    ofd.InitialDirectory = projectDir;
                }
            } catch(Exception) {
            }
            try {
                // string.Equals is an exact, case-sensitive comparison, so a folder that differs
                // from projectDir only in case or a trailing separator is added again.
                if(!string.IsNullOrEmpty(LastSaveMeshProjectDir) && Directory.Exists(LastSaveMeshProjectDir) && !string.Equals(projectDir, LastSaveMeshProjectDir)) {
                    ofd.CustomPlaces.Add(LastSaveMeshProjectDir);
                }
            } catch(Exception) {
            }
            try {
                if(!string.IsNullOrEmpty(LastSaveMeshSceneDir) && Directory.Exists(LastSaveMeshSceneDir) && !string.Equals(projectDir, LastSaveMeshSceneDir)) {
                    ofd.CustomPlaces.Add(LastSaveMeshSceneDir);
                }
            } catch(Exception) {
            }
            try {
                if(!string.IsNullOrEmpty(LastSaveMeshFilenamesFromDialogDir) && Directory.Exists(LastSaveMeshFilenamesFromDialogDir) && !string.Equals(projectDir, LastSaveMeshFilenamesFromDialogDir)) {
                    ofd.CustomPlaces.Add(LastSaveMeshFilenamesFromDialogDir);
                    ofd.InitialDirectory = LastSaveMeshFilenamesFromDialogDir;
                }
            } catch(Exception) {
            }
            try {
                if(!string.IsNullOrEmpty(LastGetMeshFilenamesFromDialogDir) && Directory.Exists(LastGetMeshFilenamesFromDialogDir) && !string.Equals(projectDir, LastGetMeshFilenamesFromDialogDir)) {
                    ofd.CustomPlaces.Add(LastGetMeshFilenamesFromDialogDir);
                    ofd.InitialDirectory = LastGetMeshFilenamesFromDialogDir;
                }
            } catch(Exception) {
            }
            // The main WPF window is passed as the owner only if it implements the WinForms
            // IWin32Window; otherwise the cast yields null. Cancel returns null, not an empty
            // array.
            if(ofd.ShowDialog(System.Windows.Application.Current?.MainWindow as IWin32Window) == System.Windows.Forms.DialogResult.OK) {
                if(ofd.FileNames.Length != 0) {
                    // Only the first selected file's folder is remembered for the next open
                    // dialog.
                    LastGetMeshFilenamesFromDialogDir = Path.GetDirectoryName(ofd.FileNames[0]);
                }
                return ofd.FileNames;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the file yields no vertices or no texture, and rethrows any exception.
        /// Both paths log a session event and show a user notification. The shared
        /// "ErrorLoadingImageFile" key lets the notification service consolidate repeated messages.
        /// </summary>
        public Image2DPart LoadImage2DByFilename(string filename, ToothPartType type) {
            try {

                var scale = new Image2DPart(type, this, filename);
                if(scale.VertexCount == 0 || scale.GetTexture(0) == null) {
                    // If the image does not exist we have 0 vertices(triangles).
                    // In this case we have to dispose the object and return null.
                    DentalConfig.ErrorReporting.AddSessionEvent("LoadImage2DByFilenameFailedWithEmptyImageWarning(FileName=" + filename + ")");
                    DentalGUIHelper.SolverenNotification.ShowOrConsolidate(ConfigBase.Translation.StringFormat("ErrorLoadingImageFile", filename),
                        ConfigBase.Translation["ErrorLoadingFile"], MessageBoxImage.Error, "ErrorLoadingImageFile");
                    // The failed part is disposed here because the caller receives null and has no
                    // other reference to release it.
                    scale.Dispose();
                    return null;
                }
                scale.SetColorAndOpacityByType();
                return scale;
            } catch(Exception e) {
                DentalConfig.ErrorReporting.AddSessionEvent("LoadImage2DByFilenameCrashWarning(FileName=" + filename + ", ExceptionMessage=" + e.Message + ")");
                // The notification includes inner exception messages. The rethrow still hands the
                // exception to the caller, so callers see both the message box and the exception.
                DentalGUIHelper.SolverenNotification.ShowOrConsolidate(ConfigBase.Translation.StringFormat("ErrorLoadingImageFile", filename + "\r\n" + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e)),
                    ConfigBase.Translation["ErrorLoadingFile"], MessageBoxImage.Error, "ErrorLoadingImageFile");
                throw;
            }
        }

        /// <summary>
        /// filename is passed through to the Image2DPart; the image itself comes from the
        /// clipboard. No clipboard image, or one that yields no vertices or texture, returns null
        /// without any notification.
        /// </summary>
        public Image2DPart LoadImageFromClipboard(string filename) {
            if(System.Windows.Forms.Clipboard.ContainsImage()) {
                var img = System.Windows.Forms.Clipboard.GetImage();
                // autoDisposeBackgroundImage is false, so the part is told not to dispose the
                // clipboard bitmap.
                var scale = new Image2DPart(this, img, autoDisposeBackgroundImage: false, filename);
                if(scale.VertexCount == 0 || scale.GetTexture(0) == null) {
                    // If the image does not exist we have 0 vertices(triangles).
                    // In this case we have to dispose the object and return null.
                    scale.Dispose();
                    return null;
                }
                scale.SetColorAndOpacityByType();
                return scale;
            }
            return null;
        }

        /// <summary>
        /// Offers a fixed set of raster image types. Unlike the mesh dialog, it does not move
        /// itself onto the UI thread, so it is meant to be called from there.
        /// </summary>
        public Image2DPart LoadImage2DByDialog(string title, ToothPartType type, out string filename, string projectDir = null) {
            var ofd = new OpenFileDialog { Multiselect = false, Filter = "All Supported|*.jpg;*.png;*.jpeg;*.bmp", Title = title };
            foreach(var customPlace in LastKnownCustomPlaceDirs) {
                ofd.CustomPlaces.Add(customPlace);
            }
            // projectDir is checked without a try, unlike the remembered folder below. The
            // remembered image folder, when it exists, replaces projectDir as the start directory.
            if(!string.IsNullOrEmpty(projectDir) && Directory.Exists(projectDir)) {
                ofd.CustomPlaces.Add(projectDir);
                ofd.InitialDirectory = projectDir;
            }
            try {
                if(!string.IsNullOrEmpty(LastLoadImage2DByDialogDir) && Directory.Exists(LastLoadImage2DByDialogDir) && !string.Equals(projectDir, LastLoadImage2DByDialogDir)) {
                    ofd.CustomPlaces.Add(LastLoadImage2DByDialogDir);
                    ofd.InitialDirectory = LastLoadImage2DByDialogDir;
                }
            } catch(Exception) {
            }

            if(ofd.ShowDialog(System.Windows.Application.Current?.MainWindow as IWin32Window) == System.Windows.Forms.DialogResult.OK) {
                if(ofd.FileNames.Length != 0) {
                    LastLoadImage2DByDialogDir = Path.GetDirectoryName(ofd.FileNames[0]);
                }
                // filename is set before loading, so the caller knows the chosen path even if
                // LoadImage2DByFilename returns null or throws. On cancel, both filename and the
                // result are null.
                filename = ofd.FileName;
                return LoadImage2DByFilename(filename, type);
            }
            filename = null;
            return null;
        }
    }

}
