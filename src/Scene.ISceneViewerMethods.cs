/*
 * Exposes the Viewer base class's rendering, input, camera, context-menu, lighting and marker
 * operations through the IScene interface. Every member here is an explicit interface
 * implementation whose body passes its arguments, in the same order, to the same-named Viewer
 * method via base, and hands back that method's result unchanged. Because each call is written
 * with base, it reaches Viewer's own implementation even if Scene declares an override of a
 * virtual method with that name. Because the members are explicit, they can be reached only
 * through an IScene-typed reference, not through a variable typed as Scene. No state is read or
 * kept at this level, so rules on call order, null handling and threading are entirely Viewer's.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using Newtonsoft.Json;

using DentalBaseDotNet;
using DentalConfig;
#pragma warning disable 6387


namespace EvreNor
{
    public partial class Scene : Viewer, IScene, IPartialViewerNativeSupplements
    {
        #region Init
        /// <summary>
        /// The four bitmaps reach Viewer in the order received, with ctrl images before shift
        /// images for both the normal and the activated state, so a call site that swaps them gets
        /// no check here.
        /// </summary>
        void IScene.SetTouchScreenButtonByImage(Bitmap ctrlImage, Bitmap shiftImage, Bitmap ctrlImageActivated, Bitmap shiftImageActivated) { base.SetTouchScreenButtonByImage(ctrlImage, shiftImage, ctrlImageActivated, shiftImageActivated); }
        bool IScene.SetTouchScreenButtonState(bool shift, bool ctrl, bool ctrlShift) { return base.SetTouchScreenButtonState(shift, ctrl, ctrlShift); }
        /// <summary>
        /// The three flags use out on both sides, so whatever Viewer assigns reaches the caller
        /// directly, and the bool result is Viewer's own.
        /// </summary>
        bool IScene.GetTouchScreenButtonState(out bool out_shift, out bool out_ctrl, out bool out_ctrlShift) { return base.GetTouchScreenButtonState(out out_shift, out out_ctrl, out out_ctrlShift); }
        bool IScene.SetTouchScreenButtonStateAllOff() { return base.SetTouchScreenButtonStateAllOff(); }
        /// <summary>
        /// The shift button's state comes first and the ctrl button's second, matching the Viewer
        /// signature it calls.
        /// </summary>
        void IScene.SetTouchScreenButtonActivationStates(TouchScreenButtonActivationStates shiftButton, TouchScreenButtonActivationStates ctrlButton) { base.SetTouchScreenButtonActivationStates(shiftButton, ctrlButton); }
        /// <summary>
        /// The coordinates go through with no conversion, so the caller must supply them in the
        /// space Viewer's method works in; the returned index is Viewer's value as is.
        /// </summary>
        int IScene.GetTouchScreenButtonIndexBelowMousePos(int mousePosX, int mousePosY) { return base.GetTouchScreenButtonIndexBelowMousePos(mousePosX, mousePosY); }

        /// <summary>
        /// Lets code holding only an IScene reference raise Viewer's visibility-changed event for a
        /// given object.
        /// </summary>
        void IScene.RaiseOnVisiblityOfObjectChangedEvent(ViewerObject obj) { base.RaiseOnVisiblityOfObjectChangedEvent(obj); }
        /// <summary>
        /// This member and the next both take an OBox3 and give separate answers: one for the box
        /// being wholly inside the draw area, one for it being visible there. Each simply returns
        /// Viewer's result.
        /// </summary>
        bool IScene.IsCompletly_InDrawArea(OBox3 box) { return base.IsCompletly_InDrawArea(box); }
        bool IScene.IsVisible_InDrawArea(OBox3 box) { return base.IsVisible_InDrawArea(box); }

        /// <summary>
        /// Screen, viewer and renderer mouse positions come from three distinct Viewer methods;
        /// none of these members converts one space into another.
        /// </summary>
        System.Drawing.Point IScene.GetMousePositionInScreenCoordinates() { return base.GetMousePositionInScreenCoordinates(); }
        System.Drawing.Point IScene.GetMousePositionInViewerCoordinates() { return base.GetMousePositionInViewerCoordinates(); }
        System.Drawing.Point IScene.GetMousePositionDirectlyByRenderer() { return base.GetMousePositionDirectlyByRenderer(); }
        /// <summary>
        /// The point given is written through Viewer's renderer-level setter, the counterpart of
        /// the getter above.
        /// </summary>
        void IScene.SetMousePositionDirectlyByRenderer(System.Drawing.Point v) { base.SetMousePositionDirectlyByRenderer(v); }

        void IScene.SetContextMenuDisabledForNextMouseUpEvent() { base.SetContextMenuDisabledForNextMouseUpEvent(); }
        /// <summary>
        /// The overload below with no flag calls Viewer's parameterless overload instead of
        /// supplying a value, so the default is decided by Viewer. The same holds for every shorter
        /// overload in this class.
        /// </summary>
        Viewer.ContextMenusDisabledLock IScene.GetContextMenusDisabledLock(bool alsoDisabledExpertWizardButton) { return base.GetContextMenusDisabledLock(alsoDisabledExpertWizardButton); }
        Viewer.ContextMenusDisabledLock IScene.GetContextMenusDisabledLock() { return base.GetContextMenusDisabledLock(); }

        /// <summary>
        /// The timeout integer is passed untouched, and the lock object is returned as Viewer
        /// produces it.
        /// </summary>
        Viewer.SuppressDrawLock IScene.GetSuppressDrawLock(int waitForAllDrawingToBeFinishedTimeout) { return base.GetSuppressDrawLock(waitForAllDrawingToBeFinishedTimeout); }
        Viewer.SuppressDrawLock IScene.GetSuppressDrawLock() { return base.GetSuppressDrawLock(); }

        /// <summary>
        /// Input and zoom suppression are separate lock types obtained from separate Viewer
        /// methods, so taking one does not take the other here.
        /// </summary>
        Viewer.SuppressUserInputLock IScene.GetSuppressUserInputLock() { return base.GetSuppressUserInputLock(); }
        Viewer.SuppressUserZoomLock IScene.GetSuppressUserZoomLock() { return base.GetSuppressUserZoomLock(); }


        /// <summary>
        /// Five overloads cover a single item, an item with a depth limit, an item collection, a
        /// ToolStrip and a ContextMenuStrip. Each passes the nullable screen point through, so how
        /// a null point is treated is up to Viewer.
        /// </summary>
        void IScene.PerformLayoutOnContextMenu(ToolStripItem tm, int maxDepth, Point? pointInScreenCoordinatesWhereItIsSupposedToBeShown) { base.PerformLayoutOnContextMenu(tm, maxDepth, pointInScreenCoordinatesWhereItIsSupposedToBeShown); }
        void IScene.PerformLayoutOnContextMenu(ToolStripItem tm, Point? pointInScreenCoordinatesWhereItIsSupposedToBeShown) { base.PerformLayoutOnContextMenu(tm, pointInScreenCoordinatesWhereItIsSupposedToBeShown); }
        void IScene.PerformLayoutOnContextMenu(ToolStripItemCollection tm, Point? pointInScreenCoordinatesWhereItIsSupposedToBeShown) { base.PerformLayoutOnContextMenu(tm, pointInScreenCoordinatesWhereItIsSupposedToBeShown); }
        void IScene.PerformLayoutOnContextMenu(ToolStrip strip, Point? pointInScreenCoordinatesWhereItIsSupposedToBeShown) { base.PerformLayoutOnContextMenu(strip, pointInScreenCoordinatesWhereItIsSupposedToBeShown); }
        void IScene.PerformLayoutOnContextMenu(ContextMenuStrip strip, Point? pointInScreenCoordinatesWhereItIsSupposedToBeShown) { base.PerformLayoutOnContextMenu(strip, pointInScreenCoordinatesWhereItIsSupposedToBeShown); }
        /// <summary>
        /// Raises Viewer's cut-view context-menu event with the collection to fill and the part the
        /// menu refers to.
        /// </summary>
        void IScene.RaiseOnCreateCutViewContextMenuEvent(ToolStripItemCollection contextMenu, ObjectPartInfo partInfo) { base.RaiseOnCreateCutViewContextMenuEvent(contextMenu, partInfo); }

        /// <summary>
        /// These three let callers feed key and selection events into Viewer's own handlers as if
        /// they came from the viewer.
        /// </summary>
        void IScene.InvokeOnViewerKeyDownEvent(KeyEventArgs e) { base.InvokeOnViewerKeyDownEvent(e); }
        void IScene.InvokeOnViewerKeyUpEvent(KeyEventArgs e) { base.InvokeOnViewerKeyUpEvent(e); }
        void IScene.InvokeOnViewerObjectSelectedEvent(ViewerObject obj) { base.InvokeOnViewerObjectSelectedEvent(obj); }

        /// <summary>
        /// The overload taking a type set returns Viewer's integer result; the parameterless one
        /// below returns nothing and leaves the choice of types to Viewer.
        /// </summary>
        int IScene.SetPickableObjectTypes(ViewerObjectType objectTypes) { return base.SetPickableObjectTypes(objectTypes); }
        void IScene.SetPickableObjectTypes() { base.SetPickableObjectTypes(); }


        /// <summary>
        /// Returns whatever image Viewer captures for the rectangle given.
        /// </summary>
        Image IScene.Screenshot(Rectangle rectangle) { return base.Screenshot(rectangle); }
        /// <summary>
        /// The four DrawToImage overloads each drop one trailing argument, first the alpha flag,
        /// then the vertical resolution limit, then the restore flag, and call the base overload
        /// with the same shorter list.
        /// </summary>
        Image IScene.DrawToImage(Vec3 bottomLeft, Vec3 right, Vec3 up, int horizontalResolution, bool restoreProjectionSettingsAndMatrices, int maximumVerticalResolution, bool saveAlphaChannel) { return base.DrawToImage(bottomLeft, right, up, horizontalResolution, restoreProjectionSettingsAndMatrices, maximumVerticalResolution, saveAlphaChannel); }
        Image IScene.DrawToImage(Vec3 bottomLeft, Vec3 right, Vec3 up, int horizontalResolution, bool restoreProjectionSettingsAndMatrices, int maximumVerticalResolution) { return base.DrawToImage(bottomLeft, right, up, horizontalResolution, restoreProjectionSettingsAndMatrices, maximumVerticalResolution); }
        Image IScene.DrawToImage(Vec3 bottomLeft, Vec3 right, Vec3 up, int horizontalResolution, bool restoreProjectionSettingsAndMatrices) { return base.DrawToImage(bottomLeft, right, up, horizontalResolution, restoreProjectionSettingsAndMatrices); }
        Image IScene.DrawToImage(Vec3 bottomLeft, Vec3 right, Vec3 up, int horizontalResolution) { return base.DrawToImage(bottomLeft, right, up, horizontalResolution); }

        /// <summary>
        /// Returns the object Viewer reports for this action; the message-box flag is passed on as
        /// received.
        /// </summary>
        ViewerObject IScene.DeleteObjectUnderCursor(bool showMessageBox) { return base.DeleteObjectUnderCursor(showMessageBox); }
        bool IScene.IlluminatePickableStateIgnore() { return base.IlluminatePickableStateIgnore(); }
        /// <summary>
        /// The count is computed by Viewer for the given type and returned without change.
        /// </summary>
        int IScene.CountObjectsByType(ViewerObjectType type) { return base.CountObjectsByType(type); }
        /// <summary>
        /// The flag is handed to Viewer, which decides whether to queue a paint message when one is
        /// already waiting.
        /// </summary>
        void IScene.EnqueueWMPaintEvent(bool onlyIfNoWMPaintInMessageBuffer) { base.EnqueueWMPaintEvent(onlyIfNoWMPaintInMessageBuffer); }

        /// <summary>
        /// Both flags go through unchanged, so turning idle mode off triggers an immediate draw
        /// only when Viewer acts on the second flag.
        /// </summary>
        void IScene.IdleModeSet(bool onOff, bool callEnforceDrawNowWhenIdleIsTurnedOff) { base.IdleModeSet(onOff, callEnforceDrawNowWhenIdleIsTurnedOff); }



        /// <summary>
        /// The three-axis and two-axis MoveView members call different base overloads; the two-axis
        /// form does not pass zero for the third axis itself.
        /// </summary>
        void IScene.MoveView(float stepsX, float stepsY, float stepsZ) { base.MoveView(stepsX, stepsY, stepsZ); }
        void IScene.MoveView(float stepsX, float stepsY) { base.MoveView(stepsX, stepsY); }
        /// <summary>
        /// The pivot point goes through as given.
        /// </summary>
        void IScene.RotateView(float stepsX, float stepsY, float stepsZ, Vec3 NaN_Or_optional_pivot_point) { base.RotateView(stepsX, stepsY, stepsZ, NaN_Or_optional_pivot_point); }


        /// <summary>
        /// Lights are addressed by an integer id; the getters return Viewer's light and flag values
        /// for that id.
        /// </summary>
        ViewerLightFlags IScene.GetLightFlags(int lightId) { return base.GetLightFlags(lightId); }
        Light IScene.GetLight(int lightId) { return base.GetLight(lightId); }
        /// <summary>
        /// Two SetLight forms exist: one replaces the light and its flags, the other only switches
        /// the light on or off, and each maps to the matching base overload.
        /// </summary>
        void IScene.SetLight(int lightId, Light light, ViewerLightFlags flags) { base.SetLight(lightId, light, flags); }

        void IScene.SetLight(int lightId, bool onOff) { base.SetLight(lightId, onOff); }



        /// <summary>
        /// Three booleans choose which mouse buttons count, and the distance in milliseconds comes
        /// straight from Viewer.
        /// </summary>
        int IScene.GetLastMouseDownOrMouseHoldTimeDistanceInMs(bool left, bool right, bool middle) { return base.GetLastMouseDownOrMouseHoldTimeDistanceInMs(left, right, middle); }

        /// <summary>
        /// Mouse-down and mouse-up times are offered both as DateTime values, filtered by a
        /// MouseButtons mask or by three booleans, and as ulong millisecond values below.
        /// </summary>
        DateTime IScene.GetLastMouseDownTime(MouseButtons mouseButtonsAllowed) { return base.GetLastMouseDownTime(mouseButtonsAllowed); }
        DateTime IScene.GetLastMouseDownTime(bool left, bool right, bool middle) { return base.GetLastMouseDownTime(left, right, middle); }
        DateTime IScene.GetLastMouseUpTime(MouseButtons mouseButtonsAllowed) { return base.GetLastMouseUpTime(mouseButtonsAllowed); }
        DateTime IScene.GetLastMouseUpTime(bool left, bool right, bool middle) { return base.GetLastMouseUpTime(left, right, middle); }

        ulong IScene.GetLastMouseViewModeTimeInMs() { return base.GetLastMouseViewModeTimeInMs(); }
        ulong IScene.GetLastMouseDownMilliseconds(bool left, bool right, bool middle) { return base.GetLastMouseDownMilliseconds(left, right, middle); }
        ulong IScene.GetLastMouseUpTimeInMs(bool left, bool right, bool middle) { return base.GetLastMouseUpTimeInMs(left, right, middle); }
        ulong IScene.GetLastDrawTimeInMs() { return base.GetLastDrawTimeInMs(); }
        /// <summary>
        /// Besides the latest draw time, Viewer exposes the time of the draw for the frame before
        /// it; both are plain pass-throughs.
        /// </summary>
        ulong IScene.GetLastDrawForTheFrameBeforeTheLastFrameTimeInMs() { return base.GetLastDrawForTheFrameBeforeTheLastFrameTimeInMs(); }
        ulong IScene.GetTimeOfLastInput() { return base.GetTimeOfLastInput(); }
        /// <summary>
        /// Returns Viewer's current time point in milliseconds.
        /// </summary>
        ulong IScene.GetCurrentTimePointInMs() { return base.GetCurrentTimePointInMs(); }


        /// <summary>
        /// The two optional limits go through unchanged, including zero, so whether zero means no
        /// limit is decided by Viewer.
        /// </summary>
        List<KeyValuePair<System.Drawing.Point, ObjectPartInfo>> IScene.GenerateObjectPartInfosSinceLastMouseMoveEvents(ulong optionalTimePointStartLimitOr0, ulong optionalTimePointEndLimitOr0) { return base.GenerateObjectPartInfosSinceLastMouseMoveEvents(optionalTimePointStartLimitOr0, optionalTimePointEndLimitOr0); }
        /// <summary>
        /// Takes a base event-argument object along with the same two limits and returns Viewer's
        /// list unchanged.
        /// </summary>
        List<ViewerMouseEventArgs> IScene.GenerateViewerMouseEventArgsSinceLastMouseMoveEvents(ViewerMouseEventArgs baseArg, ulong optionalTimePointStartLimitOr0, ulong optionalTimePointEndLimitOr0) { return base.GenerateViewerMouseEventArgsSinceLastMouseMoveEvents(baseArg, optionalTimePointStartLimitOr0, optionalTimePointEndLimitOr0); }

        void IScene.ViewRotationPivotSetToSceneCenter() { base.ViewRotationPivotSetToSceneCenter(); }
        void IScene.FreeformSettingsResetAll() { base.FreeformSettingsResetAll(); }
        /// <summary>
        /// The flag chooses whether only local deformations count; the answer is Viewer's.
        /// </summary>
        bool IScene.IsFreeformingGoingOnRightNow(bool localDeformationsOnly) { return base.IsFreeformingGoingOnRightNow(localDeformationsOnly); }

        /// <summary>
        /// The forcing flag is forwarded as is; the parameterless overload below leaves the choice
        /// to Viewer.
        /// </summary>
        void IScene.MouseMoveHandlingDoNotForceObjectsUnderMouseUpdateUntilNextMouseUp(bool force_evenWhenMouseIsNotPressedRightNow)
        { base.MouseMoveHandlingDoNotForceObjectsUnderMouseUpdateUntilNextMouseUp(force_evenWhenMouseIsNotPressedRightNow); }

        void IScene.MouseMoveHandlingDoNotForceObjectsUnderMouseUpdateUntilNextMouseUp()
        { base.MouseMoveHandlingDoNotForceObjectsUnderMouseUpdateUntilNextMouseUp(); }
        /// <summary>
        /// Reads back the setting that the two methods above change.
        /// </summary>
        bool IScene.GetMouseMoveHandlingDoNotForceObjectsUnderMouseUpdateUntilNextMouseUp() { return base.GetMouseMoveHandlingDoNotForceObjectsUnderMouseUpdateUntilNextMouseUp(); }

        /// <summary>
        /// Two ways to pause freeform event handling: until the next mouse up, or for a number of
        /// milliseconds passed to Viewer without a range check here.
        /// </summary>
        void IScene.FreeformSetIgnoreEventsUntilNextMouseUp() { base.FreeformSetIgnoreEventsUntilNextMouseUp(); }
        void IScene.FreeformSetIgnoreEventsForThisNumberOfMilliSeconds(int ms) { base.FreeformSetIgnoreEventsForThisNumberOfMilliSeconds(ms); }
        /// <summary>
        /// The start object, local start location and forcing flag go to Viewer, and its RetVal
        /// comes back unchanged.
        /// </summary>
        RetVal IScene.FreeformRestartNow(ViewerObject startWithThisObject, Vec3 startLocationLocal, bool forceStartObjectEvenIfNotUnderMouse) { return base.FreeformRestartNow(startWithThisObject, startLocationLocal, forceStartObjectEvenIfNotUnderMouse); }


        RetVal IScene.FreeformRestartNow() { return base.FreeformRestartNow(); }


        /// <summary>
        /// Brush colours can be reset to Viewer's defaults, set as four colours, or read back
        /// through out parameters in the same A-to-D order.
        /// </summary>
        void IScene.ShowFreeformBrushOnMesh_SetBrushColorsDefault() { base.ShowFreeformBrushOnMesh_SetBrushColorsDefault(); }
        void IScene.ShowFreeformBrushOnMesh_SetBrushColors(Color colA, Color colB, Color colC, Color colD) { base.ShowFreeformBrushOnMesh_SetBrushColors(colA, colB, colC, colD); }
        void IScene.ShowFreeformBrushOnMesh_GetBrushColors(out Color colA, out Color colB, out Color colC, out Color colD) { base.ShowFreeformBrushOnMesh_GetBrushColors(out colA, out colB, out colC, out colD); }
        /// <summary>
        /// The scaling-visualization colours are passed in this order: isotropic, anisotropic,
        /// local-or-global direction, plane normal direction.
        /// </summary>
        void IScene.SetShowFreeformScalingVisualizationColors(Color isotropic, Color anisotropic, Color localOrGlobalDirection, Color planeNormalDirection) { base.SetShowFreeformScalingVisualizationColors(isotropic, anisotropic, localOrGlobalDirection, planeNormalDirection); }

        void IScene.ResetView()
        { base.ResetView(); }

        /// <summary>
        /// Passes the enumerable itself to Viewer; no copy or enumeration happens here.
        /// </summary>
        void IScene.ZoomToObjects(IEnumerable<ViewerObject> viewerObjects) { base.ZoomToObjects(viewerObjects); }
        /// <summary>
        /// Five ZoomToFullScene overloads drop the up direction, the size flag or the view
        /// direction and call the base overload with the same arguments.
        /// </summary>
        void IScene.ZoomToFullScene(Vec3 viewDirection, Vec3 vUpDirection, bool makeSoSmallThatAnyRotationIsInView) { base.ZoomToFullScene(viewDirection, vUpDirection, makeSoSmallThatAnyRotationIsInView); }
        void IScene.ZoomToFullScene(Vec3 viewDirection, bool makeSoSmallThatAnyRotationIsInView) { base.ZoomToFullScene(viewDirection, makeSoSmallThatAnyRotationIsInView); }
        void IScene.ZoomToFullScene(Vec3 viewDirection) { base.ZoomToFullScene(viewDirection); }
        void IScene.ZoomToFullScene() { base.ZoomToFullScene(); }
        void IScene.ZoomToFullScene(bool makeSoSmallThatAnyRotationIsInView) { base.ZoomToFullScene(makeSoSmallThatAnyRotationIsInView); }

        /// <summary>
        /// Four ZoomToScene overloads take an axis-aligned box and peel off the up vector, the view
        /// direction and the size flag in turn.
        /// </summary>
        void IScene.ZoomToScene(ABox3 sceneBox,
                                bool makeSoSmallThatAnyRotationIsInView,
                                Vec3 viewDirection,
                                Vec3 vUp)
        { base.ZoomToScene(sceneBox, makeSoSmallThatAnyRotationIsInView, viewDirection, vUp); }

        void IScene.ZoomToScene(ABox3 sceneBox,
                                bool makeSoSmallThatAnyRotationIsInView,
                                Vec3 viewDirection)
        { base.ZoomToScene(sceneBox, makeSoSmallThatAnyRotationIsInView, viewDirection); }


        void IScene.ZoomToScene(ABox3 sceneBox,
                                bool makeSoSmallThatAnyRotationIsInView)
        { base.ZoomToScene(sceneBox, makeSoSmallThatAnyRotationIsInView); }


        void IScene.ZoomToScene(ABox3 sceneBox)
        { base.ZoomToScene(sceneBox); }



        /// <summary>
        /// The OBox3 overloads of ZoomToBox include one that also takes pixel padding for the left,
        /// right, top and bottom edges.
        /// </summary>
        void IScene.ZoomToBox(OBox3 scenebox,
                                    Vec3 viewDirection,
                                    Vec3 vUp,
                                    Padding customPixelOffsetLeftRightTopBottom)
        { base.ZoomToBox(scenebox, viewDirection, vUp, customPixelOffsetLeftRightTopBottom); }


        void IScene.ZoomToBox(OBox3 scenebox, Vec3 viewDirection, Vec3 vUp)
        { base.ZoomToBox(scenebox, viewDirection, vUp); }


        void IScene.ZoomToBox(OBox3 scenebox, Vec3 viewDirection)
        { base.ZoomToBox(scenebox, viewDirection); }


        void IScene.ZoomToBox(OBox3 scenebox)
        { base.ZoomToBox(scenebox); }


        /// <summary>
        /// The ABox3 overloads of ZoomToBox come in three forms with no padding variant; each calls
        /// the base overload of the same shape.
        /// </summary>
        void IScene.ZoomToBox(ABox3 scenebox, Vec3 viewDirection, Vec3 vUp)
        { base.ZoomToBox(scenebox, viewDirection, vUp); }


        void IScene.ZoomToBox(ABox3 scenebox, Vec3 viewDirection)
        { base.ZoomToBox(scenebox, viewDirection); }


        void IScene.ZoomToBox(ABox3 scenebox)
        { base.ZoomToBox(scenebox); }

        /// <summary>
        /// Returns Viewer's bool for the box given.
        /// </summary>
        bool IScene.ZoomOutUntilFullyVisible(OBox3 box) { return base.ZoomOutUntilFullyVisible(box); }
        /// <summary>
        /// FOR CONVENIENT ZOOMING TO SPHERES
        /// </summary>
        void IScene.ZoomToSphere(Vec3 position, double radius, Vec3 viewDirection, Vec3 viewUp) { base.ZoomToSphere(position, radius, viewDirection, viewUp); }


        void IScene.ActivateDefaultView() { base.ActivateDefaultView(); }

        /// <summary>
        /// The three flags go through unchanged, so Viewer decides what happens off the GUI thread,
        /// whether BeginInvoke to the main thread may be used, and whether a hidden window is
        /// drawn.
        /// </summary>
        RetVal IScene.EnforceDrawNow(
            bool enforceDrawNowDirectlyEvenWhenThisThreadIsNotTheGUIThread,
            bool allowBeginInvokeToMainThread,
            bool forceDrawEvenIfWindowIsNotVisible)
        { return base.EnforceDrawNow(enforceDrawNowDirectlyEvenWhenThisThreadIsNotTheGUIThread,
                                  allowBeginInvokeToMainThread, forceDrawEvenIfWindowIsNotVisible); }

        /// <summary>
        /// The shorter EnforceDrawNow overloads call the matching base overloads rather than
        /// filling in the missing flags.
        /// </summary>
        RetVal IScene.EnforceDrawNow(bool enforceDrawNowDirectlyEvenWhenThisThreadIsNotTheGUIThread)
        { return base.EnforceDrawNow(enforceDrawNowDirectlyEvenWhenThisThreadIsNotTheGUIThread); }

        RetVal IScene.EnforceDrawNow()
        { return base.EnforceDrawNow(); }

        #endregion Init

        #region ContextMenu
        /// <summary>
        /// Returns the strip Viewer creates.
        /// </summary>
        ContextMenuStrip IScene.CreateContextMenu() { return base.CreateContextMenu(); }
        /// <summary>
        /// The four CreateContextMenuContent overloads fill a target item collection for an object
        /// list, one object, an object part, or no subject, each returning Viewer's bool.
        /// </summary>
        bool IScene.CreateContextMenuContent(ToolStripItemCollection targetStrip, List<ViewerObject> vobjList) { return base.CreateContextMenuContent(targetStrip, vobjList); }
        bool IScene.CreateContextMenuContent(ToolStripItemCollection targetStrip, ViewerObject obj) { return base.CreateContextMenuContent(targetStrip, obj); }
        bool IScene.CreateContextMenuContent(ToolStripItemCollection targetStrip, ObjectPartInfo objPart) { return base.CreateContextMenuContent(targetStrip, objPart); }
        bool IScene.CreateContextMenuContent(ToolStripItemCollection targetStrip) { return base.CreateContextMenuContent(targetStrip); }
        /// <summary>
        /// ShowContextMenu overloads accept nothing, a prepared strip, a menu item, an object list,
        /// an object or an object part, and call the base overload of the same type.
        /// </summary>
        void IScene.ShowContextMenu() { base.ShowContextMenu(); }
        void IScene.ShowContextMenu(ContextMenuStrip strip) { base.ShowContextMenu(strip); }
        void IScene.ShowContextMenu(ToolStripMenuItem objItem) { base.ShowContextMenu(objItem); }
        void IScene.ShowContextMenu(List<ViewerObject> vobjList) { base.ShowContextMenu(vobjList); }
        void IScene.ShowContextMenu(ViewerObject vobj) { base.ShowContextMenu(vobj); }
        void IScene.ShowContextMenu(ObjectPartInfo objPart) { base.ShowContextMenu(objPart); }

        /// <summary>
        /// Shows the menu through Viewer's BeginInvoke path instead of the direct call above.
        /// </summary>
        void IScene.ShowContextMenuByBeginInvoke() { base.ShowContextMenuByBeginInvoke(); }
        /// <summary>
        /// Shaped as an event handler, so it can be attached to a drop-down event and passes sender
        /// and args to Viewer.
        /// </summary>
        void IScene.CatchContextMenuObjectDropDown(Object sender, EventArgs args) { base.CatchContextMenuObjectDropDown(sender, args); }
        #endregion ContextMenu

        #region PerformanceTest
        /// <summary>
        /// Toggles Viewer's render mode for performance testing.
        /// </summary>
        void IScene.PerformanceTest_ToggleRenderMode() { base.PerformanceTest_ToggleRenderMode(); }
        #endregion PerformanceTest

        #region Mouse Control ///////
        /// <summary>
        /// The location is in global coordinates; the distance is Viewer's.
        /// </summary>
        double IScene.GetDistanceToCamera(Vec3 locationGlobal) { return base.GetDistanceToCamera(locationGlobal); }
        /// <summary>
        /// Another handler-shaped pass-through for a context-menu option.
        /// </summary>
        void IScene.CatchContextMenu_Option(Object sender, EventArgs args) { base.CatchContextMenu_Option(sender, args); }
        #endregion Mouse Control

        #region InitDataStructures
        /// <summary>
        /// The file name goes to Viewer, whose RetVal reports the outcome.
        /// </summary>
        RetVal IScene.LoadSerializedData(string fileName) { return base.LoadSerializedData(fileName); }
        #endregion InitDataStructures




        #region perspectiveCameraManipulations
        /// <summary>
        /// The nullable point is forwarded as is, so a null value reaches Viewer unchanged.
        /// </summary>
        void IScene.SetPerspectiveViewFOV(double fovInDeg, Vec3? pointWithFixedZoomFactor)
        { base.SetPerspectiveViewFOV(fovInDeg, pointWithFixedZoomFactor); }


        /// <summary>
        /// These four inject mouse events into Viewer's handlers, using the same MouseEventArgs
        /// type as WinForms.
        /// </summary>
        void IScene.InvokeMouseDown(MouseEventArgs e) { base.InvokeMouseDown(e); }
        void IScene.InvokeMouseUp(MouseEventArgs e) { base.InvokeMouseUp(e); }
        void IScene.InvokeMouseMove(MouseEventArgs e) { base.InvokeMouseMove(e); }
        void IScene.InvokeMouseDoubleClick(MouseEventArgs e) { base.InvokeMouseDoubleClick(e); }

        #endregion perspectiveCameraManipulations

        #region VisibilityObjectLists ///////

        /// <summary>
        /// Both checks return Viewer's answer, one for a type and one for whether an object has
        /// been added.
        /// </summary>
        bool IScene.isPickableType(ViewerObjectType type) { return base.isPickableType(type); }

        bool IScene.IsAddedObject(ViewerObject obj) { return base.IsAddedObject(obj); }
        /// <summary>
        /// The finished-notification for adding and the add itself are separate members; both
        /// forward straight to Viewer.
        /// </summary>
        void IScene.OnAddObjectFinished(ViewerObject obj) { base.OnAddObjectFinished(obj); }
        void IScene.AddObject(DentalBaseDotNet.ViewerObject obj) { base.AddObject(obj); }


        void IScene.OnRemoveObjectFinished(ViewerObject obj) { base.OnRemoveObjectFinished(obj); }
        /// <summary>
        /// The disposal flag is passed as received, so whether the object is disposed now depends
        /// on this flag and on Viewer.
        /// </summary>
        void IScene.RemoveObject(ViewerObject obj, bool disposeObjectNow_otherwise_you_have_to_dispose_it) { base.RemoveObject(obj, disposeObjectNow_otherwise_you_have_to_dispose_it); }

        /// <summary>
        /// Sets the center of rotation to the midpoint of the object lsit
        /// </summary>

        void IScene.SetRotationCenter(List<ViewerObject> objectListForcenter, bool onlyVisibleObjects, bool visualizeToUser) { base.SetRotationCenter(objectListForcenter, onlyVisibleObjects, visualizeToUser); }

        /// <summary>
        /// SetRotationCenter overloads take an object list, one object, a part info or a global
        /// location, each with the flag for showing the centre to the user.
        /// </summary>
        void IScene.SetRotationCenter(ViewerObject obj, bool visualizeToUser) { base.SetRotationCenter(obj, visualizeToUser); }
        void IScene.SetRotationCenter(ObjectPartInfo info, bool visualizeToUser) { base.SetRotationCenter(info, visualizeToUser); }

        void IScene.SetRotationCenter(Vec3 locationGlobal, bool visualizeToUser) { base.SetRotationCenter(locationGlobal, visualizeToUser); }


        /// <summary>
        /// The default centre, the centre set by a simulated wheel click, and the read-back below
        /// all come from Viewer.
        /// </summary>
        void IScene.SetRotationCenterDefault(bool onlyVisibleObjects, bool visualizeToUser) { base.SetRotationCenterDefault(onlyVisibleObjects, visualizeToUser); }
        void IScene.SetRotationCenterBySimulatedMouseWheelClick() { base.SetRotationCenterBySimulatedMouseWheelClick(); }
        Vec3 IScene.GetRotationCenter() { return base.GetRotationCenter(); }

        #endregion VisibilityObjectLists

        #region ZoomingMethods ////////
        /// <summary>
        /// The frustum width and viewport are returned as Viewer reports them.
        /// </summary>
        float IScene.GetViewFrustumWidth() { return base.GetViewFrustumWidth(); }

        Rectangle IScene.GetViewport() { return base.GetViewport(); }
        /// <summary>
        /// The depth goes through unchanged; the pixels-per-world-unit ratio comes from Viewer.
        /// </summary>
        float IScene.GetRendererPixelPerWorldUnitRatio(float perspectiveDepth) { return base.GetRendererPixelPerWorldUnitRatio(perspectiveDepth); }
        #endregion ZoomingMethods


        #region AddVisualizations /////
        /// <summary>
        /// The created marker object is returned to the caller; the size flag decides in Viewer
        /// whether the radius and height follow the view.
        /// </summary>
        CylinderObject IScene.AddCylinderMarker(Vec3 position, double radius, Vec3 axis, double height, Color color, bool SizeRelativeToView)
        { return base.AddCylinderMarker(position, radius, axis, height, color, SizeRelativeToView); }


        SphereObject IScene.AddSphereMarker(Vec3 position, double radius, Color color, bool RadiusRelativeToView)
        { return base.AddSphereMarker(position, radius, color, RadiusRelativeToView); }

        /// <summary>
        /// The full arrow overload takes three shape ratios; the shorter forms below drop them and
        /// then the 3D flag, calling the matching base overloads.
        /// </summary>
        ArrowObject IScene.AddArrowMarker(Vec3 sourcePosition, Vec3 targetPosition, Color color, bool is3DArrow, double BodyRadiusToLengthRatio, double HeadRadiusToBodyRadiusRatio, double BodyHeadLengthRatio)
        { return base.AddArrowMarker(sourcePosition, targetPosition, color, is3DArrow, BodyRadiusToLengthRatio, HeadRadiusToBodyRadiusRatio, BodyHeadLengthRatio); }
        ArrowObject IScene.AddArrowMarker(Vec3 sourcePosition, Vec3 targetPosition, Color color, bool is3DArrow)
        { return base.AddArrowMarker(sourcePosition, targetPosition, color, is3DArrow); }
        ArrowObject IScene.AddArrowMarker(Vec3 sourcePosition, Vec3 targetPosition, Color color)
        { return base.AddArrowMarker(sourcePosition, targetPosition, color); }

        /// <summary>
        /// The text, font size and colour pass straight to Viewer, and the new text object is
        /// returned.
        /// </summary>
        TextObject IScene.AddTextMarker(Vec3 position, string text, double FontSize, Color color) { return base.AddTextMarker(position, text, FontSize, color); }

        /// <summary>
        /// Ties the caption to the object given as its first argument.
        /// </summary>
        CaptionTextObject IScene.AddCaptionTextMarker(ViewerObject captionObj, Vec3 position, string text, double fontSize, Color color) { return base.AddCaptionTextMarker(captionObj, position, text, fontSize, color); }

        /// <summary>
        /// Attaches text to an existing arrow object passed in by the caller.
        /// </summary>
        ArrowTextObject IScene.AddArrowTextMarker(ArrowObject arrow, string text, double fontSize)
        { return base.AddArrowTextMarker(arrow, text, fontSize); }

        BoxObject IScene.AddBoxMarker(OBox3 box, Color color) { return base.AddBoxMarker(box, color); }


        /// <summary>
        /// One overload takes only a position, the other a position and a direction; both return
        /// the new shape object from Viewer.
        /// </summary>
        WeightFunctionShapeObject IScene.AddWeightFunctionShapeObject(Vec3 position)
        { return base.AddWeightFunctionShapeObject(position); }
        WeightFunctionShapeObject IScene.AddWeightFunctionShapeObject(Vec3 position, Vec3 direction)
        { return base.AddWeightFunctionShapeObject(position, direction); }


        #endregion AddVisualizations

        #region VisibilityItems ///////
        /// <summary>
        /// Reads or sets whether a single object can be picked, as opposed to the type-level
        /// setting earlier.
        /// </summary>
        bool IScene.IsPickableObject(ViewerObject pObj) { return base.IsPickableObject(pObj); }
        void IScene.SetPickableObject(ViewerObject pObj, bool onOff) { base.SetPickableObject(pObj, onOff); }

        /// <summary>
        /// Makes Viewer show all its objects.
        /// </summary>
        void IScene.ShowAllObjects() { base.ShowAllObjects(); }
        #endregion VisibilityItems
    }
}
