/*
 * Builds the images and files that the viewer control shows or exports, and handles picking,
 * saving and scale settings. Touch-screen button bitmaps come either from a dedicated renderer
 * scaled to the window DPI or from a fallback that draws text on a background image, with an
 * optional bitmap cache keyed by text, DPI, size and active state. Screenshot methods change some
 * shared viewer state for the capture and restore it in finally blocks: touch buttons are hidden,
 * and for high resolution captures the scale settings and line thicknesses are multiplied. The
 * save dialog reads and updates static last-used directories that every Scene instance shares.
 * Scale settings are cycled, coloured from configuration and written back to application settings,
 * and input overrides mark the user as active before the base handling runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace EvreNor
{
	public partial class Scene : DentalBaseDotNet.Viewer, IScene, DentalBaseDotNet.IPartialViewerNativeSupplements
	{
        /// <summary>
        /// Returns a GDI bitmap for a touch-screen button, or null when the feature is switched
        /// off, when generation throws, or when the fallback path cannot draw (no background image,
        /// or an active button). The first path asks the button renderer for an image and rescales
        /// it to the window DPI. When the renderer returns null, the fallback draws the background
        /// and the texts into a RenderTargetBitmap. When the cache setting is on, both paths store
        /// their result under a key, and a later call with the same inputs returns the stored
        /// bitmap.
        /// </summary>
        private System.Drawing.Bitmap GenerateTouchScreenButtonImage(string topText, string bottomTextSmaller, System.Windows.Media.Imaging.BitmapSource backgroundImage, bool showTopText, bool isActive)
        {
            if (!Config.ApplicationSettings.TouchScreenButtonContextSensitiveDescription)
                return null;

            //in this call topText and bottomText/bottomTextSmaller are swapped
            if (Config.ApplicationSettings.TouchScreenButtonSwitchBottomAndTopText && !string.IsNullOrEmpty(bottomTextSmaller))
            {
                // Swap example: topText "Save" and bottomTextSmaller "Ctrl+S" become topText
                // "Ctrl+S" and a bottom text made of the translated "Hotkey" label, ": " and
                // "Save". The swap only happens when the bottom text is non-empty.
                var tmp = topText;
                topText = bottomTextSmaller;
                bottomTextSmaller = DentalConfig.ConfigBase.Translation["Hotkey"] + ": " + tmp;
            }

            // The benchmark label uses the texts after any swap, so the timing entries show what
            // was actually drawn.
            using (new DentalBaseDotNet.BenchmarkToken("GenerateTouchScreenButtonImage(" + topText + ", " + bottomTextSmaller + ")"))
            {
                try
                {
                    // The main WPF window's DPI is used twice: as part of the cache key and as
                    // pixelsPerDip for the fallback text, so bitmaps made at different display
                    // scalings are kept apart.
                    var dpiInfo = System.Windows.Media.VisualTreeHelper.GetDpi(System.Windows.Application.Current.MainWindow);

                    // cacheKey stays null and img stays null when caching is switched off; they
                    // are only filled in the cache branch below.
                    string cacheKey = null;
                    System.Drawing.Bitmap img = null;
                    if (Config.ApplicationSettings.TouchScreenButtonContextSensitiveDescriptionBitmapCache)
                    {
                        // Key example: texts "A" and "B" with DPI scale 1.25 on both axes, a 64x48
                        // background and an inactive button give
                        // "CNA_CN_Bdpi1.251.25bw=64bh=48False". The "CN" markers keep pairs such
                        // as ("AB","C") and ("A","BC") from producing the same key.
                        cacheKey = "CN" + topText + "_CN_" + bottomTextSmaller + //CN makes sure there is always some distance between topText and bottomTextSmaller
                            "dpi" + dpiInfo.DpiScaleX.ToString() + dpiInfo.DpiScaleY + "bw=" + backgroundImage.Width + "bh=" + backgroundImage.Height + isActive;

                        // The dictionary is created on the first cached call, so the cache costs
                        // nothing while the setting is off.
                        if (_GenerateTouchScreenButtonImageCache == null)
                            _GenerateTouchScreenButtonImageCache = new Dictionary<string, System.Drawing.Bitmap>();

                        // A stored bitmap with zero width or height is not returned; generation
                        // runs again and the assignment further down overwrites that entry under
                        // the same key.
                        if (_GenerateTouchScreenButtonImageCache.TryGetValue(cacheKey, out img))
                        {
                            //don't use bad bitmaps, sometimes there seem to be errors in generation
                            if (img.Width > 0 && img.Height > 0)
                                return img;
                        }
                    }

                    double horizontalDPI, verticalDPI;
                    System.Windows.Size sizeImg;
                    // When showTopText is false, the renderer gets null as the top text. sizeImg
                    // receives the target size in 1/96-inch units, and that size is converted to
                    // pixels below.
                    var translatedBackgroundImage = DentalGUIHelper.TouchScreenButton.GetRenderedButton(showTopText ? topText : null, bottomTextSmaller, isActive, out sizeImg);
                    if (translatedBackgroundImage != null)
                    {
                        // Scaling example: sizeImg width 100 at 144 DPI gives 100*144/96 = 150
                        // pixels; if the renderer produced 300 pixels, the X scale factor is
                        // 150/300 = 0.5.
                        DentalConfig.SolverenSystemHelper.GetDPISettingsForWindow(out horizontalDPI, out verticalDPI);
                        var width = sizeImg.Width * horizontalDPI / 96.0;
                        var height = sizeImg.Height * verticalDPI / 96.0;

                        translatedBackgroundImage = new System.Windows.Media.Imaging.TransformedBitmap(
                                    translatedBackgroundImage,
                                    new System.Windows.Media.ScaleTransform(width / translatedBackgroundImage.PixelWidth, height / translatedBackgroundImage.PixelHeight)
                                    );
                    }
                    else
                    {
                        // The "_fb" suffix keeps fallback bitmaps under their own keys, apart from
                        // renderer bitmaps made for the same texts.
                        cacheKey += "_fb"; //fallback
                        //try cache access again but with the fallback postfix
                        if (Config.ApplicationSettings.TouchScreenButtonContextSensitiveDescriptionBitmapCache)
                        {
                            if (_GenerateTouchScreenButtonImageCache == null)
                                _GenerateTouchScreenButtonImageCache = new Dictionary<string, System.Drawing.Bitmap>();

                            if (_GenerateTouchScreenButtonImageCache.TryGetValue(cacheKey, out img))
                            {
                                //don't use bad bitmaps, sometimes there seem to be errors in generation
                                if (img.Width > 0 && img.Height > 0)
                                    return img;
                            }
                        }

                        // The fallback draws onto the caller's background image, so without one
                        // there is nothing to draw.
                        if (backgroundImage == null)
                            return null;

                        // We have to apply the background image here directly.
                        var drawingVisual = new System.Windows.Media.DrawingVisual();
                        // Disposing the DrawingContext at the end of this block ends the drawing,
                        // which must happen before the visual is rendered into the bitmap below.
                        using (System.Windows.Media.DrawingContext dc = drawingVisual.RenderOpen())
                        {
                            // Active buttons get no fallback image; null is returned before
                            // anything is drawn.
                            if (isActive)
                                return null;

                            // The background is drawn first at its own size, at the origin,
                            // because later draws paint over earlier ones and the texts must sit
                            // on top of it.
                            dc.DrawImage(backgroundImage, new System.Windows.Rect(0, 0, backgroundImage.Width, backgroundImage.Height));
                            // pixelsPerDip tells FormattedText the display scaling so the glyphs
                            // are laid out for the current DPI.
                            var pixelsPerDip = dpiInfo.PixelsPerDip;
                            if (showTopText)
                            {
                                // The colours, fonts, sizes, margins and positions of the top text
                                // all come from configuration; the point is given in
                                // device-independent units relative to the background's top-left
                                // corner.
                                System.Windows.Media.Brush topTextBrush = new System.Windows.Media.SolidColorBrush(Config.ColorParams.GetColorWPF("TouchButtonTextTop"));
                                dc.DrawText(new System.Windows.Media.FormattedText(topText,
                                        System.Globalization.CultureInfo.InvariantCulture,
                                        System.Windows.FlowDirection.LeftToRight,
                                        new System.Windows.Media.Typeface(Config.ApplicationSettings.TouchScreenButtonFontTop),
                                        Config.ApplicationSettings.TouchScreenButtonFontTopSize,
                                        topTextBrush,
                                        pixelsPerDip),
                                        new System.Windows.Point(Config.ApplicationSettings.TouchScreenButtonFontTopMargin,
                                        Config.ApplicationSettings.TouchScreenButtonFontTopPosition));
                            }

                            // The bottom text is drawn whether or not showTopText is set, using
                            // its own configured colour, font and position.
                            System.Windows.Media.Brush bottomTextBrush = new System.Windows.Media.SolidColorBrush(Config.ColorParams.GetColorWPF("TouchButtonTextBottom"));
                            dc.DrawText(new System.Windows.Media.FormattedText(bottomTextSmaller,
                                    System.Globalization.CultureInfo.InvariantCulture,
                                    System.Windows.FlowDirection.LeftToRight,
                                    new System.Windows.Media.Typeface(Config.ApplicationSettings.TouchScreenButtonFontBottom),
                                    Config.ApplicationSettings.TouchScreenButtonFontBottomSize,
                                    bottomTextBrush,
                                    pixelsPerDip),
                                    new System.Windows.Point(Config.ApplicationSettings.TouchScreenButtonFontBottomMargin,
                                    Config.ApplicationSettings.TouchScreenButtonFontBottomPosition));
                        }

                        // Size example: a 64x48 background at 120 DPI gives a 80x60 pixel render
                        // target (64*120/96 and 48*120/96); the int casts truncate fractional
                        // results.
                        GetDPISettings(out horizontalDPI, out verticalDPI);

                        translatedBackgroundImage = new System.Windows.Media.Imaging.RenderTargetBitmap(
                                (int)(backgroundImage.Width * horizontalDPI / 96),
                                (int)(backgroundImage.Height * verticalDPI / 96),
                                horizontalDPI,
                                verticalDPI,
                                System.Windows.Media.PixelFormats.Pbgra32);

                        ((System.Windows.Media.Imaging.RenderTargetBitmap)translatedBackgroundImage).Render(drawingVisual);
                    }

                    // Both paths meet here: the WPF bitmap source, either the rescaled renderer
                    // image or the rendered fallback, is converted to the GDI bitmap that is
                    // returned.
                    img = DentalConfig.IconProvider.BitmapWPFToBitmap(translatedBackgroundImage);

                    //store the result in a "persistent cache" (which is not erased between export jobs)
                    if (Config.ApplicationSettings.TouchScreenButtonContextSensitiveDescriptionBitmapCache)
                    {
                        // The indexer replaces an entry already stored under the key, such as a
                        // zero-size bitmap that was rejected above.
                        _GenerateTouchScreenButtonImageCache[cacheKey] = img;
                    }

                    return img;
                }
                catch (Exception ex)
                {
                    // Any failure, including a missing main window or background, is passed to
                    // error reporting and the button gets no image.
                    DentalConfig.ErrorReporting.HandleException(ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Updates the background image.
        /// </summary>
        public void UpdateBackgroundImage()
        {
            // Sizes the Background element to the control, renders it to a bitmap and makes that
            // bitmap the underlay image at the top-left corner. Does nothing when no background is
            // set.
            if (this.Background == null)
                return;

            this.Background.Width = this.Width;
            this.Background.Height = this.Height;

            var bitmap = DentalConfig.ImageHelper.BitmapWPFToBitmap(DentalConfig.ImageHelper.RenderFrameworkElement(this.Background));
            UnderlayImagePosition = new System.Drawing.PointF(0, 0);
            // The underlay is first cleared with null and then set to the new bitmap, in two
            // separate calls.
            SetOverlayOrUnderlayImage(false, null);
            SetOverlayOrUnderlayImage(false, bitmap);
        }

        [NonSerialized] static private bool m_WarnUserThatUseIntelGraphicsCardWithNvidiaOrAMDChipDone = false;

        /// <summary>
        /// Captures the viewer into an image Width*n by Height*n pixels, where n is
        /// settings.ResolutionSteps, and wraps it in a ScreenshotItemInformation. A null jaw gives
        /// an item built from a null byte array. Null settings are taken from the jaw. Touch
        /// buttons, scale settings and line thicknesses are changed only for the capture and are
        /// restored in the finally block, even when drawing throws. A valid result is added to the
        /// jaw's screenshots when addScreenshotInScreenshotsData is true.
        /// </summary>
        public ScreenshotItemInformation GenerateScreenshotPersistent(Jaw jaw, ScreenshotsSettings settings = null, bool addScreenshotInScreenshotsData = true)
        {
            if (jaw == null)
            {
                return new ScreenshotItemInformation((byte[])null);
            }

            if (settings == null)
                settings = jaw.ScreenshotsData.ScreenshotsSettings;

            // Setting the value to 0 hides the touch-screen buttons so they do not appear in the
            // screenshot; the saved value is written back in the finally block.
            var touchScreenButtonVisibilityByDefault_save = this.TouchScreenButtonVisibilityByDefault;
            this.TouchScreenButtonVisibilityByDefault = 0;
            var nResolutionSteps = settings.ResolutionSteps;
            // Both variables start out as the same ScaleSettings. Any change is made on an
            // instance built with new ScaleSettings(...), so scaleSettingsOriginal keeps the
            // values that are put back after drawing.
            var scaleSettingsOriginal = this.ScaleSettings;
            var scaleSettingsModifiedForScreenshot = this.ScaleSettings;
            if (scaleSettingsOriginal != null && scaleSettingsOriginal.Enabled)
            {
                //Adjust for AutoLayout in high resolution screenshots
                if (scaleSettingsOriginal.VerticalAutoLayoutOffset != 0)
                {
                    // The auto-layout offset is set to zero in the screenshot instance so the
                    // vertical shift is not applied to the captured image.
                    scaleSettingsModifiedForScreenshot = new DentalBaseDotNet.ScaleSettings(scaleSettingsModifiedForScreenshot);
                    scaleSettingsModifiedForScreenshot.VerticalAutoLayoutOffset = 0;
                }

                //if high resolution screenshot to increase Resolution steps, multiply everything in ScaleSettings with nResolutionSteps
                if (nResolutionSteps > 1)
                {
                    bool reminderAutoLayout = scaleSettingsModifiedForScreenshot.AutoLayout;
                    scaleSettingsModifiedForScreenshot = new DentalBaseDotNet.ScaleSettings(scaleSettingsModifiedForScreenshot);
                    // AutoLayout is switched off in the screenshot instance. When it had been on,
                    // the position is worked out here instead: the original vertical offset is
                    // removed and the result is scaled.
                    scaleSettingsModifiedForScreenshot.AutoLayout = false;
                    if (reminderAutoLayout)
                    {
                        // Example with AutoLayout on: position (10, 50, 0), original offset 20 and
                        // n = 2 give (20, (50-20)*2, 0) = (20, 60, 0); z is left unchanged.
                        scaleSettingsModifiedForScreenshot.ScalePosition = new DentalBaseDotNet.Vec3(scaleSettingsModifiedForScreenshot.ScalePosition.x * nResolutionSteps, (scaleSettingsModifiedForScreenshot.ScalePosition.y - scaleSettingsOriginal.VerticalAutoLayoutOffset) * nResolutionSteps, scaleSettingsModifiedForScreenshot.ScalePosition.z);
                    }
                    else
                    {
                        scaleSettingsModifiedForScreenshot.ScalePosition *= nResolutionSteps;
                    }
                    // Every pixel-based measure is multiplied by n so the scale and grid look the
                    // same relative to the larger image; for example, n = 3 turns a 12 font size
                    // into 36 and a 1-pixel grid line into 3.
                    scaleSettingsModifiedForScreenshot.GridOrigin *= nResolutionSteps;
                    scaleSettingsModifiedForScreenshot.HorizontalPixelPerMm *= nResolutionSteps;
                    scaleSettingsModifiedForScreenshot.VerticalPixelPerMm *= nResolutionSteps;
                    scaleSettingsModifiedForScreenshot.MaxScaleHeight *= nResolutionSteps;
                    scaleSettingsModifiedForScreenshot.MaxScaleWidth *= nResolutionSteps;
                    scaleSettingsModifiedForScreenshot.CmTickHeightInPixel *= nResolutionSteps;
                    scaleSettingsModifiedForScreenshot.HalfCmTickHeightInPixel *= nResolutionSteps;
                    scaleSettingsModifiedForScreenshot.MmTickHeightInPixel *= nResolutionSteps;
                    scaleSettingsModifiedForScreenshot.GridCMLineThickness *= nResolutionSteps;
                    scaleSettingsModifiedForScreenshot.MinSpacingBetweenMmLinesInPixel *= nResolutionSteps;
                    scaleSettingsModifiedForScreenshot.GridLineThickness *= nResolutionSteps;
                    scaleSettingsModifiedForScreenshot.ScaleLineBorderWidth *= nResolutionSteps;
                    scaleSettingsModifiedForScreenshot.ScaleLineThickness *= nResolutionSteps;
                    scaleSettingsModifiedForScreenshot.FontSize *= nResolutionSteps;
                }

                // Assigned only when the scale was enabled; the finally block restores the
                // original instance in every case.
                this.ScaleSettings = scaleSettingsModifiedForScreenshot;
            }

            Dictionary<DentalBaseDotNet.ViewerObject, double> backupLineThicknesses = null;
            // Each viewer object's line thickness is saved and multiplied by n, for example 1.5
            // becomes 4.5 for n = 3, so lines keep their look at the higher resolution.
            if (nResolutionSteps > 1)
            {
                backupLineThicknesses = new Dictionary<DentalBaseDotNet.ViewerObject, double>();
                foreach (var obj in ViewerObjects)
                {
                    backupLineThicknesses.Add(obj, obj.LineThickness);
                    obj.LineThickness = obj.LineThickness * nResolutionSteps;
                }
            }

            System.Drawing.Image image;
            try
            {
                // The image is drawn at the multiplied size, for example 800x600 with 2 steps
                // gives 1600x1200.
                image = DrawToImage(Width * nResolutionSteps, Height * nResolutionSteps, false);
            }
            finally
            {
                // The restore order is scale settings, then line thicknesses, then touch-button
                // visibility, and it runs whether or not DrawToImage succeeded.
                this.ScaleSettings = scaleSettingsOriginal;

                if (nResolutionSteps > 1 && backupLineThicknesses != null)
                {
                    foreach (var backup in backupLineThicknesses)
                    {
                        backup.Key.LineThickness = backup.Value;
                    }
                }
                this.TouchScreenButtonVisibilityByDefault = touchScreenButtonVisibilityByDefault_save;
            }

            var result = new ScreenshotItemInformation(image);
            // Only a valid result is added to the jaw's screenshot list; the result is returned
            // either way.
            if (addScreenshotInScreenshotsData && result.IsValid)
            {
                jaw.ScreenshotsData.AddScreenshot(result);
            }
            return result;
        }

        /// <summary>
        /// Produces a tiled high-resolution image with nStepsX by nStepsY steps, or null on
        /// failure. Child windows of the window that hosts containerOfScene are hidden while it
        /// runs, except those in doNotHideWindows. Touch buttons are hidden for the capture. The
        /// background is the configured screenshot colour, or transparent when
        /// changeBackgroundColor is false.
        /// </summary>
        private System.Drawing.Image MakeScreenshot(System.Windows.FrameworkElement containerOfScene, int nStepsX, int nStepsY, bool changeBackgroundColor = true, IEnumerable<System.Windows.Window> doNotHideWindows = null)
        {
            // A null container gives a null window to TemporaryHideChildWindows; the using block
            // ends after the touch-button visibility has been restored.
            using (new TemporaryHideChildWindows(containerOfScene == null ? null : System.Windows.Window.GetWindow(containerOfScene), false, doNotHideWindows))
            {
                //Disable touch screen buttons for Screenshots, ClipBoard created 2D screenshots and Image2DParts
                var touchScreenButtonVisibilityByDefault_save = this.TouchScreenButtonVisibilityByDefault;
                this.TouchScreenButtonVisibilityByDefault = 0;

                try
                {
					// The configured colour is read only when changeBackgroundColor is true;
					// otherwise a transparent background is used.
					return changeBackgroundColor?
						ScreenshotHuge(nStepsX, nStepsY, Config.ColorParams.GetColor("ScreenShotHugeBackground")) :
						ScreenshotHuge(nStepsX, nStepsY, System.Drawing.Color.Transparent);
                }
                catch (OutOfMemoryException)
                {
                    // Running out of memory is reported to the user as an image that is too large,
                    // and null is returned.
                    DentalConfig.SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["ScreenshotHugeErrorTooLarge"], DentalConfig.ConfigBase.Translation["Error"] + " " + DentalConfig.ConfigBase.Translation["ScreenshotHuge"]);
                    return null;
                }
                catch (Exception ex)
                {
                    if (ex.InnerException != null)
                    {
                        // An inner ArgumentException, or an inner message containing "too large",
                        // is treated like running out of memory: the user is told the image is too
                        // large, and the exception is not sent to error reporting.
                        if (ex.InnerException is ArgumentException || ex.InnerException.Message.Contains("too large"))
                        {
                            DentalConfig.SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["ScreenshotHugeErrorTooLarge"], DentalConfig.ConfigBase.Translation["Error"] + " " + DentalConfig.ConfigBase.Translation["ScreenshotHuge"]);
                            return null;
                        }
                    }
                    // Any other failure is wrapped with a fixed message, passed to error
                    // reporting, and null is returned.
                    DentalConfig.ErrorReporting.HandleException(new Exception("ScreenshotHuge() crash", ex));
                    return null;
                }
                finally
                {
                    this.TouchScreenButtonVisibilityByDefault = touchScreenButtonVisibilityByDefault_save;
                }
            }
        }

        /// <summary>
        /// Captures a tiled screenshot, saves it in the user's Pictures folder and returns the full
        /// path, or null when capture or saving fails. The file name is a fixed prefix, the local
        /// time in yyyy-MM-dd_HH-mm-ss form, a dash, the pixel size such as 3840x2160, and ".png".
        /// </summary>
        public string ScreenshotHuge(System.Windows.FrameworkElement containerOfScene, int nStepsX, int nStepsY, bool selectInExplorerWindow)
        {
            System.Drawing.Image image = MakeScreenshot(containerOfScene, nStepsX, nStepsY);

            if (image != null)
            {
                // The image is disposed when this block ends, after saving and on every return
                // path.
                using (image)
                {
                    // The invariant culture keeps the timestamp digits and separators the same
                    // whatever the user's locale.
                    var dateString = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:yyyy-MM-dd_HH-mm-ss}-", System.DateTime.Now) + image.Width + "x" + image.Height;
                    string f = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures) + @"\DentalCADHighResScreenshot-" + dateString + ".png";
                    try
                    {
                        // A file that already has the same name is deleted before saving.
                        if (File.Exists(f))
                            File.Delete(f);
                        image.Save(f);
                        if (selectInExplorerWindow)
                        {
                            // Failing to open the file browser is ignored; the saved path is still
                            // returned.
                            try
                            {
                                DentalConfig.Utils.FileUtil.OpenFileInExplorer(f);
                            }
                            catch
                            {
                            }
                        }
                        return f;
                    }
                    catch (Exception ex)
                    {
                        // The message names the file and every inner exception message; null tells
                        // the caller nothing was saved.
                        DentalConfig.SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["ErrorSavingFile"] + " : " + f + Environment.NewLine + DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex), DentalConfig.ConfigBase.Translation["Error"] + " " + DentalConfig.ConfigBase.Translation["ScreenshotHuge"], System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        return null;
                    }
                }
            }
            return null;
        }

		/// <summary>
		/// Static field initializer: evaluated once when the class is initialized, so later changes
		/// to Customer do not affect it.
		/// </summary>
		static bool allowAddDebugArrow = DentalBaseDotNet.Viewer.Customer == "Internal";

        /// <summary>
        /// Finds viewer objects hit by rays.
        /// </summary>
        /// <param name="ray">The ray.</param>
        /// <param name="candidateList">The candidate list.</param>
        /// <param name="reportToothPartsOnly">If true, pick operation only detects objects of type <see cref="ToothPart"/>.</param>
        /// <returns>The list of infos for the parts that have been hit.</returns>
        public static List<DentalBaseDotNet.ObjectPartInfo> FindViewerObjectsHitByRay(DentalBaseDotNet.Ray ray, List<DentalBaseDotNet.ViewerObject> candidateList, bool reportToothPartsOnly)
		{
			// result list
			List<DentalBaseDotNet.ObjectPartInfo> returnData = new List<DentalBaseDotNet.ObjectPartInfo>();
			// An invalid ray or a null candidate list gives an empty list, so callers never get
			// null back.
			if (!ray.isValid)
				return returnData; // no valid ray, return empty list

			if (candidateList == null)
				return returnData;

			// visit all the candidates
			foreach (var candidate in candidateList)
			{
				// With reportToothPartsOnly set, candidates that are not ToothPart are skipped
				// before any intersection work.
				if (reportToothPartsOnly && !(candidate is ToothPart))
					continue;

				// Hidden objects are never reported as hit.
				if (!candidate.Visible)
					continue;

				// init Mesh accelerators
				candidate.InitMeshAcceleratorsIfNotPerformanceCritical(true);

				// get hit data.
				DentalBaseDotNet.ObjectPartInfo data = candidate.findRayIntersection(ray);
				// At most one entry is added per candidate. Entries follow the order of
				// candidateList and are not sorted by distance along the ray.
				if (data != null)
				{
					// hit occured, store data
					returnData.Add(data);
				}
			}

			// return hit data
			return returnData;
		}

        /// <summary>
        /// Static, so the last directories are shared by every Scene. SaveToFileWithGUIDialog reads
        /// the first two; a successful save updates LastSaveMeshFilenamesFromDialogDir.
        /// </summary>
        public static string LastGetMeshFilenamesFromDialogDir = null;
        public static string LastSaveMeshFilenamesFromDialogDir = null;
        public static string LastSaveMeshSceneDir = null;
        public static string LastSaveMeshProjectDir = null;
        public static string LastLoadImage2DByDialogDir = null;
        /// <summary>
        /// Opens the file's folder in the system file browser with the file selected. A failure is
        /// shown to the user as a notification with the file name and the exception messages, and
        /// is not rethrown.
        /// </summary>
        public override void OpenContainingFolder(string fileName)
        {
            try
            {
                DentalConfig.Utils.FileUtil.OpenFolderInExplorerAndSelectItems(System.IO.Path.GetDirectoryName(fileName), new List<string>() { System.IO.Path.GetFileName(fileName), string.Empty });
            }
            catch (Exception ex)
            {
                DentalGUIHelper.SolverenNotification.Show(string.Format(DentalConfig.ConfigBase.Translation["OpenContainingFolder.Error.Text"], fileName, DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex)), DentalConfig.ConfigBase.Translation["OpenContainingFolder.Error.Title"], "Error.SolverenNotification");
            }
        }

        /// <summary>
        /// Shows a save dialog for a viewer object and writes it in the format taken from the
        /// chosen file name. Returns PermissionDenied when output writing is disabled and
        /// UserAborted when the dialog is cancelled. Returns UnableToOpenFileForWriting when no
        /// format can be confirmed; otherwise it returns the code from the object's save. The
        /// dialog's start folder and suggested name come from the static last directories, the
        /// object's current file name, its mesh data and its name.
        /// </summary>
        public override DentalBaseDotNet.RetVal SaveToFileWithGUIDialog(DentalBaseDotNet.ViewerObject obj, bool showErrorMessageBoxes)
        {
            //inherited version does this test too, but we do not want to open a dialog so we test early here
            if (DentalBaseDotNet.Viewer.CustomerDisableOutputWriting)
                return DentalBaseDotNet.RetVal.PermissionDenied;

            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();

            // Known custom places are added to the dialog's sidebar before the last-used
            // directories.
            var dentists  = LastKnownCustomPlaceDirs;
            foreach (var d in dentists)
                dlg.CustomPlaces.Add(d);

            try
            {
                // The last load directory is added to the sidebar and becomes the start folder
                // when it still exists; errors from the checks are ignored.
                if (!string.IsNullOrEmpty(LastGetMeshFilenamesFromDialogDir) && System.IO.Directory.Exists(LastGetMeshFilenamesFromDialogDir))
                {
                    dlg.CustomPlaces.Add(LastGetMeshFilenamesFromDialogDir);
                    dlg.InitialDirectory = LastGetMeshFilenamesFromDialogDir;
                }
            }
            catch (Exception)
            {
                //just ignore bad behavior
            }
            try
            {
                // A different last save directory is added and then becomes the start folder.
                // Example: load folder C:\a and save folder C:\b make C:\b the start folder, with
                // both in the sidebar.
                if (!string.IsNullOrEmpty(LastSaveMeshFilenamesFromDialogDir) && System.IO.Directory.Exists(LastSaveMeshFilenamesFromDialogDir) && !string.Equals(LastGetMeshFilenamesFromDialogDir, LastSaveMeshFilenamesFromDialogDir))
                {
                    dlg.CustomPlaces.Add(LastSaveMeshFilenamesFromDialogDir);
                    dlg.InitialDirectory = LastSaveMeshFilenamesFromDialogDir;
                }
            }
            catch (Exception)
            {
                //just ignore bad behavior
            }
            // The folder of the object's current file is only added to the sidebar, not made the
            // start folder. It is skipped when it matches the load directory, ignoring case.
            if (obj != null && !string.IsNullOrWhiteSpace(obj.FileName) && obj.FileName != "uninitialized_string")
            {
                try
                {
                    var dirOfOldFilename = System.IO.Path.GetDirectoryName(obj.FileName);
                    if (!string.IsNullOrWhiteSpace(dirOfOldFilename) && System.IO.Directory.Exists(dirOfOldFilename) && !string.Equals(LastGetMeshFilenamesFromDialogDir, dirOfOldFilename, StringComparison.InvariantCultureIgnoreCase))
                        dlg.CustomPlaces.Add(dirOfOldFilename);
                }
                catch (Exception)
                {
                    //just ignore bad behavior
                }
            }

            // No extension is added automatically, so the name the user typed decides the format
            // deduced after the dialog closes.
            dlg.AddExtension = false;
            dlg.DefaultExt = "";
            dlg.FilterIndex = 1;

            // The point-cloud filter is used only for an object with points, no triangles and
            // configured point-cloud extensions. Everything else, including a null object, gets
            // the 2D-image filter for Image2DPart and the mesh filter otherwise.
            if (obj == null || obj.TriangleCount > 0 || obj.PointCount == 0 || string.IsNullOrEmpty(FileDialog_SavePointCloud_Extensions))
            {
                dlg.Filter = obj is Image2DPart ? FileDialog_Save2dImage_Filter : FileDialog_SaveMesh_Filter;
                dlg.Title = obj is Image2DPart ? DentalConfig.ConfigBase.Translation.StringFormat("Save2DImageDialogTitle", (obj as Image2DPart).DisplayName) : DentalConfig.ConfigBase.Translation.StringFormat("SaveMeshDialogTitle", obj.Name);
            }
            else
            {
                // A one-entry filter in "label|patterns" form.
                dlg.Filter = DentalConfig.ConfigBase.Translation["PointCloud"] + "|" + FileDialog_SavePointCloud_Extensions;
                dlg.Title = DentalConfig.ConfigBase.Translation.StringFormat("SavePointClouldDialogTitle", obj.Name);
            }

            dlg.SupportMultiDottedExtensions = true;
            // The dialog's current FileName is the first fallback name; it is used later when the
            // suggested name cannot be probed.
            string fileNameForDefaultFilename = dlg.FileName;
            string defaultFilename = "";

            // The nullable setting falls back to ImplantPlanningMode when it is unset. When it
            // applies, a non-empty LoadToothPartFileHash_Filename from the mesh data becomes the
            // fallback name.
            if (Config.ApplicationSettings.SaveToFileDialogSuggestOldFilenameForNonCriticalObjects_AllowIfLoadToothPartFileHash_FilenameExistsAndConsiderIt.GetValueOrDefault(Config.ApplicationSettings.ImplantPlanningMode))
            {
                var hashedFilename = obj.GetMeshData_String("LoadToothPartFileHash_Filename");
                //is allowed to return null
                if (!string.IsNullOrEmpty(hashedFilename))
                    fileNameForDefaultFilename = hashedFilename;
            }

            // Builds the suggested name from the object's file name. When that is blank or the
            // "uninitialized_string" placeholder, LoadToothPartFileHash_Filename is used instead,
            // and obj.Name is the last resort.
            if ((defaultFilename == null) || (defaultFilename.Trim() == ""))
            {
                //if we still do not have a filename, we traverse older filenames
                var rememberedOldFileName = obj.FileName;

                //try to acquire a proper filename if our object has none, or even repair bad ones
                if (string.IsNullOrWhiteSpace(rememberedOldFileName) || rememberedOldFileName == "uninitialized_string")
                {
                    // Here the same nullable setting defaults to true when unset.
                    if (Config.ApplicationSettings.SaveToFileDialogSuggestOldFilenameForNonCriticalObjects_AllowIfLoadToothPartFileHash_FilenameExistsAndConsiderIt.GetValueOrDefault(true))
                    {
                        rememberedOldFileName = obj.GetMeshData_String("LoadToothPartFileHash_Filename");
                    }
                }

                //produce the very final defaultFilename to be displayed
                if (!string.IsNullOrWhiteSpace(rememberedOldFileName) && rememberedOldFileName != "uninitialized_string")
                {
                    try
                    {
                        // Only the file-name part is kept; the old directory is not part of the
                        // suggestion.
                        rememberedOldFileName = System.IO.Path.GetFileName(rememberedOldFileName);
                        // 2D images always reuse their old name; other objects only do so when the
                        // non-critical-objects setting is on.
                        if (obj is Image2DPart)
                        {
                            defaultFilename = rememberedOldFileName;
                        }
                        else if (Config.ApplicationSettings.SaveToFileDialogSuggestOldFilenameForNonCriticalObjects)
                        {
                            ToothPart tp = obj as ToothPart;
                            //avoid re-using library files - users must not override library content
                            var relativeFileName = rememberedOldFileName;
                            // The old name is considered only when LibDir_MakePathRelativeTo
                            // returns false. This keeps library files from being offered for
                            // overwriting, as the comment above says.
                            if (!Config.ApplicationSettings.LibDir_MakePathRelativeTo(ref relativeFileName))
                            {
                                // The name is reused for objects that are not ToothPart, for types
                                // that are not reconstructions, and for merged types or types
                                // saved without merging. A remaining reconstruction reuses it only
                                // when a LoadToothPartFileHash_Filename is present.
                                if ((tp == null) || (!ToothPartTypeCollection.Reconstructions.Contains(tp.PartType)) || (ToothPartTypeCollection.MergedParts.Contains(tp.PartType)) || (ToothPartTypeCollection.MergedPartsAndPartsThatAreSavedWithoutMerging.Contains(tp.PartType)))
                                {
                                    defaultFilename = rememberedOldFileName;
                                }
                                else if ((Config.ApplicationSettings.SaveToFileDialogSuggestOldFilenameForNonCriticalObjects_AllowIfLoadToothPartFileHash_FilenameExistsAndConsiderIt.GetValueOrDefault(true)) && (!string.IsNullOrWhiteSpace(obj.GetMeshData_String("LoadToothPartFileHash_Filename"))))
                                {
                                    defaultFilename = rememberedOldFileName;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while choosing the old name is only traced; the suggestion
                        // then falls back to the object's name below.
                        System.Diagnostics.Trace.WriteLine("Warning: Save dialog cannot use old filename: \"" + rememberedOldFileName + "\" for object: " + obj.ToString() + " due to Exception:" + DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
                    }
                }

                //replace characters that are not wanted in file names
                if (string.IsNullOrWhiteSpace(defaultFilename))
                {
                    // Sanitizing example: the name "Crown (12)/A" becomes "Crown__12__A". A null
                    // name leaves defaultFilename null.
                    defaultFilename = obj.Name;
                    if (defaultFilename != null)
                    {
                        defaultFilename = defaultFilename.Replace(" ", "_");
                        defaultFilename = defaultFilename.Replace("/", "_");
                        defaultFilename = defaultFilename.Replace(@"\", "_");
                        defaultFilename = defaultFilename.Replace("(", "_");
                        defaultFilename = defaultFilename.Replace(")", "_");

                        defaultFilename = defaultFilename.Replace("[", "_");
                        defaultFilename = defaultFilename.Replace("]", "_");
                        defaultFilename = defaultFilename.Replace("?", "_");
                        defaultFilename = defaultFilename.Replace("!", "_");
                        defaultFilename = defaultFilename.Replace("<", "_");
                        defaultFilename = defaultFilename.Replace(">", "_");
                        defaultFilename = defaultFilename.Replace(":", "_");
                    }
                }
            }

            try
            {
                // The suggested name is probed with File.Exists. If the probe throws, the fallback
                // name is probed in the same way, and an empty name is used when that also throws.
                System.IO.File.Exists(defaultFilename); //trigger an exception if bad characters are in it
            }
            catch (Exception)
            {
                try
                {
                    //use the previous default filename instead
                    if (fileNameForDefaultFilename != null && fileNameForDefaultFilename != "")
                        System.IO.File.Exists(fileNameForDefaultFilename); //trigger an exception if bad characters are in it

                    defaultFilename = fileNameForDefaultFilename;
                }
                catch (Exception)
                {
                    //just go with an empty filename
                    defaultFilename = "";
                }
            }

            dlg.FileName = defaultFilename;

            // The as cast gives null when there is no current application or when the main window
            // is not an IWin32Window; ShowDialog then runs with a null owner.
            var owner = System.Windows.Application.Current?.MainWindow as System.Windows.Forms.IWin32Window;
            if (dlg.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK)
            {
                // This is the name exactly as the user confirmed it, with no extension added.
                var filename = dlg.FileName; //this will be actually used

                DentalBaseDotNet.MeshFileFormat format = DentalBaseDotNet.MeshFileFormat.Undefined;
                if (format == DentalBaseDotNet.MeshFileFormat.Undefined)
                {
                    bool confirmedByFormatcolon = false;
                    // The format is deduced from the file name. With CustomerID 0, an STL result
                    // becomes Iligquarry when any filter other than the first is selected;
                    // FilterIndex counts from 1.
                    format = DentalBaseDotNet.DentalBaseNatives.DeduceMeshFileFormat(filename, true, out confirmedByFormatcolon); //needs filename as string
                    if (CustomerID == 0 && format == DentalBaseDotNet.MeshFileFormat.Stl && dlg.FilterIndex > 1)
                    {
                        format = DentalBaseDotNet.MeshFileFormat.Iligquarry;
                    }
                    // A format that is undefined or not confirmed by the deduction stops the save.
                    // The message key is built from the enum name, for example
                    // "ErrorSavingMeshToFile_UnableToOpenFileForWriting".
                    if (format == DentalBaseDotNet.MeshFileFormat.Undefined || confirmedByFormatcolon == false)
                    {
                        if (showErrorMessageBoxes)
                        {
                            DentalConfig.SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation.StringFormat("ErrorSavingMeshToFile_" + DentalBaseDotNet.RetVal.UnableToOpenFileForWriting, filename), DentalConfig.ConfigBase.Translation["ErrorSavingFile"], System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        }
                        return DentalBaseDotNet.RetVal.UnableToOpenFileForWriting;
                    }
                }

                // open hourglass
                using (DentalBaseDotNet.HourGlassHolder holder = new DentalBaseDotNet.HourGlassHolder())
                {
                    // save to file
                    var rc = obj.SaveToFileByUser(format, filename);

                    // close hourglass
                    holder.Dispose();

                    // A user abort during writing returns at once, with no message and no change
                    // to the remembered directory or file name.
                    if (rc == DentalBaseDotNet.RetVal.UserAborted)
                    {
                        return rc;
                    }
                    else if (rc != DentalBaseDotNet.RetVal.Success)
                    {
                        // Other failures are traced and, when showErrorMessageBoxes is set, shown
                        // with a message key built from the return code.
                        System.Diagnostics.Trace.WriteLine("Save to file failed with error code: " + rc);
                        if (rc != DentalBaseDotNet.RetVal.UserAborted)
                            if (showErrorMessageBoxes)
                            {
                                DentalConfig.SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation.StringFormat("ErrorSavingMeshToFile_" + rc, filename), DentalConfig.ConfigBase.Translation["ErrorSavingFile"], System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                            }
                    }
                    else
                    {
                        // Only after a successful save are the save directory and the object's
                        // file name updated. The next dialog then starts in this folder and
                        // suggests this name.
                        LastSaveMeshFilenamesFromDialogDir = System.IO.Path.GetDirectoryName(filename);
                        obj.FileName = filename; //so following calls cannot have a wrong builtinfilename
                    }
                    return rc;
                }
            }
            else
            {
                // Cancelling the dialog returns UserAborted without writing anything.
                return DentalBaseDotNet.RetVal.UserAborted;
            }
        }

        /// <summary>
        /// Replaces the scale settings with a default instance coloured from configuration, then
        /// adjusts the grid colours to the background. The assignment must come before the
        /// adjustment, which reads ScaleSettings and overwrites the grid colours when auto-adjust
        /// is on.
        /// </summary>
        public void ResetScaleSettings()
        {
            DentalBaseDotNet.ScaleSettings settings = new DentalBaseDotNet.ScaleSettings();
            ApplyScaleSettingsFromConfig(settings);
            ScaleSettings = settings;
            AdjustViewerGridColorToBackgroundColor();
        }

        /// <summary>
        /// Reads the four scale and grid colours from configuration into the given instance. The
        /// fallbacks are white, except the scale background, which falls back to black.
        /// </summary>
        public static void ApplyScaleSettingsFromConfig(DentalBaseDotNet.ScaleSettings settings)
        {
            settings.ScaleForegroundColor = Config.ColorParams.GetColorFromXamlOrConfig("MainScaleForegroundColor", System.Drawing.Color.White);
            settings.ScaleBackgroundColor = Config.ColorParams.GetColorFromXamlOrConfig("MainScaleBackgroundColor", System.Drawing.Color.Black);
            settings.GridColor = Config.ColorParams.GetColorFromXamlOrConfig("MainScaleGridColor", System.Drawing.Color.White);
            settings.GridCMColor = Config.ColorParams.GetColorFromXamlOrConfig("MainScaleGridCMColor", System.Drawing.Color.White);
        }

        /// <summary>
        /// Each call moves one step through a cycle: off, scale on, grid on, drawn in foreground,
        /// then all three off again. The current instance is changed in place, the three flags are
        /// written to application settings, and the instance is assigned back to ScaleSettings.
        /// </summary>
        public void SwitchScaleSettingsModes()
        {
            DentalBaseDotNet.ScaleSettings settings = ScaleSettings;
            ApplyScaleSettingsFromConfig(settings);
            if (!settings.Enabled)
            {
                // turn scale on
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
            //updates an application setting in config-file, this is catched by the viewer itself
            Config.ApplicationSettings.VisualizeScaleInViewer = settings.Enabled;
            Config.ApplicationSettings.VisualizeScaleInViewerWithGrid = settings.GridEnabled;
            Config.ApplicationSettings.DrawViewerGridInForeground = settings.DrawInForeground;

            ScaleSettings = settings;
        }

        /// <summary>
        /// Does nothing unless auto-adjust is enabled. The base grid colours are read from
        /// configuration on every call rather than from the current settings, so repeated calls do
        /// not compound the adjustment. Each colour is brought to the configured contrast ratio
        /// against BackColor.
        /// </summary>
        public void AdjustViewerGridColorToBackgroundColor()
        {
            if (Config.ApplicationSettings.ViewerGridColorAutoAdjustToBackgroundColor)
            {
                var gridColor = Config.ColorParams.GetColorFromXamlOrConfig("MainScaleGridColor", System.Drawing.Color.White);
                var cmGridColor = Config.ColorParams.GetColorFromXamlOrConfig("MainScaleGridCMColor", System.Drawing.Color.White);

                var settings = ScaleSettings;
                settings.GridColor = DentalConfig.Utils.ColorUtil.GetLuminanceAdjustedColorForBackground(BackColor, gridColor, Config.ApplicationSettings.ViewerGridColorAutoAdjustTargetContrastRatio);
                settings.GridCMColor = DentalConfig.Utils.ColorUtil.GetLuminanceAdjustedColorForBackground(BackColor, cmGridColor, Config.ApplicationSettings.ViewerGridColorAutoAdjustTargetContrastRatio);
                ScaleSettings = settings;
            }
        }

        /// <summary>
        /// The base class always answers false; a subclass can override this for scenes that are
        /// never displayed.
        /// </summary>
        public virtual bool IsTemporaryOrBackgroundThreadSceneThatWillNeverBeShown
        {
            get
            {
                return false;
            }
        }

		/// <summary>
		/// Empty override: adds nothing to the context menu.
		/// </summary>
		protected override void CreateContextMenuHook(ContextMenuStrip strip, List<DentalBaseDotNet.ObjectPartInfo> underCursor)
		{
		}

        /// <summary>
        /// Registers a task in the scene's collection of tasks awaited before the scene is cleared;
        /// the methods below remove, count or wait on the same collection.
        /// </summary>
        public void BackgroundTaskOnSceneToAwaitBeforeClearSceneAdd(System.Threading.Tasks.Task task)
        {
            _backgroundTaskOnSceneToAwaitBeforeClearScene.Add(task);
        }

        /// <summary>
        /// Returns the collection's result for the removal unchanged.
        /// </summary>
        public bool BackgroundTaskOnSceneToAwaitBeforeClearSceneRemove(System.Threading.Tasks.Task task)
        {
            return _backgroundTaskOnSceneToAwaitBeforeClearScene.Remove(task);
        }

        /// <summary>
        /// Returns the collection's wait result unchanged, with the same bool? meaning as
        /// WaitAllSync.
        /// </summary>
        public System.Threading.Tasks.Task<bool?> BackgroundTaskOnSceneToAwaitBeforeClearSceneWaitAllAsync(TimeSpan timeout)
        {
            return _backgroundTaskOnSceneToAwaitBeforeClearScene.WaitAllAsync(timeout);
        }

        public bool? BackgroundTaskOnSceneToAwaitBeforeClearSceneWaitAllSync(TimeSpan timeout)
        {
            return _backgroundTaskOnSceneToAwaitBeforeClearScene.WaitAllSync(timeout);
        }

        public int BackgroundTaskOnSceneToAwaitBeforeClearSceneCount
        {
            get { return _backgroundTaskOnSceneToAwaitBeforeClearScene.Count; }
        }

        /// <summary>
        /// Mouse presses, mouse moves and key presses all mark the user as active before the base
        /// viewer handles them.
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

        /// <summary>
        /// Explicit IScene members that return the base control's Container and
        /// AccessibilityObject.
        /// </summary>
        System.ComponentModel.IContainer IScene.Container
        {
            get { return base.Container; }
        }

        AccessibleObject IScene.AccessibilityObject
        {
            get { return base.AccessibilityObject; }
        }
    }
}
