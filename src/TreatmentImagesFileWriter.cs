/*
 * Writes a ".treatmentImages" XML file that describes the 2D photos of a jaw and its smile-design
 * helpers, and saves a JPEG copy of each photo next to it. ExportTreatmentImages fills a
 * TreatmentImages object with save metadata, FOV and mouth-shading settings, and per-image
 * corners, boundary curves and view axes, plus helper geometry. Every point and direction goes
 * through the inverse of the jaw's tilt matrix when one is set. Bitmaps are kept in a dictionary
 * keyed by content hash, written through SaveSingleTreatmentImageToFile (which asks the user when
 * an existing JPEG differs), and disposed at the end. After the photos are written, helper image
 * references are rewritten and the object is serialized; the path helpers map stored image names
 * to files and back.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using welnodor.Maintenance;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Media;
using System.Xml.Serialization;
using Image = ProjectFileXML.Image;

namespace EvreNor
{
    /// <summary>
    /// Holds no fields and every member is static, so data moves only through parameters and the
    /// two local dictionaries built in ExportTreatmentImages.
    /// </summary>
    public class TreatmentImagesFileWriter
    {
        // Tries to convert some Filename in string format into a full path and filename (System.IO format)
        // The following inputs are supported:

        // - Filename is absolute (rooted in filesystem) --> Return that exact file, or the file of the same name in the treatmentImageDirectory
        // - Filename is relative --> Return the file relative to the treatmentImageDirectory

        // If file does not exist, returns null


        public static string GetSHA1Hash(string pathName)
        {
            // Passes the path unchanged to PritaTrajectFileWriter.GetSHA1Hash, so the hash text
            // has whatever format that method produces.
            return PritaTrajectFileWriter.GetSHA1Hash(pathName);
        }
        public static string GetSHA1Hash(Stream str)
        {
            // Stream variant of the same forwarding; how the stream is read and where it is left
            // is decided by the called method.
            return PritaTrajectFileWriter.GetSHA1Hash(str);
        }

        /// <summary>
        /// Example with treatmentImageDirectory "D:\proj": "C:\old\a.jpg" is returned as is when
        /// that file exists; otherwise "D:\proj\a.jpg" is returned if present, else null. The
        /// relative "img\a.jpg" gives "D:\proj\img\a.jpg" only when that file exists.
        /// </summary>
        public static string GetFullImage2DFileNamePathIfExistsOrNull(string Filename, string treatmentImageDirectory)
        {
            string Output = Filename;
            // Null, empty or whitespace-only names return null before any filesystem access.
            if (string.IsNullOrWhiteSpace(Output)) return null;

            // Filename is valid TreatmentImage Filename... Unfortunately we know the standard but we do not know what kinds of values the Importer will throw at us...

            if (Path.IsPathRooted(Filename))
            {
                // Yeah we know it is rooted. It could be any working directory path with Filename including.

                Output = Path.GetFullPath(Output);

                // We check: If not replaced by full path, the imageFileNameNew would have been the same as before as the directory did probably not exist anymore (might be that the directory exists, but we just cannot access this directory)

                if (!FileUtil.DirectoryExistsWithTimeout(Path.GetDirectoryName(Output)) || !File.Exists(Output))
                {
                    // OK maybe it is trying to locate this file for us
                    string OutputPossibleTreatmentImagesDir = Path.Combine(treatmentImageDirectory, Path.GetFileName(Output));
                    // The fallback keeps only the file name, so any subfolders of the rooted path
                    // are dropped when looking in the treatment image directory.
                    if (File.Exists(OutputPossibleTreatmentImagesDir)) Output = OutputPossibleTreatmentImagesDir;
                    else return null; // The Filename was not trivially found.
                }
            }
            else
            {
                // Relative path
                // We assume now that this file might be in the directory of the treatment image directory...

                Output = Path.GetFullPath(Path.Combine(treatmentImageDirectory, Filename));
                // Relative names are resolved against treatmentImageDirectory, and GetFullPath
                // collapses ".." segments, so "..\a.jpg" resolves to the parent folder.
                if (!File.Exists(Output)) return null;
            }


            return Output;
        }

        /// <summary>
        /// Resolves like the read variant but without existence checks or fallback, so the result
        /// may name a file that does not exist yet; SaveSingleTreatmentImageToFile uses it to
        /// choose the JPEG target.
        /// </summary>
        public static string GetFullImage2DFileNamePathForWritingPurposes(string Filename, string treatmentImageDirectory)
        {
            string Output = Filename;
            // Blank input returns null here, and that null is what the caller then passes on to
            // File.Exists.
            if (string.IsNullOrWhiteSpace(Output)) return null;

            // Filename is valid TreatmentImage Filename... Unfortunately we know the standard but we do not know what kinds of values the Importer will throw at us...

            if (Path.IsPathRooted(Filename))
            {
                // Yeah we know it is rooted. It could be any working directory path with Filename including.

                Output = Path.GetFullPath(Output);
            }
            else
            {
                // Relative path
                Output = Path.GetFullPath(Path.Combine(treatmentImageDirectory, Filename));
            }


            return Output;
        }

        /// <summary>
        /// Produces the form stored in the XML Filename: a bare name, a path relative to
        /// treatmentImageDirectory, or an exception. Example with directory "D:\proj": "a.jpg" is
        /// returned as is; "D:\Proj\sub\a.jpg" matches the prefix case-insensitively, Substring(7)
        /// leaves "\sub\a.jpg", and TrimStart yields "sub\a.jpg".
        /// </summary>
        public static string GetAdjustedFileNamePathForWritingToXmlPurposes(string Filename, string treatmentImageDirectory)
        {
            // Only null and empty return null; a whitespace-only name goes on to the checks below.
            if (string.IsNullOrEmpty(Filename)) return null;

            // Just a filename only? Good..!
            if (Path.GetFileName(Filename) == Filename) return Filename;
            
            // The directory is compared with trailing separators removed and a single backslash
            // appended, so only backslash-separated paths take this shortcut; others go through
            // GetFullPath and MakePathRelativeTo.
            if (Filename.ToLowerInvariant().StartsWith(treatmentImageDirectory.TrimEnd('/', '\\').ToLowerInvariant() + "\\"))
            {
                // Remove the treatment image directory from the filename
                return Filename.Substring(treatmentImageDirectory.Length).TrimStart('/', '\\');
            }

            // A relative name that has folders is made absolute against the process working
            // directory at this point, not against treatmentImageDirectory.
            Filename = Path.GetFullPath(Filename);

            // MakePathRelativeTo rewrites Filename in place through ref and reports success; a
            // false result throws, which ExportTreatmentImages catches and turns into a false
            // return.
            if (!ConfigBase.MakePathRelativeTo(ref Filename, treatmentImageDirectory))
            {
                throw new Exception("GetFullImage2DFileNamePathForWritingToXmlPurposes got a Filename that cannot be made relative to the Directory");
            }
            
            return Filename;
        }

        /// <summary>
        /// Gathers the jaw's Image2D parts that really are Image2DPart and all SmileDesignHelper
        /// parts, then forwards with overwrite as forceOverwrite. With no images it returns false
        /// before any dialog or file is touched.
        /// </summary>
        public static bool ExportTreatmentImages(Jaw jaw, Scene scene, string newProjectFileName, bool overwrite = false)
        {
            // Parts typed Image2D whose class is not Image2DPart are filtered out here, so they
            // never reach the export.
            var Images = jaw.AllPartsOfType(new ToothPartTypeCollection(ToothPartType.Image2D)).Where(p => p is Image2DPart).Cast<Image2DPart>().ToList();
            var helpers = jaw.AllPartsOfType(ToothPartType.SmileDesignHelper);

            if (Images == null || Images.Count == 0) return false;

            return ExportTreatmentImages(jaw, Images, helpers, scene, newProjectFileName, overwrite);
        }

        /// <summary>
        /// Returns false for an empty list, a failed photo write or a cancelled dialog. Exceptions
        /// are passed to ErrorReporting.HandleException and not rethrown, and false is returned.
        /// </summary>
        public static bool ExportTreatmentImages(Jaw jaw, List<Image2DPart> images, List<ToothPart> helpers, Scene scene, string newProjectFileName, bool forceOverwrite = false)
        {

            // Key is the 28-character Base64 form of the 20-byte SHA-1 from GetImageHash. Images
            // with identical encoded bytes share one bitmap, which is still written once per image
            // under each image's own filename.
            IDictionary<string, Bitmap> outputImageBitmaps = new Dictionary<string, Bitmap>();
            // Links each XML image to its source part, so the Save As branch can rebuild names
            // from the part's FileName and UpdateHelperFilenames can find the name finally stored.
            IDictionary<ProjectFileXML.Image, Image2DPart> xmlImageToImage2DPartMap = new Dictionary<ProjectFileXML.Image, Image2DPart>();

            try
            {
                // A bare file name falls back to the project directory: "case1.scene" becomes
                // jaw.ProjectDir + "\case1.treatmentImages" on the next line.
                string newTreatmentImageDirectory = Path.GetDirectoryName(newProjectFileName) == "" ? jaw.ProjectDir : Path.GetDirectoryName(newProjectFileName);
                // From here on newProjectFileName is the .treatmentImages path; the photo name
                // prefix, the overwrite check, the dialogs and the serialization target all depend
                // on this replacement.
                newProjectFileName = newTreatmentImageDirectory + "\\" + Path.GetFileNameWithoutExtension(newProjectFileName) + ".treatmentImages";

                // Logs the export with the final target path before any work that can fail.
                ErrorReporting.AddSessionEvent("ExportTreatmentImages(FileName=\"" + newProjectFileName + "\")");
                SolverenAppInfo.StatisticsLogUsage("ExportTreatmentImages");

                ProjectFileXML.TreatmentImages tm = new ProjectFileXML.TreatmentImages();
                tm.GeneratedBy = Config.ApplicationSettings.VendorProductName;
                tm.GeneratedByStaticInfo = ErrorReporting.GetMetaData("ErrorReportingStaticInfo");
                tm.GeneratedByProductName = ErrorReporting.GetMetaData("ProductName");
                tm.GeneratedByEngineBuildString = ErrorReporting.GetMetaData("EngineBuildString");

                var now = DateTime.Now;
                // Local time is stored to the minute (12 digits) and UTC to the second (14
                // digits); the invariant culture keeps digits and calendar independent of the
                // user's locale.
                tm.SaveTime = now.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture);
                tm.SaveTimeUtc = now.ToUniversalTime().ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                // Only the Build component of the entry assembly's version is stored.
                tm.EngineBuild = Assembly.GetEntryAssembly().GetName().Version.Build;

                // Export the data in treatment image coordinates (with fovCorrectedTransform) instead of regarding the other data like scans, jaw images etc (Textures etc)
                bool UseFovCorrectedTransformForTreatmentImageOutput = true;

                // Stays identity unless the jaw has a finite, non-identity tilt matrix. Then its
                // inverse maps scene coordinates back to treatment-image coordinates, and
                // MatrixToScene keeps the original so a reader can map forward again.
                Matrix4 fovCorrectedTransform = Matrix4.Identity;
                if (UseFovCorrectedTransformForTreatmentImageOutput && jaw != null)
                {
                    var TiltProjectMatrix = jaw.TiltProjectMatrix;
                    tm.MatrixToScene = TiltProjectMatrix;

                    if (!TiltProjectMatrix.isNaN_Or_Infinity && !TiltProjectMatrix.isIdentity) fovCorrectedTransform = TiltProjectMatrix.Inverse();
                }


                if (jaw != null)
                {
                    var fovSettings = jaw.smileDesignSettings?.fovSettings;
                    if (fovSettings != null)
                    {
                        tm.DistanceToCamera = fovSettings.DistanceToCamera;
                        tm.FovFrontDepth = fovSettings.FovFrontDepth;

                        tm.FovReferenceWidth = fovSettings.FovReferenceWidth;
                        tm.FovReferenceValue = fovSettings.FovReferenceValue;

                        // Focal point and rotation center are optional and are set only when
                        // present; they are multiplied as points, so translation applies, while
                        // directions below use MultDirMatrix.
                        if (fovSettings.FovFocalPoint != null) tm.FovFocalPoint = fovCorrectedTransform * fovSettings.FovFocalPoint.Value;
                        if (fovSettings.RotationCenter != null) tm.RotationCenter = fovCorrectedTransform * fovSettings.RotationCenter.Value;

                    }
                    if (jaw.smileDesignSettings?.mouthShadingSettings != null)
                    {
                        tm.MouthShadingFalloffDistance = jaw.smileDesignSettings.mouthShadingSettings.FalloffDistance;
                        tm.MouthShadingStartOffset = jaw.smileDesignSettings.mouthShadingSettings.StartOffset;
                        tm.MouthShadingMaxDarkening = jaw.smileDesignSettings.mouthShadingSettings.MaxDarkening;
                        tm.MouthShadingGingivaSpecular = jaw.smileDesignSettings.mouthShadingSettings.GingivaSpecular;
                        tm.MouthShadingCompensateFovOffset = jaw.smileDesignSettings.mouthShadingSettings.CompensateFovOffset;
                        // An empty color writes the configured default name; otherwise
                        // ColorTranslator.ToHtml gives a known color's name or a "#RRGGBB" string.
                        tm.MouthShadingAmbientColorName = (jaw.smileDesignSettings.mouthShadingSettings.AmbientColor.IsEmpty)
                            ? Config.ApplicationSettings.SmileDesignMouthShadingAmbientColorNameDefaultValue
                                : ColorTranslator.ToHtml(jaw.smileDesignSettings.mouthShadingSettings.AmbientColor);
                        // Shininess is written only inside this block, so it is absent whenever
                        // the mouth shading settings are null.
                        tm.Shininess = jaw.smileDesignSettings.Shininess;
                    }

                    tm.GeneratedForProjectName = jaw.ProjectName;
                    // The last saved scene name wins; the loaded scene name is used only when no
                    // save name is set.
                    tm.GeneratedForSceneFileName = (!string.IsNullOrWhiteSpace(jaw.LastSceneSavedFileName)) ? jaw.LastSceneSavedFileName : jaw.LastSceneLoadedFileName;
                    tm.GeneratedForProjectGUID = jaw.ProjectGUID;
                    tm.GeneratedForDesignGUID = jaw.DesignGUID;

                    // The color definition is written only when the setting is on, smile design
                    // was started at least once, and at least one color exists.
                    if (Config.ApplicationSettings.ExportTreatmentImagesWriteSmileDesignColorDefinition && jaw.SmileDesignWasStartedOnce == true
                        && jaw.smileDesignSettings != null && jaw.smileDesignSettings.colors != null && jaw.smileDesignSettings.colors.Count > 0)
                    {
                        var colorSetKeyValues = jaw.smileDesignSettings.colors;

                        ProjectFileXML.SmileDesignColorDefinition colorSet = new ProjectFileXML.SmileDesignColorDefinition();
                        colorSet.SmileDesignColors = new List<ProjectFileXML.ColorWithKeyword>();

                        // Keys are sorted so the XML lists colors in the same order on every
                        // export, independent of dictionary order.
                        foreach (var k in colorSetKeyValues.Keys.OrderBy(k => k))
                        {
                            colorSet.SmileDesignColors.Add(new ProjectFileXML.ColorWithKeyword()
                            {
                                Keyword = k,
                                Color = DentalConfig.ColorProvider.GetColorHTML(colorSetKeyValues[k])
                            });
                        }
                        tm.ToothColorSmileDesign = colorSet;
                    }
                }


                // An empty list returns false here, before any bitmap is created or any dialog
                // appears.
                if (images.Count > 0) tm.Images = new List<ProjectFileXML.Image>();
                else return false; // Nothing to export

                foreach (Image2DPart v in images)
                {
                    // Null parts and parts without triangles are skipped silently and do not
                    // appear in the XML.
                    if (v == null || v.TriangleCount == 0) continue;

                    // We do not want to export children or clipped images
                    if (v.ParentImage != null && images.Contains(v.ParentImage)) continue;

                    // Each exported image starts with an empty curve list, so the XML holds a list
                    // even when no boundary is found.
                    ProjectFileXML.Image t = new ProjectFileXML.Image();
                    t.BoundaryCurves = new List<ProjectFileXML.ImageBoundaryCurve>();

                    #region Image Filename
                    // When exporting the photos with the project file name as prefix
                    if (Config.ApplicationSettings.ExportTreatmentImagesPhotosWithProjectName
                        && !Path.GetFileNameWithoutExtension(v.FileName).Contains(Path.GetFileNameWithoutExtension(newProjectFileName)))
                    {
                        // With the prefix option the name becomes "<project>-<photo>.jpg" in the
                        // target directory, reduced to a bare name by the adjust call. Example:
                        // project "case1" and photo "C:\x\smile.png" give "case1-smile.jpg". The
                        // Contains check avoids a second prefix when the photo name already has
                        // it.
                        t.Filename = GetAdjustedFileNamePathForWritingToXmlPurposes(Path.GetDirectoryName(newProjectFileName) + "\\" + Path.GetFileNameWithoutExtension(newProjectFileName) + "-" + Path.GetFileNameWithoutExtension(v.FileName) + ".jpg", newTreatmentImageDirectory);
                    }
                    else
                    {
                        // Otherwise only the photo's stem plus ".jpg" is kept; the source folder
                        // is dropped, and the extension is replaced because photos are always
                        // saved as JPEG.
                        t.Filename = Path.GetFileNameWithoutExtension(v.FileName) + ".jpg";
                    }
                    #endregion Image Filename
                    #region Base Parameters (Image Name, isRegisteredToJawScanData, GetTexture, Hashing)
                    
                    t.DisplayName = v.NameOverrideForDisplay;

                    // Was there a registration with the scan data?
                    t.IsRegisteredToJawScanData = (v.AlignedToGeometry);

                    // Get Graphical Data (and save it to a bitmap object if not done so before)
                    Bitmap outputImageBitmap = ITexture.SaveToBitmap(v.GetTexture(0), false);
                    // A null or zero-sized bitmap shows a message naming the photo, and the image
                    // is left out of the XML while the export goes on.
                    if (outputImageBitmap == null || outputImageBitmap.Width == 0 || outputImageBitmap.Height == 0)
                    {
                        SolverenMessageBox.Show(
                            ConfigBase.Translation["TreatmentImages.ErrorSavingBitmapFile.Caption"]
                            + (outputImageBitmap == null ? ConfigBase.Translation["TreatmentImages.ErrorSavingBitmapFile.BitmapNullError"] : ConfigBase.Translation["TreatmentImages.ErrorSavingBitmapFile.WrongSizeError"])
                            + v.FileName, ConfigBase.Translation["TreatmentImages.ErrorSavingBitmapFile.Caption"]);
                        continue;
                    }

                    // https://stackoverflow.com/questions/3831415/c-sharp-net-compare-images-jpgs-headers-arent-including-their-creation-dates
                    string outputImageBitmapHash = GetImageHash(outputImageBitmap);
                    // The hash on the XML image is later the key to find its bitmap and to compare
                    // against an existing file on disk.
                    t.imageHash = outputImageBitmapHash;
                    // Only the first bitmap seen for a given hash is stored; later images with the
                    // same hash reuse it when written.
                    if (!outputImageBitmaps.ContainsKey(outputImageBitmapHash))
                    {
                        // Keep the bitmap for later; usually we export only once, but in UI we export it twice (with and without overwriting -> second time only when User selected another location for output)
                        outputImageBitmaps.Add(outputImageBitmapHash, outputImageBitmap);
                    }

                    #endregion Base Parameters (Image Name, isRegisteredToJawScanData, GetTexture, Hashing)
                    #region SmileDesignRes (Transform, For UpperJaw, Corners)
                    // Transform this image to fit to the according treatment image according to the scene
                    t.ApplyImage2DToArticulatorCoordinateSystem = false;
                    // Both flags are written as false for every exported image.
                    t.AutodetectDepth = false;
                    // The same flag that chose fovCorrectedTransform is passed, so corners land in
                    // the same coordinate system as every other exported point.
                    v.CalculateCornersForOutputToTreatmentImageCoordinateSystem(out t.TopLeft, out t.BottomLeft, out t.TopRight, out t.BottomRight, UseFovCorrectedTransformForTreatmentImageOutput, jaw, true);
                    int roundDecimal = Config.ApplicationSettings.ExportTreatmentImagesRoundDecimals;
                    // A negative setting turns rounding off; 0 or more rounds the corner
                    // coordinates to that many decimals.
                    if (roundDecimal >= 0) t.RoundImageCoordinatesToDecimals(roundDecimal);

                    t.EyeLeftLocation = v.GetMeshData_Point("SmileDesign.EyeLeftLocation", true);
                    // Eye points are stored only when the part has them, and are mapped only when
                    // the transform is not identity.
                    if (t.EyeLeftLocation != null && !fovCorrectedTransform.isIdentity) t.EyeLeftLocation = fovCorrectedTransform * t.EyeLeftLocation.Value;

                    t.EyeRightLocation = v.GetMeshData_Point("SmileDesign.EyeRightLocation", true);
                    if (t.EyeRightLocation != null && !fovCorrectedTransform.isIdentity) t.EyeRightLocation = fovCorrectedTransform * t.EyeRightLocation.Value;
                    
                    // Output wording
                    if (v.GetMeshData_Int("SmileDesign.RetractedImage") == 1) t.ImageType = "SmileImageRetracted";
                    else if (v.GetMeshData_Int("SmileDesign.SmileImage") == 1) t.ImageType = "SmileImage";
                    else if (v.GetMeshData_Int("SmileDesign.RealisticPreviewImage.InitialRestorative") == 1) t.ImageType = "RealisticPreviewImage.InitialRestorative";
                    else if (v.GetMeshData_Int("SmileDesign.RealisticPreviewImage.AlignmentRestorative") == 1) t.ImageType = "RealisticPreviewImage.AlignmentRestorative";
                    else if (v.GetMeshData_Int("SmileDesign.RealisticPreviewImage.AlignmentOnly") == 1) t.ImageType = "RealisticPreviewImage.AlignmentOnly";
                    else if (v.GetMeshData_Int("SmileDesign.RealisticPreviewImage") == 1) t.ImageType = "RealisticPreviewImage";
                    else 
                        if (v.GetMeshData_Int("SmileDesign.CutoutImage") == 1) continue; // Cutout images are skipped
                        else t.ImageType = "None";

                    // The ImageType checks above run in a fixed order and the first flag equal to
                    // 1 wins. A part with none of them but CutoutImage set is skipped entirely.
                    // The preview hash is copied only for the plain RealisticPreviewImage flag,
                    // not for its three variants.
                    if (v.GetMeshData_Int("SmileDesign.RealisticPreviewImage") == 1) t.RealisticPreviewImageHash = v.GetMeshData_String("SmileDesign.RealisticPreviewImage.Hash");

                    #endregion SmileDesignRes (Transform, For UpperJaw, Corners)
                    #region - 3 View Directions

                    // Axis 2 serves as the fallback view direction below, and axes 0 and 1 as its
                    // X and Y axes.
                    Vec3[] imageAxes = v.ImageAxesInWorldCoordinateSystem;
                    // Part-to-world followed by the FOV correction; it moves 3D boundary points
                    // into the exported system after their pixel coordinates have been taken.
                    Matrix4 cameraTransformWaC = v.MatrixToWorld * fovCorrectedTransform;
                    Matrix4 image2dPixelTransform = v.Image2DMatrixFromLocalCoordinatesToPixelCoordinates;

                    #region Get Boundaries

                    // Only the longest boundary is exported as the outline. A part without a
                    // boundary gets no curves, and its clipped parts are not exported either.
                    MeshWay boundary = MeshWay.GetLongestBoundary(v);
                    if (boundary != null && boundary.Count > 0)
                    {
                        ProjectFileXML.ImageBoundaryCurve bc = new ProjectFileXML.ImageBoundaryCurve();
                        bc.BoundaryType = "OuterImageBoundary";
                        bc.BoundaryCurve = boundary.Points;

                        // Pixel coordinates are computed from the untransformed points, so this
                        // block must run before the TransformPoints call below; a zero or
                        // non-finite pixel matrix leaves BoundaryCurve2D unset.
                        if (!image2dPixelTransform.isNaN_Or_Infinity && !image2dPixelTransform.isZero && bc.BoundaryCurve != null)
                        {
                            List<ProjectFileXML.ImagePoint> pixelImagePoints = new List<ProjectFileXML.ImagePoint>();

                            foreach (Vec3 p in bc.BoundaryCurve)
                            {
                                Vec3 PixelCoord = image2dPixelTransform * p;
                                ProjectFileXML.ImagePoint imagePoint = new ProjectFileXML.ImagePoint() { X = PixelCoord.x, Y = PixelCoord.y };
                                pixelImagePoints.Add(imagePoint);
                            }

                            bc.BoundaryCurve2D = pixelImagePoints;
                        }

                        // TransformPoints converts the outline points in place into the exported
                        // coordinate system.
                        cameraTransformWaC.TransformPoints(bc.BoundaryCurve);
                        t.BoundaryCurves.Add(bc);

                        // Each clipped part adds one curve, but only when its boundary has more
                        // than two points, a stricter test than the outline's non-empty check.
                        foreach (Image2DPart clippedImage in v.ClippedParts)
                        {
                            ProjectFileXML.ImageBoundaryCurve cbc = new ProjectFileXML.ImageBoundaryCurve();

                            MeshWay cBoundary = MeshWay.GetLongestBoundary(clippedImage);

                            if (cBoundary != null && cBoundary.Count > 2)
                            {
                                // The type is "MouthCutOut" only when the parent is a smile image;
                                // for other images the clipped curve keeps no BoundaryType.
                                if (v.GetMeshData_Int("SmileDesign.SmileImage") == 1)
                                {
                                    cbc.BoundaryType = "MouthCutOut";
                                }

                                Vec3 SourceOrigin;
                                CPlane sourcePlane = v.Get2DImageAxesOrientedPlaneInWorldCoordinateSystem(out SourceOrigin);

                                Vec3 DestinationOrigin;
                                CPlane destinationPlane = clippedImage.Get2DImageAxesOrientedPlaneInWorldCoordinateSystem(out DestinationOrigin);

                                if (destinationPlane.IsValid && sourcePlane.IsValid)
                                {
                                    Vec3 normal = sourcePlane.Normal;
                                    Vec3 direction = normal;
                                    // The offset between the two plane origins is projected onto
                                    // the source normal. Example: normal (0,0,1) and origin offset
                                    // (3,4,2) give (0,0,2). It is stored, direction-mapped, only
                                    // when finite and longer than 0.0001.
                                    Vec3 displacementVector = direction * (DestinationOrigin - SourceOrigin).Dot(normal);

                                    if (!displacementVector.isNaN_Or_Infinity && !displacementVector.isAlmostZero_SinglePrecision() && displacementVector.Length > 0.0001)
                                        cbc.DisplacementVector = fovCorrectedTransform.MultDirMatrix(displacementVector);
                                }

                                // The clipped part's own pixel matrix is used, so its 2D points
                                // refer to that part's image pixels.
                                Matrix4 image2dPixelTransform2 = clippedImage.Image2DMatrixFromLocalCoordinatesToPixelCoordinates;
                                cbc.BoundaryCurve = cBoundary.Points;

                                if (!image2dPixelTransform2.isNaN_Or_Infinity && !image2dPixelTransform2.isZero && cbc.BoundaryCurve != null)
                                {
                                    List<ProjectFileXML.ImagePoint> pixelImagePoints2 = new List<ProjectFileXML.ImagePoint>();

                                    foreach (Vec3 p in cbc.BoundaryCurve)
                                    {
                                        Vec3 PixelCoord = image2dPixelTransform2 * p;
                                        ProjectFileXML.ImagePoint imagePoint = new ProjectFileXML.ImagePoint() { X = PixelCoord.x, Y = PixelCoord.y };
                                        pixelImagePoints2.Add(imagePoint);
                                    }

                                    cbc.BoundaryCurve2D = pixelImagePoints2;
                                }

                                cameraTransformWaC.TransformPoints(cbc.BoundaryCurve);
                                t.BoundaryCurves.Add(cbc);
                            }
                        }                  
                    }

                    #endregion Get Boundaries
                    #region Vectors (View Direction, Focal, DistanceToCamera) (Stored in CameraTransform, and given directly by Import exceptionally)

                    // A missing stored direction becomes the zero vector, and MultDirMatrix keeps
                    // zero as zero, so the check below still detects it after the transform.
                    t.ViewDirection = fovCorrectedTransform.MultDirMatrix(v.GetMeshData_Direction("SmileDesign.ViewDirection", true) ?? Vec3.Zero);
                    if (t.ViewDirection == Vec3.Zero) // No ViewDirection stored, We need to improvise...
                    {
                        // In the fallback all three vectors come from the part's image axes, so
                        // they stay consistent with each other.
                        t.ViewDirection = fovCorrectedTransform.MultDirMatrix(imageAxes[2]);
                        t.ViewAxisX = fovCorrectedTransform.MultDirMatrix(imageAxes[0]);
                        t.ViewAxisY = fovCorrectedTransform.MultDirMatrix(imageAxes[1]);
                    }
                    else
                    {
                        // Stored axes are used as is; an axis missing from the mesh data is
                        // exported as a zero vector.
                        t.ViewAxisX = fovCorrectedTransform.MultDirMatrix(v.GetMeshData_Direction("SmileDesign.ViewAxisX", true) ?? Vec3.Zero);
                        t.ViewAxisY = fovCorrectedTransform.MultDirMatrix(v.GetMeshData_Direction("SmileDesign.ViewAxisY", true) ?? Vec3.Zero);
                    }

                    t.FovFocalPoint = v.GetMeshData_Point("SmileDesign.FovFocalPoint", true);
                    if (t.FovFocalPoint != null && !fovCorrectedTransform.isIdentity) t.FovFocalPoint = fovCorrectedTransform * t.FovFocalPoint.Value;

                    // The distance is copied without transformation.
                    t.DistanceToCamera = v.GetMeshData_Double("SmileDesign.DistanceToCamera");

                    #endregion Vectors (View Direction, Focal, DistanceToCamera) (Stored in CameraTransform, and given directly by Import exceptionally)

                    #endregion
                    #region Add Image to return object

                    // Map and list entries are added together, so every image in tm.Images has a
                    // source part in the map.
                    xmlImageToImage2DPartMap[t] = v;
                    tm.Images.Add(t);
                    #endregion Add Image to return object
                }

                // Add helper information
                if (helpers.Count > 0)
                {
                    // Each entry of helpers is cast to Helper by the foreach; a part of another
                    // class throws, and the outer catch turns that into a false return.
                    tm.Helpers = new List<ProjectFileXML.Helper>();
                    foreach (EvreNor.SmileDesign.Helpers.Helper helper in helpers)
                    {
                        // Center and RotationControl are mapped as points, the two
                        // rotation-control vectors as directions; Orientation, OrientationLocked
                        // and Scale are copied unchanged.
                        var h = new ProjectFileXML.Helper()
                        {
                            HelperType = helper.GetType().Name,
                            Center = fovCorrectedTransform * helper.Center,
                            Orientation = helper.Orientation,
                            OrientationLocked = helper.OrientationLocked,
                            RotationControl2Direction = fovCorrectedTransform.MultDirMatrix(helper.RotationControl2Direction),
                            RotationControlDirection = fovCorrectedTransform.MultDirMatrix(helper.RotationControlDirection),
                            Scale = helper.GetScale()
                        };
                        // The view orientation is rotated by the rotation part of the inverse of
                        // fovCorrectedTransform, the opposite of the matrix used for points.
                        h.ViewOrientation = fovCorrectedTransform.Inverse().GetRotationMatrix3() * helper.GetViewOrientation();

                        h.RotationControl = fovCorrectedTransform * helper.RotationControl;


                        if (helper is EvreNor.SmileDesign.Helpers.HelperLipCurve)
                        {
                            // The lip curve's ImageFilename is stored as the helper reports it;
                            // UpdateHelperFilenames later replaces it with the photo name actually
                            // written.
                            h.Width = (helper as EvreNor.SmileDesign.Helpers.HelperLipCurve).GetWidth;
                            h.ImageFilename = (helper as EvreNor.SmileDesign.Helpers.HelperLipCurve).GetImageFilename();
                            h.ControlPoints = (helper as EvreNor.SmileDesign.Helpers.HelperLipCurve).GetControlPoints();
                            // Control points are transformed in place, and only when a
                            // non-identity transform exists and the list is present.
                            if (!fovCorrectedTransform.isIdentity && h.ControlPoints != null) fovCorrectedTransform.TransformPoints(h.ControlPoints);
                        }

                        if (helper is EvreNor.SmileDesign.Helpers.HelperProportionGuide)
                        {
                            h.ProportionGuide = (helper as EvreNor.SmileDesign.Helpers.HelperProportionGuide).GetProportionGuide();
                        }

                        if (helper is EvreNor.SmileDesign.Helpers.HelperCurve)
                        {
                            var hc = helper as EvreNor.SmileDesign.Helpers.HelperCurve;
                            h.Width = hc.GetWidth();
                            h.Height = hc.GetHeight();
                            h.WidthMax = hc.GetWidthMax();
                            Matrix4 splineScaleMatrix = hc.GetSplineScaling();
                            // Elements 0 and 5 are the first two diagonal entries of the 4×4
                            // matrix, that is, the X and Y scale factors.
                            h.SplineScaleX = splineScaleMatrix[0];
                            h.SplineScaleY = splineScaleMatrix[5];
                            // The pattern gives null when no value is stored, and otherwise true
                            // only for the value 1.
                            h.isUpperHelperCurve = helper.GetMeshData_Int("SmileDesign.UpperHelperCurve") is int upperHelperCurve ? upperHelperCurve == 1 : null;
                            h.isLowerHelperCurve = helper.GetMeshData_Int("SmileDesign.LowerHelperCurve") is int lowerHelperCurve ? lowerHelperCurve == 1 : null;
                        }
                        tm.Helpers.Add(h);
                    }
                }


                try
                {
                    // The dialog appears only when not forced and the .treatmentImages file
                    // already exists; otherwise the photos are written straight to the target
                    // directory.
                    if (!forceOverwrite && File.Exists(newProjectFileName))
                    {
                        // Files exists:
                        // Overwrite: Save images
                        // Save As: Save as location for treatment images and images
                        // Cancel

                        List<MultiMessageBoxItemData> multiMessageBoxItemDatas = new List<MultiMessageBoxItemData>
                    {
                        new MultiMessageBoxItemData(DentalConfig.ConfigBase.Translation["OverwriteTreatmentImages.Overwrite.Title"], DentalConfig.ConfigBase.Translation["OverwriteTreatmentImages.Overwrite.Description"], DentalConfig.ConfigBase.Icon["Ok.Icon"]),
                        new MultiMessageBoxItemData(DentalConfig.ConfigBase.Translation["OverwriteTreatmentImages.SaveAs.Title"], DentalConfig.ConfigBase.Translation["OverwriteTreatmentImages.SaveAs.Description"], DentalConfig.ConfigBase.Icon["OverwriteScene_Yes_SaveAs.Icon"]),
                        new MultiMessageBoxItemData(DentalConfig.ConfigBase.Translation["OverwriteTreatmentImages.Cancel.Title"], DentalConfig.ConfigBase.Translation["OverwriteTreatmentImages.Cancel.Description"], DentalConfig.ConfigBase.Icon["IgnoreAndContinue.Icon"]),
                    };

                        // The result indexes the list above: 0 overwrite, 1 save as, 2 cancel; any
                        // other value falls into the final branch and returns false.
                        int result = DentalConfig.MultiMessageBox.Show(string.Format((DentalConfig.ConfigBase.Translation["OverwriteTreatmentImagesFile.Header"]), Path.GetFileName(newProjectFileName)), DentalConfig.ConfigBase.Translation["OverwriteTreatmentImages.Description"], null, multiMessageBoxItemDatas);
                        if (result == 0) // Yes: Overwrite
                        {
                            // Only save treatment images - keep path of treatment image file alone
                            foreach (ProjectFileXML.Image image in tm.Images)
                            {
                                // Images without a stored bitmap are skipped. A false or null save
                                // result aborts the whole export before the XML is written, while
                                // JPEGs already saved stay on disk.
                                if (outputImageBitmaps.TryGetValue(image.imageHash, out Bitmap bitmap))
                                {
                                    if (!SaveSingleTreatmentImageToFile(scene, image, bitmap, newTreatmentImageDirectory).GetValueOrDefault(false))
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                        else if (result == 1) // No: Save as: Treatment image and images
                        {
                            // The dialog opens in the current target folder with the current
                            // .treatmentImages name preselected.
                            var sfd = new DentalGUIHelper.SaveFileDialog();
                            sfd.AddCustomPlace(Path.GetDirectoryName(newProjectFileName));
                            sfd.FileName = Path.GetFileName(newProjectFileName);
                            sfd.DefaultExt = "treatmentImages";

                            if (sfd.ShowDialog())
                            {
                                // Target file and directory both change, and every photo is
                                // renamed "<new base>-<photo stem>.jpg". Example: choosing
                                // "D:\out\caseB.treatmentImages" for photo "smile.png" gives
                                // "caseB-smile.jpg", regardless of the project-name prefix
                                // setting.
                                newProjectFileName = sfd.FileName;
                                newTreatmentImageDirectory = Path.GetDirectoryName(newProjectFileName);
                                string basename = Path.GetFileNameWithoutExtension(newProjectFileName);
                                foreach (ProjectFileXML.Image image in tm.Images)
                                {
                                    string newFilenameBase;
                                    if (xmlImageToImage2DPartMap.TryGetValue(image, out Image2DPart image2DPart))
                                    {
                                        // The part's own FileName is used rather than
                                        // image.Filename, so a project prefix added earlier to the
                                        // XML name is not carried into the new name.
                                        newFilenameBase = image2DPart.FileName;
                                    }
                                    else
                                    {
                                        // Reached only for images missing from the map; the stem
                                        // of the XML name is used instead.
                                        newFilenameBase = image.Filename;
                                    }

                                    // File name changed: use base and change ending of each image
                                    string imageFilename = GetAdjustedFileNamePathForWritingToXmlPurposes(Path.GetDirectoryName(newProjectFileName) + "\\" + basename + "-" + Path.GetFileNameWithoutExtension(newFilenameBase) + ".jpg", newTreatmentImageDirectory);
                                    image.Filename = imageFilename;

                                    if (outputImageBitmaps.TryGetValue(image.imageHash, out Bitmap bitmap))
                                    {
                                        if (!SaveSingleTreatmentImageToFile(scene, image, bitmap, newTreatmentImageDirectory).GetValueOrDefault(false))
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                            else return false;
                        }
                        else // Cancel, or dialog closed without a choice
                        {
                            // Reached for cancel and for any result outside 0 to 2; nothing more
                            // is written and no XML is saved.
                            return false;
                        }
                    }
                    else
                    {
                        // Only save treatment images - keep path of treatment image file alone
                        foreach (ProjectFileXML.Image image in tm.Images)
                        {
                            if (outputImageBitmaps.TryGetValue(image.imageHash, out Bitmap bitmap))
                            {
                                if (!SaveSingleTreatmentImageToFile(scene, image, bitmap, newTreatmentImageDirectory).GetValueOrDefault(false))
                                {
                                    return false;
                                }
                            }
                        }
                    }

                    // Runs after all saves, because both Save As paths can rename images, and
                    // helpers must reference the final names.
                    UpdateHelperFilenames(tm, images, xmlImageToImage2DPartMap);

                    // StreamWriter with a path creates or truncates the file and writes UTF-8, so
                    // an existing .treatmentImages file is replaced completely.
                    var xmlSerializer = ConfigBase.GetXmlSerializer(tm.GetType());
                    using (StreamWriter sw = new StreamWriter(newProjectFileName))
                    {
                        xmlSerializer.Serialize(sw, tm);
                        sw.Flush();
                    }
                    ErrorReporting.AddSessionEvent("ExportTreatmentImagesDone(FileName=\"" + newProjectFileName + "\")");

                }
                catch (Exception excFileSave)
                {
                    // Exceptions from saving or serializing are reported and return false; the
                    // finally block still disposes the bitmaps.
                    ErrorReporting.HandleException(excFileSave);
                    return false;
                }
            }
            catch (Exception exc)
            {
                // Dispose of all images that have been added in dictionary
                foreach (KeyValuePair<string, Bitmap> pair in outputImageBitmaps)
                {
                    if (pair.Value != null) pair.Value.Dispose();
                }
                
                // Exceptions raised while building tm, such as from a helper cast or a path that
                // cannot be made relative, are reported here and the method returns false.
                ErrorReporting.HandleException(exc);
                return false;
            }
            finally
            {
                // Dispose of all images that have been added in dictionary
                foreach (KeyValuePair<string, Bitmap> pair in outputImageBitmaps)
                {
                    // The finally block runs on every exit, including the early returns, so no
                    // stored bitmap is left undisposed after the call.
                    if (pair.Value != null) pair.Value.Dispose();
                }
            }

            // True is returned only after the XML has been written.
            return true;
         }

        /// <summary>
        /// Matches helpers to source parts by file name stem, then points the helper at the stored
        /// XML name. Example: helper "C:\x\smile.png" and part "smile.jpg" share "smile", so the
        /// helper gets "case1-smile.jpg". Helpers whose part was not exported keep their name.
        /// </summary>
        private static void UpdateHelperFilenames(ProjectFileXML.TreatmentImages treatmentImages, List<Image2DPart> images, IDictionary<ProjectFileXML.Image, Image2DPart> xmlImageToImage2DPartMap)
        {
            if (treatmentImages == null || treatmentImages.Helpers == null || images == null || xmlImageToImage2DPartMap == null)
            {
                return;
            }

            foreach (var image in images)
            {
                foreach (var helper in treatmentImages.Helpers)
                {
                    // Stems are compared with ordinal, case-sensitive equality, and empty stems
                    // never match.
                    var imageFileName = Path.GetFileNameWithoutExtension(image.FileName);
                    var helperFileName = Path.GetFileNameWithoutExtension(helper.ImageFilename);

                    if (string.IsNullOrEmpty(imageFileName) || string.IsNullOrEmpty(helperFileName) || imageFileName != helperFileName)
                    {
                        continue;
                    }

                    // Reverse lookup over the map; when no entry holds this part, the default
                    // pair's null key leaves the helper unchanged.
                    var xmlImage = xmlImageToImage2DPartMap.FirstOrDefault(keyValuePair => keyValuePair.Value == image).Key;
                    if (xmlImage is not null)
                    {
                        helper.ImageFilename = xmlImage.Filename;
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns true when the JPEG was written, kept because it was unchanged, or the user
        /// cancelled; false when saving failed; null for an unexpected dialog result. Callers treat
        /// null as failure through GetValueOrDefault(false).
        /// </summary>
        private static bool? SaveSingleTreatmentImageToFile(Scene scene, ProjectFileXML.Image image, Bitmap bitmap, string treatmentImageDirectory)
        {
            // Do not override existing images
            string imageFilename = GetFullImage2DFileNamePathForWritingPurposes(image.Filename, treatmentImageDirectory);
            // Writes when the file is missing or overwriting is enabled; pixel sizes are set only
            // when a file is actually written.
            if (!File.Exists(imageFilename) || Config.ApplicationSettings.SmileDesignTreatmentImageExportOverwriteImages)
            {
                if (!SaveBitmapImage(bitmap, imageFilename))
                {
                    return false;
                }

                image.ImagePixelsX = bitmap.Width;
                image.ImagePixelsY = bitmap.Height;
            }
            else
            {
                // The existing file's content hash is compared with this image's hash. Equal
                // content keeps the file without asking, and the method returns true.
                if (IsImageContentDifferent(new ProjectFileXML.Image() { Filename = imageFilename, imageHash = image.imageHash }, scene))
                {
                    // Content changed but we do not overwrite it... Ask user...!

                    List<MultiMessageBoxItemData> multiMessageBoxItemDatas = new List<MultiMessageBoxItemData>
                    {
                        new MultiMessageBoxItemData(DentalConfig.ConfigBase.Translation["OverwriteTreatmentImages.Overwrite.Title"], DentalConfig.ConfigBase.Translation["OverwriteTreatmentImages.Overwrite.Description"], DentalConfig.ConfigBase.Icon["Ok.Icon"]),
                        new MultiMessageBoxItemData(DentalConfig.ConfigBase.Translation["OverwriteTreatmentImages.SaveAs.Title"], DentalConfig.ConfigBase.Translation["OverwriteTreatmentImages.SaveAs.Description"], DentalConfig.ConfigBase.Icon["OverwriteScene_Yes_SaveAs.Icon"]),
                        new MultiMessageBoxItemData(DentalConfig.ConfigBase.Translation["OverwriteTreatmentImages.Cancel.Title"], DentalConfig.ConfigBase.Translation["OverwriteTreatmentImages.Cancel.Description"], DentalConfig.ConfigBase.Icon["IgnoreAndContinue.Icon"]),
                    };

                    // The header names only the file, while the path used is the resolved one from
                    // above.
                    int result = DentalConfig.MultiMessageBox.Show(string.Format((DentalConfig.ConfigBase.Translation["OverwriteTreatmentImages.FileExists.Header"]), Path.GetFileName(image.Filename)), DentalConfig.ConfigBase.Translation["OverwriteTreatmentImages.Description"], null, multiMessageBoxItemDatas);
                    // Any result outside the three options returns null, which aborts the whole
                    // export.
                    if (result < 0 || result > 2)
                    {
                        return null;
                    }

                    if (result == 0) // Yes: Overwrite
                    {
                        bool? saved = SaveBitmapImage(bitmap, imageFilename);
                        if (!saved.GetValueOrDefault(false))
                        {
                            return saved;
                        }
                        image.ImagePixelsX = bitmap.Width;
                        image.ImagePixelsY = bitmap.Height;
                    }
                    else if (result == 1) // No: Save As
                    {
                        var sfd = new DentalGUIHelper.SaveFileDialog();
                        sfd.AddCustomPlace(Path.GetDirectoryName(imageFilename));
                        sfd.FileName = Path.GetFileName(imageFilename);
                        sfd.DefaultExt = "jpg";

                        if (sfd.ShowDialog())
                        {
                            // The XML name is changed before saving; a chosen path that cannot be
                            // made relative throws, and ExportTreatmentImages catches it.
                            image.Filename = GetAdjustedFileNamePathForWritingToXmlPurposes(sfd.FileName, treatmentImageDirectory);
                            bool? saved = SaveBitmapImage(bitmap, sfd.FileName);
                            if (!saved.GetValueOrDefault(false))
                            {
                                return saved;
                            }
                            image.ImagePixelsX = bitmap.Width;
                            image.ImagePixelsY = bitmap.Height;
                        }
                        else return true;  // Do not abort the export, but cancel the FileSave dialog only
                    }
                    else if (result == 2) // Cancel
                    {
                        // Keeps the existing file and lets the remaining images continue.
                        return true;   // Do not abort the export, but cancel the FileSave dialog only
                    }
                }
            }
            return true;  // All happy
        }

        /// <summary>
        /// Every failure shows a message with the path and returns false instead of throwing. IO
        /// and access errors show the full exception, and other exceptions are also passed to
        /// ErrorReporting.HandleException.
        /// </summary>
        private static bool SaveBitmapImage(Bitmap bitmap, string filename)
        {
            try
            {
                // Always encodes JPEG, whatever extension the filename has.
                bitmap.Save(filename, ImageFormat.Jpeg);
                return true;
            }
            catch (IOException excIO)
            {
                SolverenMessageBox.Show(ConfigBase.Translation["ErrorSavingFile"] + ":" + filename + Environment.NewLine + " " + excIO.ToString(), ConfigBase.Translation["ErrorSavingFile"]);
            }
            catch (UnauthorizedAccessException excUnauthorized)
            {
                SolverenMessageBox.Show(ConfigBase.Translation["ErrorSavingFile"] + ":" + filename + Environment.NewLine + " " + excUnauthorized.ToString(), ConfigBase.Translation["ErrorSavingFile"]);
            }
            catch (Exception excOut)
            {
                ErrorReporting.HandleException(excOut, false);
                SolverenMessageBox.Show(ConfigBase.Translation["ErrorSavingFile"] + ":" + filename + ". " + excOut);
            }
            return false;
        }

        /// <summary>
        /// True as soon as one image has a file on disk whose content hash differs; images with no
        /// file count as unchanged.
        /// </summary>
        private static bool AnyImageInTreatmentImagesExists(ProjectFileXML.TreatmentImages treatmentImages, Scene scene)
        {
            foreach (ProjectFileXML.Image image in treatmentImages.Images)
            {
                if (IsImageContentDifferent(image, scene))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Filename is used as given, so a relative name is resolved against the working directory;
        /// SaveSingleTreatmentImageToFile passes the full path.
        /// </summary>
        private static bool IsImageContentDifferent(ProjectFileXML.Image image, Scene scene)
        {
            if (File.Exists(image.Filename))
            {
                // Check for image file content change
                var vectorObject = new Image2DPart(ToothPartType.Image2D, scene, image.Filename);
                var textureToBeTested = vectorObject.GetTexture(0);
                // The file is loaded through a temporary part and hashed the same way as the
                // export bitmaps, so equal pixels yield equal keys.
                var textureToBeTestedHash = GetImageHash(ITexture.SaveToBitmap(textureToBeTested));
                // The temporary part is removed from the scene right after hashing, before the
                // result is compared.
                scene.RemoveObject(vectorObject);
                if (textureToBeTestedHash != image.imageHash)
                {
                    return true;
                }
            }
            return false;
        }

        // https://stackoverflow.com/questions/3831415/c-sharp-net-compare-images-jpgs-headers-arent-including-their-creation-dates
        private static string GetImageHash(Bitmap bmpImage)
        {
            // ImageConverter encodes the bitmap to bytes, which SHA-1 reduces to 20 bytes; Base64
            // turns them into a 28-character string.
            var converter = new ImageConverter();
            var arrImageBytes = (byte[])converter.ConvertTo(bmpImage, typeof(byte[]));
            string textBoxHash;
            using (SHA1 sha1 = SHA1.Create())
                textBoxHash = Convert.ToBase64String(sha1.ComputeHash(arrImageBytes));
            return textBoxHash;
        }
    }
}
