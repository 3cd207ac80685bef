/*
 * Computes and applies the camera's default orientation for a dental scene, and shows the file
 * dialogs that pick meshes and 2D images. GetDefaultViewByAngleValue finds the first jaw in the
 * scene and decides whether the camera must be flipped. It decides this from the articulator
 * state, or from the summed occlusal axes that determineAxisOfLower returns.
 * GetDefaultViewByAngleValueAndParameters then turns the angle and the flip flag into three view
 * axes, and SetDefaultViewByAxes applies them with optional animation and zoom. The dialog methods
 * share static "last directory" properties: each dialog reads them to seed its custom places and
 * start folder, and writes its own entry back after the user confirms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.MathUtils;
using DentalConfig.Utils;

using Vec3 = DentalBaseDotNet.Vec3;
using Matrix4 = DentalBaseDotNet.Matrix4;
using ABox3 = DentalBaseDotNet.ABox3;
using Path = System.IO.Path;

namespace EvreNor
{
    using DentalGUIHelper;

    /// <summary>
    /// Part of Viewer.cs: Scene.cs, used this to make source codes managable.
    /// </summary>
    public partial class Scene : Viewer, IScene, IPartialViewerNativeSupplements
    {
        #region Utility methods using ToothParts

        /// <summary>
        /// Determine the scene box, ignoring tooth parts of the given types.
        /// </summary>
        /// <param name="ignoreTheseTypes"></param>
        /// <param name="ignoreVisibility"></param>
        /// <returns></returns>
        public ABox3 DetermineSceneBox(ToothPartTypeCollection ignoreTheseTypes, bool ignoreVisibility = false)
        {
            // Every viewer object that is not a ToothPart is kept, and a ToothPart is dropped only
            // when its type is in ignoreTheseTypes. Visibility is honoured unless ignoreVisibility
            // is set.
            return base.DetermineSceneBox(
                ViewerObjects.Where(vo => !(vo is ToothPart toothPart) || !ignoreTheseTypes.Contains(toothPart.PartType)),
                true, !ignoreVisibility);
        }

        /// <summary>
        /// Determine axis of tooth based on the axes of the teeth inside it
        /// </summary>
        /// <param name="jaw"></param>
        /// <param name="ignoreVisibilityOnAxisDetermination"></param>
        /// <param name="hasLower"></param>
        /// <returns></returns>
        public Vec3 determineAxisOfLower(Jaw jaw, bool ignoreVisibilityOnAxisDetermination, out bool hasLower)
        {
            // Starts as true, so a null jaw yields Vec3.Zero with hasLower still true.
            hasLower = true;
            if (jaw == null) return Vec3.Zero;

            // A lower part must have a known IsUpper that is false, must not be in both jaws, and
            // must be visible unless visibility is ignored. Antagonist and HealthyTooth parts are
            // excluded. Upper parts use the same filter with IsUpper true.
            var allParts = jaw.AllParts;
            var allLowerParts = allParts.Where(
                tp => tp.IsUpper.HasValue && !tp.IsInBothJaws && !tp.IsUpper.Value && (ignoreVisibilityOnAxisDetermination || tp.Visible)
                   && (tp.PartType != ToothPartType.Antagonist && tp.PartType != ToothPartType.HealthyTooth));
            var allUpperParts = allParts.Where(
                tp => tp.IsUpper.HasValue && !tp.IsInBothJaws && tp.IsUpper.Value && (ignoreVisibilityOnAxisDetermination || tp.Visible)
                   && (tp.PartType != ToothPartType.Antagonist && tp.PartType != ToothPartType.HealthyTooth));

            // Gather axis data for all teeth
            var lowerAxes = allLowerParts.SelectMany(tp => tp.Teeth).Distinct()
                .Where(t => !t.AxisOcclusal.isNaN_Or_Infinity
                            && !t.AxisOcclusal.isZeroVector
                            && ReconstructionTypeCollection.TeethWithReconstructions.Contains(t.ReconstructionType)     // Relevant teeth
                           )
                .Select(t => t.AxisOcclusal);

            // Only distinct teeth count, so a tooth reached through several parts adds its axis
            // once. Axes that are NaN, infinite or zero are skipped, as are teeth whose
            // reconstruction type is not in TeethWithReconstructions.
            var upperAxes = allUpperParts.SelectMany(tp => tp.Teeth).Distinct()
                .Where(t => !t.AxisOcclusal.isNaN_Or_Infinity
                            && !t.AxisOcclusal.isZeroVector
                            && ReconstructionTypeCollection.TeethWithReconstructions.Contains(t.ReconstructionType)     // Relevant teeth
                           )
                .Select(t => t.AxisOcclusal);
            
            // Sum them up
            Vec3 lowerDir = lowerAxes.Count() > 1 ? lowerAxes.Aggregate((axisA, axisB) => axisA + axisB) : lowerAxes.FirstOrDefault();
            // With two or more axes the sum is taken; with one axis that axis is used; with none
            // it is the type's default value.
            Vec3 upperDir = upperAxes.Count() > 1 ? upperAxes.Aggregate((axisA, axisB) => axisA + axisB) : upperAxes.FirstOrDefault();

            // hasLower reflects only the lower-jaw sum, before the upper axes are folded in.
            hasLower = !(lowerDir.isNaN_Or_Infinity || lowerDir.isZeroVector);
            // Upper axes point the opposite way, so they are subtracted. For example, lower
            // (0,0,1) and upper (0,0,-1) give (0,0,2), which normalizes to (0,0,1). Lower (0,0,1)
            // and upper (0,0,1) cancel to zero and trigger the fallback below.
            lowerDir += -upperDir;
            if (lowerDir.isNaN_Or_Infinity || lowerDir.isZeroVector)
            {
                // In the fallback, hasLower is false only when no lower parts but some upper parts
                // passed the filters.
                hasLower = true;

                // Auf Unterkiefer gemalt -> nehme den u
                if (allLowerParts.Count() <= 0 && allUpperParts.Count() > 0) hasLower = false;

                // This check drops the part-type filter. Any qualifying lower part of any type
                // makes the axis +Z; otherwise it is -Z.
                lowerDir = allParts.Where(
                tp => tp.IsUpper.HasValue && !tp.IsInBothJaws && !tp.IsUpper.Value && (ignoreVisibilityOnAxisDetermination || tp.Visible)).Any()
                    ? Vec3.AxisZ : -Vec3.AxisZ;

            }

            // A sum that cannot be normalized comes back as Vec3.Zero.
            return lowerDir.GetNormalizedOrDefault(Vec3.Zero);
        }

        #endregion     

        /// <summary>
        /// Temporary default view coordinate system change, used for camera position A and B
        /// </summary>
        public Matrix4 TemporaryDefaultViewTransformCoordinateSystemChange
        {
            // The backing field is multiplied into every transform built by
            // GetDefaultViewByAngleValueAndParameters, so setting it affects all later default
            // views.
            get { return _temporaryDefaultViewTransform; }
            set { _temporaryDefaultViewTransform = value; }
        }



        /// <summary>
        /// Get default view based on rotation value (angle in degrees)
        /// This will handle the T-value for prep and dicom overlay!
        /// </summary>
        /// <param name="angleInDegrees"></param>
        /// <returns></returns>
        public bool GetDefaultViewByAngleValue(double angleInDegrees, bool zoomToFullScene, bool findPreparations, bool ignoreVisibilityOnAxisDetermination, double rotUpDown, out Vec3 axisX, out Vec3 axisY, out Vec3 axisZ)
        {
            // Try determine axis
            Jaw jaw = ViewerObjects.Select(vo => vo as ToothPart).Where(tp => tp != null && tp.Tooth != null && tp.Jaw != null).Select(tp => tp.Jaw).FirstOrDefault();

            // With no jaw in the scene the view is built without a flip.
            bool hasUpper = false;
            if (jaw != null)
            {
                var hasFaceScanVisible = jaw?.AllPartsOfTypes(ToothPartType.FaceScan).Any(f => f.Visible) ?? false;

                // Set when a face scan is visible, when the application is in ortho mode, or when
                // any tooth has an ortho segmented or planned part. It only matters in the
                // prep-finding branch below.
                bool contourAtOutside = false;
                if (hasFaceScanVisible)
                {
                    contourAtOutside = true;
                } 
                else if(Config.ApplicationSettings.OrthoMode || (jaw?.Teeth.Any(t => t != null && (t[ToothPartType.OrthoSegmentedTooth] != null || t[ToothPartType.OrthoPlannedTooth] != null)) ?? false))
                {
                    contourAtOutside = true;
                }
                // cuz virtual jaws
                if (jaw != null && jaw.IsArticulatorActive != 0)
                {
                    // A non-zero articulator state decides directly: a negative value means
                    // flipped, a positive value means not flipped.
                    hasUpper = jaw.IsArticulatorActive < 0;
                }
                else
                {
                    bool hasLower;
                    // The axis is a good indicator only if it is non-zero, finite and has a z
                    // component that is not almost zero.
                    var axisOfLower = determineAxisOfLower(jaw, ignoreVisibilityOnAxisDetermination, out hasLower);
                    // handle face scan in complete mode
                    if (!axisOfLower.isZeroVector && !axisOfLower.isNaN_Or_Infinity && !axisOfLower.z.IsAlmostZero()) // Axis of lower is good
                    {
                        // Outside prep search, or when lower teeth exist, a downward axis (z < 0)
                        // flips the camera.
                        if (!findPreparations || hasLower)
                            hasUpper = axisOfLower.z < 0; // Find lower = find upper if false on prep mode face scan setup is incorrect (cube impacted)!
                        else
                        {
                            // When searching preparations with no lower teeth, the sign test is
                            // inverted. A flip is then cancelled if contourAtOutside is set.
                            hasUpper = axisOfLower.z > 0;
                            // but if face scan is visible, face scans (PartType == ToothPartType.FaceScan) are outside!
                            if (hasUpper && contourAtOutside) hasUpper = false;
                        }
                    }
                    else // Default version (fall back)
                    {
                        // A valid but horizontal axis gives no flip hint, so the view is built
                        // unflipped. A zero or non-finite axis throws.
                        if (!axisOfLower.isZeroVector && !axisOfLower.isNaN_Or_Infinity && axisOfLower.z.IsAlmostZero())
                        {
                            return GetDefaultViewByAngleValueAndParameters(angleInDegrees, false, rotUpDown, out axisX, out axisY, out axisZ);
                        }
                        else throw new Exception("SetDefaultViewByAngleValueNew axisOfLower is zero or undefined. That should not happen.");
                    }
                }
            }

            // Reached when there is no jaw, when the articulator decided, or when the lower axis
            // was usable.
            return GetDefaultViewByAngleValueAndParameters(angleInDegrees, hasUpper, rotUpDown, out axisX, out axisY, out axisZ);
        }


        /// <summary>
        /// Get default view based on rotation value (angle in degrees)
        /// </summary>
        /// <param name="angleInDegrees"></param>
        /// <returns></returns>
        public bool GetDefaultViewByAngleValueAndParameters(double angleInDegrees, bool needToFlipCamera, double rotUpDown, out Vec3 axisX, out Vec3 axisY, out Vec3 axisZ)
        {

            // 0 | 1 | 0
            axisY = needToFlipCamera ? -Vec3.AxisZ : Vec3.AxisZ;
            // Start from a view looking along -Y with Z up, or Z down when flipped.
            axisZ = -Vec3.AxisY;
            // Because the cross product is bilinear, flipping axisY also flips axisX.
            axisX = axisZ.Cross(axisY);

            // Rotations accumulate into this matrix, and at the end the same matrix is applied to
            // all three axes.
            var forWardViewTransformF = Matrix4.Identity;
            // is mouth upsidedown?
            if (Math.Abs(angleInDegrees) >= float.MaxValue || double.IsNaN(angleInDegrees))
            {
                // 0 | 0 | 1
                axisY = Vec3.AxisY;
                axisZ = needToFlipCamera ? -Vec3.AxisZ : Vec3.AxisZ;
                axisX = axisY.Cross(axisZ);


                // This branch runs only for NaN or huge or infinite angles. +infinity uses the
                // configured lower-jaw rotation, while NaN and -infinity use the upper one, since
                // NaN > 0 is false.
                double defRot = angleInDegrees > 0 ? Config.ApplicationSettings.DefaultYAxisRotationLower : Config.ApplicationSettings.DefaultYAxisRotationUpper;
                // Degrees are converted to radians, so a setting of 90 gives π/2 around axisY.
                forWardViewTransformF *= Matrix4.Rotation(axisY, defRot / 180f * Math.PI);
            }
            else
            {
                // A zero angle adds no rotation, which leaves the identity for the plain front
                // view.
                if(!double.IsNaN(angleInDegrees) && !double.IsInfinity(angleInDegrees) && angleInDegrees != 0)
                {
                    // The angle is negated, so +30 degrees becomes a rotation of -π/6 around the
                    // up axis.
                    forWardViewTransformF *= Matrix4.Rotation(axisY, -angleInDegrees / 180f * Math.PI);
                }
                if(!double.IsNaN(rotUpDown) && !double.IsInfinity(rotUpDown) && rotUpDown != 0)
                {
                    // The tilt axis is axisX after the first rotation has been applied, so up/down
                    // tilting follows the already turned view.
                    forWardViewTransformF *= Matrix4.Rotation(forWardViewTransformF.MultDirMatrix(axisX), -rotUpDown / 180d * Math.PI);
                }

            }



            // Change coordinate system mapping?
            forWardViewTransformF *= TemporaryDefaultViewTransformCoordinateSystemChange;

            // Change axis
            axisX = forWardViewTransformF.MultDirMatrix(axisX);
            // The coordinate-system change was multiplied in after both rotations, and every axis
            // is mapped through the same matrix.
            axisY = forWardViewTransformF.MultDirMatrix(axisY);
            axisZ = forWardViewTransformF.MultDirMatrix(axisZ);

            
            
            
            // Returns true on every path, so failures in GetDefaultViewByAngleValue surface as its
            // exception rather than as false.
            return true;
        }

        /// <summary>
        /// Set default view based on rotation value (angle in degrees)
        /// </summary>
        /// <param name="angleInDegrees"></param>
        /// <returns></returns>
        public void SetDefaultViewByAngleValue(double angleInDegrees, bool zoomToFullScene, bool findPreparations, bool ignoreVisibilityOnAxisDetermination, double rotUpDown, bool? animate = null)
        {
            Vec3 axisX, axisY, axisZ;
            // The early return depends on GetDefaultViewByAngleValue reporting false. Its
            // exception for an undefined axis propagates to the caller.
            if (!GetDefaultViewByAngleValue(angleInDegrees, zoomToFullScene, findPreparations, ignoreVisibilityOnAxisDetermination, rotUpDown, out axisX, out axisY, out axisZ)) return;

            // Set default view
            SetDefaultViewByAxes(axisX, axisY, axisZ, zoomToFullScene, animate);
            return;

        }

        /// <summary>
        /// Set default view.
        /// </summary>
        /// <param name="axisX"></param>
        /// <param name="axisY"></param>
        /// <param name="axisZ"></param>
        /// <param name="zoomToFullScene"></param>
        public void SetDefaultViewByAxes(Vec3 axisX, Vec3 axisY, Vec3 axisZ, bool zoomToFullScene, bool? animate = null)
        {
            // With nothing in the scene there is nothing to frame, so only the axes are set. No
            // animation, zoom or forced redraw happens then.
            if (SceneBox.IsEmpty)
            {
                SetViewAxes(axisX, axisY, axisZ);
                return;
            }

            // A non-null animate argument overrides the configured setting. Without animation, any
            // running animation is finished first via AnimateFinishNow.
            if (animate ?? Config.ApplicationSettings.ViewerAnimateViewChanges)
                AnimateFrom();
            else
                AnimateFinishNow();

            SetViewAxes(axisX, axisY, axisZ);
            if (zoomToFullScene)
            {
                // Tooth-number markers, joined with ToothPartTypeCollection.Marker, are left out
                // so that labels do not enlarge the framed box. Visibility is honoured because
                // ignoreVisibility keeps its default.
                ABox3 box = DetermineSceneBox(new ToothPartTypeCollection(ToothPartType.Marker_ToothNumber).Join(ToothPartTypeCollection.Marker));
                if (box.IsEmpty) ZoomToFullScene();
                else
                {
                    // While an animation is pending, the target axes are passed explicitly to
                    // ZoomToScene together with the box.
                    if (AnimateFromIsActive || AnimationOfViewIsGoingOn) ZoomToScene(box, true, axisZ, axisY);
                    else ZoomToScene(box);
                }
            }

            // Pairs with AnimateFrom above, so the animation spans both the axis change and the
            // zoom.
            if (animate ?? Config.ApplicationSettings.ViewerAnimateViewChanges)
                AnimateTo();


            // Redraw immediately
            EnforceDrawNow();
        }

        /// <summary>
        /// Focus on a set of view objects imitating recalling tools views.
        /// </summary>
        /// <param name="objects"></param>
        /// <param name="viewDirection"></param>
        public void SetViewToObjects(IEnumerable<ViewerObject> objects, Vec3 viewDirection, bool? animate = null)
        {
            // The animation starts before the zoom, and AnimateTo later uses the configured
            // transition duration.
            if (animate ?? Config.ApplicationSettings.ViewerAnimateViewChanges)
                AnimateFrom();

            // Determine box of all objects:
            ABox3 box = ABox3.EmptyBox;
            foreach (ViewerObject viewerObject in objects)
            {
                // Null or disposed objects are skipped, so a list of only those yields an empty
                // box and the full-scene zoom.
                if (viewerObject != null && !viewerObject.IsDisposedViewerObject)
                    box.ExtendBy(viewerObject.BoundingBox);
            }

            // Zoom to an empty box = zoom to full scene
            if (box.IsEmpty)
                ZoomToFullScene();
            // Else zoom to box
            else
                ZoomToBox(box, viewDirection);

            if (animate ?? Config.ApplicationSettings.ViewerAnimateViewChanges)
                AnimateTo(Config.ApplicationSettings.AnimateViewTransitionDuration);

            // Redraw immediately
            EnforceDrawNow();
        }

        #region File Dialogs

        /// <summary>
        /// A new list is built on each read, in fixed order and skipping blank entries. Directory
        /// existence is not checked here.
        /// </summary>
        public static List<string> LastKnownCustomPlaceDirs
        {
            get 
            {
                List<string> last_dirs = new List<string>();
                if (!string.IsNullOrWhiteSpace(LastGetMeshFilenamesFromDialogDir)) last_dirs.Add(LastGetMeshFilenamesFromDialogDir);
                if (!string.IsNullOrWhiteSpace(LastSaveMeshFilenamesFromDialogDir)) last_dirs.Add(LastSaveMeshFilenamesFromDialogDir);
                if (!string.IsNullOrWhiteSpace(LastSaveMeshSceneDir)) last_dirs.Add(LastSaveMeshSceneDir);
                if (!string.IsNullOrWhiteSpace(LastSaveMeshProjectDir)) last_dirs.Add(LastSaveMeshProjectDir);
                if (!string.IsNullOrWhiteSpace(LastLoadImage2DByDialogDir)) last_dirs.Add(LastLoadImage2DByDialogDir);
                // The directory last chosen in SaveFileDialog is also offered as a place.
                if (!string.IsNullOrWhiteSpace(SaveFileDialog.LastSelectedDirectory)) last_dirs.Add(SaveFileDialog.LastSelectedDirectory);

                return last_dirs;
            }
        }

        /// <summary>
        /// Display Open-File-Dialog to select Mesh files.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="allowMultiSelect"></param>
        /// <param name="defaultSelectionShowsTriangulatedFiles"></param>
        /// <returns></returns>
        public static string[] GetMeshFilenamesFromDialog(string title, bool allowMultiSelect, bool defaultSelectionShowsTriangulatedFiles = true, string projectDir = null, string additionalExtensionFilter = null, bool overrideByAdditionalExtensionFilter = false)
        {
            // Off the WPF UI thread, the method re-invokes itself synchronously on the dispatcher
            // with the same arguments and returns that result.
            if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null
                && !System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                return System.Windows.Application.Current.Dispatcher.Invoke(
                    new Func<string, bool, bool, string, string, bool, string[]>(GetMeshFilenamesFromDialog), title, allowMultiSelect, defaultSelectionShowsTriangulatedFiles, projectDir, additionalExtensionFilter, overrideByAdditionalExtensionFilter) as string[];
            }

            OpenFileDialog fdg = new OpenFileDialog();
            fdg.Multiselect = allowMultiSelect;
            // The base filter depends on the LoadPointClouds setting and on which file group is
            // selected by default.
            fdg.Filter = ExtensionManager.GetLoadMeshDialogFilter(Config.ApplicationSettings.LoadPointClouds, defaultSelectionShowsTriangulatedFiles);
            if (!string.IsNullOrEmpty(additionalExtensionFilter))
            {
                // The extra filter replaces the base filter when
                // overrideByAdditionalExtensionFilter is set; otherwise it is appended after a "|"
                // separator.
                if (overrideByAdditionalExtensionFilter) fdg.Filter = additionalExtensionFilter;
                else fdg.Filter = fdg.Filter + "|" + additionalExtensionFilter;
            }
            fdg.Title = title;

            // All known directories are added first, without the existence and project checks that
            // the blocks below apply.
            foreach (string dir in LastKnownCustomPlaceDirs)
            {
                fdg.CustomPlaces.Add(dir);
            }

            // Set custom places
            try
            {
                // Each block has its own try so that a failing directory check does not skip the
                // others. InitialDirectory takes the value of the last block that assigns it.
                if (!string.IsNullOrEmpty(projectDir) && System.IO.Directory.Exists(projectDir))
                {
                    fdg.CustomPlaces.Add(projectDir);
                    fdg.InitialDirectory = projectDir;
                }
            }
            catch (Exception) { }

            try
            {
                // Directories equal to projectDir are not added again in this block or the two
                // that follow.
                if (!string.IsNullOrEmpty(LastSaveMeshProjectDir) && System.IO.Directory.Exists(LastSaveMeshProjectDir) && !string.Equals(projectDir, LastSaveMeshProjectDir))
                {
                    fdg.CustomPlaces.Add(LastSaveMeshProjectDir);
                }
            }
            catch (Exception) { }

            try
            {
                if (!string.IsNullOrEmpty(LastSaveMeshSceneDir) && System.IO.Directory.Exists(LastSaveMeshSceneDir) && !string.Equals(projectDir, LastSaveMeshSceneDir))
                {
                    fdg.CustomPlaces.Add(LastSaveMeshSceneDir);
                }
            }
            catch (Exception) { }

            try
            {
                if (!string.IsNullOrEmpty(LastSaveMeshFilenamesFromDialogDir) && System.IO.Directory.Exists(LastSaveMeshFilenamesFromDialogDir) && !string.Equals(projectDir, LastSaveMeshFilenamesFromDialogDir))
                {
                    fdg.CustomPlaces.Add(LastSaveMeshFilenamesFromDialogDir);
                    // Takes priority over projectDir as the start folder.
                    fdg.InitialDirectory = LastSaveMeshFilenamesFromDialogDir;
                }
            }
            catch (Exception) { }

            try
            {
                if (!string.IsNullOrEmpty(LastGetMeshFilenamesFromDialogDir) && System.IO.Directory.Exists(LastGetMeshFilenamesFromDialogDir) && !string.Equals(projectDir, LastGetMeshFilenamesFromDialogDir))
                {
                    fdg.CustomPlaces.Add(LastGetMeshFilenamesFromDialogDir);
                    // Last assignment wins, so the folder of the previous open takes priority. For
                    // example, if projectDir and this directory both exist and differ, the dialog
                    // opens here.
                    fdg.InitialDirectory = LastGetMeshFilenamesFromDialogDir;
                }
            }
            catch (Exception) { }

            // Show dialog
            if (fdg.ShowDialog() == DialogResult.OK)
            {
                // Only the first file's folder is remembered. Cancel returns null rather than an
                // empty array.
                if (fdg.FileNames.Length > 0) LastGetMeshFilenamesFromDialogDir = Path.GetDirectoryName(fdg.FileNames[0]);
                return fdg.FileNames;
            }
            else return null;
        }

        #region Load Images

        /// <summary>
        /// Load a single image as visual help (using a filename).
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public Image2DPart LoadImage2DByFilename(string filename, ToothPartType type)
        {
            try
            {
                // Any exception from loading is handled by the catch below.
                Image2DPart image2DPart = new Image2DPart(type, this, filename);

                // A part with no vertices or no texture counts as a failed load. It is logged,
                // reported to the user, disposed and null is returned instead of throwing.
                if (image2DPart.VertexCount == 0 || image2DPart.GetTexture() == null)
                {
                    DentalConfig.ErrorReporting.AddSessionEvent("LoadImage2DByFilenameFailedWithEmptyImageWarning(FileName=" + filename + ")");
                    SolverenNotification.ShowOrConsolidate(ConfigBase.Translation.StringFormat("ErrorLoadingImageFile", filename), ConfigBase.Translation["ErrorLoadingFile"], MessageBoxImage.Error, "ErrorLoadingImageFile");
                    image2DPart.Dispose();
                    return null;
                }

                // Colour and opacity are set only for parts that loaded successfully.
                image2DPart.SetColorAndOpacityByType();

                return image2DPart;
            }
            catch (Exception ex)
            {
                // The failure is logged and shown, including inner exception messages, then
                // rethrown. Callers therefore see null for an empty image but an exception for a
                // crash.
                DentalConfig.ErrorReporting.AddSessionEvent("LoadImage2DByFilenameCrashWarning(FileName=" + filename + ", ExceptionMessage=" + ex.Message + ")");
                SolverenNotification.ShowOrConsolidate(ConfigBase.Translation.StringFormat("ErrorLoadingImageFile", filename + Environment.NewLine + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex)), ConfigBase.Translation["ErrorLoadingFile"], MessageBoxImage.Error, "ErrorLoadingImageFile");
                throw;
            }
        }

        /// <summary>
        /// Load a single image as visual help (getting image from clipboard).
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public Image2DPart LoadImageFromClipboard(string filename)
        {
            // Without an image on the clipboard, null is returned and no notification is shown.
            if (System.Windows.Forms.Clipboard.ContainsImage())
            {
                System.Drawing.Image img = System.Windows.Forms.Clipboard.GetImage();
                // filename is passed to the part as given; it is not read from disk.
                Image2DPart image2DPart = new Image2DPart(this, img, false, filename);
                // An unusable clipboard image is disposed and null is returned, with no logging or
                // notification here.
                if (image2DPart.VertexCount == 0 || image2DPart.GetTexture() == null)
                {
                    image2DPart.Dispose();
                    return null;
                }

                image2DPart.SetColorAndOpacityByType();

                return image2DPart;
            }

            return null;
        }

        /// <summary>
        /// Display File Dialount for loading image as visual help (getting filename via file dialog).
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        public Image2DPart LoadImage2DByDialog(string title, ToothPartType type, out string filename, string projectDir = null)
        {
            // Unlike GetMeshFilenamesFromDialog, this does not marshal to the UI thread and uses a
            // fixed image filter.
            OpenFileDialog fdg = new OpenFileDialog();
            fdg.Multiselect = false;
            string ext = "All Supported|*.jpg;*.png;*.jpeg;*.bmp";
            fdg.Filter = ext;
            fdg.Title = title;

            // Known directories are added first, then projectDir is added and used as the start
            // folder when it exists.
            foreach (string dir in LastKnownCustomPlaceDirs)
                { fdg.CustomPlaces.Add(dir); }

            if (!string.IsNullOrEmpty(projectDir) && System.IO.Directory.Exists(projectDir))
            {
                fdg.CustomPlaces.Add(projectDir);
                fdg.InitialDirectory = projectDir;
            }

            try
            {
                // If the last image folder exists and differs from projectDir, it overrides
                // projectDir as the start folder.
                if (!string.IsNullOrEmpty(LastLoadImage2DByDialogDir) && System.IO.Directory.Exists(LastLoadImage2DByDialogDir) && !string.Equals(projectDir, LastLoadImage2DByDialogDir))
                {
                    fdg.CustomPlaces.Add(LastLoadImage2DByDialogDir);
                    fdg.InitialDirectory = LastLoadImage2DByDialogDir;
                }
            }
            catch (Exception) { }

            if (fdg.ShowDialog() == DialogResult.OK)
            {
                // The folder is remembered before loading, so it is kept even if
                // LoadImage2DByFilename returns null or throws.
                if (fdg.FileNames.Length > 0) LastLoadImage2DByDialogDir = Path.GetDirectoryName(fdg.FileNames[0]);
                filename = fdg.FileName;
                return LoadImage2DByFilename(filename, type);
            }
            else
            {
                filename = null;
                return null;
            }
        }

        #endregion

        #region Load Meshes

        #region Load ToothParts


        /// <summary>
        /// Load PrepTeeth and texture by a file dialog (allows to multiselect files).
        /// </summary>
        public ToothPart LoadToothPartByDialog(string title, ToothPartType type, out string filename, bool defaultSelectionShowsTriangulatedFiles = true, string projectDir = null)
        {
            // Stays empty when the dialog returns no result.
            filename = "";

            // Blocks on the async loader until it completes. ConfigureAwait(false) lets its
            // continuation run without returning to the captured context.
            var res = LoadToothPartByDialogAsync(title, type, defaultSelectionShowsTriangulatedFiles, projectDir, false).ConfigureAwait(false).GetAwaiter().GetResult();
            // A null result means no part was loaded, and filename stays empty. Otherwise Item1 is
            // the part and Item2 the chosen file name.
            if (res == null) return null;
            filename = res.Item2;
            return res.Item1;
        }

        #endregion

        #endregion

        #endregion
    }
}
