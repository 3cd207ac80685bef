/*
 * Shows a raster image as a textured, flat mesh part in a 3D scene. The image's own axes and view
 * direction are stored as mesh metadata ("IsTextureMeshViewAxisX", "IsTextureMeshViewAxisY",
 * "IsTextureMeshViewDirection"), and nearly everything here builds on them. CalculateCorners turns
 * those axes into four ordered corners. The positioning methods place the image at target points
 * by setting MatrixToWorld, calling ApplyTransformationToMesh, and then measuring the corners
 * again. The pixel-matrix properties register the corners against texture pixel positions, and the
 * view methods build zoom and view definitions from the same axes. Viewer and scene event
 * subscriptions (double-click zoom and view-aligned orientation) are hooked up here and released
 * again in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using DentalBaseDotNet;

namespace EvreNor
{
    /// <summary>
    /// Serializable, so _clippedParts, _parentImage, _tint and _alignImageToView travel with the
    /// part, while the event and _syncImageOrientationMatrix are marked NonSerialized and do not.
    /// </summary>
    [Serializable]
    public class Image2DPart : ToothPart
    {
        /// <summary>
        /// Dispose sets this back to null after the part has been detached from its parent object.
        /// </summary>
        public Image2DPart ParentImage
        {
            get => _parentImage;
            set => _parentImage = value;
        }

        /// <summary>
        /// Images in this list are owned by this part: ClearClippedPartsList disposes each one, and
        /// SetOpacity can push opacity down to them.
        /// </summary>
        public System.Collections.Generic.List<Image2DPart> ClippedParts
        {
            get => _clippedParts;
            set => _clippedParts = value;
        }

        /// <summary>
        /// Kept as an integer render-effect parameter "greyscale" (1 or 0). The getter starts from
        /// 0, so if the lookup leaves the value untouched it reports false.
        /// </summary>
        public bool GreyScale
        {
            set => SetRenderEffectParameter("greyscale", value ? 1 : 0);
            get
            {
                int v = 0;
                // Any nonzero value read back counts as greyscale on.
                GetRenderEffectParameter("greyscale", ref v);
                return v != 0;
            }
        }

        System.Collections.Generic.List<Image2DPart> _clippedParts = new System.Collections.Generic.List<Image2DPart>();

        private Image2DPart _parentImage;

        /// <summary>
        /// Built from the part description with false passed to GetPartDescription; it is not
        /// cached.
        /// </summary>
        public string DisplayName => GetPartDescription(false);

        /// <summary>
        /// Stays null until Tint is assigned, which lets the getter tell "never set" apart from an
        /// explicit value.
        /// </summary>
        private Vec3? _tint;
        public Vec3 Tint
        {
            // An unset tint reads as (1,1,1). Reading it does not write anything to the render
            // effect.
            get => _tint ?? new Vec3(1.0, 1.0, 1.0);
            set
            {
                _tint = value;
                // The value is pushed to the render effect immediately; SetColorAndOpacityByType
                // pushes it again after it switches effects.
                SetRenderEffectParameter("tint", _tint.Value);
            }
        }

        /// <summary>
        /// Starts as false rather than null. It is exposed only through AlignedToGeometry and is
        /// not read anywhere else in this file.
        /// </summary>
        bool? alignedToGeometry = false;

        public Image2DPart(ToothPartType type, Scene scene, String fileName, MeshFileFormat fmt)
            : base(scene, fileName, fmt)
        {
            // Passes true as the second argument, whereas the constructor that takes only a type
            // and scene passes false.
            FinishToothPartConstructor(type, true);
        }

        /// <summary>
        /// Builds a copy that shares texture 0 and the display name of the source image.
        /// CloneForSecondaryView uses it and copies the mesh and the visual properties afterwards.
        /// </summary>
        public Image2DPart(Scene scene, Image2DPart image)
            : base(ToothPartType.Image2D, scene, image.GetTexture(0), image.NameOverrideForDisplay)
        {
            // UpdateTextureRendererAssociation is called on the source only when the source's
            // viewer is its own sharing root.
            if (image.Viewer == Viewer.GetViewerSharingRoot(image.Viewer))
            {
                image.UpdateTextureRendererAssociation();
            }
        }

        /// <summary>
        /// Copies the image into a new Bitmap and hands it to the Bitmap constructor.
        /// </summary>
        public Image2DPart(Scene scene, System.Drawing.Image image, bool useAlpha = false, string filename = "image")
            : this(scene, new System.Drawing.Bitmap(image), useAlpha, filename)
        {

        }

        /// <summary>
        /// The texture is created without mip maps; useAlpha decides whether the alpha channel is
        /// used.
        /// </summary>
        public Image2DPart(Scene scene, System.Drawing.Bitmap bitmap, bool useAlpha = false, string filename = "image")
            : base(ToothPartType.Image2D, scene, ITexture.CreateFromBitmap(scene, bitmap, useAlpha, mipMaps: false), filename)
        {

        }

        public Image2DPart(ToothPartType type, Scene scene)
            : base(scene)
        {
            FinishToothPartConstructor(type, false);
        }

        /// <summary>
        /// Runs after deserialization. A part that comes back with a Scene gets its double-click
        /// handler attached again. A part without one removes and disposes itself, each step in its
        /// own try block so a failure in RemovePart does not stop Dispose.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        protected void OnImage2DPartDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            if (Scene != null)
            {
                EnableResetViewDirectionOnDoubleclick();
            }
            else
            {
                try
                {
                    RemovePart();
                }
                catch { }

                try
                {
                    Dispose();
                }
                catch { }
            }
        }

        /// <summary>
        /// The base sets colour and opacity for the part type first. Then the "Image2D" effect is
        /// selected and the current or default tint is applied to it, so a tint set earlier is
        /// carried onto the newly selected effect.
        /// </summary>
        public override void SetColorAndOpacityByType(ToothPartType PartType)
        {
            base.SetColorAndOpacityByType(PartType);

            SetRenderEffect("Image2D");
            SetRenderEffectParameter("tint", Tint);
        }

        // creates a BitmapImage from the image texture
        public System.Windows.Media.Imaging.BitmapImage BitmapImage
        {
            get
            {
                // Reads texture 0 back into a System.Drawing bitmap. A null result means no bitmap
                // could be produced, and the property then returns null.
                System.Drawing.Bitmap b = ITexture.SaveToBitmap(Viewer, GetTexture(0), false);

                if (b == null)
                {
                    return null;
                }

                // Every read builds a new BitmapImage by round-tripping the pixels through a
                // PNG-encoded memory stream.
                System.Windows.Media.Imaging.BitmapImage bmImage = new System.Windows.Media.Imaging.BitmapImage();
                System.IO.MemoryStream stream = new System.IO.MemoryStream();

                b.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                // Rewinds the stream so the decoder reads from the first byte written by Save.
                stream.Position = 0;


                bmImage.BeginInit();
                bmImage.StreamSource = stream;
                // OnLoad makes WPF decode the whole stream during EndInit, which is why the stream
                // can be closed and the source bitmap disposed straight afterwards.
                bmImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bmImage.EndInit();

                stream.Close();
                b.Dispose();
                return bmImage;
            }
        }

        /// <summary>
        /// Removing the handler before adding it means repeated calls leave exactly one
        /// subscription. Scene must not be null here.
        /// </summary>
        public void EnableResetViewDirectionOnDoubleclick()
        {
            Scene.MouseDoubleClick -= new System.Windows.Forms.MouseEventHandler(scene_MouseDoubleClick);
            Scene.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(scene_MouseDoubleClick);
        }
        /// <summary>
        /// The null check lets this run during Dispose for a part that has no scene any more.
        /// </summary>
        public void DisableResetViewDirectionOnDoubleclick()
        {
            if (Scene != null)
            {
                Scene.MouseDoubleClick -= new System.Windows.Forms.MouseEventHandler(scene_MouseDoubleClick);
            }
        }

        /// <summary>
        /// Only a left-button double-click counts, and only while the scene's mouse view is not
        /// active. If this part is among the objects under the cursor, the scene ignores events
        /// until the next mouse-up and the view zooms to this part; the loop stops at the first
        /// match.
        /// </summary>
        private void scene_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e == null || e.Button != System.Windows.Forms.MouseButtons.Left)
            {
                return;
            }
            if (Scene.IsMouseViewIsActivated)
            {
                return;
            }
            var objUnderCursor = Scene.ObjectsUnderCursor;

            foreach (ObjectPartInfo info in objUnderCursor)
            {
                if (info.ViewerObject == this)
                {
                    Scene.FreeformSetIgnoreEventsUntilNextMouseUp();
                    ZoomToObject();
                    break;
                }
            }
        }

        /// <summary>
        /// Picks the axes with GetZoomToObjectStandardDirections and frames an oriented bounding
        /// box of the part. Width and height are twice the lengths of box axes 0 and 1, the centre
        /// is the box centre, and ZoomFactor is 0.
        /// </summary>
        public ViewDefinition GetCurrentViewDefinitionForDoubleClick(bool forCustomView, bool? sdCase = null)
        {
            // When sdCase is not given and the view is a custom view, either of the two settings
            // forces sdCase to true. In every other case a null sdCase is passed on, and
            // GetZoomToObjectStandardDirections then falls back to
            // SmileDesignImageZoomUseSmileDesignView.
            if (sdCase == null)
            {
                if (forCustomView == true)
                {
                    if (Config.ApplicationSettings.CustomViewButtonForSmileDesignUseSmileDesignView || Config.ApplicationSettings.SmileDesignImageZoomUseSmileDesignView)
                    {
                        sdCase = true;
                    }
                }
            }
            var axes = GetZoomToObjectStandardDirections(sdCase);
            // The box is oriented by the view direction (axes[2]) and the x axis (axes[0]), the
            // same pairing used by ZoomToImage and CalculateCorners.
            OBox3 b = GetBoundingBoxO_XY(axes[2], axes[0]);

            ViewDefinition viewer = Viewer.ViewDefinitionCreateForCustomViewAxes(axes[0], axes[1], axes[2], b.Center);

            viewer.ViewWidth = b.GetAxis(0).GetLength() * 2.0;
            viewer.ViewHeight = b.GetAxis(1).GetLength() * 2.0;

            viewer.ViewCenter = b.Center;
            viewer.ZoomFactor = 0.0;
            return viewer;
        }

        public ViewDefinition GetViewDefinitionToAlignThisImage2DPerfectlyToTheScreenWithParallelImageAxes()
        {
            // Passing sdCase false skips every "SmileDesign." metadata branch, so the view uses
            // only the image's own metadata axes.
            return GetCurrentViewDefinitionForDoubleClick(false, false);
        }

        /// <summary>
        /// Returns {x, y, view direction}, each read from mesh metadata and normalized. A missing
        /// entry becomes the zero vector before normalization, so callers such as CalculateCorners
        /// test the result for zero and NaN/infinity.
        /// </summary>
        public static Vec3[] Get2DImageAxesInWorldCoordinateSystem(ToothPart image2D)
        {
            Vec3 metaDir

                = image2D.GetMeshData_Direction("IsTextureMeshViewDirection", true) ?? Vec3.Zero;
            metaDir = metaDir.GetNormalized();

            Vec3 xAxis
                = image2D.GetMeshData_Direction("IsTextureMeshViewAxisX", true) ?? Vec3.Zero;
            xAxis = xAxis.GetNormalized();
            Vec3 yAxis
                = image2D.GetMeshData_Direction("IsTextureMeshViewAxisY", true) ?? Vec3.Zero;
            yAxis = yAxis.GetNormalized();

            return new Vec3[]
            {
                xAxis,
                yAxis,
                metaDir
            };
        }

        /// <summary>
        /// returns standard directions x,y,z  where   IsTextureMeshViewDirection = z direction
        /// </summary>
        public Vec3[] Get2DImageAxesInWorldCoordinateSystem()
        {
            return Get2DImageAxesInWorldCoordinateSystem(this);
        }
        /// <summary>
        /// returns standard directions x,y,z  where   IsTextureMeshViewDirection = z direction
        /// </summary>
        public Vec3[] ImageAxesInWorldCoordinateSystem => Get2DImageAxesInWorldCoordinateSystem(this);


        /// <summary>
        /// Builds the same oriented box as CalculateCorners and returns its plane for the view
        /// direction. out_centerOfImage is the box centre projected onto that plane.
        /// </summary>
        public static CPlane Get2DImageAxesOrientedPlaneInWorldCoordinateSystem(ToothPart image2D, out Vec3 out_centerOfImage)
        {
            Vec3[] axes = Get2DImageAxesInWorldCoordinateSystem(image2D);
            OBox3 oBox3D = image2D.GetBoundingBoxO_XY(axes[2], axes[0]);
            {
                var plane = oBox3D.GetPlane(axes[2]);
                out_centerOfImage = plane.projectPoint(oBox3D.Center);
                return plane;
            }
        }

        public CPlane Get2DImageAxesOrientedPlaneInWorldCoordinateSystem(out Vec3 out_centerOfImage)
        {
            return Get2DImageAxesOrientedPlaneInWorldCoordinateSystem(this, out out_centerOfImage);
        }

        /// <summary>
        /// Passing null leaves the choice of axes to the SmileDesignImageZoomUseSmileDesignView
        /// setting.
        /// </summary>
        public override Vec3[] GetZoomToObjectStandardDirections()
        {
            return GetZoomToObjectStandardDirections(null);
        }

        /// <summary>
        /// Starts from the image metadata axes. When sdCase (or, if it is null, the setting) is
        /// true and the image is flagged "SmileDesign.SmileImage" or "SmileDesign.RetractedImage"
        /// with the value 1, the axes are replaced. A usable "SmileDesign.ViewDirection" is taken
        /// first. If that is missing, the axes come from the view axes of
        /// "SmileDesign.RegisteredOrientation". If neither is available, the metadata axes stay.
        /// </summary>
        public Vec3[] GetZoomToObjectStandardDirections(bool? sdCase)
        {
            Vec3 metaDir;
            Vec3 xAxis;
            Vec3 yAxis;

            Vec3[] axes = Get2DImageAxesInWorldCoordinateSystem(this);
            metaDir = axes[2];
            xAxis = axes[0];
            yAxis = axes[1];

            if (sdCase ?? Config.ApplicationSettings.SmileDesignImageZoomUseSmileDesignView)
            {
                if (GetMeshData_Int("SmileDesign.SmileImage") == 1 || GetMeshData_Int("SmileDesign.RetractedImage") == 1)
                {
                    Vec3 viewDirection = GetMeshData_Direction("SmileDesign.ViewDirection", true) ?? Vec3.Zero;
                    viewDirection = viewDirection.GetNormalized();
                    // Only the view direction is checked for zero or NaN here; the two SmileDesign
                    // axes are normalized and used without a check.
                    if (!viewDirection.isNaN_Or_Infinity && !viewDirection.isZeroVector)
                    {
                        metaDir = viewDirection;
                        xAxis = GetMeshData_Direction("SmileDesign.ViewAxisX", true) ?? Vec3.Zero;
                        xAxis = xAxis.GetNormalized();
                        yAxis = GetMeshData_Direction("SmileDesign.ViewAxisY", true) ?? Vec3.Zero;
                        yAxis = yAxis.GetNormalized();
                    }
                    else
                    {
                        Matrix4? registeredOrientation = GetMeshData_Matrix4("SmileDesign.RegisteredOrientation");
                        if (registeredOrientation != null)
                        {
                            Vec3[] axes2 = Viewer.GetViewAxesForViewMatrix(registeredOrientation.Value);
                            // The registered axes are used only when exactly three come back;
                            // otherwise the metadata axes are kept.
                            if (axes2 != null && axes2.Length == 3)
                            {
                                xAxis = axes2[0];
                                yAxis = axes2[1];
                                metaDir = axes2[2];
                            }
                        }
                    }
                }
            }

            return new Vec3[]
            {
                xAxis,
                yAxis,
                metaDir
            };
        }

        /// <summary>
        /// Sets the scene's view axes to the chosen directions first, then zooms to the box
        /// oriented by the same view direction and x axis.
        /// </summary>
        public void ZoomToImage(bool? sdCase)
        {
            Vec3[] axes = GetZoomToObjectStandardDirections(sdCase);
            Scene.SetViewAxes(axes[0], axes[1], axes[2]);
            Scene.ZoomToBox(GetBoundingBoxO_XY(axes[2], axes[0]), axes[2]);
        }

        /// <summary>
        /// The double-click handler and the clipped images are released on both dispose paths. On
        /// the managed path each detachment step swallows its own exceptions, so the later steps
        /// and base.Dispose still run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            DisableResetViewDirectionOnDoubleclick();
            ClearClippedPartsList();

            if (disposing)
            {
                try
                {
                    // Takes this part off every tooth it is registered with.
                    if (Teeth != null && Teeth.Count > 0)
                    {
                        foreach (Tooth tooth in Teeth)
                        {
                            tooth.RemovePart(this);
                        }
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    // Detaches each child object from this part.
                    foreach (ViewerObject obj in ChildObjects)
                    {
                        obj.ChildObjectRemoveFromParent();
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    // Detaches this part from its own parent before the ParentImage reference is
                    // cleared.
                    ChildObjectRemoveFromParent();
                    ParentImage = null;
                }
                catch (Exception)
                {
                }

                // Drops the subscription that AlignImageToView made, so the viewer no longer calls
                // SyncImageOrientation on a disposed part.
                if (Viewer != null)
                    Viewer.OnViewerDrawingViewChanged -= SyncImageOrientation;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// A null or empty list is a no-op. Otherwise each clipped image is disposed, which in turn
        /// clears that image's own clipped list, and the list is then emptied.
        /// </summary>
        public void ClearClippedPartsList()
        {
            if (ClippedParts == null || ClippedParts.Count == 0)
            {
                return;
            }

            foreach (var image in ClippedParts)
            {
                image.Dispose();
            }
            ClippedParts.Clear();
        }

        public void CalculateCorners(bool inGobalCoordinateSystem, out Vec3 topLeft, out Vec3 lowerLeft, out Vec3 topRight, out Vec3 lowerRight)
        {
            CalculateCorners(this, inGobalCoordinateSystem, out topLeft, out lowerLeft, out topRight, out lowerRight);
        }

        /// <summary>
        /// Returns the four corners in world or local coordinates. Disposed or triangle-free meshes
        /// throw. Valid axis metadata selects the bounding-box path; invalid metadata selects the
        /// vertex-order path.
        /// </summary>
        public static void CalculateCorners(ViewerObject vobj, bool inGlobalCoordinateSystem, out Vec3 topLeft, out Vec3 lowerLeft, out Vec3 topRight, out Vec3 lowerRight)
        {
            if (vobj.IsDisposedViewerObject || vobj.TriangleCount == 0)
            {
                throw new Exception("CalculateCorners was scalled on disposed or empty mesh");
            }

            Vec3 emdDir
                    = vobj.GetMeshData_Direction("IsTextureMeshViewDirection", true) ?? Vec3.Zero;
            emdDir = emdDir.GetNormalized();

            Vec3 xAxis
                = vobj.GetMeshData_Direction("IsTextureMeshViewAxisX", true) ?? Vec3.Zero;
            xAxis = xAxis.GetNormalized();
            
            Vec3 yAxis
                = vobj.GetMeshData_Direction("IsTextureMeshViewAxisY", true) ?? Vec3.Zero;
            yAxis = yAxis.GetNormalized();

            // if there is an error with image meta data fallback to old corner calculation method
            if (xAxis.isZeroVector || xAxis.isNaN_Or_Infinity || yAxis.isZeroVector || yAxis.isNaN_Or_Infinity || emdDir.isZeroVector || emdDir.isNaN_Or_Infinity)
            {
                // With Viewer.CustomerID equal to 0, bad metadata is an error rather than a reason
                // to fall back.
                if (Viewer.CustomerID == 0)
                {
                    throw new Exception("Image2D.CalculateCorners was called on an object that does not have correct IsTextureMesh meta data.");
                }

                // normally image consists of 4 vertices: topLeft, bottomLeft, topRight, bottomRight
                Matrix4 matrixLocalToWorld = inGlobalCoordinateSystem ? vobj.MatrixToWorld : Matrix4.Identity;
                // The fallback relies on the vertex order 0 to 3 being topLeft, lowerLeft,
                // topRight, lowerRight, so the mesh must have at least four vertices.
                topLeft = matrixLocalToWorld * vobj.GetVertexAt(0).Position;
                lowerLeft = matrixLocalToWorld * vobj.GetVertexAt(1).Position;
                topRight = matrixLocalToWorld * vobj.GetVertexAt(2).Position;
                lowerRight = matrixLocalToWorld * vobj.GetVertexAt(3).Position;
            }
            else
            {
                // in this case we need to detect bounding box as the vertex order is not defined. the bbox with parallel axis is detected and the vertecies vertexOrder is ordered.
                OBox3 oBox3D = vobj.GetBoundingBoxO_XY(emdDir, xAxis);

                // Each corner is the midpoint of a pair of box corners: 0 and 1, 2 and 3, 4 and 5,
                // 6 and 7.
                var list = oBox3D.Corners;
                topLeft = (list[0] + list[1]) * 0.5;
                lowerLeft = (list[2] + list[3]) * 0.5;
                topRight = (list[4] + list[5]) * 0.5;
                lowerRight = (list[6] + list[7]) * 0.5;



                // mirror corner points depending on axes directions
                if ((topRight - topLeft).Dot(xAxis) < 0.0)
                {
                    Vec3 temp = topLeft;
                    topLeft = topRight;
                    topRight = temp;
                    temp = lowerLeft;
                    lowerLeft = lowerRight;
                    lowerRight = temp;
                }

                // Same idea for rows: afterwards the step from topLeft to lowerLeft runs along
                // yAxis.
                if ((lowerLeft - topLeft).Dot(yAxis) < 0.0)
                {
                    Vec3 temp = topLeft;
                    topLeft = lowerLeft;
                    lowerLeft = temp;

                    temp = topRight;
                    topRight = lowerRight;
                    lowerRight = temp;
                }

                // The box corners are in world coordinates, so local output needs MatrixFromWorld.
                if (!inGlobalCoordinateSystem)
                {
                    Matrix4 inv = vobj.MatrixFromWorld;
                    topLeft = inv * topLeft;
                    topRight = inv * topRight;
                    lowerLeft = inv * lowerLeft;
                    lowerRight = inv * lowerRight;
                }
            }

            // For a plain four-vertex mesh, when CustomerID is 0 or the export self-test setting
            // is on, the computed corners must lie within 0.002 of vertices 0 to 3 in the
            // documented order.
            if (vobj.VertexCount == 4)
            {
                if (Viewer.CustomerID == 0 || Config.ApplicationSettings.ExportTreatmentImagesSelfTest)
                {
                    Matrix4 matrixLocalToWorld = inGlobalCoordinateSystem ? vobj.MatrixToWorld : Matrix4.Identity;
                    System.Diagnostics.Trace.Assert(topLeft.distanceTo(matrixLocalToWorld * vobj.GetVertexAt(0).Position) < 0.002);
                    System.Diagnostics.Trace.Assert(lowerLeft.distanceTo(matrixLocalToWorld * vobj.GetVertexAt(1).Position) < 0.002);
                    System.Diagnostics.Trace.Assert(topRight.distanceTo(matrixLocalToWorld * vobj.GetVertexAt(2).Position) < 0.002);
                    System.Diagnostics.Trace.Assert(lowerRight.distanceTo(matrixLocalToWorld * vobj.GetVertexAt(3).Position) < 0.002);
                }
            }
        }

        /// <summary>
        /// Produces world corners and can adjust them in two ways. With more than four vertices and
        /// unclipImage set, a clipped image reports the corners of its original full rectangle,
        /// derived from texture coordinates. With undoTiltProject set, the corners are mapped back
        /// through the inverse of the jaw's tilt matrix.
        /// </summary>
        public void CalculateCornersForOutputToTreatmentImageCoordinateSystem(out Vec3 topLeft, out Vec3 lowerLeft, out Vec3 topRight, out Vec3 lowerRight, bool undoTiltProject, Jaw jaw = null, bool unclipImage = true)
        {
            this.CalculateCorners(true, out topLeft, out lowerLeft, out topRight, out lowerRight);

            if (VertexCount > 4 && unclipImage)
            {
                {
                    // Box corners 0, 2, 4 and 6 are taken as topLeft, lowerLeft, topRight and
                    // lowerRight.
                    var Box = MeshFactoryDotNet.DeriveOriginalImage2DSizeUsing2DTextureCoordinates(this);

                    var topLeftCorner = Box.GetCorner(0);
                    var lowerLeftCorner = Box.GetCorner(2);
                    var topRightCorner = Box.GetCorner(4);
                    var lowerRightCorner = Box.GetCorner(6);

                    // The self-test checks that each edge of the full rectangle points the same
                    // way as the matching edge of the clipped corners (positive dot product).
                    if (Config.ApplicationSettings.ExportTreatmentImagesSelfTest)
                    {
                        Vec3 g;
                        g = topLeft - topRight;
                        System.Diagnostics.Trace.Assert(g.Dot(topLeftCorner - topRightCorner) > 0.0);
                        g = lowerRight - topRight;
                        System.Diagnostics.Trace.Assert(g.Dot(lowerRightCorner - topRightCorner) > 0.0);
                        g = topLeft - lowerLeft;
                        System.Diagnostics.Trace.Assert(g.Dot(topLeftCorner - lowerLeftCorner) > 0.0);
                        g = lowerRight - lowerLeft;
                        System.Diagnostics.Trace.Assert(g.Dot(lowerRightCorner - lowerLeftCorner) > 0.0);
                    }

                    topLeft = topLeftCorner;
                    lowerLeft = lowerLeftCorner;
                    topRight = topRightCorner;
                    lowerRight = lowerRightCorner;
                }
            }

            // A snapshot taken after unclipping but before the tilt undo, which is what the
            // self-test compares against.
            Vec3[] prevVal = new Vec3[] { topLeft, lowerLeft, topRight, lowerRight };

            if (Config.ApplicationSettings.ExportTreatmentImagesSelfTest)
            {
                // original image will be loaded again and compared to previous defined image location (must be nearly same). only done, if export debug setting is activated.
                // please note: image is loaded without local transformation matrix applied. the result should be same as this current image (previously loaded and mapped) includes the transformation matrix
                using (Image2DPart testImageAsLoaded = new Image2DPart(ToothPartType.Image2D, Scene))
                {
                    // The test copy is never added to the viewer; it exists only to be positioned
                    // and measured.
                    testImageAsLoaded.IsAddedToViewer = false;

                    var tex = GetTexture(0);

                    if (tex != null && tex.Width > 0 && tex.Height > 0)
                    {
                        testImageAsLoaded.MatrixToWorld = Matrix4.Identity;
                        testImageAsLoaded.LoadFromTexture(tex, FileName, false);
                        System.Diagnostics.Trace.Assert(testImageAsLoaded.VertexCount == 4, "CalculateCornersForOutputToTreatmentImageCoordinateSystem SelfTest LoadFromTexture was expected to create a mesh with exactly 4 vertices");
                    }
                    else
                    {
                        // Without a usable texture, the test copy is rebuilt from this mesh and
                        // moved back by the inverse of "IsTextureMeshInitialMatrix" instead of
                        // being reloaded.
                        testImageAsLoaded.MatrixToWorld = MatrixToWorld;
                        System.Diagnostics.Trace.Assert(false, "CalculateCornersForOutputToTreatmentImageCoordinateSystem was called with missing 2D Texture");
                        testImageAsLoaded.CopyMeshFrom(this);
                        Matrix4 backTransformMatrix = testImageAsLoaded.GetMeshData_Matrix4("IsTextureMeshInitialMatrix") ?? Matrix4.Zero;
                        testImageAsLoaded.MatrixToWorld = backTransformMatrix.Inverse();
                        testImageAsLoaded.ApplyTransformationToMesh();

                    }
                    // A freshly loaded image must carry the metadata axes X, Y and Z, each within
                    // 0.001.
                    var viewdir = testImageAsLoaded.GetMeshData_Direction("IsTextureMeshViewAxisX", true) ?? Vec3.Zero;
                    viewdir = viewdir.GetNormalized();
                    Trace.Assert(viewdir.isEqual(Vec3.AxisX, 0.001));
                    viewdir = testImageAsLoaded.GetMeshData_Direction("IsTextureMeshViewAxisY", true) ?? Vec3.Zero;
                    viewdir = viewdir.GetNormalized();
                    Trace.Assert(viewdir.isEqual(Vec3.AxisY, 0.001));

                    viewdir = testImageAsLoaded.GetMeshData_Direction("IsTextureMeshViewDirection", true) ?? Vec3.Zero;
                    viewdir = viewdir.GetNormalized();
                    Trace.Assert(viewdir.isEqual(Vec3.AxisZ, 0.001));

                    // test image should now be returned to default position, as if it would be loaded
                    Position2DImageByThreePointsFromTreatmentImage(testImageAsLoaded, topLeft, topRight, lowerLeft);  // here test as if toothPart2DImage would have been loaded a nd its corner location provieded

                    Vec3 testTopLeft, testLowerLeft, testTopRight, testLowerRight;
                    testImageAsLoaded.CalculateCorners(true, out testTopLeft, out testLowerLeft, out testTopRight, out testLowerRight);

                    const double epsilon = 0.01; // epsilon = 1cm interval error allowed

                    Trace.Assert(testTopLeft.isEqual(prevVal[0], epsilon), "CalculateCornersForOutputToTreatmentImageCoordinateSystem calculated incompatible topLeft value");
                    Trace.Assert(testLowerLeft.isEqual(prevVal[1], epsilon), "CalculateCornersForOutputToTreatmentImageCoordinateSystem calculated incompatible testLowerLeft value");
                    Trace.Assert(testTopRight.isEqual(prevVal[2], epsilon), "CalculateCornersForOutputToTreatmentImageCoordinateSystem calculated incompatible testTopRight value");
                    Trace.Assert(testLowerRight.isEqual(prevVal[3], epsilon), "CalculateCornersForOutputToTreatmentImageCoordinateSystem calculated incompatible testLowerRight value");

                    GC.KeepAlive(testImageAsLoaded);
                }
            }

            // A missing jaw argument falls back to the part's own Jaw. If no jaw is found, the
            // corners are left untilted.
            if (undoTiltProject)
            {
                if (jaw == null)
                {
                    jaw = Jaw;
                }

                if (jaw != null)  // its an assert case, that the module might not have assigned to jaw in visit, the teeth do not have jaw assigned
                {
                    // undo tilt project
                    var tiltMatrix = jaw.TiltProjectMatrix;

                    // NaN, infinite or identity tilt matrices are skipped, since only a real tilt
                    // needs undoing.
                    if (!tiltMatrix.isNaN_Or_Infinity & !tiltMatrix.isIdentity)
                    {
                        tiltMatrix = tiltMatrix.Inverse(); // re-calculate everything relative to oldz coordinate system

                        topLeft = tiltMatrix * topLeft;
                        lowerLeft = tiltMatrix * lowerLeft;
                        topRight = tiltMatrix * topRight;
                        lowerRight = tiltMatrix * lowerRight;
                    }
                }
            }
        }

        /// <summary>
        /// Combines "IsTextureMeshInitialMatrix" (identity when absent) with MatrixToWorld;
        /// Image2DMatrixLocal is the same initial matrix on its own.
        /// </summary>
        public Matrix4 Image2DMatrix => (GetMeshData_Matrix4("IsTextureMeshInitialMatrix") ?? Matrix4.Identity) * MatrixToWorld;
        public Matrix4 Image2DMatrixLocal => GetMeshData_Matrix4("IsTextureMeshInitialMatrix") ?? Matrix4.Identity;

        /// <summary>
        /// Maps world points to texture pixels, with topLeft at (0,0) and lowerRight at (Width-1,
        /// Height-1). For a 640x480 texture that puts topRight at (639,0,0) and lowerLeft at
        /// (0,479,0). A missing texture or a failed registration yields Matrix4.Zero.
        /// </summary>
        public Matrix4 Image2DMatrixFromWorldToPixelCoordinates
        {
            get
            {
                var tex = GetTexture(0);

                if (tex != null && tex.Width > 0 && tex.Height > 0)
                {
                    // undoTiltProject is false here, so the corners stay in the current world
                    // frame that the result maps from.
                    CalculateCornersForOutputToTreatmentImageCoordinateSystem(out Vec3 topLeft, out Vec3 lowerLeft, out Vec3 topRight, out Vec3 lowerRight, false);

                    Vec3 topLeftCorner = new Vec3(0, 0, 0);
                    Vec3 topRightCorner = new Vec3(tex.Width - 1, 0, 0);
                    Vec3 lowerLeftCorner = new Vec3(0, tex.Height - 1, 0);
                    Vec3 lowerRightCorner = new Vec3(tex.Width - 1, tex.Height - 1, 0);

                    Matrix4 inv = Image2DMatrix.Inverse();

                    // A singular image matrix is returned as it is, so callers see a NaN or zero
                    // matrix.
                    if (inv.isNaN_Or_Infinity || inv.isZero)
                        return inv;

                    Vec3 topLeftLocal = inv * topLeft;
                    Vec3 topRightLocal = inv * topRight;
                    Vec3 lowerLeftLocal = inv * lowerLeft;
                    Vec3 lowerRightLocal = inv * lowerRight;

                    List<KeyValuePair<Vec3, Vec3>> registrationPairs = new List<KeyValuePair<Vec3, Vec3>>();

                    registrationPairs.Add(new KeyValuePair<Vec3, Vec3>(topLeftLocal, topLeftCorner));
                    registrationPairs.Add(new KeyValuePair<Vec3, Vec3>(topRightLocal, topRightCorner));
                    registrationPairs.Add(new KeyValuePair<Vec3, Vec3>(lowerLeftLocal, lowerLeftCorner));
                    registrationPairs.Add(new KeyValuePair<Vec3, Vec3>(lowerRightLocal, lowerRightCorner));

                    Matrix4 registrationMatrix = Matrix4.Zero;

                    // Fits a 2D transform from the four corners, expressed in the image matrix's
                    // local frame, to the four pixel corners.
                    double registrationError = Registration3D.PointToPointRegistration2D(registrationPairs, ref registrationMatrix, true);

                    if (double.IsNaN(registrationError) || registrationError >= float.MaxValue)
                    {
                        return Matrix4.Zero;
                    }
                    else
                    {
                        // Prefixing the inverse image matrix lets the result take world points
                        // directly. The asserts require every corner to land within 1.5 of its
                        // pixel position.
                        Matrix4 resMatrix = inv * registrationMatrix;
                        double maxError = 1.5; // in mm max

                        Trace.Assert((resMatrix * lowerLeft).isEqual(lowerLeftCorner, maxError));
                        Trace.Assert((resMatrix * lowerRight).isEqual(lowerRightCorner, maxError));
                        Trace.Assert((resMatrix * topLeft).isEqual(topLeftCorner, maxError));
                        Trace.Assert((resMatrix * topRight).isEqual(topRightCorner, maxError));

                        return resMatrix;
                    }
                }
                else
                {
                    return Matrix4.Zero; // error: not image texture
                }
            }
        }

        public Matrix4 Image2DMatrixFromLocalCoordinatesToPixelCoordinates
        {
            get
            {
                // Prefixes MatrixToWorld so the result accepts local mesh coordinates.
                return MatrixToWorld * Image2DMatrixFromWorldToPixelCoordinates;
            }
        }

        /// <summary>
        /// Each step sets MatrixToWorld, applies it to the mesh, and measures the local corners
        /// again. The steps are: standard rotation; scaling about topLeft so the top edge matches
        /// the target length (a target of 40 against an edge of 20 scales by 2); translating
        /// topLeft onto its target; turning the top edge towards topRightTarget about topLeft.
        /// </summary>
        public void Position2DImageByTwoPoints(Vec3 topLeftTarget, Vec3 topRightTarget, Jaw jaw = null)
        {
            if (IsDisposedViewerObject || TriangleCount == 0)
            {
                return;
            }

            MatrixToWorld = Position2DImageStandardRotationMatrix;
            ApplyTransformationToMesh();
            Vec3 topLeft, lowerLeft, topRight, lowerRight;
            CalculateCorners(this, false, out topLeft, out lowerLeft, out topRight, out lowerRight);



            Matrix4 matrScale = Matrix4.Scaling((topLeftTarget - topRightTarget).GetLength() / (topLeft - topRight).GetLength(), topLeft);
            MatrixToWorld = matrScale;
            ApplyTransformationToMesh();

            CalculateCorners(this, false, out topLeft, out lowerLeft, out topRight, out lowerRight);
            Matrix4 movement = Matrix4.Translation(topLeftTarget - topLeft);
            MatrixToWorld = movement;
            MatrixToWorld = movement;
            ApplyTransformationToMesh();

            CalculateCorners(this, false, out topLeft, out lowerLeft, out topRight, out lowerRight);



            MatrixToWorld = Matrix4.Rotation(topRight - topLeft, topRightTarget - topLeft, topLeft);

            ApplyTransformationToMesh();



            CalculateCorners(this, false, out topLeft, out lowerLeft, out topRight, out lowerRight);

            // put image either left or right side inside the space provided
            {
                // Compares the image's z extent with topLeft.x - topRight.x to choose between the
                // plain configured offset and one whose z is recomputed from the current corners.
                if (topLeft.z - lowerRight.z > topLeft.x - topRight.x)
                {
                    MatrixToWorld = Matrix4.Translation(Config.ApplicationSettings.Image2DToArticulatorCoordinateSystem);
                }
                else
                {
                    Vec3 pos = Config.ApplicationSettings.Image2DToArticulatorCoordinateSystem;
                    pos.z = 20.0 - (lowerRight.z + (topLeft.z - lowerRight.z) / 3.0);
                    MatrixToWorld = Matrix4.Translation(pos);
                }

                ApplyTransformationToMesh();
            }

            // If the first upper tooth's occlusal axis points to positive z, the image is also
            // turned by π about Y through the midpoint of topLeft and lowerRight.
            if (jaw != null && jaw.UpperTeeth.Count > 0 && jaw.UpperTeeth[0].AxisOcclusal.z > 0.0)
            {
                CalculateCorners(this, false, out topLeft, out lowerLeft, out topRight, out lowerRight);

                MatrixToWorld = Matrix4.Rotation(Vec3.AxisY, Math.PI, ((topLeft + lowerRight) / 2.0));
                ApplyTransformationToMesh();
            }
        }

        /// <summary>
        /// Applies the standard rotation to the mesh, then tracks vertices 0 (topLeft) and 2
        /// (topRight) through scaling, translation, a rotation built from x-z projections, and a
        /// final rotation. Only the product of the four transforms is applied to the mesh, in a
        /// single ApplyTransformationToMesh call.
        /// </summary>
        public static void Position2DImageByTwoPointsFromTreatmentImage(ToothPart toothPart2DImageAsLoaded, Vec3 topLeftTarget, Vec3 topRightTarget)
        {
            if (toothPart2DImageAsLoaded == null || toothPart2DImageAsLoaded.IsDisposedViewerObject || toothPart2DImageAsLoaded.TriangleCount == 0)
            {
                return;
            }

            toothPart2DImageAsLoaded.MatrixToWorld = Position2DImageStandardRotationMatrix;
            toothPart2DImageAsLoaded.ApplyTransformationToMesh();
            Vec3 topLeft = toothPart2DImageAsLoaded.GetVertexAt(0).Position;
            Vec3 topRight = toothPart2DImageAsLoaded.GetVertexAt(2).Position;

            Matrix4 matrScale = Matrix4.Scaling((topLeftTarget - topRightTarget).GetLength() / (topLeft - topRight).GetLength(), toothPart2DImageAsLoaded.GetVertexAt(0).Position);
            topLeft = matrScale * topLeft;

            Matrix4 movement = Matrix4.Translation(topLeftTarget - topLeft);
            topLeft = movement * topLeft;
            topRight = movement * topRight;

            Vec3 topLeftXZ = new Vec3(topLeft.x, 0.0, topLeft.z);
            Matrix4 rotationXZ = Matrix4.Rotation(new Vec3(topRight.x, 0.0, topRight.z) - topLeftXZ, topRightTarget - topLeftXZ, topLeft);
            topLeft = rotationXZ * topLeft;
            topRight = rotationXZ * topRight;

            Matrix4 rotation = Matrix4.Rotation(topRight - topLeft, topRightTarget - topLeft, topLeft);

            toothPart2DImageAsLoaded.MatrixToWorld = matrScale * movement * rotationXZ * rotation;
            toothPart2DImageAsLoaded.ApplyTransformationToMesh();
        }

        /// <summary>
        /// Fits the image to three target corners. The x scale is the target top edge over the
        /// current one, the y scale is the target left edge over the current one (a target of 50
        /// over an edge of 2 gives 25). A frame change then carries the current topLeft frame onto
        /// the target frame.
        /// </summary>
        public static void Position2DImageByThreePointsFromTreatmentImage(ToothPart toothPart2DImageAsLoaded, Vec3 topLeftTarget, Vec3 topRightTarget, Vec3 bottomLeftTarget)
        {
            if (toothPart2DImageAsLoaded == null || toothPart2DImageAsLoaded.IsDisposedViewerObject || toothPart2DImageAsLoaded.TriangleCount == 0)
            {
                return;
            }

            toothPart2DImageAsLoaded.MatrixToWorld = Position2DImageStandardRotationMatrix;
            toothPart2DImageAsLoaded.ApplyTransformationToMesh();
            Vec3 topLeft, topRight, lowerLeft, lowerRight;
            topLeft = toothPart2DImageAsLoaded.GetVertexAt(0).Position;
            topRight = toothPart2DImageAsLoaded.GetVertexAt(2).Position;
            lowerLeft = toothPart2DImageAsLoaded.GetVertexAt(1).Position;
            {
                // For meshes that do not have exactly four vertices, the corners come from
                // CalculateCorners instead of the vertex order.
                if (toothPart2DImageAsLoaded.VertexCount != 4)
                {
                    CalculateCorners(toothPart2DImageAsLoaded, true, out topLeft, out lowerLeft, out topRight, out lowerRight);
                }
            }
            double scale = topLeftTarget.distanceTo(topRightTarget) / topLeft.distanceTo(topRight);
            double scaleY = topLeftTarget.distanceTo(bottomLeftTarget) / topLeft.distanceTo(lowerLeft);

            toothPart2DImageAsLoaded.MatrixToWorld = Matrix4.Scaling(new Vec3(scale, scaleY, 1.0));
            toothPart2DImageAsLoaded.ApplyTransformationToMesh();

            topLeft = toothPart2DImageAsLoaded.GetVertexAt(0).Position;
            topRight = toothPart2DImageAsLoaded.GetVertexAt(2).Position;
            lowerLeft = toothPart2DImageAsLoaded.GetVertexAt(1).Position;
            {
                if (toothPart2DImageAsLoaded.VertexCount != 4)
                {
                    CalculateCorners(toothPart2DImageAsLoaded, true, out topLeft, out lowerLeft, out topRight, out lowerRight);
                }
            }
            // The source frame has its origin at topLeft and axes topRight-topLeft and
            // lowerLeft-topLeft; the target frame is built the same way from the targets.
            Matrix4 trafoi = Matrix4.TransformationFromCoordinateSystem(topRight - topLeft, lowerLeft - topLeft, Vec3.Zero, topLeft);
            trafoi *= Matrix4.TransformationToCoordinateSystem(topRightTarget - topLeftTarget, bottomLeftTarget - topLeftTarget, Vec3.Zero, topLeftTarget);
            toothPart2DImageAsLoaded.MatrixToWorld = trafoi;
            toothPart2DImageAsLoaded.ApplyTransformationToMesh();

            topLeft = toothPart2DImageAsLoaded.GetVertexAt(0).Position;
            topRight = toothPart2DImageAsLoaded.GetVertexAt(2).Position;
            lowerLeft = toothPart2DImageAsLoaded.GetVertexAt(1).Position;
            // Every target must be reached within 0.001. A miss is only traced, and it breaks into
            // an attached debugger rather than throwing.
            if (topLeft.distanceTo(topLeftTarget) > 0.001 || topRight.distanceTo(topRightTarget) > 0.001 ||
                lowerLeft.distanceTo(bottomLeftTarget) > 0.001)
            {
                Trace.WriteLine("Error: Position2DImageByThreePoints registration problem occurred");

                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
            }
        }

        /// <summary>
        /// Image is rotated to be fitted for the teeth nesting 
        /// image is expected to be non-rectengular maximum caries area
        /// </summary>
        /// <param name="topLeftTarget"></param>
        /// <param name="topRightTarget"></param>
        public void Position2DImageByTwoPointsForNesting(Vec3 topLeftTarget, Vec3 topRightTarget)
        {
            if (IsDisposedViewerObject || TriangleCount == 0)
            {
                return;
            }

            // Turns the image by π about the x axis before it is measured.
            MatrixToWorld = Matrix4.Rotation(new Vec3(1.0, 0.0, 0), Math.PI);
            ApplyTransformationToMesh();
            Vec3 topLeft, lowerLeft, topRight, lowerRight;

            CalculateCorners(this, false, out topLeft, out lowerLeft, out topRight, out lowerRight);

            // The shorter of the top and left edges sets the scale. For example, edges of 30 and
            // 20 with a target distance of 10 give a factor of 10/20 = 0.5.
            double scale = (topLeft - topRight).GetLength();

            if ((topLeft - lowerLeft).GetLength() < scale)
            {
                scale = (topLeft - lowerLeft).GetLength();
            }

            Matrix4 matrScale = Matrix4.Scaling((topLeftTarget - topRightTarget).GetLength() / scale);

            MatrixToWorld = matrScale;
            ApplyTransformationToMesh();

            CalculateCorners(this, false, out topLeft, out lowerLeft, out topRight, out lowerRight);

            // Keeps the centre's x and y and moves the centre's z to topRightTarget.z.
            Matrix4 movement = Matrix4.Translation(new Vec3(GetCenter().x, GetCenter().y, topRightTarget.z) - GetCenter());
            MatrixToWorld = movement;
            ApplyTransformationToMesh();
        }

        /// <summary>
        /// Subscribers are not serialized and must subscribe again after loading.
        /// </summary>
        [field: NonSerialized]
        public event ImageOrientationSyncedEvent ImageOrientationSynced;

        /// <summary>
        /// modification is the change from the previous MatrixToWorld to the new one.
        /// </summary>
        public delegate void ImageOrientationSyncedEvent(Image2DPart image, Matrix4 modification);

        /// <summary>
        /// Called on viewer view changes while AlignImageToView is on. Setting MatrixToWorld to the
        /// stored matrix times the inverse view matrix keeps MatrixToWorld * ViewMatrix equal to
        /// the value captured by UpdateAlignImageToViewMatrix, so the image holds its placement
        /// relative to the view.
        /// </summary>
        private void SyncImageOrientation(Viewer viewer)
        {
            // A zero or NaN/infinite stored matrix means nothing has been captured yet, so no sync
            // happens.
            if (_syncImageOrientationMatrix.isNaN_Or_Infinity || _syncImageOrientationMatrix.isZero)
                return;

            Matrix4 m = MatrixToWorld;
            Vec3 pos = Location;

            Matrix4 modification = _syncImageOrientationMatrix * Viewer.ViewMatrix.Inverse();

            MatrixToWorld = modification;

            if (ImageOrientationSynced != null)
                ImageOrientationSynced(this, m.Inverse() * modification);
        }

        private bool _alignImageToView;

        [NonSerialized]
        private Matrix4 _syncImageOrientationMatrix;

        public bool AlignImageToView
        {
            get { return _alignImageToView; }
            // Turning the option on captures the current image-to-view relation, subscribes
            // exactly once, and syncs immediately; turning it off only unsubscribes. Viewer must
            // not be null.
            set
            {
                _alignImageToView = value;
                if (value)
                {
                    UpdateAlignImageToViewMatrix();
                    Viewer.OnViewerDrawingViewChanged -= SyncImageOrientation;
                    Viewer.OnViewerDrawingViewChanged += SyncImageOrientation;
                    SyncImageOrientation(Viewer);
                }
                else
                {
                    Viewer.OnViewerDrawingViewChanged -= SyncImageOrientation;
                }
            }
        }

        /// <summary>
        /// Call this after deliberately moving the image while alignment is on; otherwise the next
        /// view change puts it back to the previously captured relation.
        /// </summary>
        public void UpdateAlignImageToViewMatrix()
        {
            _syncImageOrientationMatrix = MatrixToWorld * Viewer.ViewMatrix;
        }

        /// <summary>
        /// Visibility follows opacity, so 0 hides the part and anything above 0 shows it. Clipped
        /// images are updated only when clippingsToo is set and their render effect is "Image2D".
        /// </summary>
        public void SetOpacity(double opacity, bool clippingsToo)
        {
            if (clippingsToo)
            {
                foreach (Image2DPart cvp in ClippedParts)
                {
                    if (cvp.RenderEffectName == "Image2D")
                    {
                        cvp.Opacity = opacity;
                        cvp.Visible = opacity > 0.0;
                    }
                }
            }

            Opacity = opacity;
            Visible = opacity > 0.0;
        }

        /// <summary>
        /// Image parts never count towards estimating the scan or reconstruction scene size.
        /// </summary>
        public override bool IgnoreWhenEstimatingScanOrReconstructionSceneSize => true;

        public bool? AlignedToGeometry { get => alignedToGeometry; set => alignedToGeometry = value; }

        /// <summary>
        /// π about Y applied together with π/2 about -X. Computed once and used as the first step
        /// of the two- and three-point positioning methods.
        /// </summary>
        public static readonly Matrix4 Position2DImageStandardRotationMatrix =
            Matrix4.Rotation(new Vec3(0, 1, 0), Math.PI) * Matrix4.Rotation(new Vec3(-1, 0, 0), Math.PI / 2.0);




        /// <summary>
        /// The control's viewer must be a Scene, otherwise this throws. The copy shares the
        /// texture, gets this mesh, axes, mouse-collider flag, visibility and render settings, and
        /// if this part belongs to a tooth, it is added to a new Tooth with the same number and
        /// reconstruction type.
        /// </summary>
        public override ViewerObject CloneForSecondaryView(ISecondarySceneViewControl control)
        {
            {
                if (control.GetViewer() as Scene != null)
                {
                    Image2DPart newImage = new Image2DPart(control.GetViewer() as Scene, this);


                    newImage.CopyMeshFrom(this);
                    newImage.AxisOcclusal = this.AxisOcclusal;
                    newImage.AxisMesial = this.AxisMesial;
                    newImage.IsMouseCollider = this.IsMouseCollider;
                    newImage.Visible = Visible;
                    newImage.SetRenderEffectAndRenderMaterialAndAllVisualPropertiesFrom(this);
                    if (Tooth != null)
                    {
                        new Tooth(Tooth.ToothNumber)
                        {
                            ReconstructionType = Tooth.ReconstructionType
                        }.AddPart(newImage);
                    }
                    return newImage; // handled by scene
                }
                throw new Exception("Input viewer is not a Scene.");
            }
        }

    }
}
