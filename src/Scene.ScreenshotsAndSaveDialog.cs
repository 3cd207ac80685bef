/*
 * Adds screen capture, touch-button bitmap generation, ray picking, the interactive save dialog
 * and scale-overlay control to the 3D scene. The two screenshot paths differ in how they capture.
 * MakeScreenshot and ScreenshotHuge tile a huge capture and write a PNG into the user's Pictures
 * folder. GenerateScreenshotPersistent temporarily multiplies scale, grid and line sizes by the
 * resolution factor, renders once, and then restores every value. SaveToFileWithGUIDialog shares
 * static last-directory fields across all scenes and only updates them after a successful write.
 * TRACE is defined here so the Trace.WriteLine calls in this file are compiled in.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using WinForms = System.Windows.Forms;
using Drawing = System.Drawing;
using Diagnostics = System.Diagnostics;
using System.Diagnostics;
using Config;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using DentalGUIHelper;
using System.Linq;
using System.Windows.Media;

namespace EvreNor
{
    public partial class Scene : Viewer, IScene, IPartialViewerNativeSupplements
    {
        [NonSerialized]
        private static bool m_WarnUserThatUseIntelGraphicsCardWithNvidiaOrAMDChipDone = false;
        
        private static bool allowAddDebugArrow = Customer == "Internal"; // very low overhead, but maybe useful for release versions
        
        /// <summary>
        /// These fields are static, so every Scene instance shares them. SaveToFileWithGUIDialog
        /// reads the last load and save directories to seed the dialog, and writes
        /// LastSaveMeshFilenamesFromDialogDir only after a save succeeds.
        /// </summary>
        public static string LastGetMeshFilenamesFromDialogDir = null;
        public static string LastSaveMeshFilenamesFromDialogDir = null;
        public static string LastSaveMeshSceneDir = null;
        public static string LastSaveMeshProjectDir = null;
        public static string LastLoadImage2DByDialogDir = null;

        /// <summary>
        /// Generates an image that contains text that can be used for TouchScreenButtons
        /// Uses cache when available (text and background image size must stay the same, otherwise a new image will be generated)
        /// Only generates the image if Config.ApplicationSettings.TouchScreenButtonContextSensitiveDescription==true
        ///  </summary>
        private Drawing.Bitmap GenerateTouchScreenButtonImage(string topText, string bottomTextSmaller, BitmapSource backgroundImage, bool showTopText, bool isActive)
        {
            // When the setting is off, no image is built and callers get null.
            if (!Config.ApplicationSettings.TouchScreenButtonContextSensitiveDescription)
                return null;
            // When swapping is on, the hotkey text moves to the top line. The old top text is
            // moved down, prefixed by the translated "Hotkey" label. For example, top "Undo" and
            // bottom "Ctrl+Z" become top "Ctrl+Z" and bottom "Hotkey: Undo".
            if (Config.ApplicationSettings.TouchScreenButtonSwitchBottomAndTopText &&
                !string.IsNullOrEmpty(bottomTextSmaller))
            {
                string temp = topText;
                topText = bottomTextSmaller;
                bottomTextSmaller = ConfigBase.Translation["Hotkey"] + ": " + temp;
            }

            // The token wraps the whole generation, so the benchmark covers both cache hits and
            // renders, labelled with the final texts.
            using (new BenchmarkToken("GenerateTouchScreenButtonImage(" + topText + ", " + bottomTextSmaller + ")"))
            {
                try
                {
                    // The window DPI feeds both the cache key and the pixelsPerDip used for text
                    // layout in the fallback path.
                    var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(System.Windows.Application.Current.MainWindow);
                    string key = null;
                    Drawing.Bitmap bitmap = null;
                    if (Config.ApplicationSettings.TouchScreenButtonContextSensitiveDescriptionBitmapCache)
                    {
                        // The key combines both texts, the DPI scales, the background size and the
                        // active flag. Changing any of them forces a new render rather than
                        // returning a stale bitmap.
                        key = "CN" + topText + "_CN_" + bottomTextSmaller + "dpi" + dpi.DpiScaleX.ToString() +
                              dpi.DpiScaleY.ToString() + "bw=" + backgroundImage.Width.ToString() + "bh=" +
                              backgroundImage.Height.ToString() + isActive.ToString();
                        if (_GenerateTouchScreenButtonImageCache == null)
                        {
                            _GenerateTouchScreenButtonImageCache = new Dictionary<string, Drawing.Bitmap>();
                        }

                        // A cached entry only counts as a hit when it has a non-zero size;
                        // otherwise it is rebuilt and overwritten below.
                        if (_GenerateTouchScreenButtonImageCache.TryGetValue(key, out bitmap) &&
                            bitmap.Width > 0 && bitmap.Height > 0)
                            return bitmap;
                    }

                    RenderTargetBitmap dynamicImage;

                    Size sizeRenderedImage;
                    // First choice is the prerendered button from TouchScreenButton. When
                    // showTopText is false, the top text is passed as null so only the bottom text
                    // appears.
                    var img = TouchScreenButton.GetRenderedButton(showTopText?topText:null, bottomTextSmaller, isActive, out sizeRenderedImage);
                    double dpix = 96;
                    double dpiy = 96;
                    if (img != null)
                    {
                        SolverenSystemHelper.GetDPISettingsForWindow(out dpix, out dpiy);
                        // Scales the rendered image to its logical size at the window DPI. For
                        // example, a 100x40 logical size at 144 dpi gives 150x60 pixels; with a
                        // 300-pixel-wide source, the x factor is 150/300 = 0.5.
                        double widthScale = sizeRenderedImage.Width*dpix/96;
                        double heightScale = sizeRenderedImage.Height*dpiy/96;
                        img = new TransformedBitmap(img, new ScaleTransform(widthScale/img.PixelWidth,
                            heightScale/img.PixelHeight));
                    }
                    else
                    {
                        // The fallback drawing gets its own key suffix, so it never collides with
                        // a prerendered button stored under the plain key.
                        key += "_fb";
                        if (Config.ApplicationSettings.TouchScreenButtonContextSensitiveDescriptionBitmapCache)
                        {
                            if (_GenerateTouchScreenButtonImageCache == null)
                            {
                                _GenerateTouchScreenButtonImageCache = new Dictionary<string, Drawing.Bitmap>();
                            }

                            if (_GenerateTouchScreenButtonImageCache.TryGetValue(key, out bitmap) &&
                                bitmap.Width > 0 && bitmap.Height > 0)
                                return bitmap;
                        }

                        // The fallback needs a background to draw on and to size the target
                        // bitmap; without one, there is no image.
                        if (backgroundImage == null)
                            return null;
                        var drawingVisual = new DrawingVisual();

                        using (var drawingContext = drawingVisual.RenderOpen())
                        {
                            if (isActive)
                            {
                                return null; // not supported yet
                            }

                            // The background is drawn first at its own size, and both text lines
                            // are then layered on top of it.
                            drawingContext.DrawImage(backgroundImage,
                                new Rect(0, 0, backgroundImage.Width, backgroundImage.Height));

                            var pixelsPerDip = dpi.PixelsPerDip;

                            if (showTopText)
                            {
                                var toHalfSideBrush = new SolidColorBrush(
                                    Config.ColorParams.GetColorWPF("TouchButtonTextTop"));
                                drawingContext.DrawText(
                                    new FormattedText(topText, CultureInfo.InvariantCulture,
                                        System.Windows.FlowDirection.LeftToRight,
                                        new Typeface(Config.ApplicationSettings.TouchScreenButtonFontTop),
                                        Config.ApplicationSettings.TouchScreenButtonFontTopSize, toHalfSideBrush, pixelsPerDip),
                                    new System.Windows.Point(Config.ApplicationSettings.TouchScreenButtonFontTopMargin,
                                        Config.ApplicationSettings.TouchScreenButtonFontTopPosition));
                            }

                            // The bottom line is always drawn. Its font, size, margin and vertical
                            // position all come from ApplicationSettings.
                            var bottomHalfSideBrush = new SolidColorBrush(Config.ColorParams.GetColorWPF("TouchButtonTextBottom"));
                            drawingContext.DrawText(
                                new FormattedText(bottomTextSmaller, CultureInfo.InvariantCulture,
                                    System.Windows.FlowDirection.LeftToRight,
                                    new Typeface(Config.ApplicationSettings.TouchScreenButtonFontBottom),
                                    Config.ApplicationSettings.TouchScreenButtonFontBottomSize, bottomHalfSideBrush, pixelsPerDip),
                                new System.Windows.Point(Config.ApplicationSettings.TouchScreenButtonFontBottomMargin,
                                    Config.ApplicationSettings.TouchScreenButtonFontBottomPosition));
                        }

                        // The target bitmap is sized in device pixels. For example, a background
                        // 80 units wide at 120 dpi gives (int)(80*120/96) = 100 pixels.
                        GetDPISettings(out dpix, out dpiy);
                        dynamicImage = new RenderTargetBitmap((int) (backgroundImage.Width*dpix/96),
                            (int) (backgroundImage.Height*dpiy/96), dpix,
                            dpiy, PixelFormats.Pbgra32);

                        dynamicImage.Render(drawingVisual);

                        img = dynamicImage;
                    }

                    // Both paths end here: the WPF image is converted to a GDI bitmap and stored
                    // under whichever key the path used.
                    bitmap = IconProvider.BitmapWPFToBitmap(img);
                    if (Config.ApplicationSettings.TouchScreenButtonContextSensitiveDescriptionBitmapCache)
                        _GenerateTouchScreenButtonImageCache[key] = bitmap;
                    return bitmap;
                }
                catch (Exception ex)
                {
                    // Any failure is reported without rethrowing, and the method falls through to
                    // return null.
                    ErrorReporting.HandleException(ex, false);
                }

                return null;
            }
        }

        /// <summary>
        /// Renders the WPF Background element at the control's current size and installs the result
        /// as the underlay image at the origin. The existing underlay is cleared with a null image
        /// first. Nothing happens when Background is null.
        /// </summary>
        public void UpdateBackgroundImage()
        {
            if (Background == null)
                return;
            Background.Width = Width;
            Background.Height = Height;
            Drawing.Bitmap bmp = ImageHelper.BitmapWPFToBitmap(ImageHelper.RenderFrameworkElement(Background, null, null, false));
            UnderlayImagePosition = new Drawing.PointF(0, 0);
            SetOverlayOrUnderlayImage(isOverlayNotUnderlay: false, image: null, 0, 0, true); // clear it
            SetOverlayOrUnderlayImage(isOverlayNotUnderlay: false, image: bmp, 0, 0, true);
        }

        /// <summary>
        /// Picks the visible objects hit by the ray and returns at most one ObjectPartInfo per
        /// candidate, in candidate order. An invalid ray or a null list yields an empty list, not
        /// null. With reportToothPartsOnly set, any candidate that is not a ToothPart is skipped.
        /// </summary>
        public static List<ObjectPartInfo> FindViewerObjectsHitByRay(Ray ray, List<ViewerObject> candidateList,
            bool reportToothPartsOnly)
        {
            List<ObjectPartInfo> list = new List<ObjectPartInfo>();
            if (!ray.isValid || candidateList == null)
            {
                return list;
            }

            foreach (ViewerObject viewerObject in candidateList)
            {
                if (reportToothPartsOnly && !(viewerObject is ToothPart))
                {
                    continue;
                }

                if (!viewerObject.Visible)
                    continue;
                // Mesh accelerators are initialised before intersecting, so findRayIntersection
                // can query them.
                viewerObject.InitMeshAcceleratorsIfNotPerformanceCritical(true, false);
                ObjectPartInfo hit = viewerObject.findRayIntersection(ray);
                if (hit != null)
                {
                    list.Add(hit);
                }
            }

            return list;
        }

        /// <summary>
        /// Wraps ScreenshotHuge so that child windows are handled by TemporaryHideChildWindows and
        /// touch-screen buttons are hidden for the capture. Any failure ends in null after the user
        /// has been told or the error reported. The nStepsX and nStepsY values are passed through
        /// unchanged as the tiling factors.
        /// </summary>
        private System.Drawing.Image MakeScreenshot(FrameworkElement containerOfScene, int nStepsX, int nStepsY, bool changeBackgroundColor = true, IEnumerable<Window> doNotHideWindows = null)
        {
            Window parentWindow = containerOfScene == null ? null : Window.GetWindow(containerOfScene);
            bool hideWindow = false;
            var hideChildWindows = new TemporaryHideChildWindows(parentWindow, hideWindow, doNotHideWindows);
            using (hideChildWindows)
            {
                // ReSharper disable once InconsistentNaming
                var TouchScreenButtonVisibilityByDefaultTemp = TouchScreenButtonVisibilityByDefault;
                // Setting this to zero keeps touch buttons out of the image; the finally block
                // restores the saved value whatever the outcome.
                TouchScreenButtonVisibilityByDefault = 0;
                try
                {
                    // Either fills the background with the configured screenshot color or leaves
                    // it transparent.
                    return changeBackgroundColor
                        ? ScreenshotHuge(nStepsX, nStepsY, Config.ColorParams.GetColor("ScreenShotHugeBackground"))
                        : ScreenshotHuge(nStepsX, nStepsY, System.Drawing.Color.Transparent);
                }
                catch (OutOfMemoryException)
                {
                    SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["ScreenshotHugeErrorTooLarge"],
                        DentalConfig.ConfigBase.Translation["Error"] +
                        " " + DentalConfig.ConfigBase.Translation["ScreenshotHuge"]);
                }
                catch (Exception ex)
                {
                    // A wrapped ArgumentException, or an inner message containing "too large", is
                    // treated as an oversize request. It is shown to the user as such instead of
                    // being reported as a crash.
                    if (ex.InnerException != null)
                    {
                        if (ex.InnerException is ArgumentException || ex.InnerException.Message.Contains("too large"))
                        {
                            SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["ScreenshotHugeErrorTooLarge"],
                                DentalConfig.ConfigBase.Translation["Error"] +
                                " " + DentalConfig.ConfigBase.Translation["ScreenshotHuge"]);
                            return null;
                        }
                    }

                    // All other failures are reported wrapped in a "ScreenshotHuge() crash"
                    // exception, and null is returned below.
                    ErrorReporting.HandleException(new Exception("ScreenshotHuge() crash", ex));
                }
                finally
                {
                    TouchScreenButtonVisibilityByDefault = TouchScreenButtonVisibilityByDefaultTemp;
                }
            }

            return null;
        }

        /// <summary>
        /// Captures a huge screenshot and saves it to the Pictures folder, returning the full path,
        /// or null when either capture or save fails. The image is disposed after saving in every
        /// case.
        /// </summary>
        public string ScreenshotHuge(FrameworkElement containerOfScene, int nStepsX, int nStepsY, bool selectInExplorerWindow)
        {
            var image = MakeScreenshot(containerOfScene, nStepsX, nStepsY);
            if (image != null)
            {
                using (image)
                {
                    // The name holds a timestamp to the second plus the pixel size. For a
                    // 3840x2160 image, it ends in "-3840x2160.png".
                    string date_time1 = (Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) +
                                        @"\DentalCADHighResScreenshot-" +
                                        String.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd_HH-mm-ss}",
                                            DateTime.Now)) + "-" + image.Width + "x" + image.Height + ".png";
                    try
                    {
                        // An existing file with the same name, such as one from two captures in
                        // the same second, is deleted before saving.
                        if (System.IO.File.Exists(date_time1))
                        {
                            System.IO.File.Delete(date_time1);
                        }

                        image.Save(date_time1);
                        if (selectInExplorerWindow)
                        {
                            try
                            {
                                // Failure to open Explorer is ignored, so a saved file still
                                // returns its path.
                                DentalConfig.Utils.FileUtil.OpenFileInExplorer(date_time1);
                            }
                            catch
                            {
                            }
                        }

                        return date_time1;
                    }
                    catch (Exception ex)
                    {
                        // Save errors, including the inner exception messages, are shown with the
                        // target path and make the method return null.
                        SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["ErrorSavingFile"] +
                                           " : " + date_time1 + Environment.NewLine +
                                           ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex),
                            DentalConfig.ConfigBase.Translation["Error"] +
                            " " + DentalConfig.ConfigBase.Translation["ScreenshotHuge"],
                            MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Shows a save dialog for one object, picks the mesh format from the chosen extension, and
        /// writes through SaveToFileByUser. It returns the RetVal of the write, or a cancel or
        /// error code. Message boxes appear only when showErrorMessageBoxes is true.
        /// </summary>
        public override RetVal SaveToFileWithGUIDialog(ViewerObject obj, bool showErrorMessageBoxes)
        {
            // When output writing is disabled for the customer, the method returns before any
            // dialog is shown.
            if (Viewer.CustomerDisableOutputWriting)
                return RetVal.CUSTOMER_DISABLES_SAVING;

            WinForms.SaveFileDialog fileOpenDialog = new WinForms.SaveFileDialog();
            foreach (var customPlaceDir in LastKnownCustomPlaceDirs)
                fileOpenDialog.CustomPlaces.Add(customPlaceDir);
            try
            {
                // Directory checks are wrapped in empty catches, so a bad remembered path just
                // leaves the dialog at its default location.
                if (!string.IsNullOrEmpty(LastGetMeshFilenamesFromDialogDir) &&
                    Directory.Exists(LastGetMeshFilenamesFromDialogDir))
                {
                    fileOpenDialog.CustomPlaces.Add(LastGetMeshFilenamesFromDialogDir);
                    fileOpenDialog.InitialDirectory = LastGetMeshFilenamesFromDialogDir;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                // The last save directory, when different from the last load directory, also
                // becomes the initial directory and so takes precedence. The comparison here is
                // case-sensitive.
                if (!string.IsNullOrEmpty(LastSaveMeshFilenamesFromDialogDir) &&
                    Directory.Exists(LastSaveMeshFilenamesFromDialogDir) &&
                    !string.Equals(LastGetMeshFilenamesFromDialogDir, LastSaveMeshFilenamesFromDialogDir))
                {
                    fileOpenDialog.CustomPlaces.Add(LastSaveMeshFilenamesFromDialogDir);
                    fileOpenDialog.InitialDirectory = LastSaveMeshFilenamesFromDialogDir;
                }
            }
            catch (Exception)
            {
            }

            // "uninitialized_string" is treated the same as having no file name.
            if (obj != null && !string.IsNullOrWhiteSpace(obj.FileName) && obj.FileName != "uninitialized_string")
            {
                try
                {
                    string dirName = Path.GetDirectoryName(obj.FileName);
                    if (!string.IsNullOrWhiteSpace(dirName) && Directory.Exists(dirName))
                    {
                        // The object's own directory is offered as a custom place unless it
                        // equals, ignoring case, the last load directory that was already added.
                        if (!string.Equals(LastGetMeshFilenamesFromDialogDir, dirName, StringComparison.InvariantCultureIgnoreCase))
                            fileOpenDialog.CustomPlaces.Add(dirName);
                    }
                }
                catch (Exception)
                {
                }
            }

            fileOpenDialog.AddExtension = false;
            fileOpenDialog.DefaultExt = "";
            fileOpenDialog.FilterIndex = 1;
            // The point-cloud filter is used only when the object is present, has no triangles but
            // does have points, and point-cloud extensions are configured. For example, 0
            // triangles and 5000 points choose it; any triangles choose the mesh or 2D-image
            // filter.
            if (obj == null || obj.TriangleCount > 0 || obj.PointCount == 0 ||
                string.IsNullOrEmpty(FileDialog_SavePointCloud_Extensions))
            {
                fileOpenDialog.Filter = obj is Image2DPart ? FileDialog_Save2dImage_Filter : FileDialog_SaveMesh_Filter;
                fileOpenDialog.Title = obj is Image2DPart
                    ? ConfigBase.Translation.StringFormat("Save2DImageDialogTitle",
                        (obj as Image2DPart).DisplayName)
                    : ConfigBase.Translation.StringFormat("SaveMeshDialogTitle", obj.Name);
            }
            else
            {
                fileOpenDialog.Filter = ConfigBase.Translation["PointCloud"] + "|" +
                                        FileDialog_SavePointCloud_Extensions;
                fileOpenDialog.Title = ConfigBase.Translation.StringFormat("SavePointClouldDialogTitle", obj.Name);
            }

            fileOpenDialog.SupportMultiDottedExtensions = true;

            // filename starts as the dialog's default name. It is only a fallback suggestion until
            // the user confirms the dialog.
            string filename = fileOpenDialog.FileName;

            string suggestedFileName = "";

            // this new filename suggestion backfires, when old OSP does NOT contain HashToothPartFile data then
            // it will place the same mesh to two different files when save is clicked twice on different teeth (the first save is okay)
            if (Config.ApplicationSettings.ImplantPlanningMode)
            {
                // In implant planning mode, the file name stored in the object's mesh data
                // replaces the fallback.
                string storedFileName = obj.GetMeshData_String("LoadToothPartFileHash_Filename");
                if (!string.IsNullOrEmpty(storedFileName))
                {
                    filename = storedFileName;
                }
            }

            if (suggestedFileName == null || suggestedFileName.Trim() == "")
            {
                // Only the name part of the old path is reused, so the directory comes from the
                // dialog's initial directory or custom places.
                string oldFileName = obj.FileName;
                if (!string.IsNullOrWhiteSpace(oldFileName) && oldFileName != "uninitialized_string")
                {
                    try
                    {
                        oldFileName = Path.GetFileName(oldFileName);
                        // 2D images always get their old name back. Other objects need the config
                        // switch plus the checks below.
                        if (obj is Image2DPart)
                        {
                            suggestedFileName = oldFileName;
                        }
                        else if (Config.ApplicationSettings.SaveToFileDialogSuggestOldFilenameForNonCriticalObjects)
                        {
                            // make sure that the file is not a ToothPart file in the \Data\ folder, then only set this
                            // otherwise the user may accidentially overwrite the tooth.
                            ToothPart toothPart = obj as ToothPart;
                            string relativeFileName = oldFileName;
                            // The old name is reused only when LibDir_MakePathRelativeTo returns
                            // false for it. Within that case, a ToothPart that is a reconstruction
                            // is reused only if its type is also listed among the merged or
                            // saved-without-merging parts.
                            if (!Config.ApplicationSettings.LibDir_MakePathRelativeTo(ref relativeFileName))
                            {
                                if (toothPart == null ||
                                    !ToothPartTypeCollection.Reconstructions.Contains(toothPart.PartType) ||
                                    ToothPartTypeCollection.MergedParts.Contains(toothPart.PartType) ||
                                    ToothPartTypeCollection.MergedPartsAndPartsThatAreSavedWithoutMerging.Contains(
                                        toothPart.PartType))
                                {
                                    suggestedFileName = oldFileName;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure here only leaves the suggestion empty and logs a warning; it
                        // then falls back to the object name.
                        Trace.WriteLine("Warning: Save dialog cannot use old filename: " + "\"" + oldFileName +
                                        "\"" + " for object: " +
                                        obj.ToString() + " due to Exception:" +
                                        ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
                    }
                }

                // When nothing else was suggested, the object's Name is used.
                if (string.IsNullOrWhiteSpace(suggestedFileName))
                {
                    suggestedFileName = obj.Name;
                }

                if (suggestedFileName != null)
                {
                    // Spaces, path separators, brackets and the characters ?!<>: become
                    // underscores. For example, "Tooth 11 (crown)" becomes "Tooth_11__crown_".
                    suggestedFileName = suggestedFileName.Replace(" ", "_");
                    suggestedFileName = suggestedFileName.Replace("/", "_");
                    suggestedFileName = suggestedFileName.Replace("\\", "_");
                    suggestedFileName = suggestedFileName.Replace("(", "_");
                    suggestedFileName = suggestedFileName.Replace(")", "_");
                    suggestedFileName = suggestedFileName.Replace("[", "_");
                    suggestedFileName = suggestedFileName.Replace("]", "_");
                    suggestedFileName = suggestedFileName.Replace("?", "_");
                    suggestedFileName = suggestedFileName.Replace("!", "_");
                    suggestedFileName = suggestedFileName.Replace("<", "_");
                    suggestedFileName = suggestedFileName.Replace(">", "_");
                    suggestedFileName = suggestedFileName.Replace(":", "_");
                }
            }

            try
            {
                // If the File.Exists check throws, the suggestion is given up. The fallback
                // filename is then used, or an empty string if checking that name throws too.
                File.Exists(suggestedFileName);
            }
            catch (Exception)
            {
                try
                {
                    // if suggested filename does not exist on disk then check hash filename
                    // so we don't just suggest a filename to a non-existing directory.
                    if (filename != null && filename != "")
                    {
                        File.Exists(filename);
                    }

                    suggestedFileName = filename;
                }
                catch (Exception)
                {
                    suggestedFileName = "";
                }
            }
            fileOpenDialog.FileName = suggestedFileName;


            // Only an OK result continues; any other dialog result returns
            // USER_CANCELLED_OPERATION.
            if (fileOpenDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                filename = fileOpenDialog.FileName;
                filename.ToUpperInvariant();

                MeshFileFormat format = MeshFileFormat.UN_KNOWN;

                // format starts as UN_KNOWN, so the format is always deduced from the chosen file
                // name.
                if (format == MeshFileFormat.UN_KNOWN)
                {
                    // deduces .obj to .merged/.orw/...depending upon enabled plugins
                    bool isKnownExtension;
                    format =
                        DentalBaseNatives.DeduceMeshFileFormat(filename,
                            forWriting: true, // for saving we must use the extended mapping rule
                            isKnownExtension: out isKnownExtension);

                    // FilterIndex 2 = Polygon Format (ascii) file and not Protected Geom3 format
                    if (DentalBaseDotNet.Viewer.CustomerID == 0 && format == MeshFileFormat.PROTECTED_GEOM3 &&
                        fileOpenDialog.FilterIndex > 1)
                    {
                        format = MeshFileFormat.POLYGON_VERTEX_FORMATTED_FILE_FORMAT_ASCII;
                    }

                    // An unknown format or an unrecognised extension stops the save without
                    // writing. The message key is "ErrorSavingMeshToFile_" followed by the enum
                    // name.
                    if (format == MeshFileFormat.UN_KNOWN || !isKnownExtension)
                    {
                        if (showErrorMessageBoxes)
                        {
                            SolverenMessageBox.Show(
                                ConfigBase.Translation.StringFormat(
                                    "ErrorSavingMeshToFile_" + RetVal.COULD_NOT_WRITE_TO_THAT_PATH, filename),
                                ConfigBase.Translation["ErrorSavingFile"], MessageBoxButton.OK,
                                MessageBoxImage.Error);
                        }

                        return RetVal.COULD_NOT_WRITE_TO_THAT_PATH;
                    }
                }

                // SaveToFileByUser saves add meshes (merged and subparts) in their correct way.
                RetVal ret = obj.SaveToFileByUser(format, filename);

                // A cancel inside SaveToFileByUser returns quietly, with no message or trace.
                if (ret == RetVal.USER_CANCELLED_OPERATION)
                {
                    return ret;
                }

                if (ret != RetVal.SUCCESS)
                {
                    Trace.WriteLine("Save to file failed with error code: " + ret);

                    if (ret != RetVal.USER_CANCELLED_OPERATION)
                    {
                        if (showErrorMessageBoxes)
                        {
                            // Each failure code selects its own translated message by appending
                            // the RetVal name to the key.
                            SolverenMessageBox.Show(
                                ConfigBase.Translation.StringFormat("ErrorSavingMeshToFile_" + ret, filename),
                                ConfigBase.Translation["ErrorSavingFile"], MessageBoxButton.OK,
                                MessageBoxImage.Error);
                        }
                    }

                    return ret;
                }

                // Only a successful write updates the remembered save directory and the object's
                // FileName, so a failed save leaves both untouched.
                LastSaveMeshFilenamesFromDialogDir = Path.GetDirectoryName(filename);
                obj.FileName = filename;
                return ret;
            }
            else
            {
                return RetVal.USER_CANCELLED_OPERATION;
            }
        }

        /// <summary>
        /// Builds fresh defaults, applies the configured colors, and installs them. The final step
        /// then recomputes the grid colors against the current background when auto-adjust is on.
        /// </summary>
        public void ResetScaleSettings()
        {
            ScaleSettings settings = new ScaleSettings();
            ApplyScaleSettingsFromConfig(settings);
            ScaleSettings = settings;
            AdjustViewerGridColorToBackgroundColor();
        }

        /// <summary>
        /// Applies the scale settings from the config file to an existing ScaleSettings object.
        /// This will take take effect when ScaleSettings = settings
        /// </summary>
        public static void ApplyScaleSettingsFromConfig(ScaleSettings settings)
        {
            // Each color is looked up under its key, with white as the default and black for the
            // scale background.
            settings.ScaleForegroundColor = Config.ColorParams.GetColorFromXamlOrConfig("MainScaleForegroundColor", System.Drawing.Color.White);
            settings.ScaleBackgroundColor = Config.ColorParams.GetColorFromXamlOrConfig("MainScaleBackgroundColor", System.Drawing.Color.Black);
            settings.GridColor = Config.ColorParams.GetColorFromXamlOrConfig("MainScaleGridColor", System.Drawing.Color.White);
            settings.GridCMColor = Config.ColorParams.GetColorFromXamlOrConfig("MainScaleGridCMColor", System.Drawing.Color.White);
        }

        /// <summary>
        /// Steps the overlay through a cycle: off, then scale, then scale with grid, then scale
        /// with grid drawn in the foreground, then off again. The step is decided by the first flag
        /// that is still false. For example, Enabled true with GridEnabled false turns the grid on.
        /// </summary>
        public void SwitchScaleSettingsModes()
        {
            ScaleSettings settings = ScaleSettings;
            // Colors are reloaded from config before the mode change. No background-based grid
            // adjustment is done in this method.
            ApplyScaleSettingsFromConfig(settings);
            if (!settings.Enabled)
            {
                settings.Enabled = true;
            }
            else
            {
                if (!settings.GridEnabled)
                {
                    settings.GridEnabled = true;
                }
                else
                {
                    if (!settings.DrawInForeground)
                    {
                        settings.DrawInForeground = true;
                    }
                    else
                    {
                        settings.Enabled = false;
                        settings.GridEnabled = false;
                        settings.DrawInForeground = false;
                    }
                }
            }

            // The new mode is written back to ApplicationSettings, and the settings are reassigned
            // so the viewer applies them.
            Config.ApplicationSettings.VisualizeScaleInViewer = settings.Enabled;
            Config.ApplicationSettings.VisualizeScaleInViewerWithGrid = settings.GridEnabled;
            Config.ApplicationSettings.DrawViewerGridInForeground = settings.DrawInForeground;
            ScaleSettings = settings;
        }

        /// <summary>
        /// This makes the grid colors brighter when the background color is dark and darker when
        /// the background color is bright, using some predefined brightness calculations and thresholds.
        /// </summary>
        public void AdjustViewerGridColorToBackgroundColor()
        {
            // Both grid colors start from their configured values, not the current ones. Repeated
            // calls therefore give the same result for the same BackColor and target contrast
            // ratio.
            if (Config.ApplicationSettings.ViewerGridColorAutoAdjustToBackgroundColor)
            {
                System.Drawing.Color gridColor =
                    Config.ColorParams.GetColorFromXamlOrConfig("MainScaleGridColor", System.Drawing.Color.White);
                System.Drawing.Color gridCMColor =
                    Config.ColorParams.GetColorFromXamlOrConfig("MainScaleGridCMColor", System.Drawing.Color.White);
                ScaleSettings settings = ScaleSettings;

                gridColor = DentalConfig.Utils.ColorUtil.GetLuminanceAdjustedColorForBackground(BackColor, gridColor,
                    Config.ApplicationSettings.ViewerGridColorAutoAdjustTargetContrastRatio);
                settings.GridColor = gridColor;
                gridCMColor = DentalConfig.Utils.ColorUtil.GetLuminanceAdjustedColorForBackground(BackColor, gridCMColor,
                    Config.ApplicationSettings.ViewerGridColorAutoAdjustTargetContrastRatio);
                settings.GridCMColor = gridCMColor;

                ScaleSettings = settings;
            }
        }

        /// <summary>
        /// Returns false here; the property is virtual so a derived scene can override it.
        /// </summary>
        public virtual bool IsTemporaryOrBackgroundThreadSceneThatWillNeverBeShown
        {
            get { return false; }
        }

        /// <summary>
        /// The empty override adds no scene-specific entries to the context menu.
        /// </summary>
        protected override void CreateContextMenuHook(ContextMenuStrip strip, List<ObjectPartInfo> underCursor)
        {
        }

        /// <summary>
        /// Renders the current view at Width times ResolutionSteps, so scale sizes and object line
        /// thickness are multiplied for the capture and restored afterwards, also when the render
        /// throws.
        /// </summary>
        public ScreenshotItemInformation GenerateScreenshotPersistent(Jaw jaw, ScreenshotsSettings settings = null, bool addScreenshotInScreenshotsData = true) {
            // Without explicit settings, the jaw's own screenshot settings supply the resolution
            // factor.
            if (settings == null) settings = jaw.ScreenshotsData.ScreenshotsSettings;
            // Touch buttons are hidden for the capture and restored in the finally block.
            var touchscreenbutton = this.TouchScreenButtonVisibilityByDefault;
            this.TouchScreenButtonVisibilityByDefault = 0;
           
            var screenshotResolutionSteps = settings.ResolutionSteps; // for generating high-resolution screenshots (but slow on some GPUs)
            var previousScaleSettings = this.ScaleSettings;
            var settingsNewScale = this.ScaleSettings;
            // Scale settings change only while the scale is shown. A non-zero vertical auto-layout
            // offset, or a resolution factor above 1, works on a new ScaleSettings copy.
            if (this.ScaleSettings.Enabled)
            {
                if (this.ScaleSettings.VerticalAutoLayoutOffset != 0)
                {
                    settingsNewScale = new ScaleSettings(settingsNewScale);
                    settingsNewScale.VerticalAutoLayoutOffset = 0;
                }

                if (settings.ResolutionSteps > 1)
                {
                    // Auto-layout is turned off so the enlarged positions are used as given. If it
                    // was on, the old vertical offset is removed before scaling. For example,
                    // position (20,50) with offset 10 and factor 2 becomes (40,80).
                    bool savedAutoLayout = settingsNewScale.AutoLayout;
                    settingsNewScale = new ScaleSettings(settingsNewScale);
                    settingsNewScale.AutoLayout = false;
                    if (savedAutoLayout)
                    {
                        settingsNewScale.ScalePosition = new Vec3(
                            settingsNewScale.ScalePosition.x * settings.ResolutionSteps,
                            (settingsNewScale.ScalePosition.y - previousScaleSettings.VerticalAutoLayoutOffset) * settings.ResolutionSteps,
                            settingsNewScale.ScalePosition.z);
                    }
                    else
                    {
                        settingsNewScale.ScalePosition *= settings.ResolutionSteps;
                    }

                    // Every pixel-based size is multiplied by the factor, so ticks, grid lines and
                    // fonts keep their on-screen proportions in the larger image.
                    settingsNewScale.GridOrigin *= settings.ResolutionSteps;
                    settingsNewScale.HorizontalPixelPerMm *= settings.ResolutionSteps;
                    settingsNewScale.VerticalPixelPerMm *= settings.ResolutionSteps;
                    settingsNewScale.MaxScaleHeight *= settings.ResolutionSteps;
                    settingsNewScale.MaxScaleWidth *= settings.ResolutionSteps;
                    settingsNewScale.CmTickHeightInPixel *= settings.ResolutionSteps;
                    settingsNewScale.HalfCmTickHeightInPixel *= settings.ResolutionSteps;
                    settingsNewScale.MmTickHeightInPixel *= settings.ResolutionSteps;
                    settingsNewScale.GridCMLineThickness *= settings.ResolutionSteps;
                    settingsNewScale.MinSpacingBetweenMmLinesInPixel *= settings.ResolutionSteps;
                    settingsNewScale.GridLineThickness *= settings.ResolutionSteps;
                    settingsNewScale.ScaleLineBorderWidth *= settings.ResolutionSteps;
                    settingsNewScale.ScaleLineThickness *= settings.ResolutionSteps;
                    settingsNewScale.FontSize *= settings.ResolutionSteps;
                }

                ScaleSettings = settingsNewScale;
            }

            Dictionary<ViewerObject, double> objectsWithTemporarilyUpdatedItems = null;
            // Each object's line thickness is stored before being multiplied, so the finally block
            // can put back the exact original values.
            if (settings.ResolutionSteps > 1)
            {
                objectsWithTemporarilyUpdatedItems = new Dictionary<ViewerObject, double>();
                foreach (ViewerObject viewerObject in ViewerObjects)
                {
                    objectsWithTemporarilyUpdatedItems.Add(viewerObject, viewerObject.LineThickness);
                    viewerObject.LineThickness *= settings.ResolutionSteps;
                }
            }

            Drawing.Image image;
            try
            {
                var viewUp = ViewAxisUp * ViewHeight;
                var viewRight = ViewAxisRight * ViewWidth;
                // The origin is the view's lower-left corner: the center minus half of the right
                // and up extents.
                var viewOrigin = ViewCenter - (viewRight * 0.5 + viewUp * 0.5);
                // The output width is the control width times the factor. For example, 800 wide
                // with a factor of 3 gives 2400 pixels.
                image = DrawToImage(viewOrigin, viewRight, viewUp, Width * screenshotResolutionSteps);
                if (image == null)
                {
                    // A null render breaks into an attached debugger and is replaced by a 10x10
                    // bitmap, so callers always receive an image.
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    image = new Drawing.Bitmap(10, 10);
                }
            }
            finally
            {
                // Restores the original scale settings, line thicknesses and touch-button
                // visibility even when rendering throws.
                ScaleSettings = previousScaleSettings;
                if (settings.ResolutionSteps > 1)
                {
                    foreach (KeyValuePair<ViewerObject, double> item in objectsWithTemporarilyUpdatedItems)
                    {
                        item.Key.LineThickness = item.Value;
                    }
                }

                this.TouchScreenButtonVisibilityByDefault = touchscreenbutton;
            }

            // The result is added to the jaw's screenshot data only when requested; it is returned
            // either way.
            var result = new ScreenshotItemInformation(image);
            if (addScreenshotInScreenshotsData)
                jaw.ScreenshotsData.AddScreenshot(result);
            return result;
        }

        /// <summary>
        /// Each mouse or key event marks the user as active before the base control handles it.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            DentalConfig.ApplicationMonitoring.ApplicationIdleMonitor.ForceUserUnidleNow();
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            DentalConfig.ApplicationMonitoring.ApplicationIdleMonitor.ForceUserUnidleNow();
            base.OnMouseMove(e);
        }

        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            DentalConfig.ApplicationMonitoring.ApplicationIdleMonitor.ForceUserUnidleNow();
            base.OnKeyDown(e);
        }

#region Forms-WPF-mapping

        /// <summary>
        /// Explicit IScene members forward each property to the inherited WinForms Control member
        /// of the same name, including setters where the interface has them.
        /// </summary>
        IContainer IScene.Container{get{return Container;}}
AccessibleObject IScene.AccessibilityObject{get{return AccessibilityObject;}}
        string IScene.AccessibleDefaultActionDescription{get{return AccessibleDefaultActionDescription;}set{AccessibleDefaultActionDescription=value;}}
        string IScene.AccessibleDescription{get{return AccessibleDescription;}set{AccessibleDescription=value;}}
        string IScene.AccessibleName{get{return AccessibleName;}set{AccessibleName=value;}}
        AccessibleRole IScene.AccessibleRole{get{return AccessibleRole;}set{AccessibleRole=value;}}
        int IScene.Bottom{get{return Bottom;}}
        System.Drawing.Rectangle IScene.Bounds{get{return Bounds;}set{Bounds=value;}}
        bool IScene.CanFocus{get{return CanFocus;}}
        bool IScene.CanSelect{get{return CanSelect;}}
        bool IScene.Capture{get{return Capture;}set{Capture=value;}}
        bool IScene.CausesValidation{get{return CausesValidation;}set{CausesValidation=value;}}
        System.Drawing.Rectangle IScene.ClientRectangle{get{return ClientRectangle;}}
        System.Drawing.Size IScene.ClientSize{get{return ClientSize;}set{ClientSize=value;}}
        string IScene.CompanyName{get{return CompanyName;}}
        bool IScene.ContainsFocus{get{return ContainsFocus;}}
        Control.ControlCollection IScene.Controls{get{return Controls;}}
        bool IScene.Created{get{return Created;}}
        int IScene.DeviceDpi{get{return DeviceDpi;}}
        bool IScene.IsDisposed{get{return IsDisposed;}}
        bool IScene.Disposing{get{return Disposing;}}
        bool IScene.Enabled{get{return Enabled;}set{Enabled=value;}}
        bool IScene.HasChildren{get{return HasChildren;}}
        int IScene.Height{get{return Height;}set{Height=value;}}
        bool IScene.IsHandleCreated{get{return IsHandleCreated;}}
        bool IScene.IsAccessible{get{return IsAccessible;}set{IsAccessible=value;}}
        bool IScene.IsMirrored{get{return IsMirrored;}}
        int IScene.Left{get{return Left;}set{Left=value;}}
        System.Drawing.Point IScene.Location{get{return Location;}set{Location=value;}}
        Padding IScene.Margin{get{return Margin;}set{Margin=value;}}
        string IScene.Name{get{return Name;}set{Name=value;}}
        Control IScene.Parent{get{return Parent;}set{Parent=value;}}
        string IScene.ProductName{get{return ProductName;}}
#endregion
    }
} // namespace EvreNor
