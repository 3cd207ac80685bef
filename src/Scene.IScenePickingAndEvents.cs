/*
 * Exposes Viewer's picking, view, animation, overlay, input, polygon-selection and event members
 * through the IScene interface. Every member here is an explicit IScene implementation. Each body
 * calls the Viewer member of the same name with its arguments unchanged and hands back its result
 * unchanged, so behaviour, null handling and exceptions all come from Viewer. Because each call
 * goes through base, a Scene override of a virtual Viewer member is bypassed on these paths. The
 * event accessors pass add and remove straight to Viewer's events, so a handler attached through
 * IScene is registered on the Viewer event itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DentalBaseDotNet;

namespace EvreNor
{
	//methods
	public partial class Scene : Viewer, IScene, IPartialViewerNativeSupplements
	{
		/// <summary>
		/// Explicit implementation means this is reachable only through an IScene-typed reference,
		/// not a Scene-typed one. The dictionary goes in and the byte array comes back exactly as
		/// Viewer produces them.
		/// </summary>
		byte[] IScene.CreateU3D(Dictionary<ViewerObject, List<string>> treePathes)
		{
			return base.CreateU3D(treePathes);
		}

		/// <summary>
		/// All six ray arguments reach Viewer in the same order. tMin and tMax are not compared or
		/// clamped here, so any range rule on them is Viewer's.
		/// </summary>
		List<ObjectPartInfo> IScene.castRay(Ray ray, bool multipleHitsPerObject, bool restrictToMouseColliders, bool restrictToVisibleObjects, double tMin, double tMax)
		{
			return base.castRay(ray, multipleHitsPerObject, restrictToMouseColliders, restrictToVisibleObjects, tMin, tMax);
		}

		/// <summary>
		/// Unlike castRay, the caller cannot pick hit filters on this path. Only the ray and the
		/// ordering flag are passed on.
		/// </summary>
		List<ObjectPartInfo> IScene.castRayRespectingMouseColliderStatesVisibilityAndTransparency(Ray ray, bool ConsideringRenderDepthOffsetForOrder)
		{
			return base.castRayRespectingMouseColliderStatesVisibilityAndTransparency(ray, ConsideringRenderDepthOffsetForOrder);
		}

		/// <summary>
		/// argsMayBeNull is forwarded without a null check, so whether a null MouseEventArgs is
		/// accepted is decided entirely by Viewer.
		/// </summary>
		void IScene.UpdateObjectsUnderMouseCursor(bool recastRay, MouseEventArgs argsMayBeNull)
		{
			base.UpdateObjectsUnderMouseCursor(recastRay, argsMayBeNull);
		}

		/// <summary>
		/// The int result is returned untouched and never narrowed to bool, so callers see whatever
		/// values Viewer reports.
		/// </summary>
		int IScene.IsObjectUnderCursor(ViewerObject obj)
		{
			return base.IsObjectUnderCursor(obj);
		}

		/// <summary>
		/// This overload and the next differ only in filter type, a list or a single object. A bare
		/// null argument would therefore be ambiguous to the C# compiler and needs a cast.
		/// </summary>
		ObjectPartInfo IScene.FindObjectUnderCursor(List<ViewerObject> allowed_objects)
		{
			return base.FindObjectUnderCursor(allowed_objects);
		}

		ObjectPartInfo IScene.FindObjectUnderCursor(ViewerObject obj)
		{
			return base.FindObjectUnderCursor(obj);
		}

		/// <summary>
		/// The list is forwarded as the same reference, so Viewer sees any later change the caller
		/// makes to it.
		/// </summary>
		List<ObjectPartInfo> IScene.FindObjectsUnderCursor(List<ViewerObject> allowed_objects)
		{
			return base.FindObjectsUnderCursor(allowed_objects);
		}

		/// <summary>
		/// Goes to Viewer's parameterless overload, not to the list overload with a null filter.
		/// </summary>
		List<ObjectPartInfo> IScene.FindObjectsUnderCursor()
		{
			return base.FindObjectsUnderCursor();
		}

		/// <summary>
		/// Lets a caller pick along a ray it built itself, for example one from
		/// MouseRayAtMousePositionOnScreen, instead of the current cursor ray.
		/// </summary>
		List<ObjectPartInfo> IScene.ObjectsUnderCustomMouseRay(Ray MouseRay, bool ConsideringRenderDepthOffsetForOrder)
		{
			return base.ObjectsUnderCustomMouseRay(MouseRay, ConsideringRenderDepthOffsetForOrder);
		}

		/// <summary>
		/// Keeps the standard EventHandler signature, so sender and e reach Viewer unchanged.
		/// </summary>
		void IScene.ContextMenu_OnClick_SelectObject(object sender, EventArgs e)
		{
			base.ContextMenu_OnClick_SelectObject(sender, e);
		}

		void IScene.ClearViewClipPlanes()
		{
			base.ClearViewClipPlanes();
		}

		/// <summary>
		/// planeID is not validated here. An unknown ID is handled however Viewer handles it.
		/// </summary>
		void IScene.RemoveViewClipPlane(int planeID)
		{
			base.RemoveViewClipPlane(planeID);
		}

		/// <summary>
		/// X and Y are passed on with no coordinate conversion. This overload and the screen one
		/// below differ only in which Viewer method receives them.
		/// </summary>
		Ray IScene.MouseRayAtMousePositionInViewer(int X, int Y)
		{
			return base.MouseRayAtMousePositionInViewer(X, Y);
		}

		Ray IScene.MouseRayAtMousePositionOnScreen(int X, int Y)
		{
			return base.MouseRayAtMousePositionOnScreen(X, Y);
		}

		/// <summary>
		/// The position is forwarded as given. Any dependence of the factor on camera state is
		/// Viewer's.
		/// </summary>
		double IScene.GetZoomFactor(Vec3 position)
		{
			return base.GetZoomFactor(position);
		}

		/// <summary>
		/// Both out values are assigned by the base call, which satisfies the C# rule that out
		/// parameters be set before the method returns.
		/// </summary>
		void IScene.GetDPISettings(out double dpiX, out double dpiY)
		{
			base.GetDPISettings(out dpiX, out dpiY);
		}

		Vec3 IScene.GetViewDirection(Vec3 target)
		{
			return base.GetViewDirection(target);
		}

		/// <summary>
		/// The four-axis form includes a view centre.
		/// </summary>
		ViewDefinition IScene.ViewDefinitionCreateForCustomViewAxes(Vec3 axisRight, Vec3 axisUp, Vec3 viewDirection, Vec3 viewCenter)
		{
			return base.ViewDefinitionCreateForCustomViewAxes(axisRight, axisUp, viewDirection, viewCenter);
		}

		/// <summary>
		/// The three-axis form goes to Viewer's own three-argument overload rather than filling in
		/// a centre here.
		/// </summary>
		ViewDefinition IScene.ViewDefinitionCreateForCustomViewAxes(Vec3 axisRight, Vec3 axisUp, Vec3 viewDirection)
		{
			return base.ViewDefinitionCreateForCustomViewAxes(axisRight, axisUp, viewDirection);
		}

		/// <summary>
		/// The three axes are passed in the same right, up, view order used by GetViewAxes, so a
		/// value read there can be written back here.
		/// </summary>
		void IScene.SetViewAxes(Vec3 axisRight, Vec3 axisUp, Vec3 viewDirection)
		{
			base.SetViewAxes(axisRight, axisUp, viewDirection);
		}

		/// <summary>
		/// Array form of the axis query. The bool overload below returns the same three axes
		/// through out parameters.
		/// </summary>
		Vec3[] IScene.GetViewAxes()
		{
			return base.GetViewAxes();
		}

		/// <summary>
		/// The bool result and the three out axes come straight from Viewer. A false result is not
		/// turned into an exception here.
		/// </summary>
		bool IScene.GetViewAxes(out Vec3 axisRight, out Vec3 axisUp, out Vec3 viewDirection)
		{
			return base.GetViewAxes(out axisRight, out axisUp, out viewDirection);
		}

		/// <summary>
		/// Same pair of forms as GetViewAxes, but for a supplied view matrix instead of the current
		/// view.
		/// </summary>
		Vec3[] IScene.GetViewAxesForViewMatrix(Matrix4 viewMatrix)
		{
			return base.GetViewAxesForViewMatrix(viewMatrix);
		}

		bool IScene.GetViewAxesForViewMatrix(Matrix4 viewMatrix, out Vec3 axisRight, out Vec3 axisUp, out Vec3 viewDirection)
		{
			return base.GetViewAxesForViewMatrix(viewMatrix, out axisRight, out axisUp, out viewDirection);
		}

		/// <summary>
		/// centerGlobal is forwarded without any change of coordinate space.
		/// </summary>
		void IScene.SetViewCenter(Vec3 centerGlobal)
		{
			base.SetViewCenter(centerGlobal);
		}

		void IScene.FixFlippedProjectionSettings()
		{
			base.FixFlippedProjectionSettings();
		}

		void IScene.AnimateFrom()
		{
			base.AnimateFrom();
		}

		/// <summary>
		/// Two AnimateTo overloads, with and without a duration. Neither picks a default duration
		/// here.
		/// </summary>
		void IScene.AnimateTo(bool interruptCurrentAnimation)
		{
			base.AnimateTo(interruptCurrentAnimation);
		}

		void IScene.AnimateTo(int duration, bool interruptCurrentAnimation)
		{
			base.AnimateTo(duration, interruptCurrentAnimation);
		}

		void IScene.AnimateStop()
		{
			base.AnimateStop();
		}

		void IScene.AnimateFinishNow()
		{
			base.AnimateFinishNow();
		}

		/// <summary>
		/// AnimatePause and AnimateContinue return Viewer's bool unchanged, so the caller can tell
		/// whether the state actually changed.
		/// </summary>
		bool IScene.AnimatePause()
		{
			return base.AnimatePause();
		}

		bool IScene.AnimateContinue()
		{
			return base.AnimateContinue();
		}

		/// <summary>
		/// The matrix is forwarded and Viewer's int result is returned as is.
		/// </summary>
		int IScene.AnimationOfViewGoingOnPremultiplyViewMatrixToAll(Matrix4 viewMatToPremultiply)
		{
			return base.AnimationOfViewGoingOnPremultiplyViewMatrixToAll(viewMatToPremultiply);
		}

		/// <summary>
		/// The returned object is not stored anywhere in this class. Keeping and releasing it is up
		/// to the caller.
		/// </summary>
		DentalBaseDotNet.Viewer.AnimateDisabledLock IScene.GetAnimateDisabledLock()
		{
			return base.GetAnimateDisabledLock();
		}

		DentalBaseDotNet.Viewer.PolygonSelectionDisabledLock IScene.GetPolygonSelectionDisabledLock()
		{
			return base.GetPolygonSelectionDisabledLock();
		}

		/// <summary>
		/// The point-based and direction-only queries each map to their own Viewer overload.
		/// </summary>
		MinMaxDouble IScene.GetSceneSizeFromPointInDirection(Vec3 point, Vec3 direction)
		{
			return base.GetSceneSizeFromPointInDirection(point, direction);
		}

		MinMaxDouble IScene.GetSceneSizeInDirection(Vec3 direction)
		{
			return base.GetSceneSizeInDirection(direction);
		}

		ViewerObject IScene.GetSetObject3DRefRunningRightNowForThisObject()
		{
			return base.GetSetObject3DRefRunningRightNowForThisObject();
		}

		/// <summary>
		/// The ID is passed through without a range check. What comes back for an unknown ID is
		/// Viewer's result.
		/// </summary>
		ViewerObject IScene.GetViewerObject(int ViewerObject_ViewerObjectID)
		{
			return base.GetViewerObject(ViewerObject_ViewerObjectID);
		}

		/// <summary>
		/// Acquire and release are separate forwards with no bookkeeping here, so pairing each
		/// AcquireNextViewerObjectID with a ReleaseViewerObjectID is the caller's responsibility.
		/// </summary>
		void IScene.ReleaseViewerObjectID(int id)
		{
			base.ReleaseViewerObjectID(id);
		}

		int IScene.AcquireNextViewerObjectID(ViewerObject obj)
		{
			return base.AcquireNextViewerObjectID(obj);
		}

		/// <summary>
		/// Handlers attached through IScene.OnRemoveObject at the end of this class sit on Viewer's
		/// OnRemoveObject event. What this call raises is Viewer's behaviour.
		/// </summary>
		void IScene.InvokeOnRemoveObjectEvent(ViewerObject obj)
		{
			base.InvokeOnRemoveObjectEvent(obj);
		}

		/// <summary>
		/// The type-filtered overload and the unfiltered one below map one-to-one onto Viewer's
		/// overloads.
		/// </summary>
		List<ViewerObject> IScene.GetViewerObjectsSortedByDistanceTo(Vec3 location, ViewerObjectType type)
		{
			return base.GetViewerObjectsSortedByDistanceTo(location, type);
		}

		List<ViewerObject> IScene.GetViewerObjectsSortedByDistanceTo(Vec3 location)
		{
			return base.GetViewerObjectsSortedByDistanceTo(location);
		}

		/// <summary>
		/// Both flags are forwarded and Viewer's bool is returned, so a caller can act on it before
		/// drawing continues.
		/// </summary>
		bool IScene.InvokeOnNativeViewerStartsDrawing(bool updateInput, bool doFreeformingIfNeeded)
		{
			return base.InvokeOnNativeViewerStartsDrawing(updateInput, doFreeformingIfNeeded);
		}

		/// <summary>
		/// Complements InvokeOnNativeViewerStartsDrawing above. Nothing here enforces the
		/// start-then-finish order.
		/// </summary>
		void IScene.InvokeOnNativeViewerFinishedDrawing()
		{
			base.InvokeOnNativeViewerFinishedDrawing();
		}

		void IScene.InvokeOnViewerCallbackMessage(object sender, string message)
		{
			base.InvokeOnViewerCallbackMessage(sender, message);
		}

		/// <summary>
		/// The three overlay-control calls return Viewer's RetVal unchanged. Failures arrive as
		/// that value, not as exceptions thrown here.
		/// </summary>
		RetVal IScene.AddOrUpdateOverlayRenderControl(Control ctrl)
		{
			return base.AddOrUpdateOverlayRenderControl(ctrl);
		}

		RetVal IScene.UpdateOverlayRenderControlOnlyIfItWasAdded(Control ctrl)
		{
			return base.UpdateOverlayRenderControlOnlyIfItWasAdded(ctrl);
		}

		RetVal IScene.RemoveOverlayRenderControl(Control ctrl)
		{
			return base.RemoveOverlayRenderControl(ctrl);
		}

		/// <summary>
		/// The point is expected in viewer coordinates, as the parameter name says. No conversion
		/// from screen coordinates happens here.
		/// </summary>
		Control IScene.GetOverlayControlAtPoint(System.Drawing.Point pointInViewerCoordinates, bool findOverlayControlsChildAtPoint)
		{
			return base.GetOverlayControlAtPoint(pointInViewerCoordinates, findOverlayControlsChildAtPoint);
		}

		/// <summary>
		/// visibleOnly is forwarded, and the new ViewerObject is returned without being added to
		/// anything here.
		/// </summary>
		ViewerObject IScene.CreateMeshFromWholeScene(bool visibleOnly)
		{
			return base.CreateMeshFromWholeScene(visibleOnly);
		}

		void IScene.InitMeshAcceleratorsForRays()
		{
			base.InitMeshAcceleratorsForRays();
		}

		void IScene.ProcessPrintfFromDentalBaseInternal(string msg, int ErrorIndicator)
		{
			base.ProcessPrintfFromDentalBaseInternal(msg, ErrorIndicator);
		}

		void IScene.DestroyOverlayImage()
		{
			base.DestroyOverlayImage();
		}

		/// <summary>
		/// create_if_does_not_exist is forwarded, so whether null can come back when it is false
		/// depends on Viewer.
		/// </summary>
		System.Drawing.Bitmap IScene.GetOverlayImage(bool create_if_does_not_exist)
		{
			return base.GetOverlayImage(create_if_does_not_exist);
		}

		void IScene.DestroyUnderlayImage()
		{
			base.DestroyUnderlayImage();
		}

		System.Drawing.Bitmap IScene.GetUnderlayImage(bool create_if_does_not_exist)
		{
			return base.GetUnderlayImage(create_if_does_not_exist);
		}

		/// <summary>
		/// The short overload goes to Viewer's short overload. It does not fill in a target
		/// position or deleteOldBmp here.
		/// </summary>
		void IScene.SetOverlayOrUnderlayImage(bool setOverlay, System.Drawing.Bitmap bmp)
		{
			base.SetOverlayOrUnderlayImage(setOverlay, bmp);
		}

		/// <summary>
		/// The Bitmap is passed by reference. Whether the old one is disposed is governed only by
		/// deleteOldBmp inside Viewer.
		/// </summary>
		void IScene.SetOverlayOrUnderlayImage(bool setOverlay, System.Drawing.Bitmap bmp, int targetX, int targetY, bool deleteOldBmp)
		{
			base.SetOverlayOrUnderlayImage(setOverlay, bmp, targetX, targetY, deleteOldBmp);
		}

		/// <summary>
		/// The key, mouse and resize handlers keep WinForms handler signatures. Since they are
		/// explicit, they can be attached as handlers only through an IScene reference.
		/// </summary>
		void IScene.ViewerDotNet_KeyDown(object sender, KeyEventArgs e)
		{
			base.ViewerDotNet_KeyDown(sender, e);
		}

		void IScene.ViewerDotNet_KeyUp(object sender, KeyEventArgs e)
		{
			base.ViewerDotNet_KeyUp(sender, e);
		}

		void IScene.ViewerDotNet_KeyPress(object sender, KeyPressEventArgs e)
		{
			base.ViewerDotNet_KeyPress(sender, e);
		}

		void IScene.ViewerDotNet_MouseMove(object sender, MouseEventArgs e)
		{
			base.ViewerDotNet_MouseMove(sender, e);
		}

		void IScene.ViewerDotNet_Resize(object sender, EventArgs e)
		{
			base.ViewerDotNet_Resize(sender, e);
		}

		void IScene.ViewerDotNet_MouseDown(object sender, MouseEventArgs e)
		{
			base.ViewerDotNet_MouseDown(sender, e);
		}

		void IScene.ViewerDotNet_MouseUp(object sender, MouseEventArgs e)
		{
			base.ViewerDotNet_MouseUp(sender, e);
		}

		/// <summary>
		/// key, shift and control are plain ints passed through. Their encoding is Viewer's.
		/// </summary>
		bool IScene.intern_IsViewKeyboardHotkeyAllowed(int key, int shift, int control)
		{
			return base.intern_IsViewKeyboardHotkeyAllowed(key, shift, control);
		}

		/// <summary>
		/// Before and after callbacks for objects and for the HUD are four separate forwards. No
		/// pairing or order is enforced in this class.
		/// </summary>
		void IScene.intern_MyIViewerCallbacks_OnDrawObjectsBefore()
		{
			base.intern_MyIViewerCallbacks_OnDrawObjectsBefore();
		}

		void IScene.intern_MyIViewerCallbacks_OnDrawObjectsAfter()
		{
			base.intern_MyIViewerCallbacks_OnDrawObjectsAfter();
		}

		void IScene.intern_MyIViewerCallbacks_OnDrawHudBefore()
		{
			base.intern_MyIViewerCallbacks_OnDrawHudBefore();
		}

		void IScene.intern_MyIViewerCallbacks_OnDrawHudAfter()
		{
			base.intern_MyIViewerCallbacks_OnDrawHudAfter();
		}

		/// <summary>
		/// Forwards under the member name exactly as IScene declares it.
		/// </summary>
		void IScene.PolygonSelectonPrepareAcceleration()
		{
			base.PolygonSelectonPrepareAcceleration();
		}

		/// <summary>
		/// The ray overload and the MouseEventArgs overload reach separate Viewer overloads.
		/// argsOrNull is not null-checked here.
		/// </summary>
		void IScene.PolygonSelectionModeAddClickPoint(Ray ray)
		{
			base.PolygonSelectionModeAddClickPoint(ray);
		}

		void IScene.PolygonSelectionModeAddClickPoint(MouseEventArgs argsOrNull)
		{
			base.PolygonSelectionModeAddClickPoint(argsOrNull);
		}

		void IScene.PolygonSelectionModeRemoveLastPoint()
		{
			base.PolygonSelectionModeRemoveLastPoint();
		}

		void IScene.PolygonSelectionModeFinishCurrent(bool cancel)
		{
			base.PolygonSelectionModeFinishCurrent(cancel);
		}

		void IScene.PolygonSelectionModeUpdateViewChange()
		{
			base.PolygonSelectionModeUpdateViewChange();
		}

		/// <summary>
		/// The nullable result is passed through, so a null from Viewer reaches the caller as null.
		/// </summary>
		PolygonSelectionClick? IScene.PolygonSelectionCalculateNext(Ray ray)
		{
			return base.PolygonSelectionCalculateNext(ray);
		}

		PolygonSelectionClick? IScene.PolygonSelectionCalculateNext(MouseEventArgs argsOrNull)
		{
			return base.PolygonSelectionCalculateNext(argsOrNull);
		}

		/// <summary>
		/// optionalNextClick may be null and is forwarded as such. The bool? result keeps Viewer's
		/// three-state answer.
		/// </summary>
		bool? IScene.PolygonSelectionIsHalfPlaneMode(List<PolygonSelectionClick> currentClicks, PolygonSelectionClick? optionalNextClick)
		{
			return base.PolygonSelectionIsHalfPlaneMode(currentClicks, optionalNextClick);
		}

		void IScene.PolygonSelectionResetVertexSelection(List<ViewerObject> affectedObjects, int selectionMode, int textureCoord)
		{
			base.PolygonSelectionResetVertexSelection(affectedObjects, selectionMode, textureCoord);
		}

		void IScene.OneClickPolygonSelectionResetVertexSelection(ViewerObject clickedObject, int clickedVertexId, int selectionMode, int textureCoord)
		{
			base.OneClickPolygonSelectionResetVertexSelection(clickedObject, clickedVertexId, selectionMode, textureCoord);
		}

		/// <summary>
		/// The list of object–count pairs is returned as the same instance Viewer builds.
		/// </summary>
		List<KeyValuePair<ViewerObject, int>> IScene.PolygonSelectionCountVertexSelections(List<ViewerObject> affectedObjects, int textureCoord)
		{
			return base.PolygonSelectionCountVertexSelections(affectedObjects, textureCoord);
		}

		/// <summary>
		/// selectionMode, frontBackTesting and textureCoord are raw ints, forwarded without
		/// validation. The int result is Viewer's.
		/// </summary>
		int IScene.PolygonSelectionApplyToViewerObjectVertexSelection(List<PolygonSelectionClick> clicks, List<ViewerObject> affectedObjects, int selectionMode, int frontBackTesting, int textureCoord)
		{
			return base.PolygonSelectionApplyToViewerObjectVertexSelection(clicks, affectedObjects, selectionMode, frontBackTesting, textureCoord);
		}

		/// <summary>
		/// The colour, radius and duration reach Viewer as given. No clamping or unit conversion
		/// happens here.
		/// </summary>
		void IScene.SetFocusAnimation(Vec3 location, double radius, System.Drawing.Color color, int duration)
		{
			base.SetFocusAnimation(location, radius, color, duration);
		}

		void IScene.SphereAnimation(Vec3 position, System.Drawing.Color color, double renderDepthOffset, int duration, double startRadius, double finalScale)
		{
			base.SphereAnimation(position, color, renderDepthOffset, duration, startRadius, finalScale);
		}

		/// <summary>
		/// keepBackupOfAllObjectsSynchronized is passed through on this and the other mesh-editing
		/// calls that take it.
		/// </summary>
		void IScene.PolygonSelectionDeleteVertices(List<ViewerObject> affectedObjects, bool cropInsteadDelete, bool keepBackupOfAllObjectsSynchronized, int textureCoord)
		{
			base.PolygonSelectionDeleteVertices(affectedObjects, cropInsteadDelete, keepBackupOfAllObjectsSynchronized, textureCoord);
		}

		/// <summary>
		/// with_broken_topology is the last argument both here and in Viewer's call, so argument
		/// order matches one-to-one.
		/// </summary>
		int IScene.PolygonSelectionCloseHoles(List<ViewerObject> affectedObjects, bool useCurvature, bool keepBackupOfAllObjectsSynchronized, int textureCoord, bool with_broken_topology)
		{
			return base.PolygonSelectionCloseHoles(affectedObjects, useCurvature, keepBackupOfAllObjectsSynchronized, textureCoord, with_broken_topology);
		}

		void IScene.PolygonSelectionDivideParts(List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord)
		{
			base.PolygonSelectionDivideParts(affectedObjects, currentClicks, keepBackupOfAllObjectsSynchronized, textureCoord);
		}

		/// <summary>
		/// Five CutOutPieces overloads follow, each mapped to Viewer's overload with the same
		/// parameter list. Defaults for omitted flags or viewDir come from Viewer, not from here.
		/// </summary>
		Dictionary<ViewerObject, List<ViewerObject>> IScene.PolygonSelectionCutOutPieces(List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord, Vec3 viewDir)
		{
			return base.PolygonSelectionCutOutPieces(affectedObjects, currentClicks, keepBackupOfAllObjectsSynchronized, textureCoord, viewDir);
		}

		Dictionary<ViewerObject, List<ViewerObject>> IScene.PolygonSelectionCutOutPieces(List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord)
		{
			return base.PolygonSelectionCutOutPieces(affectedObjects, currentClicks, keepBackupOfAllObjectsSynchronized, textureCoord);
		}

		/// <summary>
		/// The three added booleans keep their order: crop, prism cut, then surface-only versus
		/// through.
		/// </summary>
		Dictionary<ViewerObject, List<ViewerObject>> IScene.PolygonSelectionCutOutPieces(List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord, bool cropInsteadOfCut, bool CutMeshAtPrism, bool cutMeshAtPrism_surfaceOnly_elseThrough)
		{
			return base.PolygonSelectionCutOutPieces(affectedObjects, currentClicks, keepBackupOfAllObjectsSynchronized, textureCoord, cropInsteadOfCut, CutMeshAtPrism, cutMeshAtPrism_surfaceOnly_elseThrough);
		}

		Dictionary<ViewerObject, List<ViewerObject>> IScene.PolygonSelectionCutOutPieces(List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord, bool cropInsteadOfCut, bool CutMeshAtPrism, bool cutMeshAtPrism_surfaceOnly_elseThrough, bool checkForHalfPlaneCutModeWhereUserMightWantedToDrawAStraightLine)
		{
			return base.PolygonSelectionCutOutPieces(affectedObjects, currentClicks, keepBackupOfAllObjectsSynchronized, textureCoord, cropInsteadOfCut, CutMeshAtPrism, cutMeshAtPrism_surfaceOnly_elseThrough, checkForHalfPlaneCutModeWhereUserMightWantedToDrawAStraightLine);
		}

		Dictionary<ViewerObject, List<ViewerObject>> IScene.PolygonSelectionCutOutPieces(List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord, bool cropInsteadOfCut, bool CutMeshAtPrism, bool cutMeshAtPrism_surfaceOnly_elseThrough, bool checkForHalfPlaneCutModeWhereUserMightWantedToDrawAStraightLine, Vec3 viewDir)
		{
			return base.PolygonSelectionCutOutPieces(affectedObjects, currentClicks, keepBackupOfAllObjectsSynchronized, textureCoord, cropInsteadOfCut, CutMeshAtPrism, cutMeshAtPrism_surfaceOnly_elseThrough, checkForHalfPlaneCutModeWhereUserMightWantedToDrawAStraightLine, viewDir);
		}

		/// <summary>
		/// Keeps the ToolStripDropDown Closed handler signature, so args, including its
		/// CloseReason, reaches Viewer intact.
		/// </summary>
		void IScene.OnContextMenuStrip_Closed(object obj, ToolStripDropDownClosedEventArgs args)
		{
			base.OnContextMenuStrip_Closed(obj, args);
		}

		/// <summary>
		/// vobjOrnull is forwarded without a null check.
		/// </summary>
		void IScene.RaiseOnVisibilityGroupNameChanged(ViewerObject vobjOrnull)
		{
			base.RaiseOnVisibilityGroupNameChanged(vobjOrnull);
		}

		/// <summary>
		/// Viewer's RetVal is returned as is. forceDrawEvenIfWindowIsNotVisible is simply passed
		/// along.
		/// </summary>
		RetVal IScene.do_native_draw(bool calledFromGUITimer, bool forceDrawEvenIfWindowIsNotVisible)
		{
			return base.do_native_draw(calledFromGUITimer, forceDrawEvenIfWindowIsNotVisible);
		}

		/// <summary>
		/// The axis and angle are forwarded unchanged, and Viewer's bool reports the outcome.
		/// </summary>
		bool IScene.SetLimitViewRotationToAxisAndAngle(Vec3 viewDirection, double angle)
		{
			return base.SetLimitViewRotationToAxisAndAngle(viewDirection, angle);
		}

		RetVal IScene.InputDeviceTriggerFreeformingRefresh()
		{
			return base.InputDeviceTriggerFreeformingRefresh();
		}

		/// <summary>
		/// The add and remove accessors forward to Viewer's event, so removing a handler must pass
		/// an equal delegate for it to detach.
		/// </summary>
		event EventHandler IScene.OnVisibilityGroupNameChanged
		{
			add { base.OnVisibilityGroupNameChanged += value; }
			remove { base.OnVisibilityGroupNameChanged -= value; }
		}

		event DentalBaseDotNet.Viewer.OnAnimationPlayerFrameDelegate IScene.OnAnimationPlayerFrame
		{
			add { base.OnAnimationPlayerFrame += value; }
			remove { base.OnAnimationPlayerFrame -= value; }
		}

		event DentalBaseDotNet.Viewer.OnSetRotationCenterBySimulatedMouseWheelDelegate IScene.OnSetRotationCenterBySimulatedMouseWheel
		{
			add { base.OnSetRotationCenterBySimulatedMouseWheel += value; }
			remove { base.OnSetRotationCenterBySimulatedMouseWheel -= value; }
		}

		event DentalBaseDotNet.Viewer.OnUpdatedContextMenusDisabledDelegate IScene.OnUpdatedContextMenusDisabled
		{
			add { base.OnUpdatedContextMenusDisabled += value; }
			remove { base.OnUpdatedContextMenusDisabled -= value; }
		}

		/// <summary>
		/// The OverrideListenersAndIgnoreFurtherEvents, BeforeProcessingObjects and plain mouse
		/// events are distinct Viewer events. Subscribing to one does not subscribe to the others.
		/// </summary>
		event OnMouseUpObjectEvent IScene.OnMouseUpObjectEventOverrideListenersAndIgnoreFurtherEvents
		{
			add { base.OnMouseUpObjectEventOverrideListenersAndIgnoreFurtherEvents += value; }
			remove { base.OnMouseUpObjectEventOverrideListenersAndIgnoreFurtherEvents -= value; }
		}

		event OnMouseDownObjectEvent IScene.OnMouseDownObjectOverrideListenersAndIgnoreFurtherEvents
		{
			add { base.OnMouseDownObjectOverrideListenersAndIgnoreFurtherEvents += value; }
			remove { base.OnMouseDownObjectOverrideListenersAndIgnoreFurtherEvents -= value; }
		}

		event OnMouseMoveOverObjectEvent IScene.OnMouseMoveOverObjectOverrideListenersAndIgnoreFurtherEvents
		{
			add { base.OnMouseMoveOverObjectOverrideListenersAndIgnoreFurtherEvents += value; }
			remove { base.OnMouseMoveOverObjectOverrideListenersAndIgnoreFurtherEvents -= value; }
		}

		event OnViewerDrawingViewChangedEvent IScene.OnViewerDrawingViewChanged
		{
			add { base.OnViewerDrawingViewChanged += value; }
			remove { base.OnViewerDrawingViewChanged -= value; }
		}

		event OnViewerAnimateFinishedEvent IScene.OnViewerAnimateFinished
		{
			add { base.OnViewerAnimateFinished += value; }
			remove { base.OnViewerAnimateFinished -= value; }
		}

		event OnViewerDrawingAfterFreformEvent IScene.OnViewerDrawingAfterFreeform
		{
			add { base.OnViewerDrawingAfterFreeform += value; }
			remove { base.OnViewerDrawingAfterFreeform -= value; }
		}

		event OnViewerDrawingAfterInputEvent IScene.OnViewerDrawingAfterInput
		{
			add { base.OnViewerDrawingAfterInput += value; }
			remove { base.OnViewerDrawingAfterInput -= value; }
		}

		event OnViewerCameraChangedByUserInputEvent IScene.OnViewerCameraChangedByUserInput
		{
			add { base.OnViewerCameraChangedByUserInput += value; }
			remove { base.OnViewerCameraChangedByUserInput -= value; }
		}

		event OnTouchScreenInputEvent IScene.OnTouchScreenInput
		{
			add { base.OnTouchScreenInput += value; }
			remove { base.OnTouchScreenInput -= value; }
		}

		event EventHandler IScene.OnTouchScreenButtonsRenderedAtLeastOnceChanged
		{
			add { base.OnTouchScreenButtonsRenderedAtLeastOnceChanged += value; }
			remove { base.OnTouchScreenButtonsRenderedAtLeastOnceChanged -= value; }
		}

		/// <summary>
		/// OnBeginFrame and OnFinishedFrame are forwarded separately, and their handler lists are
		/// independent.
		/// </summary>
		event OnBeginFrameEvent IScene.OnBeginFrame
		{
			add { base.OnBeginFrame += value; }
			remove { base.OnBeginFrame -= value; }
		}

		event OnFinishedFrameEvent IScene.OnFinishedFrame
		{
			add { base.OnFinishedFrame += value; }
			remove { base.OnFinishedFrame -= value; }
		}

		/// <summary>
		/// Same delegate type as OnMouseUpObject below, but a different Viewer event, so one
		/// handler can be attached to both.
		/// </summary>
		event OnMouseUpObjectEvent IScene.OnMouseUpObjectBeforeProcessingObjects
		{
			add { base.OnMouseUpObjectBeforeProcessingObjects += value; }
			remove { base.OnMouseUpObjectBeforeProcessingObjects -= value; }
		}

		event OnMouseMoveOverObjectEvent IScene.OnMouseMoveOverObjectBeforeProcessingObjects
		{
			add { base.OnMouseMoveOverObjectBeforeProcessingObjects += value; }
			remove { base.OnMouseMoveOverObjectBeforeProcessingObjects -= value; }
		}

		event OnMouseDownObjectEvent IScene.OnMouseDownObjectBeforeProcessingObjects
		{
			add { base.OnMouseDownObjectBeforeProcessingObjects += value; }
			remove { base.OnMouseDownObjectBeforeProcessingObjects -= value; }
		}

		event OnMouseUpObjectEvent IScene.OnMouseUpObject
		{
			add { base.OnMouseUpObject += value; }
			remove { base.OnMouseUpObject -= value; }
		}

		event OnMouseDownObjectEvent IScene.OnMouseDownObject
		{
			add { base.OnMouseDownObject += value; }
			remove { base.OnMouseDownObject -= value; }
		}

		event OnMouseMoveOverObjectEvent IScene.OnMouseMoveOverObject
		{
			add { base.OnMouseMoveOverObject += value; }
			remove { base.OnMouseMoveOverObject -= value; }
		}

		event OnMouseLeaveObjectEvent IScene.OnMouseLeaveObject
		{
			add { base.OnMouseLeaveObject += value; }
			remove { base.OnMouseLeaveObject -= value; }
		}

		event OnMouseEnterObjectEvent IScene.OnMouseEnterObject
		{
			add { base.OnMouseEnterObject += value; }
			remove { base.OnMouseEnterObject -= value; }
		}

		/// <summary>
		/// Handlers added here land on Viewer's OnRemoveObject, the event that
		/// InvokeOnRemoveObjectEvent above is named for.
		/// </summary>
		event OnRemoveObjectEvent IScene.OnRemoveObject
		{
			add { base.OnRemoveObject += value; }
			remove { base.OnRemoveObject -= value; }
		}
	}
}
