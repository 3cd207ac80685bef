/*
 * Exposes the members that Scene inherits from DentalBaseDotNet.Viewer through the IScene
 * interface, so code holding only an IScene reference can reach them. Every IScene member here is
 * an explicit interface implementation whose body is one base call. That call passes the same
 * arguments in the same order and returns the base result unchanged. Apart from the get-only
 * Viewer property, this part of the class keeps no state and adds no checks. Any order of calls or
 * argument rule comes from the inherited Viewer members, not from these wrappers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using DentalBaseDotNet;

namespace EvreNor
{
    public partial class Scene : DentalBaseDotNet.Viewer, IScene, DentalBaseDotNet.IPartialViewerNativeSupplements
    {
        /// <summary>
        /// This is a get-only auto-property, so it can only be assigned in a Scene constructor or
        /// initializer and is read-only afterwards. It is typed as the same base class that Scene
        /// derives from, so it may refer to another Viewer instance rather than this one. The
        /// IScene members below never read it; they always call the members this object inherits.
        /// </summary>
        public DentalBaseDotNet.Viewer Viewer { get; }

        #region IPartialViewerNativeSupplements

        /// <summary>
        /// Explicit implementations can only be called through an IScene-typed reference, so they
        /// add no public overloads next to the inherited members of the same names. The base.
        /// prefix binds each call to Viewer's own implementation, so an override declared in Scene
        /// is not reached by these paths. A base call can also reach protected members, so this
        /// route works whatever access the Viewer member has. The int results of these three draw
        /// calls are passed back as the base returned them.
        /// </summary>
        int IScene.ViewerSharingChildrenEnforceDrawNow() => base.ViewerSharingChildrenEnforceDrawNow();
        int IScene.ViewerSharingChildrenEnforceDrawSoon() => base.ViewerSharingChildrenEnforceDrawSoon();
        int IScene.ViewerSharingChildrenEnforceDrawLater() => base.ViewerSharingChildrenEnforceDrawLater();
        void IScene.SetKioskModeDefaultViewToCurrentView() => base.SetKioskModeDefaultViewToCurrentView();
        void IScene.InvokeOnViewerCameraChangedByUserInput() => base.InvokeOnViewerCameraChangedByUserInput();
        void IScene.InvokeOnViewerDrawingAfterInput() => base.InvokeOnViewerDrawingAfterInput();
        /// <summary>
        /// The RetVal argument is handed to the base as given, with no inspection or substitution
        /// here.
        /// </summary>
        void IScene.InvokeOnViewerDrawingAfterFreeform(RetVal rvFreeform) => base.InvokeOnViewerDrawingAfterFreeform(rvFreeform);
        void IScene.InvokeOnViewerAnimateFinished(bool forcedStop) => base.InvokeOnViewerAnimateFinished(forcedStop);
        void IScene.InvokeOnViewerDrawingViewChanged() => base.InvokeOnViewerDrawingViewChanged();
        /// <summary>
        /// Both ViewerObject arguments and the matrix are forwarded unchanged, including when the
        /// third argument is null or the same object as vobj.
        /// </summary>
        void IScene.InvokeOnViewerFreeformMovement(ViewerObject vobj, Matrix4 mat, ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent) => base.InvokeOnViewerFreeformMovement(vobj, mat, vobjThatWasOriginallyMovedByMouseIfDifferent);
        /// <summary>
        /// Because the flag is passed with ref, the base works on the caller's own variable. Any
        /// value it assigns to cancelFreeform is seen by the caller after return. C# requires the
        /// caller to initialise it before the call.
        /// </summary>
        void IScene.InvokeOnViewerFreeformMovementBegin(ViewerObject vobj, ref bool cancelFreeform, ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent) => base.InvokeOnViewerFreeformMovementBegin(vobj, ref cancelFreeform, vobjThatWasOriginallyMovedByMouseIfDifferent);
        void IScene.TouchScreenResetTouchDownFingerDataNow() => base.TouchScreenResetTouchDownFingerDataNow();
        bool IScene.TouchScreenWM_MOUSEMOVE_IS_TOUCHSCREEN_EVENT() => base.TouchScreenWM_MOUSEMOVE_IS_TOUCHSCREEN_EVENT();
        float IScene.GetTouchScreenWidgetModeWorldSize(Vec3 pos) => base.GetTouchScreenWidgetModeWorldSize(pos);
        /// <summary>
        /// Bitmap is a reference type, so the base receives the caller's Bitmap instances
        /// themselves, not copies. The same holds for every Image and Bitmap argument in this
        /// region.
        /// </summary>
        void IScene.SetTouchScreenButtonForegroundUntexturedColor(Color color, Color color2) => base.SetTouchScreenButtonForegroundUntexturedColor(color, color2);
        void IScene.SetTouchScreenButtonByImage(Bitmap ctrlImage, Bitmap shiftImage, Bitmap ctrlImageActivated, Bitmap shiftImageActivated) => base.SetTouchScreenButtonByImage(ctrlImage, shiftImage, ctrlImageActivated, shiftImageActivated);
        bool IScene.SetTouchScreenButtonState(bool shift, bool ctrl, bool ctrlShift) => base.SetTouchScreenButtonState(shift, ctrl, ctrlShift);
        /// <summary>
        /// The three flags are forwarded with out, so the base must assign each one. C# therefore
        /// guarantees they hold values when this returns normally, whatever the bool result is.
        /// </summary>
        bool IScene.GetTouchScreenButtonState(out bool out_shift, out bool out_ctrl, out bool out_ctrlShift) => base.GetTouchScreenButtonState(out out_shift, out out_ctrl, out out_ctrlShift);
        bool IScene.SetTouchScreenButtonStateAllOff() => base.SetTouchScreenButtonStateAllOff();
        void IScene.SetTouchScreenButtonActivationStates(DentalBaseDotNet.TouchScreenButtonActivationStates shiftButton, DentalBaseDotNet.TouchScreenButtonActivationStates ctrlButton) => base.SetTouchScreenButtonActivationStates(shiftButton, ctrlButton);
        /// <summary>
        /// The coordinates are forwarded as plain ints, with no conversion between screen and
        /// viewer coordinates in this layer.
        /// </summary>
        int IScene.GetTouchScreenButtonIndexBelowMousePos(int mousePosX, int mousePosY) => base.GetTouchScreenButtonIndexBelowMousePos(mousePosX, mousePosY);
        void IScene.RaiseOnVisiblityOfObjectChangedEvent(ViewerObject obj) => base.RaiseOnVisiblityOfObjectChangedEvent(obj);
        bool IScene.IsCompletly_InDrawArea(OBox3 box) => base.IsCompletly_InDrawArea(box);
        bool IScene.IsVisible_InDrawArea(OBox3 box) => base.IsVisible_InDrawArea(box);
        /// <summary>
        /// Point is a value type, so each returned position is a copy. Changing it has no effect
        /// unless it is passed back, for example to SetMousePositionDirectlyByRenderer.
        /// </summary>
        Point IScene.GetMousePositionInScreenCoordinates() => base.GetMousePositionInScreenCoordinates();
        Point IScene.GetMousePositionInViewerCoordinates() => base.GetMousePositionInViewerCoordinates();
        Point IScene.GetMousePositionDirectlyByRenderer() => base.GetMousePositionDirectlyByRenderer();
        void IScene.SetMousePositionDirectlyByRenderer(Point v) => base.SetMousePositionDirectlyByRenderer(v);
        void IScene.SetContextMenuDisabledForNextMouseUpEvent() => base.SetContextMenuDisabledForNextMouseUpEvent();
        /// <summary>
        /// The parameterless overload on the next line calls the parameterless base overload
        /// instead of passing a value here. Whatever default the base picks for
        /// alsoDisabledExpertWizardButton therefore stays defined in one place. The same one-to-one
        /// mapping holds for every shorter overload in this region.
        /// </summary>
        ContextMenusDisabledLock IScene.GetContextMenusDisabledLock(bool alsoDisabledExpertWizardButton) => base.GetContextMenusDisabledLock(alsoDisabledExpertWizardButton);
        ContextMenusDisabledLock IScene.GetContextMenusDisabledLock() => base.GetContextMenusDisabledLock();
        /// <summary>
        /// The timeout int is forwarded unchanged, so zero or negative values reach the base as
        /// given. The lock object returned is the base's own, with no wrapping.
        /// </summary>
        SuppressDrawLock IScene.GetSuppressDrawLock(int waitForAllDrawingToBeFinishedTimeout) => base.GetSuppressDrawLock(waitForAllDrawingToBeFinishedTimeout);
        SuppressDrawLock IScene.GetSuppressDrawLock() => base.GetSuppressDrawLock();
        SuppressUserInputLock IScene.GetSuppressUserInputLock() => base.GetSuppressUserInputLock();
        SuppressUserZoomLock IScene.GetSuppressUserZoomLock() => base.GetSuppressUserZoomLock();
        /// <summary>
        /// These five overloads are chosen at compile time from the static type of the first
        /// argument. ContextMenuStrip derives from ToolStrip, so a ContextMenuStrip stored in a
        /// ToolStrip variable takes the ToolStrip overload, not the ContextMenuStrip one. A null
        /// Point? is forwarded as null.
        /// </summary>
        void IScene.PerformLayoutOnContextMenu(ToolStripItem tm, int maxDepth, Point? pointInScreenCoordinatesWhereItIsSupposedToBeShown) => base.PerformLayoutOnContextMenu(tm, maxDepth, pointInScreenCoordinatesWhereItIsSupposedToBeShown);
        void IScene.PerformLayoutOnContextMenu(ToolStripItem tm, Point? pointInScreenCoordinatesWhereItIsSupposedToBeShown) => base.PerformLayoutOnContextMenu(tm, pointInScreenCoordinatesWhereItIsSupposedToBeShown);
        void IScene.PerformLayoutOnContextMenu(ToolStripItemCollection tm, Point? pointInScreenCoordinatesWhereItIsSupposedToBeShown) => base.PerformLayoutOnContextMenu(tm, pointInScreenCoordinatesWhereItIsSupposedToBeShown);
        void IScene.PerformLayoutOnContextMenu(ToolStrip strip, Point? pointInScreenCoordinatesWhereItIsSupposedToBeShown) => base.PerformLayoutOnContextMenu(strip, pointInScreenCoordinatesWhereItIsSupposedToBeShown);
        void IScene.PerformLayoutOnContextMenu(ContextMenuStrip strip, Point? pointInScreenCoordinatesWhereItIsSupposedToBeShown) => base.PerformLayoutOnContextMenu(strip, pointInScreenCoordinatesWhereItIsSupposedToBeShown);
        void IScene.RaiseOnCreateCutViewContextMenuEvent(ToolStripItemCollection contextMenu, ObjectPartInfo partInfo) => base.RaiseOnCreateCutViewContextMenuEvent(contextMenu, partInfo);
        /// <summary>
        /// KeyEventArgs is a reference type, so the base gets the caller's object. Any change it
        /// makes to it, such as setting Handled, is visible to the caller afterwards.
        /// </summary>
        void IScene.InvokeOnViewerKeyDownEvent(KeyEventArgs e) => base.InvokeOnViewerKeyDownEvent(e);
        void IScene.InvokeOnViewerKeyUpEvent(KeyEventArgs e) => base.InvokeOnViewerKeyUpEvent(e);
        void IScene.InvokeOnViewerObjectSelectedEvent(ViewerObject obj) => base.InvokeOnViewerObjectSelectedEvent(obj);
        /// <summary>
        /// The int result of the typed overload is returned as is. The parameterless overload on
        /// the next line returns nothing, so callers needing that count must use the typed form.
        /// </summary>
        int IScene.SetPickableObjectTypes(ViewerObjectType objectTypes) => base.SetPickableObjectTypes(objectTypes);
        void IScene.SetPickableObjectTypes() => base.SetPickableObjectTypes();
        System.Drawing.Image IScene.Screenshot(Rectangle rectangle) => base.Screenshot(rectangle);
        /// <summary>
        /// Each shorter DrawToImage overload maps to the base overload with the identical parameter
        /// list, rather than filling in trailing arguments here. The returned Image is handed over
        /// as the base produced it, and this wrapper neither keeps nor disposes it.
        /// </summary>
        Image IScene.DrawToImage(Vec3 bottomLeft, Vec3 right, Vec3 up, int horizontalResolution, bool restoreProjectionSettingsAndMatrices, int maximumVerticalResolution, bool saveAlphaChannel) => base.DrawToImage(bottomLeft, right, up, horizontalResolution, restoreProjectionSettingsAndMatrices, maximumVerticalResolution, saveAlphaChannel);
        Image IScene.DrawToImage(Vec3 bottomLeft, Vec3 right, Vec3 up, int horizontalResolution, bool restoreProjectionSettingsAndMatrices, int maximumVerticalResolution) => base.DrawToImage(bottomLeft, right, up, horizontalResolution, restoreProjectionSettingsAndMatrices, maximumVerticalResolution);
        Image IScene.DrawToImage(Vec3 bottomLeft, Vec3 right, Vec3 up, int horizontalResolution, bool restoreProjectionSettingsAndMatrices) => base.DrawToImage(bottomLeft, right, up, horizontalResolution, restoreProjectionSettingsAndMatrices);
        Image IScene.DrawToImage(Vec3 bottomLeft, Vec3 right, Vec3 up, int horizontalResolution) => base.DrawToImage(bottomLeft, right, up, horizontalResolution);
        /// <summary>
        /// showMessageBox is forwarded unchanged, and the ViewerObject the base returns, null
        /// included, goes straight back to the caller.
        /// </summary>
        ViewerObject IScene.DeleteObjectUnderCursor(bool showMessageBox) => base.DeleteObjectUnderCursor(showMessageBox);
        bool IScene.IlluminatePickableStateIgnore() => base.IlluminatePickableStateIgnore();
        int IScene.CountObjectsByType(ViewerObjectType type) => base.CountObjectsByType(type);
        void IScene.EnqueueWMPaintEvent(bool onlyIfNoWMPaintInMessageBuffer) => base.EnqueueWMPaintEvent(onlyIfNoWMPaintInMessageBuffer);
        /// <summary>
        /// Both flags are forwarded separately, so the effect of
        /// callEnforceDrawNowWhenIdleIsTurnedOff when onOff is true is decided by the base alone.
        /// </summary>
        void IScene.IdleModeSet(bool onOff, bool callEnforceDrawNowWhenIdleIsTurnedOff) => base.IdleModeSet(onOff, callEnforceDrawNowWhenIdleIsTurnedOff);
        void IScene.MoveView(float stepsX, float stepsY, float stepsZ) => base.MoveView(stepsX, stepsY, stepsZ);
        /// <summary>
        /// The two-argument MoveView forwards to the base two-argument overload and does not supply
        /// a third step value itself.
        /// </summary>
        void IScene.MoveView(float stepsX, float stepsY) => base.MoveView(stepsX, stepsY);
        /// <summary>
        /// The Vec3 is passed through as given; whether it holds NaN or a real point, this layer
        /// makes no choice between the two.
        /// </summary>
        void IScene.RotateView(float stepsX, float stepsY, float stepsZ, Vec3 NaN_Or_optional_pivot_point) => base.RotateView(stepsX, stepsY, stepsZ, NaN_Or_optional_pivot_point);
        /// <summary>
        /// lightId is passed unchanged to every light call, so any range check on it belongs to the
        /// base.
        /// </summary>
        ViewerLightFlags IScene.GetLightFlags(int lightId) => base.GetLightFlags(lightId);
        Light IScene.GetLight(int lightId) => base.GetLight(lightId);
        void IScene.SetLight(int lightId, Light light, ViewerLightFlags flags) => base.SetLight(lightId, light, flags);
        void IScene.SetLight(int lightId, bool onOff) => base.SetLight(lightId, onOff);
        /// <summary>
        /// Mouse timing comes in several forms: an int distance here, DateTime values, and ulong
        /// millisecond counts. Each form is read from its own base member, and this layer converts
        /// none of them into another.
        /// </summary>
        int IScene.GetLastMouseDownOrMouseHoldTimeDistanceInMs(bool left, bool right, bool middle) => base.GetLastMouseDownOrMouseHoldTimeDistanceInMs(left, right, middle);
        /// <summary>
        /// The MouseButtons overload and the three-bool overload are separate base members. The
        /// wrapper never combines the bools into a MouseButtons value.
        /// </summary>
        DateTime IScene.GetLastMouseDownTime(System.Windows.Forms.MouseButtons mouseButtonsAllowed) => base.GetLastMouseDownTime(mouseButtonsAllowed);
        DateTime IScene.GetLastMouseDownTime(bool left, bool right, bool middle) => base.GetLastMouseDownTime(left, right, middle);
        DateTime IScene.GetLastMouseUpTime(System.Windows.Forms.MouseButtons mouseButtonsAllowed) => base.GetLastMouseUpTime(mouseButtonsAllowed);
        DateTime IScene.GetLastMouseUpTime(bool left, bool right, bool middle) => base.GetLastMouseUpTime(left, right, middle);
        ulong IScene.GetLastMouseViewModeTimeInMs() => base.GetLastMouseViewModeTimeInMs();
        ulong IScene.GetLastMouseDownMilliseconds(bool left, bool right, bool middle) => base.GetLastMouseDownMilliseconds(left, right, middle);
        ulong IScene.GetLastMouseUpTimeInMs(bool left, bool right, bool middle) => base.GetLastMouseUpTimeInMs(left, right, middle);
        ulong IScene.GetLastDrawTimeInMs() => base.GetLastDrawTimeInMs();
        ulong IScene.GetLastDrawForTheFrameBeforeTheLastFrameTimeInMs() => base.GetLastDrawForTheFrameBeforeTheLastFrameTimeInMs();
        ulong IScene.GetTimeOfLastInput() => base.GetTimeOfLastInput();
        ulong IScene.GetCurrentTimePointInMs() => base.GetCurrentTimePointInMs();
        /// <summary>
        /// Both optional limits, 0 included, are forwarded unchanged. The List the base returns is
        /// handed back directly, not copied.
        /// </summary>
        List<KeyValuePair<Point, ObjectPartInfo>> IScene.GenerateObjectPartInfosSinceLastMouseMoveEvents(ulong optionalTimePointStartLimitOr0, ulong optionalTimePointEndLimitOr0) => base.GenerateObjectPartInfosSinceLastMouseMoveEvents(optionalTimePointStartLimitOr0, optionalTimePointEndLimitOr0);
        /// <summary>
        /// baseArg is passed by reference to the base, and each ViewerMouseEventArgs in the
        /// returned list comes from the base unchanged.
        /// </summary>
        List<ViewerMouseEventArgs> IScene.GenerateViewerMouseEventArgsSinceLastMouseMoveEvents(ViewerMouseEventArgs baseArg, ulong optionalTimePointStartLimitOr0, ulong optionalTimePointEndLimitOr0) => base.GenerateViewerMouseEventArgsSinceLastMouseMoveEvents(baseArg, optionalTimePointStartLimitOr0, optionalTimePointEndLimitOr0);
        void IScene.ViewRotationPivotSetToSceneCenter() => base.ViewRotationPivotSetToSceneCenter();
        void IScene.FreeformSettingsResetAll() => base.FreeformSettingsResetAll();
        bool IScene.IsFreeformingGoingOnRightNow(bool localDeformationsOnly) => base.IsFreeformingGoingOnRightNow(localDeformationsOnly);
        void IScene.MouseMoveHandlingDoNotForceObjectsUnderMouseUpdateUntilNextMouseUp(bool force_evenWhenMouseIsNotPressedRightNow) => base.MouseMoveHandlingDoNotForceObjectsUnderMouseUpdateUntilNextMouseUp(force_evenWhenMouseIsNotPressedRightNow);
        void IScene.MouseMoveHandlingDoNotForceObjectsUnderMouseUpdateUntilNextMouseUp() => base.MouseMoveHandlingDoNotForceObjectsUnderMouseUpdateUntilNextMouseUp();
        bool IScene.GetMouseMoveHandlingDoNotForceObjectsUnderMouseUpdateUntilNextMouseUp() => base.GetMouseMoveHandlingDoNotForceObjectsUnderMouseUpdateUntilNextMouseUp();
        void IScene.FreeformSetIgnoreEventsUntilNextMouseUp() => base.FreeformSetIgnoreEventsUntilNextMouseUp();
        /// <summary>
        /// ms is forwarded as an int without clamping, so zero or negative values reach the base as
        /// they are.
        /// </summary>
        void IScene.FreeformSetIgnoreEventsForThisNumberOfMilliSeconds(int ms) => base.FreeformSetIgnoreEventsForThisNumberOfMilliSeconds(ms);
        /// <summary>
        /// The parameterless FreeformRestartNow on the next line maps to the base parameterless
        /// overload, not to this one with default arguments.
        /// </summary>
        RetVal IScene.FreeformRestartNow(ViewerObject startWithThisObject, Vec3 startLocationLocal, bool forceStartObjectEvenIfNotUnderMouse) => base.FreeformRestartNow(startWithThisObject, startLocationLocal, forceStartObjectEvenIfNotUnderMouse);
        RetVal IScene.FreeformRestartNow() => base.FreeformRestartNow();
        void IScene.ShowFreeformBrushOnMesh_SetBrushColorsDefault() => base.ShowFreeformBrushOnMesh_SetBrushColorsDefault();
        void IScene.ShowFreeformBrushOnMesh_SetBrushColors(Color colA, Color colB, Color colC, Color colD) => base.ShowFreeformBrushOnMesh_SetBrushColors(colA, colB, colC, colD);
        /// <summary>
        /// All four colours are out parameters assigned by the base, so they are guaranteed set on
        /// normal return.
        /// </summary>
        void IScene.ShowFreeformBrushOnMesh_GetBrushColors(out Color colA, out Color colB, out Color colC, out Color colD) => base.ShowFreeformBrushOnMesh_GetBrushColors(out colA, out colB, out colC, out colD);
        void IScene.SetShowFreeformScalingVisualizationColors(Color isotropic, Color anisotropic, Color localOrGlobalDirection, Color planeNormalDirection) => base.SetShowFreeformScalingVisualizationColors(isotropic, anisotropic, localOrGlobalDirection, planeNormalDirection);
        void IScene.ResetView() => base.ResetView();
        void IScene.ZoomToObjects(IEnumerable<ViewerObject> viewerObjects) => base.ZoomToObjects(viewerObjects);
        void IScene.ZoomToFullScene(Vec3 viewDirection, Vec3 vUpDirection, bool makeSoSmallThatAnyRotationIsInView) => base.ZoomToFullScene(viewDirection, vUpDirection, makeSoSmallThatAnyRotationIsInView);
        void IScene.ZoomToFullScene(Vec3 viewDirection, bool makeSoSmallThatAnyRotationIsInView) => base.ZoomToFullScene(viewDirection, makeSoSmallThatAnyRotationIsInView);
        void IScene.ZoomToFullScene(Vec3 viewDirection) => base.ZoomToFullScene(viewDirection);
        void IScene.ZoomToFullScene() => base.ZoomToFullScene();
        void IScene.ZoomToFullScene(bool makeSoSmallThatAnyRotationIsInView) => base.ZoomToFullScene(makeSoSmallThatAnyRotationIsInView);
        /// <summary>
        /// Each shorter ZoomToScene overload calls the base overload with the matching parameter
        /// list; no view direction or up vector is invented here.
        /// </summary>
        void IScene.ZoomToScene(ABox3 sceneBox, bool makeSoSmallThatAnyRotationIsInView, Vec3 viewDirection, Vec3 vUp) => base.ZoomToScene(sceneBox, makeSoSmallThatAnyRotationIsInView, viewDirection, vUp);
        void IScene.ZoomToScene(ABox3 sceneBox, bool makeSoSmallThatAnyRotationIsInView, Vec3 viewDirection) => base.ZoomToScene(sceneBox, makeSoSmallThatAnyRotationIsInView, viewDirection);
        void IScene.ZoomToScene(ABox3 sceneBox, bool makeSoSmallThatAnyRotationIsInView) => base.ZoomToScene(sceneBox, makeSoSmallThatAnyRotationIsInView);
        void IScene.ZoomToScene(ABox3 sceneBox) => base.ZoomToScene(sceneBox);
        /// <summary>
        /// Overloads exist for both OBox3 and ABox3, and the static argument type picks the set at
        /// compile time. Only the OBox3 set has a Padding parameter, so an ABox3 caller has no
        /// pixel-offset form through IScene.
        /// </summary>
        void IScene.ZoomToBox(OBox3 scenebox, Vec3 viewDirection, Vec3 vUp, Padding customPixelOffsetLeftRightTopBottom) => base.ZoomToBox(scenebox, viewDirection, vUp, customPixelOffsetLeftRightTopBottom);
        void IScene.ZoomToBox(OBox3 scenebox, Vec3 viewDirection, Vec3 vUp) => base.ZoomToBox(scenebox, viewDirection, vUp);
        void IScene.ZoomToBox(OBox3 scenebox, Vec3 viewDirection) => base.ZoomToBox(scenebox, viewDirection);
        void IScene.ZoomToBox(OBox3 scenebox) => base.ZoomToBox(scenebox);
        void IScene.ZoomToBox(ABox3 scenebox, Vec3 viewDirection, Vec3 vUp) => base.ZoomToBox(scenebox, viewDirection, vUp);
        void IScene.ZoomToBox(ABox3 scenebox, Vec3 viewDirection) => base.ZoomToBox(scenebox, viewDirection);
        void IScene.ZoomToBox(ABox3 scenebox) => base.ZoomToBox(scenebox);
        /// <summary>
        /// The bool result of the base is returned as is, with no retry or further zoom in this
        /// wrapper.
        /// </summary>
        bool IScene.ZoomOutUntilFullyVisible(OBox3 box) => base.ZoomOutUntilFullyVisible(box);
        /// <summary>
        /// radius is a double here while the box overloads take box types; both are forwarded
        /// without conversion.
        /// </summary>
        void IScene.ZoomToSphere(Vec3 position, double radius, Vec3 viewDirection, Vec3 viewUp) => base.ZoomToSphere(position, radius, viewDirection, viewUp);
        void IScene.ActivateDefaultView() => base.ActivateDefaultView();
        /// <summary>
        /// The three bool flags are forwarded in order. The one- and zero-argument overloads map to
        /// the matching base overloads, so the base supplies the values for the flags those callers
        /// omit.
        /// </summary>
        RetVal IScene.EnforceDrawNow(bool enforceDrawNowDirectlyEvenWhenThisThreadIsNotTheGUIThread, bool allowBeginInvokeToMainThread, bool forceDrawEvenIfWindowIsNotVisible) => base.EnforceDrawNow(enforceDrawNowDirectlyEvenWhenThisThreadIsNotTheGUIThread, allowBeginInvokeToMainThread, forceDrawEvenIfWindowIsNotVisible);
        RetVal IScene.EnforceDrawNow(bool enforceDrawNowDirectlyEvenWhenThisThreadIsNotTheGUIThread) => base.EnforceDrawNow(enforceDrawNowDirectlyEvenWhenThisThreadIsNotTheGUIThread);
        RetVal IScene.EnforceDrawNow() => base.EnforceDrawNow();
        /// <summary>
        /// The ContextMenuStrip comes from the base and is returned without being shown or stored
        /// here.
        /// </summary>
        ContextMenuStrip IScene.CreateContextMenu() => base.CreateContextMenu();
        /// <summary>
        /// The four CreateContextMenuContent overloads fill the caller's targetStrip through the
        /// base. The bool each returns is passed through unchanged.
        /// </summary>
        bool IScene.CreateContextMenuContent(ToolStripItemCollection targetStrip, List<ViewerObject> vobjList) => base.CreateContextMenuContent(targetStrip, vobjList);
        bool IScene.CreateContextMenuContent(ToolStripItemCollection targetStrip, ViewerObject obj) => base.CreateContextMenuContent(targetStrip, obj);
        bool IScene.CreateContextMenuContent(ToolStripItemCollection targetStrip, ObjectPartInfo objPart) => base.CreateContextMenuContent(targetStrip, objPart);
        bool IScene.CreateContextMenuContent(ToolStripItemCollection targetStrip) => base.CreateContextMenuContent(targetStrip);
        void IScene.ShowContextMenu() => base.ShowContextMenu();
        void IScene.ShowContextMenu(ContextMenuStrip strip) => base.ShowContextMenu(strip);
        void IScene.ShowContextMenu(ToolStripMenuItem objItem) => base.ShowContextMenu(objItem);
        /// <summary>
        /// The ShowContextMenu overloads are resolved by argument type at compile time. A
        /// List&lt;ViewerObject&gt; and a single ViewerObject reach different base members.
        /// </summary>
        void IScene.ShowContextMenu(List<ViewerObject> vobjList) => base.ShowContextMenu(vobjList);
        void IScene.ShowContextMenu(ViewerObject vobj) => base.ShowContextMenu(vobj);
        void IScene.ShowContextMenu(ObjectPartInfo objPart) => base.ShowContextMenu(objPart);
        void IScene.ShowContextMenuByBeginInvoke() => base.ShowContextMenuByBeginInvoke();
        /// <summary>
        /// The (object, EventArgs) signature matches EventHandler. A method group taken from an
        /// IScene reference can therefore be attached to a control event, with sender and args
        /// forwarded as raised.
        /// </summary>
        void IScene.CatchContextMenuObjectDropDown(object sender, EventArgs args) => base.CatchContextMenuObjectDropDown(sender, args);
        void IScene.PerformanceTest_ToggleRenderMode() => base.PerformanceTest_ToggleRenderMode();
        double IScene.GetDistanceToCamera(Vec3 locationGlobal) => base.GetDistanceToCamera(locationGlobal);
        void IScene.CatchContextMenu_Option(object sender, EventArgs args) => base.CatchContextMenu_Option(sender, args);
        /// <summary>
        /// fileName is passed to the base as given, and success or failure is reported only through
        /// the returned RetVal.
        /// </summary>
        RetVal IScene.LoadSerializedData(string fileName) => base.LoadSerializedData(fileName);
        /// <summary>
        /// A null Vec3? is forwarded as null, leaving the base to decide what a missing fixed point
        /// means.
        /// </summary>
        void IScene.SetPerspectiveViewFOV(double fovInDeg, Vec3? pointWithFixedZoomFactor) => base.SetPerspectiveViewFOV(fovInDeg, pointWithFixedZoomFactor);
        /// <summary>
        /// The MouseEventArgs object is the caller's own instance; these calls build no new event
        /// arguments.
        /// </summary>
        void IScene.InvokeMouseDown(MouseEventArgs e) => base.InvokeMouseDown(e);
        void IScene.InvokeMouseUp(MouseEventArgs e) => base.InvokeMouseUp(e);
        void IScene.InvokeMouseMove(MouseEventArgs e) => base.InvokeMouseMove(e);
        void IScene.InvokeMouseDoubleClick(MouseEventArgs e) => base.InvokeMouseDoubleClick(e);
        bool IScene.isPickableType(ViewerObjectType type) => base.isPickableType(type);
        /// <summary>
        /// Both IsAddedObject and the add/remove calls below take the ViewerObject as given. Null
        /// and duplicate handling is whatever the base does.
        /// </summary>
        bool IScene.IsAddedObject(ViewerObject obj) => base.IsAddedObject(obj);
        void IScene.OnAddObjectFinished(ViewerObject obj) => base.OnAddObjectFinished(obj);
        void IScene.AddObject(ViewerObject obj) => base.AddObject(obj);
        void IScene.OnRemoveObjectFinished(ViewerObject obj) => base.OnRemoveObjectFinished(obj);
        /// <summary>
        /// The bool is forwarded unchanged. Whichever value is passed, this wrapper never disposes
        /// obj itself.
        /// </summary>
        void IScene.RemoveObject(ViewerObject obj, bool disposeObjectNow_otherwise_you_have_to_dispose_it) => base.RemoveObject(obj, disposeObjectNow_otherwise_you_have_to_dispose_it);
        /// <summary>
        /// The SetRotationCenter overloads differ in the type of the first argument: a list, a
        /// single object, an ObjectPartInfo or a global Vec3. The compiler picks one at each call
        /// site, and each reaches its own base member.
        /// </summary>
        void IScene.SetRotationCenter(List<ViewerObject> objectListForcenter, bool onlyVisibleObjects, bool visualizeToUser) => base.SetRotationCenter(objectListForcenter, onlyVisibleObjects, visualizeToUser);
        void IScene.SetRotationCenter(ViewerObject obj, bool visualizeToUser) => base.SetRotationCenter(obj, visualizeToUser);
        void IScene.SetRotationCenter(ObjectPartInfo info, bool visualizeToUser) => base.SetRotationCenter(info, visualizeToUser);
        void IScene.SetRotationCenter(Vec3 locationGlobal, bool visualizeToUser) => base.SetRotationCenter(locationGlobal, visualizeToUser);
        void IScene.SetRotationCenterDefault(bool onlyVisibleObjects, bool visualizeToUser) => base.SetRotationCenterDefault(onlyVisibleObjects, visualizeToUser);
        void IScene.SetRotationCenterBySimulatedMouseWheelClick() => base.SetRotationCenterBySimulatedMouseWheelClick();
        /// <summary>
        /// The Vec3 comes straight from the base, with no caching in this layer.
        /// </summary>
        Vec3 IScene.GetRotationCenter() => base.GetRotationCenter();
        float IScene.GetViewFrustumWidth() => base.GetViewFrustumWidth();
        Rectangle IScene.GetViewport() => base.GetViewport();
        /// <summary>
        /// perspectiveDepth is forwarded unchanged, and the float ratio the base computes is
        /// returned as is.
        /// </summary>
        float IScene.GetRendererPixelPerWorldUnitRatio(float perspectiveDepth) => base.GetRendererPixelPerWorldUnitRatio(perspectiveDepth);
        /// <summary>
        /// The marker object the base creates is returned typed as CylinderObject or SphereObject.
        /// The caller gets the same instance the base made, for any later changes or removal.
        /// </summary>
        CylinderObject IScene.AddCylinderMarker(Vec3 position, double radius, Vec3 axis, double height, Color color, bool SizeRelativeToView) => base.AddCylinderMarker(position, radius, axis, height, color, SizeRelativeToView);
        SphereObject IScene.AddSphereMarker(Vec3 position, double radius, Color color, bool RadiusRelativeToView) => base.AddSphereMarker(position, radius, color, RadiusRelativeToView);
        #endregion
    }
}
