/*
 * Exposes the viewer's API through the IScene interface and routes each IScene member of Scene
 * straight to the Viewer base class. IScene redeclares every member with the new modifier, so a
 * caller holding an IScene binds to these declarations and not to any same-signature member
 * inherited through IViewer. Scene implements each one explicitly and forwards it to base, so a
 * call made through IScene always runs the Viewer implementation and never an override declared in
 * Scene. Event accessors work the same way, attaching handlers to the Viewer events. No state is
 * kept here; arguments, return values and out parameters pass through unchanged.
 */
using DentalBaseDotNet;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace EvreNor
{
	#region INTERFACE

	/// <summary>
	/// This class is an expoted interface to the EvreNor-API. We are using this interface due to a complex
	/// inheritance chaing, where virtual members are present.
	/// </summary>
	public interface IScene : IViewer
	{
		#region RESOLVE_MEMBER_CONFLICTS

		/// <summary>
		/// Each member below carries new, so for a static type of IScene the compiler resolves to
		/// these declarations instead of the IViewer ones, and any class implementing IScene must
		/// supply all of them. The longest AddArrowMarker overload takes the three shape ratios.
		/// The shorter overloads drop those ratios and then the is3D flag, and each maps to the
		/// Viewer overload with the same parameter list.
		/// </summary>
		new ArrowObject AddArrowMarker( Vec3 sourcePosition, Vec3 targetPosition, Color color, bool is3DArrow, double BodyRadiusToLengthRatio, double HeadRadiusToBodyRadiusRatio, double BodyHeadLengthRatio );
		new ArrowObject AddArrowMarker( Vec3 sourcePosition, Vec3 targetPosition, Color color, bool is3DArrow );
		new ArrowObject AddArrowMarker( Vec3 sourcePosition, Vec3 targetPosition, Color color );
		/// <summary>
		/// The parameter is spelled FontSize here but fontSize in the caption and arrow text
		/// overloads; the spelling does not affect binding, because calls match on position and
		/// type, and on name only when named arguments are used.
		/// </summary>
		new TextObject AddTextMarker( Vec3 position, string text, double FontSize, Color color );
		new CaptionTextObject AddCaptionTextMarker( ViewerObject captionObj, Vec3 position, string text, double fontSize, Color color );
		new ArrowTextObject AddArrowTextMarker( ArrowObject arrow, string text, double fontSize );
		new BoxObject AddBoxMarker( OBox3 box, Color color );
		new WeightFunctionShapeObject AddWeightFunctionShapeObject( Vec3 position );
		new WeightFunctionShapeObject AddWeightFunctionShapeObject( Vec3 position, Vec3 direction );

		/// <summary>
		/// Pickability is read and written through separate methods. The setter takes an explicit
		/// on/off flag rather than toggling, so a repeated call with the same value leaves the same
		/// state.
		/// </summary>
		new bool IsPickableObject( ViewerObject pObj );
		new void SetPickableObject( ViewerObject pObj, bool onOff );

		new void ShowAllObjects();
		new byte[] CreateU3D( Dictionary<ViewerObject, List<string>> treePathes );

		/// <summary>
		/// The ray cast takes an explicit parameter range tMin to tMax plus three filter flags. The
		/// longer name on the next line is a separate method, not an overload, so the two cannot be
		/// confused by argument count.
		/// </summary>
		new List<ObjectPartInfo> castRay( Ray ray, bool multipleHitsPerObject, bool restrictToMouseColliders, bool restrictToVisibleObjects, double tMin, double tMax );
		new List<ObjectPartInfo> castRayRespectingMouseColliderStatesVisibilityAndTransparency( Ray ray, bool ConsideringRenderDepthOffsetForOrder );

		/// <summary>
		/// The mouse arguments may be null, as the parameter name states. Callers outside a mouse
		/// handler can pass null and rely on recastRay alone.
		/// </summary>
		new void UpdateObjectsUnderMouseCursor( bool recastRay, MouseEventArgs argsMayBeNull );

		new int IsObjectUnderCursor( ViewerObject obj );
		/// <summary>
		/// The default of null exists only on this interface declaration. Default values are taken
		/// from the static type at the call site, so a caller holding an IScene may omit the
		/// argument, while one holding a Scene or Viewer gets whatever default, if any, those
		/// declarations give.
		/// </summary>
		new ObjectPartInfo FindObjectUnderCursor( List<ViewerObject> allowed_objects = null );

		/// <summary>
		/// Overloads the list version above. A call with one ViewerObject argument binds here, and
		/// a call with no argument binds to the list version through its default of null.
		/// </summary>
		new ObjectPartInfo FindObjectUnderCursor( ViewerObject obj );

		new List<ObjectPartInfo> FindObjectsUnderCursor( List<ViewerObject> allowed_objects );
		/// <summary>
		/// Unlike FindObjectUnderCursor, the plural form uses a separate parameterless overload
		/// instead of a default value. Both call forms stay distinct entries that an implementer
		/// must provide.
		/// </summary>
		new List<ObjectPartInfo> FindObjectsUnderCursor();

		new List<ObjectPartInfo> ObjectsUnderCustomMouseRay( Ray MouseRay, bool ConsideringRenderDepthOffsetForOrder );

		new void ContextMenu_OnClick_SelectObject( object sender, EventArgs e );

		new void ClearViewClipPlanes();
		new void RemoveViewClipPlane( int planeID );

		/// <summary>
		/// Both ray builders take integer X and Y but differ in the coordinate space named in the
		/// method, viewer versus screen. Passing screen coordinates to the viewer variant compiles
		/// without complaint, so the caller must pick the matching one.
		/// </summary>
		new Ray MouseRayAtMousePositionInViewer( int X, int Y );
		new Ray MouseRayAtMousePositionOnScreen( int X, int Y );

		new double GetZoomFactor( Vec3 position );
		/// <summary>
		/// Both DPI values are out parameters, so every implementation must assign them before
		/// returning. The Scene version meets that by passing them as out arguments into the Viewer
		/// call.
		/// </summary>
		new void GetDPISettings( out double dpiX, out double dpiY );

		new Vec3 GetViewDirection( Vec3 target );

		/// <summary>
		/// The two overloads differ only by the trailing viewCenter. The three-argument form leaves
		/// the center to the Viewer overload of the same shape.
		/// </summary>
		new ViewDefinition ViewDefinitionCreateForCustomViewAxes( Vec3 axisRight, Vec3 axisUp, Vec3 viewDirection, Vec3 viewCenter );
		new ViewDefinition ViewDefinitionCreateForCustomViewAxes( Vec3 axisRight, Vec3 axisUp, Vec3 viewDirection );

		new void SetViewAxes( Vec3 axisRight, Vec3 axisUp, Vec3 viewDirection );

		new Vec3[] GetViewAxes();
		/// <summary>
		/// The axes come either as an array or as three out values with a bool result. The two
		/// overloads differ in parameter count, so they never clash.
		/// </summary>
		new bool GetViewAxes( out Vec3 axisRight, out Vec3 axisUp, out Vec3 viewDirection );

		new Vec3[] GetViewAxesForViewMatrix( Matrix4 viewMatrix );
		/// <summary>
		/// Mirrors GetViewAxes but for a supplied Matrix4, so the axes can be derived without
		/// touching the current view.
		/// </summary>
		new bool GetViewAxesForViewMatrix( Matrix4 viewMatrix, out Vec3 axisRight, out Vec3 axisUp, out Vec3 viewDirection );

		new void SetViewCenter( Vec3 centerGlobal );

		new void FixFlippedProjectionSettings();

		#region Animation

		new void AnimateFrom();
		new void AnimateTo( bool interruptCurrentAnimation );
		/// <summary>
		/// The two AnimateTo overloads differ by the leading int duration. Both take
		/// interruptCurrentAnimation, so every caller must decide whether a running animation is
		/// cut off.
		/// </summary>
		new void AnimateTo( int duration, bool interruptCurrentAnimation );
		new void AnimateStop();
		new void AnimateFinishNow();
		/// <summary>
		/// Pause and continue return bool, so a caller can tell whether the call changed anything.
		/// Both values pass back from Viewer unchanged.
		/// </summary>
		new bool AnimatePause();
		new bool AnimateContinue();

		new int AnimationOfViewGoingOnPremultiplyViewMatrixToAll( Matrix4 viewMatToPremultiply );

		/// <summary>
		/// The return type is nested in the Viewer class, so IScene depends on the concrete Viewer
		/// type and not only on IViewer. The polygon selection lock below does the same.
		/// </summary>
		new Viewer.AnimateDisabledLock GetAnimateDisabledLock();
		#endregion

		new Viewer.PolygonSelectionDisabledLock GetPolygonSelectionDisabledLock();


		new MinMaxDouble GetSceneSizeFromPointInDirection( Vec3 point, Vec3 direction );
		new MinMaxDouble GetSceneSizeInDirection( Vec3 direction );

		new ViewerObject GetSetObject3DRefRunningRightNowForThisObject();

		new ViewerObject GetViewerObject( int ViewerObject_ViewerObjectID );

		new void ReleaseViewerObjectID( int id );
		/// <summary>
		/// Acquiring takes the object and returns an int, while releasing takes only the int. The
		/// pairing between the two is kept by Viewer, and these declarations only expose it.
		/// </summary>
		new int AcquireNextViewerObjectID( ViewerObject obj );

		new void InvokeOnRemoveObjectEvent( ViewerObject obj );

		new List<ViewerObject> GetViewerObjectsSortedByDistanceTo( Vec3 location, ViewerObjectType type );
		new List<ViewerObject> GetViewerObjectsSortedByDistanceTo( Vec3 location );

		new bool InvokeOnNativeViewerStartsDrawing( bool updateInput, bool doFreeformingIfNeeded );
		new void InvokeOnNativeViewerFinishedDrawing();
		new void InvokeOnViewerCallbackMessage( object sender, string message );

		#region OVERLAY_WINDOWS

		/// <summary>
		/// The overlay methods return RetVal instead of throwing through this interface. The result
		/// the Viewer produces reaches the caller untouched, so callers must inspect it.
		/// </summary>
		new RetVal AddOrUpdateOverlayRenderControl( Control ctrl );
		new RetVal UpdateOverlayRenderControlOnlyIfItWasAdded( Control ctrl );
		new RetVal RemoveOverlayRenderControl( Control ctrl );

		/// <summary>
		/// The point must be in viewer coordinates, not screen coordinates. The flag decides
		/// whether a child of an overlay control can be returned instead of the overlay itself.
		/// </summary>
		new Control GetOverlayControlAtPoint( Point pointInViewerCoordinates, bool findOverlayControlsChildAtPoint );
		#endregion

		new ViewerObject CreateMeshFromWholeScene( bool visibleOnly );

		#region InternalMethods

		new void InitMeshAcceleratorsForRays();
		new void ProcessPrintfFromDentalBaseInternal( string msg, int ErrorIndicator );
		new void DestroyOverlayImage();
		new Bitmap GetOverlayImage( bool create_if_does_not_exist );
		new void DestroyUnderlayImage();
		new Bitmap GetUnderlayImage( bool create_if_does_not_exist );
		new void SetOverlayOrUnderlayImage( bool setOverlay, Bitmap bmp );
		new void SetOverlayOrUnderlayImage( bool setOverlay, Bitmap bmp, int targetX, int targetY, bool deleteOldBmp );

		/// <summary>
		/// These members have the (sender, args) shape of Windows Forms event handlers, yet are
		/// plain interface methods. Calling them through IScene runs the handler directly with
		/// whatever sender and arguments are passed, without the control raising an event.
		/// </summary>
		new void ViewerDotNet_KeyDown( object sender, KeyEventArgs e );
		new void ViewerDotNet_KeyUp( object sender, KeyEventArgs e );
		new void ViewerDotNet_KeyPress( object sender, KeyPressEventArgs e );
		new void ViewerDotNet_MouseMove( object sender, MouseEventArgs e );
		new void ViewerDotNet_Resize( object sender, EventArgs e );
		new void ViewerDotNet_MouseDown( object sender, MouseEventArgs e );

		new void ViewerDotNet_MouseUp( object sender, MouseEventArgs e );
		/// <summary>
		/// Key and modifier states are passed as ints, not as a Keys value. The bool result passes
		/// back unchanged.
		/// </summary>
		new bool intern_IsViewKeyboardHotkeyAllowed( int key, int shift, int control );

		new void intern_MyIViewerCallbacks_OnDrawObjectsBefore();
		new void intern_MyIViewerCallbacks_OnDrawObjectsAfter();
		new void intern_MyIViewerCallbacks_OnDrawHudBefore();
		new void intern_MyIViewerCallbacks_OnDrawHudAfter();
		#endregion

		#region PolygonSelection

		/// <summary>
		/// PolygonSelecton is spelled without the second i. Because interface members match by
		/// exact name, the implementation and any caller must use this same spelling.
		/// </summary>
		new void PolygonSelectonPrepareAcceleration();

		new void PolygonSelectionModeAddClickPoint( Ray ray );
		/// <summary>
		/// Each click-related operation comes as a Ray overload and a MouseEventArgs overload that
		/// may be null. The two overloads differ in parameter type, so passing a literal null
		/// selects the MouseEventArgs one, because null does not convert to the Ray struct only if
		/// Ray is a value type; when unsure, cast the null explicitly.
		/// </summary>
		new void PolygonSelectionModeAddClickPoint( MouseEventArgs argsOrNull );

		new void PolygonSelectionModeRemoveLastPoint();

		new void PolygonSelectionModeFinishCurrent( bool cancel );

		new void PolygonSelectionModeUpdateViewChange();

		new PolygonSelectionClick? PolygonSelectionCalculateNext( Ray ray );
		new PolygonSelectionClick? PolygonSelectionCalculateNext( MouseEventArgs argsOrNull );

		/// <summary>
		/// The result is a nullable bool, so callers must handle null as a third outcome besides
		/// true and false. The optional next click is itself nullable and may be omitted by passing
		/// null.
		/// </summary>
		new bool? PolygonSelectionIsHalfPlaneMode( List<PolygonSelectionClick> currentClicks, PolygonSelectionClick? optionalNextClick );

		new void PolygonSelectionResetVertexSelection( List<ViewerObject> affectedObjects, int selectionMode, int textureCoord );

		new void OneClickPolygonSelectionResetVertexSelection( ViewerObject clickedObject, int clickedVertexId, int selectionMode, int textureCoord );

		/// <summary>
		/// The counts come back as a list of object/int pairs rather than a dictionary, so the same
		/// object could appear more than once. Callers should not assume unique keys.
		/// </summary>
		new List<KeyValuePair<ViewerObject, int>> PolygonSelectionCountVertexSelections( List<ViewerObject> affectedObjects, int textureCoord );
		new int PolygonSelectionApplyToViewerObjectVertexSelection( List<PolygonSelectionClick> clicks, List<ViewerObject> affectedObjects, int selectionMode, int frontBackTesting, int textureCoord );
		new void SetFocusAnimation( Vec3 location, double radius, Color color, int duration );

		new void SphereAnimation( Vec3 position, Color color, double renderDepthOffset, int duration, double startRadius, double finalScale );
		new void PolygonSelectionDeleteVertices( List<ViewerObject> affectedObjects, bool cropInsteadDelete, bool keepBackupOfAllObjectsSynchronized, int textureCoord );
		new int PolygonSelectionCloseHoles( List<ViewerObject> affectedObjects, bool useCurvature, bool keepBackupOfAllObjectsSynchronized, int textureCoord, bool with_broken_topology );
		new void PolygonSelectionDivideParts( List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord );

		/// <summary>
		/// Five overloads of the cut operation, taking 5, 4, 7, 8 and 10 parameters. Since each
		/// count is distinct, the argument count alone picks the overload. Each result maps an
		/// affected object to the list of objects produced from it.
		/// </summary>
		new Dictionary<ViewerObject, List<ViewerObject>> PolygonSelectionCutOutPieces( List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord, Vec3 viewDir );
		new Dictionary<ViewerObject, List<ViewerObject>> PolygonSelectionCutOutPieces( List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord );
		new Dictionary<ViewerObject, List<ViewerObject>> PolygonSelectionCutOutPieces( List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord, bool cropInsteadOfCut, bool CutMeshAtPrism, bool cutMeshAtPrism_surfaceOnly_elseThrough );
		new Dictionary<ViewerObject, List<ViewerObject>> PolygonSelectionCutOutPieces( List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord, bool cropInsteadOfCut, bool CutMeshAtPrism, bool cutMeshAtPrism_surfaceOnly_elseThrough, bool checkForHalfPlaneCutModeWhereUserMightWantedToDrawAStraightLine );
		new Dictionary<ViewerObject, List<ViewerObject>> PolygonSelectionCutOutPieces( List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord, bool cropInsteadOfCut, bool CutMeshAtPrism, bool cutMeshAtPrism_surfaceOnly_elseThrough, bool checkForHalfPlaneCutModeWhereUserMightWantedToDrawAStraightLine, Vec3 viewDir, Vec3 viewX );

		#endregion

		new void OnContextMenuStrip_Closed( object obj, ToolStripDropDownClosedEventArgs args );
		new void RaiseOnVisibilityGroupNameChanged( ViewerObject vobjOrnull );
		new RetVal do_native_draw( bool calledFromGUITimer, bool forceDrawEvenIfWindowIsNotVisible );
		new bool SetLimitViewRotationToAxisAndAngle( Vec3 viewDirection, double angle );
		new RetVal InputDeviceTriggerFreeformingRefresh();

		/// <summary>
		/// Events are redeclared with new as well, so subscribing through an IScene reference goes
		/// through Scene's explicit accessors.
		/// </summary>
		new event EventHandler OnVisibilityGroupNameChanged;
		new event Viewer.OnAnimationPlayerFrameDelegate OnAnimationPlayerFrame;
		new event Viewer.OnSetRotationCenterBySimulatedMouseWheelDelegate OnSetRotationCenterBySimulatedMouseWheel;
		new event Viewer.OnUpdatedContextMenusDisabledDelegate OnUpdatedContextMenusDisabled;
		new event OnMouseUpObjectEvent OnMouseUpObjectEventOverrideListenersAndIgnoreFurtherEvents;
		new event OnMouseDownObjectEvent OnMouseDownObjectOverrideListenersAndIgnoreFurtherEvents;
		new event OnMouseMoveOverObjectEvent OnMouseMoveOverObjectOverrideListenersAndIgnoreFurtherEvents;
		new event OnViewerDrawingViewChangedEvent OnViewerDrawingViewChanged;
		new event OnViewerAnimateFinishedEvent OnViewerAnimateFinished;
		new event OnViewerDrawingAfterFreformEvent OnViewerDrawingAfterFreeform;
		new event OnViewerDrawingAfterInputEvent OnViewerDrawingAfterInput;
		new event OnViewerCameraChangedByUserInputEvent OnViewerCameraChangedByUserInput;
		new event OnTouchScreenInputEvent OnTouchScreenInput;

		#endregion
	}
	#endregion

	#region IMPLEMENTATION

	public partial class Scene : Viewer, IScene, IPartialViewerNativeSupplements
	{
		#region IScene_impl
		#region RESOLVE_MEMBER_CONFLICTS

		/// <summary>
		/// Explicit implementation: it can only be reached through an IScene reference and is not a
		/// public member of Scene, so it cannot clash with a Scene method of the same signature.
		/// Calling base binds to the Viewer implementation at compile time and bypasses virtual
		/// dispatch, so any override of AddArrowMarker in Scene would not run on this path.
		/// </summary>
		ArrowObject IScene.AddArrowMarker( Vec3 sourcePosition, Vec3 targetPosition, Color color, bool is3DArrow, double BodyRadiusToLengthRatio, double HeadRadiusToBodyRadiusRatio, double BodyHeadLengthRatio )
		{
			return base.AddArrowMarker( sourcePosition, targetPosition, color, is3DArrow, BodyRadiusToLengthRatio, HeadRadiusToBodyRadiusRatio, BodyHeadLengthRatio );
		}
		ArrowObject IScene.AddArrowMarker( Vec3 sourcePosition, Vec3 targetPosition, Color color, bool is3DArrow )
		{
			return base.AddArrowMarker( sourcePosition, targetPosition, color, is3DArrow );
		}
		/// <summary>
		/// Each overload forwards to the base overload with the same parameter list. Adding a
		/// parameter to one side without the other breaks only that overload, at compile time.
		/// </summary>
		ArrowObject IScene.AddArrowMarker( Vec3 sourcePosition, Vec3 targetPosition, Color color )
		{
			return base.AddArrowMarker( sourcePosition, targetPosition, color );
		}
		TextObject IScene.AddTextMarker( Vec3 position, string text, double FontSize, Color color )
		{
			return base.AddTextMarker( position, text, FontSize, color );
		}
		CaptionTextObject IScene.AddCaptionTextMarker( ViewerObject captionObj, Vec3 position, string text, double fontSize, Color color )
		{
			return base.AddCaptionTextMarker( captionObj, position, text, fontSize, color );
		}
		ArrowTextObject IScene.AddArrowTextMarker( ArrowObject arrow, string text, double fontSize )
		{
			return base.AddArrowTextMarker( arrow, text, fontSize );
		}
		BoxObject IScene.AddBoxMarker( OBox3 box, Color color )
		{
			return base.AddBoxMarker( box, color );
		}
		WeightFunctionShapeObject IScene.AddWeightFunctionShapeObject( Vec3 position )
		{
			return base.AddWeightFunctionShapeObject( position );
		}
		WeightFunctionShapeObject IScene.AddWeightFunctionShapeObject( Vec3 position, Vec3 direction )
		{
			return base.AddWeightFunctionShapeObject( position, direction );
		}
		/// <summary>
		/// The pickable flag is read and written only by Viewer; nothing is cached here. A set
		/// through IScene is seen at once by a get through IScene or through Viewer.
		/// </summary>
		bool IScene.IsPickableObject( ViewerObject pObj )
		{
			return base.IsPickableObject( pObj );
		}
		void IScene.SetPickableObject( ViewerObject pObj, bool onOff )
		{
			base.SetPickableObject( pObj, onOff );
		}
		void IScene.ShowAllObjects()
		{
			base.ShowAllObjects();
		}
		byte [] IScene.CreateU3D( Dictionary<ViewerObject, List<string>> treePathes )
		{
			return base.CreateU3D( treePathes );
		}
		/// <summary>
		/// All six ray arguments are forwarded in their declared order. Since tMin and tMax are
		/// both double, swapping them at a call site would compile, so the order must be kept by
		/// hand.
		/// </summary>
		List<ObjectPartInfo> IScene.castRay( Ray ray, bool multipleHitsPerObject, bool restrictToMouseColliders, bool restrictToVisibleObjects, double tMin, double tMax )
		{
			return base.castRay( ray, multipleHitsPerObject, restrictToMouseColliders, restrictToVisibleObjects, tMin, tMax );
		}
		List<ObjectPartInfo> IScene.castRayRespectingMouseColliderStatesVisibilityAndTransparency( Ray ray, bool ConsideringRenderDepthOffsetForOrder )
		{
			return base.castRayRespectingMouseColliderStatesVisibilityAndTransparency( ray, ConsideringRenderDepthOffsetForOrder );
		}
		void IScene.UpdateObjectsUnderMouseCursor( bool recastRay, MouseEventArgs argsMayBeNull )
		{
			base.UpdateObjectsUnderMouseCursor( recastRay, argsMayBeNull );
		}
		int IScene.IsObjectUnderCursor( ViewerObject obj )
		{
			return base.IsObjectUnderCursor( obj );
		}
		/// <summary>
		/// No default value appears here, because a default on an explicit implementation would
		/// never apply. Omitting the argument through IScene delivers null to Viewer.
		/// </summary>
		ObjectPartInfo IScene.FindObjectUnderCursor( List<ViewerObject> allowed_objects )
		{
			return base.FindObjectUnderCursor( allowed_objects );
		}
		ObjectPartInfo IScene.FindObjectUnderCursor( ViewerObject obj )
		{
			return base.FindObjectUnderCursor( obj );
		}
		List<ObjectPartInfo> IScene.FindObjectsUnderCursor( List<ViewerObject> allowed_objects )
		{
			return base.FindObjectsUnderCursor( allowed_objects );
		}
		List<ObjectPartInfo> IScene.FindObjectsUnderCursor()
		{
			return base.FindObjectsUnderCursor();
		}
		List<ObjectPartInfo> IScene.ObjectsUnderCustomMouseRay( Ray MouseRay, bool ConsideringRenderDepthOffsetForOrder )
		{
			return base.ObjectsUnderCustomMouseRay( MouseRay, ConsideringRenderDepthOffsetForOrder );
		}
		void IScene.ContextMenu_OnClick_SelectObject( object sender, EventArgs e )
		{
			base.ContextMenu_OnClick_SelectObject( sender, e );
		}
		void IScene.ClearViewClipPlanes()
		{
			base.ClearViewClipPlanes();
		}
		void IScene.RemoveViewClipPlane( int planeID )
		{
			base.RemoveViewClipPlane( planeID );
		}
		Ray IScene.MouseRayAtMousePositionInViewer( int X, int Y )
		{
			return base.MouseRayAtMousePositionInViewer( X, Y );
		}
		Ray IScene.MouseRayAtMousePositionOnScreen( int X, int Y )
		{
			return base.MouseRayAtMousePositionOnScreen( X, Y );
		}
		double IScene.GetZoomFactor( Vec3 position )
		{
			return base.GetZoomFactor( position );
		}
		/// <summary>
		/// The out parameters are passed straight through as out arguments, which satisfies the
		/// definite-assignment rule without local copies.
		/// </summary>
		void IScene.GetDPISettings( out double dpiX, out double dpiY )
		{
			base.GetDPISettings( out dpiX, out dpiY );
		}
		Vec3 IScene.GetViewDirection( Vec3 target )
		{
			return base.GetViewDirection( target );
		}
		ViewDefinition IScene.ViewDefinitionCreateForCustomViewAxes( Vec3 axisRight, Vec3 axisUp, Vec3 viewDirection, Vec3 viewCenter )
		{
			return base.ViewDefinitionCreateForCustomViewAxes( axisRight, axisUp, viewDirection, viewCenter );
		}
		ViewDefinition IScene.ViewDefinitionCreateForCustomViewAxes( Vec3 axisRight, Vec3 axisUp, Vec3 viewDirection )
		{
			return base.ViewDefinitionCreateForCustomViewAxes( axisRight, axisUp, viewDirection );
		}
		void IScene.SetViewAxes( Vec3 axisRight, Vec3 axisUp, Vec3 viewDirection )
		{
			base.SetViewAxes( axisRight, axisUp, viewDirection );
		}
		Vec3 [] IScene.GetViewAxes()
		{
			return base.GetViewAxes();
		}
		/// <summary>
		/// The bool result and all three out values come from the same Viewer call, so they always
		/// describe the same view state.
		/// </summary>
		bool IScene.GetViewAxes( out Vec3 axisRight, out Vec3 axisUp, out Vec3 viewDirection )
		{
			return base.GetViewAxes( out axisRight, out axisUp, out viewDirection );
		}
		Vec3 [] IScene.GetViewAxesForViewMatrix( Matrix4 viewMatrix )
		{
			return base.GetViewAxesForViewMatrix( viewMatrix );
		}
		bool IScene.GetViewAxesForViewMatrix( Matrix4 viewMatrix, out Vec3 axisRight, out Vec3 axisUp, out Vec3 viewDirection )
		{
			return base.GetViewAxesForViewMatrix( viewMatrix, out axisRight, out axisUp, out viewDirection );
		}
		void IScene.SetViewCenter( Vec3 centerGlobal )
		{
			base.SetViewCenter( centerGlobal );
		}
		void IScene.FixFlippedProjectionSettings()
		{
			base.FixFlippedProjectionSettings();
		}
		void IScene.AnimateFrom()
		{
			base.AnimateFrom();
		}
		void IScene.AnimateTo( bool interruptCurrentAnimation )
		{
			base.AnimateTo( interruptCurrentAnimation );
		}
		void IScene.AnimateTo( int duration, bool interruptCurrentAnimation )
		{
			base.AnimateTo( duration, interruptCurrentAnimation );
		}
		void IScene.AnimateStop()
		{
			base.AnimateStop();
		}
		void IScene.AnimateFinishNow()
		{
			base.AnimateFinishNow();
		}
		bool IScene.AnimatePause()
		{
			return base.AnimatePause();
		}
		bool IScene.AnimateContinue()
		{
			return base.AnimateContinue();
		}
		int IScene.AnimationOfViewGoingOnPremultiplyViewMatrixToAll( Matrix4 viewMatToPremultiply )
		{
			return base.AnimationOfViewGoingOnPremultiplyViewMatrixToAll( viewMatToPremultiply );
		}
		/// <summary>
		/// A lock object created by Viewer is returned as is. Its lifetime and release belong to
		/// the caller, exactly as if Viewer had been called directly.
		/// </summary>
		Viewer.AnimateDisabledLock IScene.GetAnimateDisabledLock()
		{
			return base.GetAnimateDisabledLock();
		}
		Viewer.PolygonSelectionDisabledLock IScene.GetPolygonSelectionDisabledLock()
		{
			return base.GetPolygonSelectionDisabledLock();
		}
		MinMaxDouble IScene.GetSceneSizeFromPointInDirection( Vec3 point, Vec3 direction )
		{
			return base.GetSceneSizeFromPointInDirection( point, direction );
		}
		MinMaxDouble IScene.GetSceneSizeInDirection( Vec3 direction )
		{
			return base.GetSceneSizeInDirection( direction );
		}
		ViewerObject IScene.GetSetObject3DRefRunningRightNowForThisObject()
		{
			return base.GetSetObject3DRefRunningRightNowForThisObject();
		}
		ViewerObject IScene.GetViewerObject( int ViewerObject_ViewerObjectID )
		{
			return base.GetViewerObject( ViewerObject_ViewerObjectID );
		}
		void IScene.ReleaseViewerObjectID( int id )
		{
			base.ReleaseViewerObjectID( id );
		}
		/// <summary>
		/// The ID is produced by Viewer. Calling this through IScene and calling Viewer directly
		/// draw from the same source, so there is no second ID counter here.
		/// </summary>
		int IScene.AcquireNextViewerObjectID( ViewerObject obj )
		{
			return base.AcquireNextViewerObjectID( obj );
		}
		void IScene.InvokeOnRemoveObjectEvent( ViewerObject obj )
		{
			base.InvokeOnRemoveObjectEvent( obj );
		}
		List<ViewerObject> IScene.GetViewerObjectsSortedByDistanceTo( Vec3 location, ViewerObjectType type )
		{
			return base.GetViewerObjectsSortedByDistanceTo( location, type );
		}
		List<ViewerObject> IScene.GetViewerObjectsSortedByDistanceTo( Vec3 location )
		{
			return base.GetViewerObjectsSortedByDistanceTo( location );
		}
		bool IScene.InvokeOnNativeViewerStartsDrawing( bool updateInput, bool doFreeformingIfNeeded )
		{
			return base.InvokeOnNativeViewerStartsDrawing( updateInput, doFreeformingIfNeeded );
		}
		void IScene.InvokeOnNativeViewerFinishedDrawing()
		{
			base.InvokeOnNativeViewerFinishedDrawing();
		}
		void IScene.InvokeOnViewerCallbackMessage( object sender, string message )
		{
			base.InvokeOnViewerCallbackMessage( sender, message );
		}
		/// <summary>
		/// The RetVal is returned unchanged, with no check or conversion.
		/// </summary>
		RetVal IScene.AddOrUpdateOverlayRenderControl( Control ctrl )
		{
			return base.AddOrUpdateOverlayRenderControl( ctrl );
		}
		RetVal IScene.UpdateOverlayRenderControlOnlyIfItWasAdded( Control ctrl )
		{
			return base.UpdateOverlayRenderControlOnlyIfItWasAdded( ctrl );
		}
		RetVal IScene.RemoveOverlayRenderControl( Control ctrl )
		{
			return base.RemoveOverlayRenderControl( ctrl );
		}
		Control IScene.GetOverlayControlAtPoint( Point pointInViewerCoordinates, bool findOverlayControlsChildAtPoint )
		{
			return base.GetOverlayControlAtPoint( pointInViewerCoordinates, findOverlayControlsChildAtPoint );
		}
		ViewerObject IScene.CreateMeshFromWholeScene( bool visibleOnly )
		{
			return base.CreateMeshFromWholeScene( visibleOnly );
		}
		void IScene.InitMeshAcceleratorsForRays()
		{
			base.InitMeshAcceleratorsForRays();
		}
		void IScene.ProcessPrintfFromDentalBaseInternal( string msg, int ErrorIndicator )
		{
			base.ProcessPrintfFromDentalBaseInternal( msg, ErrorIndicator );
		}
		void IScene.DestroyOverlayImage()
		{
			base.DestroyOverlayImage();
		}
		Bitmap IScene.GetOverlayImage( bool create_if_does_not_exist )
		{
			return base.GetOverlayImage( create_if_does_not_exist );
		}
		void IScene.DestroyUnderlayImage()
		{
			base.DestroyUnderlayImage();
		}
		Bitmap IScene.GetUnderlayImage( bool create_if_does_not_exist )
		{
			return base.GetUnderlayImage( create_if_does_not_exist );
		}
		void IScene.SetOverlayOrUnderlayImage( bool setOverlay, Bitmap bmp )
		{
			base.SetOverlayOrUnderlayImage( setOverlay, bmp );
		}
		/// <summary>
		/// All five arguments, including deleteOldBmp, are handed over unchanged. Whatever happens
		/// to the old bitmap is decided entirely by the Viewer method.
		/// </summary>
		void IScene.SetOverlayOrUnderlayImage( bool setOverlay, Bitmap bmp, int targetX, int targetY, bool deleteOldBmp )
		{
			base.SetOverlayOrUnderlayImage( setOverlay, bmp, targetX, targetY, deleteOldBmp );
		}
		/// <summary>
		/// Forwards an input handler. The sender and args given by the IScene caller are what
		/// Viewer sees, so a synthetic call must build its own KeyEventArgs.
		/// </summary>
		void IScene.ViewerDotNet_KeyDown( object sender, KeyEventArgs e )
		{
			base.ViewerDotNet_KeyDown( sender, e );
		}
		void IScene.ViewerDotNet_KeyUp( object sender, KeyEventArgs e )
		{
			base.ViewerDotNet_KeyUp( sender, e );
		}
		void IScene.ViewerDotNet_KeyPress( object sender, KeyPressEventArgs e )
		{
			base.ViewerDotNet_KeyPress( sender, e );
		}
		void IScene.ViewerDotNet_MouseMove( object sender, MouseEventArgs e )
		{
			base.ViewerDotNet_MouseMove( sender, e );
		}
		void IScene.ViewerDotNet_Resize( object sender, EventArgs e )
		{
			base.ViewerDotNet_Resize( sender, e );
		}
		void IScene.ViewerDotNet_MouseDown( object sender, MouseEventArgs e )
		{
			base.ViewerDotNet_MouseDown( sender, e );
		}
		void IScene.ViewerDotNet_MouseUp( object sender, MouseEventArgs e )
		{
			base.ViewerDotNet_MouseUp( sender, e );
		}
		bool IScene.intern_IsViewKeyboardHotkeyAllowed( int key, int shift, int control )
		{
			return base.intern_IsViewKeyboardHotkeyAllowed( key, shift, control );
		}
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
		/// Keeps the misspelled member name of the interface, since an explicit implementation must
		/// match the interface member exactly.
		/// </summary>
		void IScene.PolygonSelectonPrepareAcceleration()
		{
			base.PolygonSelectonPrepareAcceleration();
		}
		void IScene.PolygonSelectionModeAddClickPoint( Ray ray )
		{
			base.PolygonSelectionModeAddClickPoint( ray );
		}
		void IScene.PolygonSelectionModeAddClickPoint( MouseEventArgs argsOrNull )
		{
			base.PolygonSelectionModeAddClickPoint( argsOrNull );
		}
		void IScene.PolygonSelectionModeRemoveLastPoint()
		{
			base.PolygonSelectionModeRemoveLastPoint();
		}
		void IScene.PolygonSelectionModeFinishCurrent( bool cancel )
		{
			base.PolygonSelectionModeFinishCurrent( cancel );
		}
		void IScene.PolygonSelectionModeUpdateViewChange()
		{
			base.PolygonSelectionModeUpdateViewChange();
		}
		PolygonSelectionClick? IScene.PolygonSelectionCalculateNext( Ray ray )
		{
			return base.PolygonSelectionCalculateNext( ray );
		}
		PolygonSelectionClick? IScene.PolygonSelectionCalculateNext( MouseEventArgs argsOrNull )
		{
			return base.PolygonSelectionCalculateNext( argsOrNull );
		}
		/// <summary>
		/// The nullable arguments and the nullable result pass through unchanged, so a null from
		/// Viewer reaches the caller as null.
		/// </summary>
		bool? IScene.PolygonSelectionIsHalfPlaneMode( List<PolygonSelectionClick> currentClicks, PolygonSelectionClick? optionalNextClick )
		{
			return base.PolygonSelectionIsHalfPlaneMode( currentClicks, optionalNextClick );
		}
		void IScene.PolygonSelectionResetVertexSelection( List<ViewerObject> affectedObjects, int selectionMode, int textureCoord )
		{
			base.PolygonSelectionResetVertexSelection( affectedObjects, selectionMode, textureCoord );
		}
		void IScene.OneClickPolygonSelectionResetVertexSelection( ViewerObject clickedObject, int clickedVertexId, int selectionMode, int textureCoord )
		{
			base.OneClickPolygonSelectionResetVertexSelection( clickedObject, clickedVertexId, selectionMode, textureCoord );
		}
		List<KeyValuePair<ViewerObject, int>> IScene.PolygonSelectionCountVertexSelections( List<ViewerObject> affectedObjects, int textureCoord )
		{
			return base.PolygonSelectionCountVertexSelections( affectedObjects, textureCoord );
		}
		int IScene.PolygonSelectionApplyToViewerObjectVertexSelection( List<PolygonSelectionClick> clicks, List<ViewerObject> affectedObjects, int selectionMode, int frontBackTesting, int textureCoord )
		{
			return base.PolygonSelectionApplyToViewerObjectVertexSelection( clicks, affectedObjects, selectionMode, frontBackTesting, textureCoord );
		}
		void IScene.SetFocusAnimation( Vec3 location, double radius, Color color, int duration )
		{
			base.SetFocusAnimation( location, radius, color, duration );
		}
		void IScene.SphereAnimation( Vec3 position, Color color, double renderDepthOffset, int duration, double startRadius, double finalScale )
		{
			base.SphereAnimation( position, color, renderDepthOffset, duration, startRadius, finalScale );
		}
		void IScene.PolygonSelectionDeleteVertices( List<ViewerObject> affectedObjects, bool cropInsteadDelete, bool keepBackupOfAllObjectsSynchronized, int textureCoord )
		{
			base.PolygonSelectionDeleteVertices( affectedObjects, cropInsteadDelete, keepBackupOfAllObjectsSynchronized, textureCoord );
		}
		int IScene.PolygonSelectionCloseHoles( List<ViewerObject> affectedObjects, bool useCurvature, bool keepBackupOfAllObjectsSynchronized, int textureCoord, bool with_broken_topology )
		{
			return base.PolygonSelectionCloseHoles( affectedObjects, useCurvature, keepBackupOfAllObjectsSynchronized, textureCoord, with_broken_topology );
		}
		void IScene.PolygonSelectionDivideParts( List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord )
		{
			base.PolygonSelectionDivideParts( affectedObjects, currentClicks, keepBackupOfAllObjectsSynchronized, textureCoord );
		}
		Dictionary<ViewerObject, List<ViewerObject>> IScene.PolygonSelectionCutOutPieces( List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord, Vec3 viewDir )
		{
			return base.PolygonSelectionCutOutPieces( affectedObjects, currentClicks, keepBackupOfAllObjectsSynchronized, textureCoord, viewDir );
		}
		Dictionary<ViewerObject, List<ViewerObject>> IScene.PolygonSelectionCutOutPieces( List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord )
		{
			return base.PolygonSelectionCutOutPieces( affectedObjects, currentClicks, keepBackupOfAllObjectsSynchronized, textureCoord );
		}
		Dictionary<ViewerObject, List<ViewerObject>> IScene.PolygonSelectionCutOutPieces( List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord, bool cropInsteadOfCut, bool CutMeshAtPrism, bool cutMeshAtPrism_surfaceOnly_elseThrough )
		{
			return base.PolygonSelectionCutOutPieces( affectedObjects, currentClicks, keepBackupOfAllObjectsSynchronized, textureCoord, cropInsteadOfCut, CutMeshAtPrism, cutMeshAtPrism_surfaceOnly_elseThrough );
		}
		Dictionary<ViewerObject, List<ViewerObject>> IScene.PolygonSelectionCutOutPieces( List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord, bool cropInsteadOfCut, bool CutMeshAtPrism, bool cutMeshAtPrism_surfaceOnly_elseThrough, bool checkForHalfPlaneCutModeWhereUserMightWantedToDrawAStraightLine )
		{
			return base.PolygonSelectionCutOutPieces( affectedObjects, currentClicks, keepBackupOfAllObjectsSynchronized, textureCoord, cropInsteadOfCut, CutMeshAtPrism, cutMeshAtPrism_surfaceOnly_elseThrough, checkForHalfPlaneCutModeWhereUserMightWantedToDrawAStraightLine );
		}
		/// <summary>
		/// The largest overload forwards all ten arguments in declared order. Several adjacent
		/// bools mean a swapped pair still compiles, so call sites and this forwarder must keep the
		/// same sequence.
		/// </summary>
		Dictionary<ViewerObject, List<ViewerObject>> IScene.PolygonSelectionCutOutPieces( List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord, bool cropInsteadOfCut, bool CutMeshAtPrism, bool cutMeshAtPrism_surfaceOnly_elseThrough, bool checkForHalfPlaneCutModeWhereUserMightWantedToDrawAStraightLine, Vec3 viewDir, Vec3 viewX )
		{
			return base.PolygonSelectionCutOutPieces( affectedObjects, currentClicks, keepBackupOfAllObjectsSynchronized, textureCoord, cropInsteadOfCut, CutMeshAtPrism, cutMeshAtPrism_surfaceOnly_elseThrough, checkForHalfPlaneCutModeWhereUserMightWantedToDrawAStraightLine, viewDir, viewX );
		}
		void IScene.OnContextMenuStrip_Closed( object obj, ToolStripDropDownClosedEventArgs args )
		{
			base.OnContextMenuStrip_Closed( obj, args );
		}
		void IScene.RaiseOnVisibilityGroupNameChanged( ViewerObject vobjOrnull )
		{
			base.RaiseOnVisibilityGroupNameChanged( vobjOrnull );
		}
		/// <summary>
		/// Both flags and the RetVal pass through. This is the one drawing entry on IScene that
		/// reports a result instead of returning nothing.
		/// </summary>
		RetVal IScene.do_native_draw( bool calledFromGUITimer, bool forceDrawEvenIfWindowIsNotVisible )
		{
			return base.do_native_draw( calledFromGUITimer, forceDrawEvenIfWindowIsNotVisible );
		}
		bool IScene.SetLimitViewRotationToAxisAndAngle( Vec3 viewDirection, double angle )
		{
			return base.SetLimitViewRotationToAxisAndAngle( viewDirection, angle );
		}
		RetVal IScene.InputDeviceTriggerFreeformingRefresh()
		{
			return base.InputDeviceTriggerFreeformingRefresh();
		}

		/// <summary>
		/// An explicit interface event must spell out add and remove accessors. Here each one hands
		/// the delegate to the Viewer event, so IScene and direct Viewer subscribers share one
		/// invocation list, and removal works only with a delegate equal to one that was added.
		/// </summary>
		event EventHandler IScene.OnVisibilityGroupNameChanged
		{
			add
			{
				base.OnVisibilityGroupNameChanged += value;
			}
			remove
			{
				base.OnVisibilityGroupNameChanged -= value;
			}
		}

		/// <summary>
		/// The delegate type is nested in Viewer, so a handler written for IScene is the same type
		/// the base event expects and needs no conversion.
		/// </summary>
		event Viewer.OnAnimationPlayerFrameDelegate IScene.OnAnimationPlayerFrame
		{
			add
			{
				base.OnAnimationPlayerFrame += value;
			}
			remove
			{
				base.OnAnimationPlayerFrame -= value;
			}
		}

		event Viewer.OnSetRotationCenterBySimulatedMouseWheelDelegate IScene.OnSetRotationCenterBySimulatedMouseWheel
		{
			add
			{
				base.OnSetRotationCenterBySimulatedMouseWheel += value;
			}
			remove
			{
				base.OnSetRotationCenterBySimulatedMouseWheel -= value;
			}
		}

		event Viewer.OnUpdatedContextMenusDisabledDelegate IScene.OnUpdatedContextMenusDisabled
		{
			add
			{
				base.OnUpdatedContextMenusDisabled += value;
			}
			remove
			{
				base.OnUpdatedContextMenusDisabled -= value;
			}
		}

		/// <summary>
		/// Through IScene a caller can only subscribe and unsubscribe. Raising the event and
		/// deciding how its listeners take effect stay with Viewer.
		/// </summary>
		event OnMouseUpObjectEvent IScene.OnMouseUpObjectEventOverrideListenersAndIgnoreFurtherEvents
		{
			add
			{
				base.OnMouseUpObjectEventOverrideListenersAndIgnoreFurtherEvents += value;
			}
			remove
			{
				base.OnMouseUpObjectEventOverrideListenersAndIgnoreFurtherEvents -= value;
			}
		}

		event OnMouseDownObjectEvent IScene.OnMouseDownObjectOverrideListenersAndIgnoreFurtherEvents
		{
			add
			{
				base.OnMouseDownObjectOverrideListenersAndIgnoreFurtherEvents += value;
			}
			remove
			{
				base.OnMouseDownObjectOverrideListenersAndIgnoreFurtherEvents -= value;
			}
		}

		event OnMouseMoveOverObjectEvent IScene.OnMouseMoveOverObjectOverrideListenersAndIgnoreFurtherEvents
		{
			add
			{
				base.OnMouseMoveOverObjectOverrideListenersAndIgnoreFurtherEvents += value;
			}
			remove
			{
				base.OnMouseMoveOverObjectOverrideListenersAndIgnoreFurtherEvents -= value;
			}
		}

		/// <summary>
		/// Forwarded like the others; a handler attached here also runs for changes that Viewer
		/// raises internally, since there is only the one Viewer event.
		/// </summary>
		event OnViewerDrawingViewChangedEvent IScene.OnViewerDrawingViewChanged
		{
			add
			{
				base.OnViewerDrawingViewChanged += value;
			}
			remove
			{
				base.OnViewerDrawingViewChanged -= value;
			}
		}

		event OnViewerAnimateFinishedEvent IScene.OnViewerAnimateFinished
		{
			add
			{
				base.OnViewerAnimateFinished += value;
			}
			remove
			{
				base.OnViewerAnimateFinished -= value;
			}
		}

		event OnViewerDrawingAfterFreformEvent IScene.OnViewerDrawingAfterFreeform
		{
			add
			{
				base.OnViewerDrawingAfterFreeform += value;
			}
			remove
			{
				base.OnViewerDrawingAfterFreeform -= value;
			}
		}

		event OnViewerDrawingAfterInputEvent IScene.OnViewerDrawingAfterInput
		{
			add
			{
				base.OnViewerDrawingAfterInput += value;
			}
			remove
			{
				base.OnViewerDrawingAfterInput -= value;
			}
		}

		event OnViewerCameraChangedByUserInputEvent IScene.OnViewerCameraChangedByUserInput
		{
			add
			{
				base.OnViewerCameraChangedByUserInput += value;
			}
			remove
			{
				base.OnViewerCameraChangedByUserInput -= value;
			}
		}

		/// <summary>
		/// The last forwarded event. Like the rest, it adds no filtering, so every handler attached
		/// through IScene is invoked whenever Viewer raises the event.
		/// </summary>
		event OnTouchScreenInputEvent IScene.OnTouchScreenInput
		{
			add
			{
				base.OnTouchScreenInput += value;
			}
			remove
			{
				base.OnTouchScreenInput -= value;
			}
		}

		#endregion

		#endregion
	} // class Scene
	#endregion
}
