using System;
using System.Collections.Generic;
using System.Linq;
using DentalConfig;
using DentalBaseDotNet;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace EvreNor
{
	[Serializable]
	public class Image2DPart : ToothPart
	{
		/// <summary>
		/// Gets or sets the parent image
		/// </summary>
		public Image2DPart ParentImage
		{
			get
			{
				return _parentImage;
			}
			set
			{
				_parentImage = value;
			}
		}

		/// <summary>
		/// Gets or sets all clipped parts, if any
		/// </summary>
		public List<Image2DPart> ClippedParts
		{
			get
			{
				return _clippedParts;
			}
			set
			{
				_clippedParts = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether an image should be converted
		/// from a color to a grey scale image
		/// </summary>
		public bool GreyScale
		{
			get
			{
				int v = 0;
				// Stored as 1 or 0. Any nonzero value reads as true.
				GetRenderEffectParameter("greyscale", ref v);
				return v != 0;
			}
			set
			{
				SetRenderEffectParameter("greyscale", (value ? 1 : 0));
			}
		}

		/// <summary>
		/// Gets the display name of this image
		/// </summary>
		public string DisplayName
		{
			get
			{
				return GetPartDescription(false);
			}
		}

		/// <summary>
		/// Tint color that is used when rendering the 2D image
		/// </summary>
		public Vec3 Tint
		{
			// Reads as white (1, 1, 1) until set. Reading never writes the parameter.
			get => _tint ?? new Vec3(1, 1, 1);
			set
			{
				_tint = value;
				SetRenderEffectParameter("tint", _tint.Value);
			}
		}

		private List<Image2DPart> _clippedParts = new List<Image2DPart>();
		private Image2DPart _parentImage;
		/// <summary>
		/// Tint color that is used when rendering the 2D image
		/// </summary>
		private Vec3? _tint;
		[NonSerialized()]
		private Matrix4 _syncImageOrientationMatrix;
		private bool _alignImageToView = false;
		private bool? alignedToGeometry = false;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="type"> Type of image, defines what kind of post-processing it undergoes </param>
		/// <param name="scene"> Scene in which this image resides </param>
		/// <param name="filename"> Filename of the image; 3rd axis will be centered at z = 0 and be orthogonal to the created plane </param>
		/// <param name="fmt"> Determines how the image will be loaded </param>
		public Image2DPart(ToothPartType type, Scene scene, string fileName, MeshFileFormat fmt)
			: base(scene, fileName, fmt)
		{
			FinishToothPartConstructor(type, true);
		}

		/// <summary>
		/// Loads the image in the default way.
		/// </summary>
		public Image2DPart(ToothPartType type, Scene scene, string fileName)
			: this(type, scene, fileName, MeshFileFormat.Default)
		{
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="scene"> Scene to render clones part </param>
		/// <param name="image"> Image that will be copied </param>
		public Image2DPart(Scene scene, Image2DPart image)
			: base(ToothPartType.Image2D, scene, image.GetTexture(0), image.NameOverrideForDisplay)
		{
			// The texture is shared with the source. Its renderer association is refreshed only
			// when the source viewer is the sharing root.
			if (image.Viewer == Viewer.GetViewerSharingRoot(image.Viewer))
				image.UpdateTextureRendererAssociation();
		}

		/// <summary>
		/// The image is copied into a new Bitmap before the texture is made.
		/// </summary>
		public Image2DPart(Scene scene, Image image, bool useAlpha = false, string filename = "image")
			: this(scene, new Bitmap(image), useAlpha, filename)
		{
		}

		public Image2DPart(Scene scene, Bitmap bitmap, bool useAlpha = false, string filename = "image")
			: base(
				  ToothPartType.Image2D, scene,
				  ITexture.CreateFromBitmap(scene, bitmap, useAlpha),
				  filename)
		{
		}

		/// <summary>
		/// Base constructor
		/// </summary>
		/// <param name="scene"> Scene in which all image parts reside </param>
		public Image2DPart(ToothPartType type, Scene scene)
			: base(scene)
		{
			FinishToothPartConstructor(type, false);
		}

		[OnDeserialized()]
		protected void OnImage2DPartDeserialized(StreamingContext context)
		{
			// A part restored with a scene re-hooks double-click zoom. Without a scene it removes
			// and disposes itself, ignoring any failure.
			if (this.Scene != null)
			{
				EnableResetViewDirectionOnDoubleclick();
				return;
			}
			try
			{
				RemovePart();
			}
			catch
			{
			}
			try
			{
				Dispose();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Sets visual properties for a 2d image
		/// </summary>
		/// <param name="PartType"></param>
		public override void SetColorAndOpacityByType(ToothPartType PartType)
		{
			base.SetColorAndOpacityByType(PartType);
			SetRenderEffect("Image2D");
			// Reapplied after choosing the effect, so it carries the current tint, including the
			// white default.
			SetRenderEffectParameter("tint", Tint);
		}

		/// <summary>
		/// Gets a BitmapImage of this 2d part
		/// </summary>
		public System.Windows.Media.Imaging.BitmapImage BitmapImage
		{
			get
			{
				// Null when the texture cannot be saved. Each read builds a new image through PNG.
				var bmp = ITexture.SaveToBitmap(GetTexture(0), false);
				if (bmp == null)
					return null;

				var newImage = new System.Windows.Media.Imaging.BitmapImage();
				var ms = new System.IO.MemoryStream();
				bmp.Save(ms, ImageFormat.Png);
				ms.Position = 0;
				newImage.BeginInit();
				newImage.StreamSource = ms;
				// OnLoad reads the whole stream during EndInit, so the stream can be closed right
				// after.
				newImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
				newImage.EndInit();
				ms.Close();
				bmp.Dispose();

				return newImage;
			}
		}

		public void EnableResetViewDirectionOnDoubleclick()
		{
			// Removing first keeps at most one subscription, however often this is called.
			Scene.MouseDoubleClick -= scene_MouseDoubleClick;
			Scene.MouseDoubleClick += scene_MouseDoubleClick;
		}
		public void DisableResetViewDirectionOnDoubleclick()
		{
			if (Scene != null)
			{
				Scene.MouseDoubleClick -= scene_MouseDoubleClick;
			}
		}
		/// <summary>
		/// Only a left double-click on this very part zooms, and never while mouse look is active.
		/// </summary>
		private void scene_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (e == null)
				return;
			if (e.Button != MouseButtons.Left)
				return;
			if (Scene.IsMouseViewIsActivated == true) // Does not work with mouselook because you dont doubleclick in this mode of the viewer
				return;
			foreach (var obj in Scene.ObjectsUnderCursor)
			{
				if (obj.ViewerObject == this)
				{
					// Called before zooming. The break makes the zoom run once even if this part
					// is hit more than once.
					Scene.FreeformSetIgnoreEventsUntilNextMouseUp();
					ZoomToObject();
					break;
				}
			}
		}

		/// <summary>
		/// Gets the image axes (unit length vectors on the X, Y, and Z (view dir) axes in the world coordinate system for the specified Image2D object)
		/// </summary>
		/// <param name="image2D">An Image2D including IsTextureMeshViewAxisX, IsTextureMeshViewAxisY, and IsTextureMeshViewDirection meta data
		/// from which the image axes are taken.</param>
		/// <returns>An array of three vectors (all with unit length) that represents the X, Y, and view Z axes in the image coordinate system</returns>
		public static Vec3[] Get2DImageAxesInWorldCoordinateSystem(ToothPart image2D)
		{
			// Missing meta data normalizes a zero vector, so an axis may come back zero or NaN.
			// Check before use, as CalculateCorners does.
			return new Vec3[3]
			{
				image2D.GetMeshData_Direction("IsTextureMeshViewAxisX", true).GetValueOrDefault(Vec3.Zero).GetNormalized(),
				image2D.GetMeshData_Direction("IsTextureMeshViewAxisY", true).GetValueOrDefault(Vec3.Zero).GetNormalized(),
				image2D.GetMeshData_Direction("IsTextureMeshViewDirection", true).GetValueOrDefault(Vec3.Zero).GetNormalized()
			};
		}
		public Vec3[] Get2DImageAxesInWorldCoordinateSystem()
		{
			return Get2DImageAxesInWorldCoordinateSystem(this);
		}
		/// <summary>
		/// For convenience, this is meant to replace the above for faster coding, just to handle what is needed at the moment
		/// </summary>
		public Vec3[] ImageAxesInWorldCoordinateSystem
		{
			get
			{
				return Get2DImageAxesInWorldCoordinateSystem(this);
			}
		}

		/// <summary>
		/// Gets the CPlane for a 2D Image Scan (Image2D) that can be used to determine the bounding box of the image in the XY plane 
		/// aligned with the images axes (include X, Y, and Z rotation being zero).
		/// Note that this is not meant to compare with or substitue out Position2DImageStandardRotationMatrix, but to handle the needed
		/// use cases which came up in which a worldZ was required in real time.
		/// </summary>
		/// <param name="image2D">The image of interest, should include meta data for IsTextureMeshViewAxisX, IsTextureMeshViewAxisY, and IsTextureMeshViewDirection</param>
		/// <param name="out_centerOfImage"></param>
		/// <returns>A plane that now has the normal going in the direction of the +Z axis when rotating (-1,0,0) towards (0,1,0), as would go from an initial right
		/// image orientation, or it may hae the normal going in the +Z direction from a left image orientation rotating (0,-1,0) towards (-1,0,0)</returns>
		public static CPlane Get2DImageAxesOrientedPlaneInWorldCoordinateSystem(ToothPart image2D, out Vec3 out_centerOfImage)
		{
			Vec3[] imageAxes = Get2DImageAxesInWorldCoordinateSystem(image2D);
			// The plane's normal is the view direction. The centre is projected onto it.
			OBox3 box = image2D.GetBoundingBoxO_XY(imageAxes[2], imageAxes[0]);
			CPlane plane = box.GetPlane(imageAxes[2]);

			out_centerOfImage = plane.projectPoint(box.Center);

			return plane;
		}
		public CPlane Get2DImageAxesOrientedPlaneInWorldCoordinateSystem(out Vec3 out_centerOfImage)
		{
			return Get2DImageAxesOrientedPlaneInWorldCoordinateSystem(this, out out_centerOfImage);
		}

		public override Vec3[] GetZoomToObjectStandardDirections()
		{
			return GetZoomToObjectStandardDirections(null);
		}

		public Vec3[] GetZoomToObjectStandardDirections(bool? sdCase)
		{
			Vec3[] theDirections = Get2DImageAxesInWorldCoordinateSystem(this);
			Vec3 standardViewAxisX = theDirections[0];
			Vec3 standardViewAxisY = theDirections[1];
			Vec3 standardViewDirection = theDirections[2];
			// A null sdCase follows the SmileDesignImageZoomUseSmileDesignView setting.
			if (sdCase.GetValueOrDefault(Config.ApplicationSettings.SmileDesignImageZoomUseSmileDesignView))
			{
				if (GetMeshData_Int("SmileDesign.SmileImage") == 1 ||
					GetMeshData_Int("SmileDesign.RetractedImage") == 1)
				{
					// For smile and retracted images, a stored view direction wins and the
					// registered orientation is the fallback. Otherwise the texture axes stay.
					Vec3 viewDirection = GetMeshData_Direction("SmileDesign.ViewDirection", true).GetValueOrDefault(Vec3.Zero).GetNormalized();
					if (viewDirection.isNaN_Or_Infinity == false && viewDirection.isZeroVector == false)
					{
						standardViewDirection = viewDirection;
						standardViewAxisX = GetMeshData_Direction("SmileDesign.ViewAxisX", true).GetValueOrDefault(Vec3.Zero).GetNormalized();
						standardViewAxisY = GetMeshData_Direction("SmileDesign.ViewAxisY", true).GetValueOrDefault(Vec3.Zero).GetNormalized();
					}
					else
					{
						Matrix4? registeredOrientation = GetMeshData_Matrix4("SmileDesign.RegisteredOrientation");
						if (registeredOrientation != null)
						{
							Vec3[] standardViewAxes = Viewer.GetViewAxesForViewMatrix(registeredOrientation.Value);
							if (standardViewAxes != null && standardViewAxes.Length == 3)
							{
								standardViewAxisX = standardViewAxes[0];
								standardViewAxisY = standardViewAxes[1];
								standardViewDirection = standardViewAxes[2];
							}
						}
					}
				}
			}
			return new Vec3[] { standardViewAxisX, standardViewAxisY, standardViewDirection };
		}

		public void ZoomToImage(bool? sdCase)
		{
			Vec3[] axes = GetZoomToObjectStandardDirections(sdCase);
			Scene.SetViewAxes(axes[0], axes[1], axes[2]);
			Scene.ZoomToBox(GetBoundingBoxO_XY(axes[2], axes[0]), axes[2]);
		}

		// based on ViewDefinitionCreateForCurrentViewAxes, but need to compromise a tiny bit due to the coordinate system complexities incurred by zooming and panning changes
		public ViewDefinition GetCurrentViewDefinitionForDoubleClick(bool forCustomView, bool? sdCase = null)
		{
			// For a custom view with either smile-design setting on, the smile-design axes are
			// forced. Otherwise null falls back to the setting.
			if (sdCase == null)
			{
				if (forCustomView)
				{
					if (Config.ApplicationSettings.CustomViewButtonForSmileDesignUseSmileDesignView || Config.ApplicationSettings.SmileDesignImageZoomUseSmileDesignView)
					{
						sdCase = true;
					}
				}
			}
			Vec3[] imageAxes = GetZoomToObjectStandardDirections(sdCase);
			OBox3 obb = GetBoundingBoxO_XY(imageAxes[2], imageAxes[0]);

			ViewDefinition vd = Viewer.ViewDefinitionCreateForCustomViewAxes(imageAxes[0], imageAxes[1], imageAxes[2], obb.Center);
			// The box axis is doubled as a half extent. An axis length of 15 gives a view width of
			// 30.
			vd.ViewWidth = obb.GetAxis(0).GetLength() * 2;
			vd.ViewHeight = obb.GetAxis(1).GetLength() * 2;

			vd.ViewCenter = obb.Center;
			vd.ZoomFactor = 0;

			return vd;
		}

		public ViewDefinition GetViewDefinitionToAlignThisImage2DPerfectlyToTheScreenWithParallelImageAxes()
		{
			// Passing false always uses the texture axes, never the smile-design axes.
			return GetCurrentViewDefinitionForDoubleClick(false, false);
		}

		/// <summary>
		///  Frees managed and unmanaged resources
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// These run even when disposing is false.
			DisableResetViewDirectionOnDoubleclick();
			ClearClippedPartsList();
			if (disposing)
			{
				// Each cleanup has its own try, so a failure in one does not skip the others.
				try
				{
					// remove the part from the tooth if any
					if (Teeth != null && Teeth.Count > 0)
					{
						foreach (var tooth in Teeth)
							tooth.RemovePart(this);
					}
				}
				catch (Exception)
				{
					// ignore
				}
				try
				{
					// remove the parent (current instance) from its childrens' parent (current instance)
					foreach (var child in ChildObjects)
					{
						child.ChildObjectRemoveFromParent();
					}
				}
				catch (Exception)
				{
					// ignore
				}
				try
				{
					// remove the parent (current instance) from its parent (current instance)
					ChildObjectRemoveFromParent();
					// remove the reference to the Parent Image
					ParentImage = null;
				}
				catch (Exception)
				{
					// ignore
				}

				if (Viewer != null)
					Viewer.OnViewerDrawingViewChanged -= SyncImageOrientation;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Dispose clipped part and remove them from the list
		/// </summary>
		public void ClearClippedPartsList()
		{
			if (ClippedParts == null || ClippedParts.Count == 0)
				return;

			// Disposes each clip, then empties the list. The list instance itself is kept.
			foreach (Image2DPart p in ClippedParts)
			{
				p.Dispose();
			}
			ClippedParts.Clear();
		}

		/// <summary>
		/// Calculate corners of image
		/// </summary>
		public void CalculateCorners(bool inGobalCoordinateSystem, out Vec3 topLeft, out Vec3 lowerLeft, out Vec3 topRight, out Vec3 lowerRight)
		{
			OBox3 _;
			CalculateCorners(this, inGobalCoordinateSystem, out topLeft, out lowerLeft, out topRight, out lowerRight, out _);
		}

		/// <param name="box"> The relevant oriented bounding box, rotated according to the image's texture axes. The Corners are
		/// arranged in the same way as the members of the topLeft, topRight, etc. output parameters. </param>
		public static void CalculateCorners(ViewerObject vobj, bool inGlobalCoordinateSystem, out Vec3 topLeft, out Vec3 lowerLeft, out Vec3 topRight, out Vec3 lowerRight, out OBox3 box)
		{
			if (vobj.IsDisposedViewerObject || vobj.TriangleCount == 0)
				throw new Exception("CalculateCorners was scalled on disposed or empty mesh");

			Vec3 viewDirection = (vobj.GetMeshData_Direction("IsTextureMeshViewDirection", true).GetValueOrDefault(Vec3.Zero)).GetNormalized();
			Vec3 viewAxisX = vobj.GetMeshData_Direction("IsTextureMeshViewAxisX", true).GetValueOrDefault(Vec3.Zero).GetNormalized();
			Vec3 viewAxisY = vobj.GetMeshData_Direction("IsTextureMeshViewAxisY", true).GetValueOrDefault(Vec3.Zero).GetNormalized();

			// Without usable axis meta data, vertices 0..3 are taken in the order topLeft,
			// lowerLeft, topRight, lowerRight. When Viewer.CustomerID is 0 this throws instead.
			if (viewAxisX.isZeroVector || viewAxisX.isNaN_Or_Infinity || viewAxisY.isZeroVector || viewAxisY.isNaN_Or_Infinity || viewDirection.isZeroVector || viewDirection.isNaN_Or_Infinity)
			{
				if (Viewer.CustomerID == 0)
					throw new Exception("Image2D.CalculateCorners was called on an object that does not have correct IsTextureMesh meta data.");
				var wmat = inGlobalCoordinateSystem ? vobj.MatrixToWorld : Matrix4.Identity;
				topLeft = wmat * vobj.GetVertexAt(0).Position;
				lowerLeft = wmat * vobj.GetVertexAt(1).Position;
				topRight = wmat * vobj.GetVertexAt(2).Position;
				lowerRight = wmat * vobj.GetVertexAt(3).Position;
				box = vobj.BoundingBoxO;
			}
			else
			{
				box = vobj.GetBoundingBoxO_XY(viewDirection, viewAxisX);
				List<Vec3> bcorners = box.Corners;

				// Each image corner is the midpoint of a pair of box corners, so the box's extent
				// inside each pair is collapsed to its middle. Per the box parameter, corner pairs
				// 0/1, 2/3, 4/5 and 6/7 become topLeft, lowerLeft, topRight and lowerRight.
				topLeft = (bcorners[0] + bcorners[1]) * 0.5;
				lowerLeft = (bcorners[2] + bcorners[3]) * 0.5;
				topRight = (bcorners[4] + bcorners[5]) * 0.5;
				lowerRight = (bcorners[6] + bcorners[7]) * 0.5;

				// The box's own axis signs are arbitrary. This swap makes topRight lie on the
				// +viewAxisX side of topLeft.
				if ((topRight - topLeft).Dot(viewAxisX) < 0)
				{
					Vec3 tmpPt = topLeft;
					topLeft = topRight;
					topRight = tmpPt;
					tmpPt = lowerLeft;
					lowerLeft = lowerRight;
					lowerRight = tmpPt;
				}

				// This swap makes lowerLeft lie on the +viewAxisY side of topLeft, so image Y runs
				// downward from the top edge.
				if ((lowerLeft - topLeft).Dot(viewAxisY) < 0)
				{
					Vec3 tmpPt = topLeft;
					topLeft = lowerLeft;
					lowerLeft = tmpPt;
					tmpPt = topRight;
					topRight = lowerRight;
					lowerRight = tmpPt;
				}

				// The box is built in world coordinates, so local output needs the corners mapped
				// back through MatrixFromWorld.
				if (inGlobalCoordinateSystem == false)
				{
					Matrix4 toLocalCoordinates = vobj.MatrixFromWorld;
					topLeft = toLocalCoordinates * topLeft;
					topRight = toLocalCoordinates * topRight;
					lowerLeft = toLocalCoordinates * lowerLeft;
					lowerRight = toLocalCoordinates * lowerRight;
				}
			}

			// A 4-vertex mesh must keep that same vertex order. The computed corners are checked
			// against vertices 0..3 within 0.002.
			if (vobj.VertexCount == 4)
			// Hack simple, assumes indexed quad mesh (face count == 2) and at least 3 vertices
			{
				if (Viewer.CustomerID == 0 || Config.ApplicationSettings.ExportTreatmentImagesSelfTest == true)
				{
					// validate that the calculated corners match the vertices of the original image mesh
					var mat = inGlobalCoordinateSystem ? vobj.MatrixToWorld : Matrix4.Identity;
					Trace.Assert(topLeft.distanceTo(mat * vobj.GetVertexAt(0).Position) < 0.002, "topLeft.distanceTo(mat * vobj.GetVertexAt(0).Position) < 0.002");
					Trace.Assert(lowerLeft.distanceTo(mat * vobj.GetVertexAt(1).Position) < 0.002, "lowerLeft.distanceTo(mat * vobj.GetVertexAt(1).Position) < 0.002");
					Trace.Assert(topRight.distanceTo(mat * vobj.GetVertexAt(2).Position) < 0.002, "topRight.distanceTo(mat * vobj.GetVertexAt(2).Position) < 0.002");
					Trace.Assert(lowerRight.distanceTo(mat * vobj.GetVertexAt(3).Position) < 0.002, "lowerRight.distanceTo(mat * vobj.GetVertexAt(3).Position) < 0.002");
				}
			}
		}

		/// <summary>
		/// Calculates the corners of this image such that their coordinates are relative to original treatment image coordinate system:
		/// - 0,0 is upperleft
		/// - x goes to the right
		/// - y goes down
		/// </summary>
		public void CalculateCornersForOutputToTreatmentImageCoordinateSystem(out Vec3 topLeft, out Vec3 lowerLeft, out Vec3 topRight, out Vec3 lowerRight, bool undoTiltProject, Jaw jaw = null, bool unclipImage = true)
		{
			CalculateCorners(true, out topLeft, out lowerLeft, out topRight, out lowerRight);

			// A mesh with more than 4 vertices is a clip. The unclipped image size is rebuilt from
			// its texture coordinates, and box corners 0, 2, 4 and 6 are used as topLeft,
			// lowerLeft, topRight and lowerRight.
			if (this.VertexCount > 4 & unclipImage == true)
			{
				var newBox = MeshFactoryDotNet.DeriveOriginalImage2DSizeUsing2DTextureCoordinates(this);
				var newTopLeft = newBox.GetCorner(0);
				var newLowerLeft = newBox.GetCorner(2);
				var newTopRight = newBox.GetCorner(4);
				var newLowerRight = newBox.GetCorner(6);

				// The rebuilt corners must keep each edge pointing the same way as the clipped
				// corners, so the dot products must be positive.
				if (Config.ApplicationSettings.ExportTreatmentImagesSelfTest == true)
				{
					Vec3 diff = topLeft - topRight;
					Trace.Assert(diff.Dot(newTopLeft - newTopRight) > 0, "(topLeft - topRight).Dot(topLeftUV - topRightUV) > 0");
					diff = lowerRight - topRight;
					Trace.Assert(diff.Dot(newLowerRight - newTopRight) > 0, "(lowerRight - topRight).Dot(lowerRightUV - topRightUV) > 0");
					diff = topLeft - lowerLeft;
					Trace.Assert(diff.Dot(newTopLeft - newLowerLeft) > 0, "(topLeft - lowerLeft).Dot(topLeftUV - lowerLeftUV) > 0");
					diff = lowerRight - lowerLeft;
					Trace.Assert(diff.Dot(newLowerRight - newLowerLeft) > 0, "(lowerRight - lowerLeft).Dot(lowerRightUV - lowerLeftUV) > 0");
				}

				topLeft = newTopLeft;
				lowerLeft = newLowerLeft;
				topRight = newTopRight;
				lowerRight = newLowerRight;
			}

			// These corners are kept before any tilt undo, so the self test compares against
			// untilted values.
			Vec3[] pts = { topLeft, lowerLeft, topRight, lowerRight };
			if (Config.ApplicationSettings.ExportTreatmentImagesSelfTest == true)
			{
				// Self test: a fresh, unplaced copy of the same texture must have X, Y and Z as
				// its texture axes. It is then placed by three points, and its corners must match
				// pts within 0.01.
				using (var tpTest = new Image2DPart(ToothPartType.Image2D, this.Scene))
				{
					tpTest.IsAddedToViewer = false;
					var texture = GetTexture(0);
					if (texture != null && texture.Width > 0 && texture.Height > 0)
					{
						tpTest.MatrixToWorld = Matrix4.Identity;
						tpTest.LoadFromTexture(texture, FileName, false);
						Trace.Assert(tpTest.VertexCount == 4, "CalculateCornersForOutputToTreatmentImageCoordinateSystem SelfTest LoadFromTexture was expected to create a mesh with exactly 4 vertices");
					}
					else
					{
						tpTest.MatrixToWorld = MatrixToWorld;
						Trace.Assert(false, "CalculateCornersForOutputToTreatmentImageCoordinateSystem was called with missing 2D Texture");
						tpTest.CopyMeshFrom(this);
						var mat = tpTest.GetMeshData_Matrix4("IsTextureMeshInitialMatrix") ?? Matrix4.Zero;
						tpTest.MatrixToWorld = mat.Inverse();
						tpTest.ApplyTransformationToMesh();
					}

					Vec3 viewAxisX = tpTest.GetMeshData_Direction("IsTextureMeshViewAxisX", true).GetValueOrDefault(Vec3.Zero);
					viewAxisX = viewAxisX.GetNormalized();
					Trace.Assert(viewAxisX.isEqual(Vec3.AxisX, 0.001), "tpTest.GetMeshData_Direction(\"IsTextureMeshViewAxisX\", true).GetValueOrDefault(Vec3.Zero).GetNormalized().isEqual(Vec3.AxisX, 0.001)");

					Vec3 viewAxisY = tpTest.GetMeshData_Direction("IsTextureMeshViewAxisY", true).GetValueOrDefault(Vec3.Zero);
					viewAxisY = viewAxisY.GetNormalized();
					Trace.Assert(viewAxisY.isEqual(Vec3.AxisY, 0.001), "tpTest.GetMeshData_Direction(\"IsTextureMeshViewAxisY\", true).GetValueOrDefault(Vec3.Zero).GetNormalized().isEqual(Vec3.AxisY, 0.001)");

					Vec3 viewDirection = tpTest.GetMeshData_Direction("IsTextureMeshViewDirection", true).GetValueOrDefault(Vec3.Zero);
					viewDirection = viewDirection.GetNormalized();
					Trace.Assert(viewDirection.isEqual(Vec3.AxisZ, 0.001), "tpTest.GetMeshData_Direction(\"IsTextureMeshViewDirection\", true).GetValueOrDefault(Vec3.Zero).GetNormalized().isEqual(Vec3.AxisZ, 0.001)");

					Position2DImageByThreePointsFromTreatmentImage(tpTest, topLeft, topRight, lowerLeft);

					Vec3 testTopLeft, testLowerLeft, testTopRight, testLowerRight;
					tpTest.CalculateCorners(true, out testTopLeft, out testLowerLeft, out testTopRight, out testLowerRight);
					double precision = 0.01;
					Trace.Assert(testTopLeft.isEqual(pts[0], precision), "CalculateCornersForOutputToTreatmentImageCoordinateSystem calculated incompatible topLeft value");
					Trace.Assert(testLowerLeft.isEqual(pts[1], precision), "CalculateCornersForOutputToTreatmentImageCoordinateSystem calculated incompatible testLowerLeft value");
					Trace.Assert(testTopRight.isEqual(pts[2], precision), "CalculateCornersForOutputToTreatmentImageCoordinateSystem calculated incompatible testTopRight value");
					Trace.Assert(testLowerRight.isEqual(pts[3], precision), "CalculateCornersForOutputToTreatmentImageCoordinateSystem calculated incompatible testLowerRight value");

					GC.KeepAlive(tpTest);
				}
			}

			// Undoing the tilt applies the inverse of the jaw's TiltProjectMatrix. It defaults to
			// this part's Jaw and is skipped when that matrix is identity or NaN.
			if (undoTiltProject == true)
			{
				if (jaw == null)
				{
					jaw = Jaw;
				}
				if (jaw != null)
				{
					Matrix4 invTiltProjMat = jaw.TiltProjectMatrix;
					if (invTiltProjMat.isNaN_Or_Infinity == false && invTiltProjMat.isIdentity == false)
					{
						invTiltProjMat = invTiltProjMat.Inverse();
						topLeft = invTiltProjMat * topLeft;
						lowerLeft = invTiltProjMat * lowerLeft;
						topRight = invTiltProjMat * topRight;
						lowerRight = invTiltProjMat * lowerRight;
					}
				}
			}
		}

		/// <summary>
		/// Calculates the relative position of a point along the horizontal and vertical axes of the image.
		/// </summary>
		/// <returns>Returns a tuple the degree to which our desired image 'u' and 'v' coordinates align along the image texture axes</returns>
		/// <exception cref="DivideByZeroException"></exception>
		public (double, double) CalculateUVCoordinates(Vec3 pos, bool unclipImage = true)
		{
			// A disposed part reports (0, 0), which is the same value as topLeft.
			if (this.IsDisposedViewerObject == true)
			{
				return (0, 0);
			}
			Vec3 topLeft, lowerLeft, topRight, lowerRight;
			CalculateCornersForOutputToTreatmentImageCoordinateSystem(out topLeft, out lowerLeft, out topRight, out lowerRight, false, unclipImage: unclipImage);

			Vec3 vHorz = topRight - topLeft;
			Vec3 vVert = lowerLeft - topLeft;
			Vec3 vPos = pos - topLeft;

			// A zero-length edge would divide by zero, so it throws instead.
			if (vHorz.Length == 0 || vVert.Length == 0)
			{
				throw new DivideByZeroException("Unable to calculate barycentric coordinates. The image is one dimensional.");
			}

			// Dividing the projection by the edge length again gives a fraction of the edge. With
			// a top edge of length 10 and a point 5 along it, u is 0.5. Points outside the image
			// give values below 0 or above 1.
			double u = vPos.Dot(vHorz.GetNormalized()) / vHorz.Length;
			double v = vPos.Dot(vVert.GetNormalized()) / vVert.Length;

			return (u, v);
		}

		/// <summary>
		/// Gets the initial texture mesh matrix (Identity if missing) combined with the MatrixToWorld of the mesh
		/// </summary>
		public Matrix4 Image2DMatrix
		{
			get
			{
				return (GetMeshData_Matrix4("IsTextureMeshInitialMatrix") ?? Matrix4.Identity) * MatrixToWorld;
			}
		}

		public Matrix4 Image2DMatrixLocal
		{
			get
			{
				return (GetMeshData_Matrix4("IsTextureMeshInitialMatrix") ?? Matrix4.Identity);
			}
		}

		public Matrix4 Image2DMatrixFromWorldToPixelCoordinates
		{
			get
			{
				ITexture texture = GetTexture(0);
				if (texture != null && texture.Width > 0 && texture.Height > 0)
				{
					Vec3 topLeft, lowerLeft, topRight, lowerRight;
					CalculateCornersForOutputToTreatmentImageCoordinateSystem(out topLeft, out lowerLeft, out topRight, out lowerRight, false);
					// Corners map to pixel centres at 0 and Width-1 / Height-1. A 640x480 texture
					// puts lowerRight at (639, 479).
					Vec3 topLeft2D = new Vec3(0, 0, 0);
					Vec3 topRight2D = new Vec3(texture.Width - 1, 0, 0);
					Vec3 lowerLeft2D = new Vec3(0, texture.Height - 1, 0);
					Vec3 lowerRight2D = new Vec3(texture.Width - 1, texture.Height - 1, 0);

					// The corners are first brought into the image's initial frame, then
					// registered in 2D. When the inverse is NaN or zero it is returned as it is,
					// so callers must check the result for NaN or zero.
					Matrix4 mat = Image2DMatrix.Inverse();
					if (mat.isNaN_Or_Infinity || mat.isZero)
						return mat;

					Vec3 topLeftX = mat * topLeft;
					Vec3 topRightX = mat * topRight;
					Vec3 lowerLeftX = mat * lowerLeft;
					Vec3 lowerRightX = mat * lowerRight;
					List<KeyValuePair<Vec3, Vec3>> pointPairs = new List<KeyValuePair<Vec3, Vec3>>();
					pointPairs.Add(new KeyValuePair<Vec3, Vec3>(topLeftX, topLeft2D));
					pointPairs.Add(new KeyValuePair<Vec3, Vec3>(topRightX, topRight2D));
					pointPairs.Add(new KeyValuePair<Vec3, Vec3>(lowerLeftX, lowerLeft2D));
					pointPairs.Add(new KeyValuePair<Vec3, Vec3>(lowerRightX, lowerRight2D));
					Matrix4 mapping = Matrix4.Zero;
					double error = Registration3D.PointToPointRegistration2D(pointPairs, ref mapping, true);
					// A NaN error or one of at least float.MaxValue counts as a failed
					// registration and yields Matrix4.Zero.
					if (double.IsNaN(error) || error >= float.MaxValue)
						return Matrix4.Zero;
					// In matrix products in this file the left factor is applied first. Here the
					// point goes from world into the image frame, then into pixels.
					Matrix4 inverseMatrix = mat * mapping;    //  matrix to make from landmark points mat * x' = X , here x' are the treatment image landmarks and X are the 2d pixel values
					double pixelErrorThreshold = 1.5; // number of pixels for error
					Trace.Assert((inverseMatrix * lowerLeft).isEqual(lowerLeft2D, pixelErrorThreshold), "(mat * lowerLeft).isEqual(lowerLeft2D, pixelErrorThreshold)");
					Trace.Assert((inverseMatrix * lowerRight).isEqual(lowerRight2D, pixelErrorThreshold), "(mat * lowerRight).isEqual(lowerRight2D, pixelErrorThreshold)");
					Trace.Assert((inverseMatrix * topLeft).isEqual(topLeft2D, pixelErrorThreshold), "(mat * topLeft).isEqual(topLeft2D, pixelErrorThreshold)");
					Trace.Assert((inverseMatrix * topRight).isEqual(topRight2D, pixelErrorThreshold), "(mat * topRight).isEqual(topRight2D, pixelErrorThreshold)");
					return inverseMatrix;
				}
				// Matrix4.Zero means there is no texture or it has zero size.
				return Matrix4.Zero;
			}
		}

		public Matrix4 Image2DMatrixFromLocalCoordinatesToPixelCoordinates
		{
			get
			{
				// Local points go to world first, then to pixels.
				return MatrixToWorld * Image2DMatrixFromWorldToPixelCoordinates;
			}
		}

		/// <summary>
		/// Positions the 2D part so that the upper left corner and the upper right corner match the specified target positions
		/// Updates the mesh matrix.
		/// </summary>
		/// <param name="topLeftTarget"> Upper left corner position to match </param>
		/// <param name="topRightTarget"> Upper right corner position to match </param>
		public void Position2DImageByTwoPoints(Vec3 topLeftTarget, Vec3 topRightTarget, Jaw jaw = null)
		{
			if (this.IsDisposedViewerObject == true || this.TriangleCount == 0)
			{
				return;
			}

			// Each step sets MatrixToWorld to a delta only and bakes it into the mesh with
			// ApplyTransformationToMesh. Corners are therefore recomputed in local coordinates
			// after every step.
			MatrixToWorld = Position2DImageStandardRotationMatrix;
			ApplyTransformationToMesh();
			Vec3 topLeft, lowerLeft, topRight, lowerRight;
			OBox3 oBox;
			CalculateCorners(this, false, out topLeft, out lowerLeft, out topRight, out lowerRight, out oBox);

			// scale
			Matrix4 matrixScale = Matrix4.Scaling((topLeftTarget - topRightTarget).GetLength() / (topLeft - topRight).GetLength(), topLeft);
			MatrixToWorld = matrixScale;
			ApplyTransformationToMesh();
			CalculateCorners(this, false, out topLeft, out lowerLeft, out topRight, out lowerRight, out oBox);

			// translation
			Matrix4 matrixTranslate = Matrix4.Translation(topLeftTarget - topLeft);
			MatrixToWorld = matrixTranslate;
			MatrixToWorld = matrixTranslate;
			ApplyTransformationToMesh();
			CalculateCorners(this, false, out topLeft, out lowerLeft, out topRight, out lowerRight, out oBox);

			// horz rotation
			MatrixToWorld = Matrix4.Rotation(topRight - topLeft, topRightTarget - topLeft, topLeft);
			ApplyTransformationToMesh();
			CalculateCorners(this, false, out topLeft, out lowerLeft, out topRight, out lowerRight, out oBox);

			// When the image's z extent exceeds its top-edge x span, only the configured offset is
			// applied. Otherwise z is shifted so the level one third up from the lower edge lands
			// at 20. With lowerRight.z 0 and topLeft.z 30, the offset z is 10, moving z = 10 to
			// 20.
			if (topLeft.z - lowerRight.z > topLeft.x - topRight.x)
			{
				MatrixToWorld = Matrix4.Translation(Config.ApplicationSettings.Image2DToArticulatorCoordinateSystem);
			}
			else
			{
				Vec3 translate = Config.ApplicationSettings.Image2DToArticulatorCoordinateSystem;
				translate.z = 20 - (lowerRight.z + (topLeft.z - lowerRight.z) / 3);
				MatrixToWorld = Matrix4.Translation(translate);
			}
			ApplyTransformationToMesh();
			// When the first upper tooth's occlusal axis points along +z, the image is turned 180°
			// about Y through its centre.
			if (jaw != null && jaw.UpperTeeth.Count > 0 && jaw.UpperTeeth[0].AxisOcclusal.z > 0)
			{
				CalculateCorners(this, false, out topLeft, out lowerLeft, out topRight, out lowerRight, out oBox);
				MatrixToWorld = Matrix4.Rotation(Vec3.AxisY, Math.PI, (topLeft + lowerRight) / 2);
				ApplyTransformationToMesh();
			}
		}

		/// <summary>
		/// Rotates 180° about Y, then 90° about -X. Every Position2DImage method starts from this
		/// pose.
		/// </summary>
		public static readonly Matrix4 Position2DImageStandardRotationMatrix = Matrix4.Rotation(new Vec3(0, 1, 0), Math.PI) * Matrix4.Rotation(new Vec3(-1, 0, 0), Math.PI / 2.0);

		/// <summary>
		/// Positions the 2D part so that the upper left corner and the upper right corner match the specified target positions
		/// Updates the mesh matrix.
		/// </summary>
		/// <param name="topLeftTarget"> Upper left corner position to match </param>
		/// <param name="topRightTarget"> Upper right corner position to match </param>
		public static void Position2DImageByTwoPointsFromTreatmentImage(ToothPart toothPart2DImageAsLoaded, Vec3 topLeftTarget, Vec3 topRightTarget)
		{
			if (toothPart2DImageAsLoaded == null || toothPart2DImageAsLoaded.IsDisposedViewerObject == true || toothPart2DImageAsLoaded.TriangleCount == 0)
			{
				return;
			}

			// Unlike the instance version, the scale, translation and rotations here are composed
			// and baked in one step. The corner points are tracked by hand in between. Vertices 0
			// and 2 are taken as upper left and upper right.
			toothPart2DImageAsLoaded.MatrixToWorld = Position2DImageStandardRotationMatrix;
			toothPart2DImageAsLoaded.ApplyTransformationToMesh();

			Vec3 upperLeft = toothPart2DImageAsLoaded.GetVertexAt(0).Position;
			Vec3 upperRight = toothPart2DImageAsLoaded.GetVertexAt(2).Position;

			// scale
			Matrix4 matrixScale = Matrix4.Scaling((topLeftTarget - topRightTarget).GetLength() / (upperLeft - upperRight).GetLength(), toothPart2DImageAsLoaded.GetVertexAt(0).Position);
			upperLeft = matrixScale * upperLeft;

			// translation
			Matrix4 matrixTranslate = Matrix4.Translation(topLeftTarget - upperLeft);
			upperLeft = matrixTranslate * upperLeft;
			upperRight = matrixTranslate * upperRight;

			// rotation around the vertical axis
			Vec3 upperLeftNoY = new Vec3(upperLeft.x, 0, upperLeft.z);
			Matrix4 verticalRotation = Matrix4.Rotation(new Vec3(upperRight.x, 0, upperRight.z) - upperLeftNoY, topRightTarget - upperLeftNoY, upperLeft);
			upperLeft = verticalRotation * upperLeft;
			upperRight = verticalRotation * upperRight;

			// horz rotation
			Matrix4 horizontalRotation = Matrix4.Rotation(upperRight - upperLeft, topRightTarget - upperLeft, upperLeft);

			toothPart2DImageAsLoaded.MatrixToWorld = matrixScale * matrixTranslate * verticalRotation * horizontalRotation;
			toothPart2DImageAsLoaded.ApplyTransformationToMesh();
		}

		/// <summary>
		/// Positions the 2D part so that the upper left, upper right and lower left corners match the specified target positions
		/// Updates the mesh matrix.
		/// </summary>
		/// <param name="topLeftTarget"> Upper left corner position to match </param>
		/// <param name="topRightTarget"> Upper right corner position to match </param>
		/// <param name="bottomLeftTarget"> Lower left corner position to match </param>
		public static void Position2DImageByThreePointsFromTreatmentImage(ToothPart toothPart2DImageAsLoaded, Vec3 topLeftTarget, Vec3 topRightTarget, Vec3 bottomLeftTarget)
		{
			if (toothPart2DImageAsLoaded == null || toothPart2DImageAsLoaded.IsDisposedViewerObject == true || toothPart2DImageAsLoaded.TriangleCount == 0)
			{
				return;
			}

			toothPart2DImageAsLoaded.MatrixToWorld = Position2DImageStandardRotationMatrix;
			toothPart2DImageAsLoaded.ApplyTransformationToMesh();

			Vec3 upperLeft = toothPart2DImageAsLoaded.GetVertexAt(0).Position;
			Vec3 upperRight = toothPart2DImageAsLoaded.GetVertexAt(2).Position;
			Vec3 lowerLeft = toothPart2DImageAsLoaded.GetVertexAt(1).Position;
			Vec3 lowerRight;
			OBox3 oBox;
			// A clip has more than 4 vertices, so its corners come from CalculateCorners instead
			// of vertex order.
			if (toothPart2DImageAsLoaded.VertexCount != 4)
			{
				CalculateCorners(toothPart2DImageAsLoaded, true, out upperLeft, out lowerLeft, out upperRight, out lowerRight, out oBox);
			}

			// scale
			double xCoordinateScale = topLeftTarget.distanceTo(topRightTarget) / upperLeft.distanceTo(upperRight);
			double yCoordinateScale = topLeftTarget.distanceTo(bottomLeftTarget) / upperLeft.distanceTo(lowerLeft);
			toothPart2DImageAsLoaded.MatrixToWorld = Matrix4.Scaling(new Vec3(xCoordinateScale, yCoordinateScale, 1));
			toothPart2DImageAsLoaded.ApplyTransformationToMesh();

			upperLeft = toothPart2DImageAsLoaded.GetVertexAt(0).Position;
			upperRight = toothPart2DImageAsLoaded.GetVertexAt(2).Position;
			lowerLeft = toothPart2DImageAsLoaded.GetVertexAt(1).Position;
			if (toothPart2DImageAsLoaded.VertexCount != 4)
			{
				CalculateCorners(toothPart2DImageAsLoaded, true, out upperLeft, out lowerLeft, out upperRight, out lowerRight, out oBox);
			}

			// map the image's coordinate system onto the target coordinate system
			Matrix4 mapping = Matrix4.TransformationFromCoordinateSystem(upperRight - upperLeft, lowerLeft - upperLeft, Vec3.Zero, upperLeft);
			mapping *= Matrix4.TransformationToCoordinateSystem(topRightTarget - topLeftTarget, bottomLeftTarget - topLeftTarget, Vec3.Zero, topLeftTarget);
			toothPart2DImageAsLoaded.MatrixToWorld = mapping;
			toothPart2DImageAsLoaded.ApplyTransformationToMesh();

			upperLeft = toothPart2DImageAsLoaded.GetVertexAt(0).Position;
			upperRight = toothPart2DImageAsLoaded.GetVertexAt(2).Position;
			lowerLeft = toothPart2DImageAsLoaded.GetVertexAt(1).Position;

			// A miss above 0.001 is only logged, and breaks into an attached debugger. The part
			// keeps the mapped placement.
			if (upperLeft.distanceTo(topLeftTarget) > 0.001 || upperRight.distanceTo(topRightTarget) > 0.001 || lowerLeft.distanceTo(bottomLeftTarget) > 0.001)
			{
				Trace.WriteLine("Error: Position2DImageByThreePoints registration problem occurred");
				if (Debugger.IsAttached)
					Debugger.Break();
			}
		}

		/// <summary>
		/// Positions the 2D part so that the upper left corner and the upper right corner match the specified target positions
		/// Updates the mesh matrix.
		/// </summary>
		/// <param name="topLeftTarget"> Upper left corner position to match </param>
		/// <param name="topRightTarget"> Upper right corner position to match </param>
		public void Position2DImageByTwoPointsForNesting(Vec3 topLeftTarget, Vec3 topRightTarget)
		{
			if (this.IsDisposedViewerObject == true || this.TriangleCount == 0)
			{
				return;
			}

			// Flips the image 180° about X before sizing.
			MatrixToWorld = Matrix4.Rotation(new Vec3(1, 0, 0), Math.PI);
			ApplyTransformationToMesh();
			Vec3 topLeft, lowerLeft, topRight, lowerRight;
			OBox3 oBox;
			CalculateCorners(this, false, out topLeft, out lowerLeft, out topRight, out lowerRight, out oBox);

			// scale
			double distScaleFactor = (topLeftTarget - topRightTarget).GetLength() / (topLeft - topRight).GetLength();
			double distScaleFactor2 = (topLeftTarget - topRightTarget).GetLength() / (topLeft - lowerLeft).GetLength();
			if (distScaleFactor2 > distScaleFactor) distScaleFactor = distScaleFactor2;

			Matrix4 matrixScale = Matrix4.Scaling(distScaleFactor);
			MatrixToWorld = matrixScale;
			ApplyTransformationToMesh();
			CalculateCorners(this, false, out topLeft, out lowerLeft, out topRight, out lowerRight, out oBox);

			// translation
			Matrix4 matrixTranslate = Matrix4.Translation(new Vec3(GetCenter().x, GetCenter().y, topRightTarget.z) - GetCenter());
			MatrixToWorld = matrixTranslate;
			ApplyTransformationToMesh();
		}


		public delegate void ImageOrientationSyncedEvent(Image2DPart image, Matrix4 modification);
		[field: NonSerialized]
		public event ImageOrientationSyncedEvent ImageOrientationSynced;

		private void SyncImageOrientation(Viewer viewer)
		{
			// Skipped while the stored matrix is unset or degenerate.
			if (_syncImageOrientationMatrix.isNaN_Or_Infinity == true || _syncImageOrientationMatrix.isZero == true)
				return;

			var oldMatrixToWorld = MatrixToWorld;
			var oldLocation = Location;
			// The stored matrix is MatrixToWorld times the view matrix. Multiplying by the inverse
			// current view keeps the image fixed relative to the camera.
			var newMatrixToWorld = _syncImageOrientationMatrix * Viewer.ViewMatrix.Inverse();
			MatrixToWorld = newMatrixToWorld;
			if (ImageOrientationSynced != null)
				ImageOrientationSynced(this, oldMatrixToWorld.Inverse() * newMatrixToWorld);
		}

		public bool AlignImageToView
		{
			get => _alignImageToView;
			set
			{
				_alignImageToView = value;
				if (value == true)
				{
					// The matrix is captured before subscribing. Removing first keeps a single
					// subscription, and the sync is applied at once.
					UpdateAlignImageToViewMatrix();
					Viewer.OnViewerDrawingViewChanged -= SyncImageOrientation;
					Viewer.OnViewerDrawingViewChanged += SyncImageOrientation;
					SyncImageOrientation(Viewer);
				}
				else
					Viewer.OnViewerDrawingViewChanged -= SyncImageOrientation;
			}
		}

		public void UpdateAlignImageToViewMatrix()
		{
			// Recapture this after moving the image while alignment is on, or the next view change
			// restores the old pose.
			_syncImageOrientationMatrix = MatrixToWorld * Viewer.ViewMatrix;
		}

		/// <summary>
		/// Sets the image's opacity. If clippingsToo is true, this will also set the opacity of all its clips to the same value.
		/// </summary>
		public void SetOpacity(double opacity, bool clippingsToo)
		{
			if (clippingsToo == true)
			{
				// Only clips using the Image2D effect follow. Zero opacity also hides.
				foreach (var clip in ClippedParts.Where(t => t.RenderEffectName == "Image2D"))
				{
					clip.Opacity = opacity;
					clip.Visible = opacity > 0;
				}
			}
			Opacity = opacity;
			Visible = opacity > 0;
		}

		public override bool IgnoreWhenEstimatingScanOrReconstructionSceneSize
		{
			// Images never count toward the estimated scan or reconstruction scene size.
			get { return true; }
		}

		public bool? AlignedToGeometry
		{
			get { return alignedToGeometry; }
			set { alignedToGeometry = value; }
		}

		public override ViewerObject CloneForSecondaryView(ISecondarySceneViewControl control)
		{
			if ((control.GetViewer() as Scene) != null)
			{
				Image2DPart newImage = new Image2DPart(control.GetViewer() as Scene, this);
				newImage.CopyMeshFrom(this);
				newImage.AxisOcclusal = this.AxisOcclusal;
				newImage.AxisMesial = this.AxisMesial;
				newImage.IsMouseCollider = this.IsMouseCollider;
				newImage.Visible = this.Visible;
				newImage.SetRenderEffectAndRenderMaterialAndAllVisualPropertiesFrom(this);
				// The clone gets its own Tooth with the same number and reconstruction type.
				if (this.Tooth != null)
				{
					var newTooth = new Tooth(this.Tooth.ToothNumber);
					newTooth.ReconstructionType = this.Tooth.ReconstructionType;

					newTooth.AddPart(newImage);
				}
				return newImage;
			}
			else
			{
				// Only Scene viewers can hold the clone.
				throw new Exception("Input viewer is not a Scene.");
			}
		}
	}
}
