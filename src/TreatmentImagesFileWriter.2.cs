/*
 * Exports a jaw's 2D treatment images and smile-design helpers as one XML ".treatmentImages" file,
 * plus one JPEG per image next to it. ExportTreatmentImages collects the image parts and helpers
 * and builds a ProjectFileXML.TreatmentImages object: settings, image corners, boundary curves,
 * view axes and helper poses, moved into the jaw's frame through the inverse of the jaw's tilt
 * matrix. Each image's bitmap goes into a dictionary keyed by its content hash. The JPEGs are then
 * written through SaveSingleTreatmentImageToFile, which asks the user when a differing file
 * already exists. The XML is serialized only after every image save succeeds, so a cancel or a
 * failed image write leaves no XML written. The path helpers turn stored image names into full
 * paths for reading and writing, and back into directory-relative names for the XML.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using EvreNor.SmileDesign.Helpers;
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
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace EvreNor
{
    /// <summary>
    /// Holds only static members and keeps no state between calls, so every export call starts from
    /// its own arguments.
    /// </summary>
    public class TreatmentImagesFileWriter
    {
        /// <summary>
        /// Both hash overloads only forward to PritaTrajectFileWriter; the export itself compares
        /// images through GetImageHash on decoded bitmaps instead.
        /// </summary>
        public static String GetSHA1Hash(String pathName)
        {
            return PritaTrajectFileWriter.GetSHA1Hash(pathName);
        }
        
        public static String GetSHA1Hash(Stream str)
        {
            return PritaTrajectFileWriter.GetSHA1Hash(str);
        }

        /// <summary>
        /// Returns an existing full path for a stored image name, or null when nothing is found. A
        /// rooted name is used when it exists. Otherwise the bare file name is tried inside
        /// treatmentImageDirectory, so images moved together with the .treatmentImages file are
        /// still found. Example: "C:\old\a.jpg" missing and "D:\ti\a.jpg" present, with directory
        /// "D:\ti", returns "D:\ti\a.jpg". A relative name is only ever resolved against the
        /// directory.
        /// </summary>
        public static String GetFullImage2DFileNamePathIfExistsOrNull(String Filename, String treatmentImageDirectory)
        {
            String ret = Filename;
            // Null, empty or whitespace-only names return null here, before Path.GetFullPath,
            // which would throw on them.
            if (String.IsNullOrWhiteSpace(ret))
                return null;

            if (Path.IsPathRooted(Filename))
            {
                ret = Path.GetFullPath(ret);
                // The directory test goes through FileUtil with a timeout before File.Exists is
                // asked. Failing either test sends the lookup to the same-directory fallback.
                if (!FileUtil.DirectoryExistsWithTimeout(Path.GetDirectoryName(ret)) || !File.Exists(ret))
                {
                    String xmlDirectory_Path_Filename = Path.Combine(treatmentImageDirectory, Path.GetFileName(ret));
                    if (File.Exists(xmlDirectory_Path_Filename)) //try the filename on the same location wher ethe treatmentimages are located
                        ret = xmlDirectory_Path_Filename;
                    else //if no backup  then we end here
                        return null;
                }
            }
            else
            {
                // GetFullPath normalizes the combined path, e.g. "sub\..\a.jpg" under "D:\ti"
                // becomes "D:\ti\a.jpg".
                ret = Path.GetFullPath(Path.Combine(treatmentImageDirectory, Filename));
                if (!File.Exists(ret))
                    return null;
            }

            return ret;
        }

        /// <summary>
        /// Resolves the name the same way as the reader above but without existence checks or
        /// fallback, because the target file may not exist yet. Returns null only for blank names.
        /// </summary>
        public static String GetFullImage2DFileNamePathForWritingPurposes(String Filename, String treatmentImageDirectory)
        {
            String ret = Filename;
            if (String.IsNullOrWhiteSpace(ret))
                return null;

            if (Path.IsPathRooted(Filename))
            {
                ret = Path.GetFullPath(ret);
            }
            else
            {
                ret = Path.GetFullPath(System.IO.Path.Combine(treatmentImageDirectory, Filename));
            }

            return ret;
        }

        /// <summary>
        /// Produces the form of an image path stored in the XML. A bare file name passes through
        /// unchanged. A path under the directory loses that prefix. Any other path is made relative
        /// through ConfigBase.MakePathRelativeTo, or this throws, and the exception reaches the
        /// export's try block. Example: "D:\ti\sub\a.jpg" with directory "D:\ti" gives "sub\a.jpg".
        /// </summary>
        public static String GetAdjustedFileNamePathForWritingToXmlPurposes(String Filename, String treatmentImageDirectory)
        {
            if (String.IsNullOrEmpty(Filename)) return null;
            // GetFileName returns the input unchanged only when it has no directory part, as with
            // "a.jpg".
            if (Path.GetFileName(Filename) == Filename)
                return Filename;
            // The prefix test ignores case and appends a backslash to the trimmed directory, so
            // "D:\ti2\a.jpg" does not count as being inside "D:\ti". The leading separator left by
            // the Substring is trimmed off.
            if (Filename.ToLowerInvariant().StartsWith(treatmentImageDirectory.TrimEnd('/', '\\').ToLowerInvariant() + "\\"))
                return Filename.Substring(treatmentImageDirectory.Length).TrimStart(new char[] { '/', '\\' });

            // Names outside the directory are made absolute first, so the relative-path conversion
            // works on a full path.
            Filename = Path.GetFullPath(Filename);
            if (!ConfigBase.MakePathRelativeTo(ref Filename, treatmentImageDirectory))
                throw new Exception("GetFullImage2DFileNamePathForWritingToXmlPurposes got a Filename that cannot be made relative to the Directory");

            return Filename;
        }

        /// <summary>
        /// Gathers the jaw's Image2D parts that really are Image2DPart instances, and its
        /// smile-design helper parts. With no images it returns false and writes nothing. The jaw
        /// is dereferenced here, so it must not be null.
        /// </summary>
        public static bool ExportTreatmentImages(Jaw jaw, Scene scene, string newProjectFileName, bool overwrite = false)
        {
            var images = jaw.AllPartsOfType(new ToothPartTypeCollection(ToothPartType.Image2D)).Where(p => p is Image2DPart).Cast<Image2DPart>().ToList();
            var helpers = jaw.AllPartsOfType(ToothPartType.SmileDesignHelper);
            if (images == null || images.Count == 0)
                return false;
            return ExportTreatmentImages(jaw, images, helpers, scene, newProjectFileName, overwrite);
        }

        /// <summary>
        /// Returns true only when every needed JPEG and the XML were written. It returns false on a
        /// user cancel, a failed or aborted image save, an empty image list, or any exception,
        /// which is passed to ErrorReporting. The extension of newProjectFileName is replaced by
        /// ".treatmentImages".
        /// </summary>
        public static bool ExportTreatmentImages(Jaw jaw, List<Image2DPart> images, List<ToothPart> helpers, Scene scene, string newProjectFileName, bool overwrite = false)
        {
            // Holds one bitmap per distinct content hash. Several Image entries with equal pixels
            // share it when saving. The dictionary owns these bitmaps, and they are disposed when
            // the method ends.
            IDictionary<String, Bitmap> bitmapPerHash = new Dictionary<String, Bitmap>();
            try
            {
                // GetDirectoryName returns "" for a bare name, so "case.scene" is placed in
                // jaw.ProjectDir.
                string targetDir = (Path.GetDirectoryName(newProjectFileName) == "") ? jaw.ProjectDir : Path.GetDirectoryName(newProjectFileName);
                // Example: "D:\p\case.scene" becomes "D:\p\case.treatmentImages".
                newProjectFileName = targetDir + "\\" + Path.GetFileNameWithoutExtension(newProjectFileName) + ".treatmentImages";
                var secondInfoSb = DentalConfig.ErrorReporting.AddSessionEvent("ExportTreatmentImages(FileName=\"" + newProjectFileName + "\")");

                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("ExportTreatmentImages");

                // SaveTime is local time as twelve digits, from year down to minute, formatted
                // with the invariant culture so the digits don't depend on the user's locale.
                var ret = new ProjectFileXML.TreatmentImages()
                {
                    GeneratedBy = DentalConfig.Config.ApplicationSettings.VendorProductName,
                    GeneratedByStaticInfo = ErrorReporting.GetMetaData(ErrorReporting.MetaKey.ErrorReportingStaticInfo),
                    GeneratedByProductName = ErrorReporting.GetMetaData(ErrorReporting.MetaKey.ProductName),
                    GeneratedByEngineBuildString = ErrorReporting.GetMetaData(ErrorReporting.MetaKey.EngineBuildString),
                    SaveTime = DateTime.Now.ToString(@"yyyyMMddHHmm", CultureInfo.InvariantCulture),
                    EngineBuild = Assembly.GetEntryAssembly().GetName().Version.Build
                };
                if (jaw != null)
                {
                    if (jaw.smileDesignSettings?.fovSettings != null)
                    {
                        ret.FovFrontDepth = jaw.smileDesignSettings.fovSettings.FovFrontDepth;
                        ret.FovReferenceWidth = jaw.smileDesignSettings.fovSettings.FovReferenceWidth;
                        ret.FovReferenceValue = jaw.smileDesignSettings.fovSettings.FovReferenceValue;
                        ret.FovFocalPoint = jaw.smileDesignSettings.fovSettings.FovFocalPoint;
                        ret.RotationCenter = jaw.smileDesignSettings.fovSettings.RotationCenter;
                    }
                    if (jaw.smileDesignSettings?.mouthShadingSettings != null)
                    {
                        ret.MouthShadingFalloffDistance = jaw.smileDesignSettings.mouthShadingSettings.FalloffDistance;
                        ret.MouthShadingStartOffset = jaw.smileDesignSettings.mouthShadingSettings.StartOffset;
                        ret.MouthShadingMaxDarkening = jaw.smileDesignSettings.mouthShadingSettings.MaxDarkening;
                        ret.MouthShadingGingivaSpecular = jaw.smileDesignSettings.mouthShadingSettings.GingivaSpecular;
                        // An empty ambient colour falls back to the configured default name.
                        // Otherwise ColorTranslator.ToHtml gives a known colour name or a
                        // "#RRGGBB" string.
                        ret.MouthShadingAmbientColorName = (jaw.smileDesignSettings.mouthShadingSettings.AmbientColor.IsEmpty)
                            ? DentalConfig.Config.ApplicationSettings.SmileDesignMouthShadingAmbientColorNameDefaultValue
                            : ColorTranslator.ToHtml(jaw.smileDesignSettings.mouthShadingSettings.AmbientColor);
                        ret.Shininess = jaw.smileDesignSettings.Shininess;
                    }

                    ret.GeneratedForProjectName = jaw.ProjectName;
                    ret.GeneratedForSceneFileName = (!String.IsNullOrWhiteSpace(jaw.LastSceneSavedFileName)) ? jaw.LastSceneSavedFileName : jaw.LastSceneLoadedFileName;
                    ret.GeneratedForProjectGUID = jaw.ProjectGUID;
                    ret.GeneratedForDesignGUID = jaw.DesignGUID;
                    // The colour table is written only when the setting enables it and smile
                    // design was started at least once. Keys are sorted so the XML order doesn't
                    // depend on the dictionary's order.
                    if (DentalConfig.Config.ApplicationSettings.ExportTreatmentImagesWriteSmileDesignColorDefinition && jaw.SmileDesignWasStartedOnce == true)
                    {
                        if (jaw.smileDesignSettings != null && jaw.smileDesignSettings.colors != null && jaw.smileDesignSettings.colors.Count > 0)
                        {
                            var colors = jaw.smileDesignSettings.colors;
                            var sdDef = new ProjectFileXML.SmileDesignColorDefinition();
                            sdDef.SmileDesignColors = new List<ProjectFileXML.ColorWithKeyword>();
                            foreach (String s in colors.Keys.OrderBy(k => k))
                            {
                                sdDef.SmileDesignColors.Add(new ProjectFileXML.ColorWithKeyword { Keyword = s, Color = ColorProvider.GetColorHTML(colors[s]) });
                            }
                            ret.ToothColorSmileDesign = sdDef;
                        }
                    }
                }
                                
                // A caller of this overload may pass an empty list. That returns false before any
                // file is touched.
                if (images.Count > 0)
                    ret.Images = new List<ProjectFileXML.Image>();
                else
                    return false;

                // preferConsistentScene is fixed to true. It decides both the scene-to-jaw
                // conversion below and how the corners are calculated.
                bool preferConsistentScene = true;
                Matrix4 sceneToJawMatrix = Matrix4.Identity;
                // sceneToJawMatrix stays identity when the tilt matrix is identity or holds NaN or
                // infinity. Otherwise it is the tilt's inverse, so exported points and directions
                // are expressed in the untilted jaw frame.
                if (preferConsistentScene && jaw != null)
                {
                    Matrix4 jawToSceneMatrix = jaw.TiltProjectMatrix;
                    if (!jawToSceneMatrix.isNaN_Or_Infinity && !jawToSceneMatrix.isIdentity)
                    {
                        sceneToJawMatrix = jawToSceneMatrix.Inverse();
                    }
                }
                foreach (Image2DPart image in images)
                {
                    // Null parts and parts without triangles are skipped.
                    if (image == null) continue;
                    if (image.TriangleCount == 0) continue;
                    // A child image whose parent is also in the list is skipped, so it doesn't get
                    // its own entry.
                    if (image.ParentImage != null && images.Contains(image.ParentImage)) continue;
                    var imageNew = new ProjectFileXML.Image();
                    imageNew.BoundaryCurves = new List<ProjectFileXML.ImageBoundaryCurve>();
                    // The JPEG name keeps only the base name of the source, e.g. "C:\x\photo.png"
                    // becomes "photo.jpg", relative to the target directory.
                    imageNew.Filename = Path.GetFileNameWithoutExtension(image.FileName) + ".jpg";
                    imageNew.DisplayName = image.NameOverrideForDisplay;
                    imageNew.IsRegisteredToJawScanData = image.AlignedToGeometry;

                    // Texture 0 is read back into a bitmap. A null or zero-sized result shows a
                    // message and leaves this image out of the XML, and the export goes on with
                    // the rest.
                    Bitmap bmp = ITexture.SaveToBitmap(image.Viewer, image.GetTexture(textureId: 0));
                    if (bmp == null || bmp.Width == 0 || bmp.Height == 0)
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["TreatmentImages.ErrorSavingBitmapFile.Caption"] +
                            (bmp == null ? ConfigBase.Translation["TreatmentImages.ErrorSavingBitmapFile.BitmapNullError"] : ConfigBase.Translation["TreatmentImages.ErrorSavingBitmapFile.WrongSizeError"] + image.FileName)
                            , ConfigBase.Translation["TreatmentImages.ErrorSavingBitmapFile.Caption"]);
                    }
                    else
                    {
                        // Only the first bitmap seen for a hash is kept. Later images with the
                        // same hash reuse it when saving.
                        String hash = GetImageHash(bmp);
                        imageNew.imageHash = hash;
                        if (!bitmapPerHash.ContainsKey(hash))
                            bitmapPerHash.Add(hash, bmp);

                        int decimalsToRoundTo = DentalConfig.Config.ApplicationSettings.ExportTreatmentImagesRoundDecimals;
                        // The corners are written straight into imageNew's fields through out
                        // parameters. A negative rounding setting leaves them unrounded.
                        image.CalculateCornersForOutputToTreatmentImageCoordinateSystem(out imageNew.TopLeft, out imageNew.BottomLeft, out imageNew.TopRight, out imageNew.BottomRight, preferConsistentScene, jaw: jaw);
                        if (decimalsToRoundTo >= 0)
                            imageNew.RoundImageCoordinatesToDecimals(decimalsToRoundTo);
                        // The flags are tested in order, so an image marked both retracted and
                        // smile becomes "SmileImageRetracted". A cutout image skips the rest of
                        // the loop and gets no entry, though its bitmap may already be in
                        // bitmapPerHash.
                        if (image.GetMeshData_Int("SmileDesign.RetractedImage") == 1)
                            imageNew.ImageType = "SmileImageRetracted";
                        else if (image.GetMeshData_Int("SmileDesign.SmileImage") == 1)
                            imageNew.ImageType = "SmileImage";
                        else if (image.GetMeshData_Int("SmileDesign.CutoutImage") == 1)
                            continue; // when applyImage2DToArticulatorCoordinateSystem is false, cutout images are ignored by the Treatmenmt Images Importer
                        else imageNew.ImageType = "None";

                        imageNew.ApplyImage2DToArticulatorCoordinateSystem = false;
                        imageNew.AutodetectDepth = false;

                        // Index 0 and 1 are the image's X and Y axes and index 2 its view
                        // direction. They are used as a fallback when no view direction is stored.
                        Vec3[] at_World = image.ImageAxesInWorldCoordinateSystem;
                        // xport maps the image's local coordinates to the world and then into the
                        // jaw frame. It is used for the 3D boundary points.
                        Matrix4 xport = image.MatrixToWorld * sceneToJawMatrix;
                        // m2 maps the same local coordinates to pixel coordinates. It is used only
                        // for the 2D boundary lists.
                        Matrix4 m2 = image.Image2DMatrixFromLocalCoordinatesToPixelCoordinates;
                        // The mesh's longest boundary loop becomes the image's outer boundary.
                        // Without one, the image gets no boundary curves.
                        MeshWay mw = MeshWay.GetLongestBoundary(image, true);
                        if (mw != null && mw.Count > 0)
                        {
                            ProjectFileXML.ImageBoundaryCurve boundary = new ProjectFileXML.ImageBoundaryCurve();
                            boundary.BoundaryType = "OuterImageBoundary";
                            boundary.BoundaryCurve = mw.Points;

                            // The pixel curve is built from the local points before xport
                            // transforms the list below. With an unusable matrix, only the 3D
                            // curve is written.
                            if (!m2.isNaN_Or_Infinity && !m2.isZero && boundary.BoundaryCurve!=null)
                            {
                                List<ProjectFileXML.ImagePoint> curve2D = new List<ProjectFileXML.ImagePoint>();
                                foreach (Vec3 v in boundary.BoundaryCurve)
                                {
                                    // Only x and y of the pixel-space point are stored; z is
                                    // dropped.
                                    Vec3 v2 = (m2 * v);
                                    ProjectFileXML.ImagePoint ip = new ProjectFileXML.ImagePoint() { X = v2.x, Y = v2.y };
                                    curve2D.Add(ip);
                                }
                                boundary.BoundaryCurve2D = curve2D;
                            }

                            xport.TransformPoints(boundary.BoundaryCurve);
                            imageNew.BoundaryCurves.Add(boundary);

                            // Each clipped part adds one more boundary curve. It needs more than
                            // two points, the fewest that enclose an area. BoundaryType is set to
                            // "MouthCutOut" only when the parent is a smile image; otherwise it
                            // stays unset.
                            foreach(Image2DPart clip in image.ClippedParts)
                            {
                                ProjectFileXML.ImageBoundaryCurve boundaryClip = new ProjectFileXML.ImageBoundaryCurve();
                                MeshWay mwClip = MeshWay.GetLongestBoundary(clip, true);
                                if (mwClip != null && mwClip.Count > 2)
                                {
                                    if (image.GetMeshData_Int("SmileDesign.SmileImage") == 1)
                                    {
                                        boundaryClip.BoundaryType = "MouthCutOut";
                                    }

                                    //The following calculates the inserted plane displacement of the clipped image
                                    Vec3 org;
                                    // Both planes and their origins are taken in world
                                    // coordinates, so the offset between them can be measured
                                    // directly.
                                    CPlane basePlane = image.Get2DImageAxesOrientedPlaneInWorldCoordinateSystem(out org);
                                    Vec3 org2;
                                    CPlane clippedPlane = clip.Get2DImageAxesOrientedPlaneInWorldCoordinateSystem(out org2);

                                    if (clippedPlane.IsValid && basePlane.IsValid)
                                    {
                                        //Project to the basePlane's normal to get the displacement amount
                                        Vec3 basePlaneNormal = basePlane.Normal;
                                        Vec3 planeNormal = basePlaneNormal;
                                        Vec3 orgProject = org2 - org;
                                        // Only the part of the origin offset along the base normal
                                        // counts. Example: origins (0,0,0) and (1,0,2) with normal
                                        // (0,0,1) give amount 2 and vector (0,0,2).
                                        Double displacementAmount = orgProject.Dot(basePlaneNormal);
                                        Vec3 displacementVector = planeNormal * displacementAmount;

                                        // The vector is stored only when it is finite, not almost
                                        // zero and longer than 0.0001. Coplanar clips therefore
                                        // carry no displacement.
                                        if (!displacementVector.isNaN_Or_Infinity && !displacementVector.isAlmostZero_SinglePrecision() && (displacementVector.Length > 0.0001))
                                        {
                                            boundaryClip.DisplacementVector = displacementVector;
                                        }
                                    }

                                    // The clip's curves are converted like the outer boundary, but
                                    // use the clip's own pixel matrix for the 2D list.
                                    Matrix4 m2Clip = clip.Image2DMatrixFromLocalCoordinatesToPixelCoordinates;
                                    
                                    boundaryClip.BoundaryCurve = mwClip.Points;

                                    if (!m2Clip.isNaN_Or_Infinity && !m2Clip.isZero && boundaryClip.BoundaryCurve != null)
                                    {
                                        List<ProjectFileXML.ImagePoint> curve2D = new List<ProjectFileXML.ImagePoint>();
                                        foreach (Vec3 v in boundaryClip.BoundaryCurve)
                                        {
                                            Vec3 v2 = (m2Clip * v);
                                            ProjectFileXML.ImagePoint ip = new ProjectFileXML.ImagePoint() { X = v2.x, Y = v2.y };
                                            curve2D.Add(ip);
                                        }
                                        boundaryClip.BoundaryCurve2D = curve2D;
                                    }

                                    xport.TransformPoints(boundaryClip.BoundaryCurve);
                                    imageNew.BoundaryCurves.Add(boundaryClip);
                                }
                            }
                        }

                        // A missing stored direction becomes Vec3.Zero. It stays zero after the
                        // direction transform, which selects the fallback below.
                        imageNew.ViewDirection = sceneToJawMatrix.MultDirMatrix(image.GetMeshData_Direction("SmileDesign.ViewDirection", true) ?? Vec3.Zero);
                        if (imageNew.ViewDirection == Vec3.Zero)
                        {
                            // Without a stored view direction, all three axes come from the
                            // image's own world axes, moved into the jaw frame.
                            imageNew.ViewDirection = sceneToJawMatrix.MultDirMatrix(at_World[2]);
                            imageNew.ViewAxisX = sceneToJawMatrix.MultDirMatrix(at_World[0]);
                            imageNew.ViewAxisY = sceneToJawMatrix.MultDirMatrix(at_World[1]);
                        }
                        else
                        {
                            // With a stored direction, the stored X and Y axes are used. A missing
                            // one is written as zero.
                            imageNew.ViewAxisX = sceneToJawMatrix.MultDirMatrix(image.GetMeshData_Direction("SmileDesign.ViewAxisX", true) ?? Vec3.Zero);
                            imageNew.ViewAxisY = sceneToJawMatrix.MultDirMatrix(image.GetMeshData_Direction("SmileDesign.ViewAxisY", true) ?? Vec3.Zero);
                        }

                        // Only images with a valid bitmap that are not cutouts reach the list.
                        ret.Images.Add(imageNew);
                    }
                }


                // Each helper part is cast to Helper in the foreach. A part of any other type
                // throws, which the outer catch reports as a failed export.
                if (helpers.Count > 0)
                {
                    ret.Helpers = new List<ProjectFileXML.Helper>();
                    foreach (Helper h in helpers)
                    {

                        // Center is moved as a point and the control directions as directions,
                        // without translation. Orientation and Scale are copied unchanged.
                        // ViewOrientation is multiplied by the rotation of the jaw-to-scene
                        // matrix.
                        ProjectFileXML.Helper helper = new ProjectFileXML.Helper
                        {
                            HelperType = h.GetType().Name,
                            Center = sceneToJawMatrix * h.Center,
                            Orientation = h.Orientation,
                            OrientationLocked = h.OrientationLocked,
                            RotationControl2Direction = sceneToJawMatrix.MultDirMatrix(h.RotationControl2Direction),
                            RotationControlDirection = sceneToJawMatrix.MultDirMatrix(h.RotationControlDirection),
                            Scale = h.GetScale(),
                            ViewOrientation = sceneToJawMatrix.Inverse().GetRotationMatrix3() * h.GetViewOrientation(),
                            RotationControl = h.RotationControl,
                        };
                        if (h is HelperLipCurve)
                        {
                            helper.Width = (h as HelperLipCurve).GetWidth;
                            helper.ImageFilename = (h as HelperLipCurve).GetImageFilename();
                            helper.ControlPoints = (h as HelperLipCurve).GetControlPoints();
                            // Lip-curve control points are transformed into the jaw frame only
                            // when there is a tilt to undo.
                            if (!sceneToJawMatrix.isIdentity && helper.ControlPoints != null)
                            {
                                sceneToJawMatrix.TransformPoints(helper.ControlPoints);
                            }
                        } 
                        if (h is HelperProportionGuide)
                        {
                            helper.ProportionGuide = (h as HelperProportionGuide).GetProportionGuide();
                        }


                        if (h is HelperCurve)
                        {
                            helper.Width = (h as HelperCurve).GetWidth();
                            helper.Height = (h as HelperCurve).GetHeight();

                            // Elements 0 and 5 are the first two diagonal entries of the 4x4
                            // matrix, read as the spline's X and Y scale.
                            Matrix4 spline = (h as HelperCurve).GetSplineScaling();
                            helper.SplineScaleX = spline[0];
                            helper.SplineScaleY = spline[5];
                        }
                        
                        ret.Helpers.Add(helper);
                    }
                }


                try
                {
                    // Only an existing file with overwrite false opens the dialog: result 0
                    // overwrites, 1 saves under a new name, anything else cancels. With overwrite
                    // true, or no existing file, the images are written directly.
                    if (!overwrite && File.Exists(newProjectFileName))
                    {//we are overwriting the file
                        var buttons = new List<MultiMessageBoxItemData>
                            {
                                new MultiMessageBoxItemData(ConfigBase.Translation["OverwriteTreatmentImages.Overwrite.Title"], ConfigBase.Translation["OverwriteTreatmentImages.Overwrite.Description"], ConfigBase.Icon["Ok.Icon"]),
                                new MultiMessageBoxItemData(ConfigBase.Translation["OverwriteTreatmentImages.SaveAs.Title"], ConfigBase.Translation["OverwriteTreatmentImages.SaveAs.Description"], ConfigBase.Icon["OverwriteScene_Yes_SaveAs.Icon"]),
                                new MultiMessageBoxItemData(ConfigBase.Translation["OverwriteTreatmentImages.Cancel.Title"], ConfigBase.Translation["OverwriteTreatmentImages.Cancel.Description"], ConfigBase.Icon["IgnoreAndContinue.Icon"])
                            };

                        var result = MultiMessageBox.Show(String.Format(ConfigBase.Translation["OverwriteTreatmentImagesFile.Header"], Path.GetFileName(newProjectFileName)), ConfigBase.Translation["OverwriteTreatmentImages.Description"], null, buttons);

                        // A closed dialog or any other result counts as cancel.
                        if (result == 0)//overwrite
                        {
                            //we don't have to keep the same filenames for the exported files, because they will be overwritten
                            foreach (var t in ret.Images)
                            {
                                Bitmap bitmap;
                                if (bitmapPerHash.TryGetValue(t.imageHash, out bitmap))
                                {
                                    var res = SaveSingleTreatmentImageToFile(scene, t, bitmap, targetDir);
                                    // GetValueOrDefault(false) treats null, an out-of-range dialog
                                    // result, as failure too. The export stops before the XML is
                                    // written.
                                    if (!res.GetValueOrDefault(false))
                                        return false;
                                }
                            }
                        }
                        else if (result == 1)//save as
                        {
                            var fd = new DentalGUIHelper.SaveFileDialog();
                            fd.AddCustomPlace(Path.GetDirectoryName(newProjectFileName));
                            fd.FileName = Path.GetFileName(newProjectFileName);
                            fd.DefaultExt = "treatmentImages";

                            if (fd.ShowDialog())
                            {
                                // After "save as", both the XML path and the target directory
                                // follow the chosen file. The image names below are rebuilt for
                                // that directory.
                                newProjectFileName = fd.FileName;
                                targetDir = Path.GetDirectoryName(newProjectFileName);

                                //given a file called "selection.treatmentImages" for example, we need to save the imageFile with a same name on the same dir, but adding "-selection" to the name to give unique name per bitmap file.

                                var selectedFilenameExtension = Path.GetFileNameWithoutExtension(newProjectFileName);

                                // Each JPEG gets the new XML base name as a suffix, e.g.
                                // "photo.jpg" with "selection.treatmentImages" becomes
                                // "photo-selection.jpg". It is stored relative to the target
                                // directory.
                                foreach (var t in ret.Images)
                                {
                                    //t.Filename is only with the fileName, no directory, since both will be on same path (the treatmentImages)
                                    t.Filename = GetAdjustedFileNamePathForWritingToXmlPurposes(Path.GetDirectoryName(newProjectFileName) + "\\" + Path.GetFileNameWithoutExtension(t.Filename) + "-" + selectedFilenameExtension + ".jpg", targetDir);

                                    Bitmap bitmap;
                                    if (bitmapPerHash.TryGetValue(t.imageHash, out bitmap))
                                    {
                                        var res = SaveSingleTreatmentImageToFile(scene, t, bitmap, targetDir);
                                        if (!res.GetValueOrDefault(false))
                                            return false;
                                    }
                                }
                            }
                            else
                            {
                                // Closing the save dialog without a name aborts the export without
                                // writing anything.
                                return false;
                            }
                        }
                        else//cancel, or dialog closed without a choice
                        {
                            return false;
                        }
                    }
                    else//create a new file
                    {//for off are saving a new file
                        // All images are written first, and the loop stops at the first failure so
                        // no XML refers to missing images.
                        foreach (var t in ret.Images)
                        {
                            Bitmap bitmap;
                            if (bitmapPerHash.TryGetValue(t.imageHash, out bitmap))
                            {
                                var res = SaveSingleTreatmentImageToFile(scene, t, bitmap, targetDir);
                                if (!res.GetValueOrDefault(false))
                                    return false;
                            }
                        }
                    }

                    // The XML is serialized only after all images succeeded. StreamWriter creates
                    // or replaces the file, so an existing file at this path is overwritten.
                    XmlSerializer serializer = ConfigBase.GetXmlSerializer(ret.GetType());
                    using (StreamWriter writer = new StreamWriter(newProjectFileName))
                    {
                        serializer.Serialize(writer, ret);
                        writer.Flush();
                    }
                    // The completion event is logged only when serialization finished without
                    // throwing.
                    var secondInfoSb2 = DentalConfig.ErrorReporting.AddSessionEvent("ExportTreatmentImagesDone(FileName=\"" + newProjectFileName + "\")");
                }
                catch (Exception ex)
                {
                    // Errors here are reported, and the method returns false.
                    ErrorReporting.HandleException(ex);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Bitmaps are disposed here before the error is reported, so a failed export does
                // not keep them while the error is handled.
                foreach (KeyValuePair<String, Bitmap> pair in bitmapPerHash)
                {
                    if (pair.Value != null)
                        pair.Value.Dispose();
                }
                ErrorReporting.HandleException(ex);
                return false;
            }
            finally
            {
                // The finally block runs on every path, including early returns inside the try, so
                // the collected bitmaps are released however the export ends.
                foreach(KeyValuePair<String, Bitmap> pair in bitmapPerHash)
                {
                    if (pair.Value != null)
                        pair.Value.Dispose();
                }
            }

            return true;
        }

        /// <summary>
        /// Writes one image's JPEG into the directory and records its pixel size whenever a file is
        /// written. Returns true when the file was written, already holds the same content, or the
        /// user chose to skip it. Returns false when a write fails, and null for an out-of-range
        /// dialog result. Callers stop the export on both false and null.
        /// </summary>
        static private bool? SaveSingleTreatmentImageToFile(Scene scene, ProjectFileXML.Image image, Bitmap bitmap, String treatmentImageDirectory)
        {
            // image.Filename may be relative; it is resolved against treatmentImageDirectory.
            String filenameFull = GetFullImage2DFileNamePathForWritingPurposes(image.Filename, treatmentImageDirectory);
            if (!File.Exists(filenameFull))
            {
                if (!SaveBitmapImage(bitmap, filenameFull))
                    return false;
                image.ImagePixelsX = bitmap.Width;
                image.ImagePixelsY = bitmap.Height;
            }
            else if (IsImageContentDifferent(new ProjectFileXML.Image { Filename = filenameFull, imageHash = image.imageHash }, scene))
            {
                var buttons = new List<MultiMessageBoxItemData>
                            {
                                new MultiMessageBoxItemData(ConfigBase.Translation["OverwriteTreatmentImages.Overwrite.Title"], ConfigBase.Translation["OverwriteTreatmentImages.Overwrite.Description"], ConfigBase.Icon["Ok.Icon"]),
                                new MultiMessageBoxItemData(ConfigBase.Translation["OverwriteTreatmentImages.SaveAs.Title"], ConfigBase.Translation["OverwriteTreatmentImages.SaveAs.Description"], ConfigBase.Icon["OverwriteScene_Yes_SaveAs.Icon"]),
                                new MultiMessageBoxItemData(ConfigBase.Translation["OverwriteTreatmentImages.Cancel.Title"], ConfigBase.Translation["OverwriteTreatmentImages.Cancel.Description"], ConfigBase.Icon["IgnoreAndContinue.Icon"])
                            };

                int result = MultiMessageBox.Show(String.Format(ConfigBase.Translation["OverwriteTreatmentImages.FileExists.Header"], Path.GetFileName(image.Filename)), ConfigBase.Translation["OverwriteTreatmentImages.Description"], null, buttons);

                // Any result outside 0 to 2, e.g. a closed dialog, returns null so the caller
                // aborts.
                if (result < 0 || result > 2)
                    return null;

                if (result == 0)//overwrite
                {
                    //we don't have to keep the same filenames for the exported files, because they will be overwritten
                    bool? ret = SaveBitmapImage(bitmap, filenameFull);
                    if (!ret.GetValueOrDefault(false))
                        return ret;
                    image.ImagePixelsX = bitmap.Width;
                    image.ImagePixelsY = bitmap.Height;
                }
                else if (result == 1)//save as
                {
                    var fd = new DentalGUIHelper.SaveFileDialog();
                    fd.AddCustomPlace(Path.GetDirectoryName(filenameFull));
                    fd.FileName = Path.GetFileName(filenameFull);
                    fd.DefaultExt = "jpg";

                    // If the dialog is dismissed, nothing is written and the method still returns
                    // true with the original filename.
                    if (fd.ShowDialog())
                    {
                        //We can not set a new full file pathh here, since the filename will be only used inside of the treatmeentImages. So the GetAdjustedFileNamePathForWritingToXmlPurposes will be used below.

                        //we don't have to keep the same filenames for the exported files, because they will be overwritten
                        image.Filename = GetAdjustedFileNamePathForWritingToXmlPurposes(fd.FileName, treatmentImageDirectory);
                        bool? ret = SaveBitmapImage(bitmap, fd.FileName);
                        if (!ret.GetValueOrDefault(false))
                            return ret;
                        image.ImagePixelsX = bitmap.Width;
                        image.ImagePixelsY = bitmap.Height;
                    }
                }
                else if (result == 2)//cancel
                {
                    //cancel means, just skip overwriting this image
                }
            }
            else
            {
                //no need to save, image already exists unchanged
            }

            return true;
        }


        /// <summary>
        /// Writes the bitmap as JPEG and returns false on any exception. IO and access errors are
        /// shown to the user; any other exception is also passed to ErrorReporting before the
        /// message.
        /// </summary>
        private static bool SaveBitmapImage(Bitmap bitmap, String filename)
        {
            try
            {
                bitmap.Save(filename, ImageFormat.Jpeg);
                return true;
            }
            catch (IOException ex)
            {
                SolverenMessageBox.Show(ConfigBase.Translation["ErrorSavingFile"] + ":" + filename + Environment.NewLine + " " + ex.ToString(),
                    ConfigBase.Translation["ErrorSavingFile"]);

            }
            catch (UnauthorizedAccessException ex)
            {
                SolverenMessageBox.Show(ConfigBase.Translation["ErrorSavingFile"] + ":" + filename + Environment.NewLine + " " + ex.ToString(),
                    ConfigBase.Translation["ErrorSavingFile"]);

            }
            catch (Exception ex)
            {
                DentalConfig.ErrorReporting.HandleException(ex);
                SolverenMessageBox.Show(ConfigBase.Translation["ErrorSavingFile"] + ":" + filename + ". " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Returns true at the first image whose file exists with a different content hash. It
        /// returns false when no image qualifies, including an empty list.
        /// </summary>
        static private bool AnyImageInTreatmentImagesExists(ProjectFileXML.TreatmentImages treatmentImages, Scene scene)
        {
            foreach (var i in treatmentImages.Images)
            {
                if (IsImageContentDifferent(i, scene))
                    return true;
            }
            return false;
        }


        /// <summary>
        /// A missing file counts as not different. An existing file is loaded as a temporary
        /// Image2DPart, hashed and then removed from the scene.
        /// </summary>
        static private bool IsImageContentDifferent(ProjectFileXML.Image image, Scene scene)
        {
            if (File.Exists(image.Filename))
            {
                Image2DPart imagePart = new Image2DPart(ToothPartType.Image2D, scene, image.Filename);
                //we load the file on the scene and check the hash of the file
                String imageHash = GetImageHash(ITexture.SaveToBitmap(imagePart.Viewer, imagePart.GetTexture(textureId: 0)));
                scene.RemoveObject(imagePart);
                if (imageHash != image.imageHash)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hashes the byte array ImageConverter produces for the bitmap with SHA-1. The 20-byte
        /// digest becomes a 28-character Base64 string. Two bitmaps compare equal only when those
        /// bytes match exactly.
        /// </summary>
        static private String GetImageHash(Bitmap bmpImage)
        {
            ImageConverter ic = new ImageConverter();
            byte[] bytes = (byte[])ic.ConvertTo(bmpImage, typeof(byte[]));

            using (SHA1 sha = SHA1.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(bytes));
            }
        }
    }
}
