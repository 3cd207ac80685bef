/*
 * Defines, as one interface, the whole public surface of a 3D viewer scene: the members of a
 * Windows Forms container control (properties, layout, invoke and paint methods, and events) side
 * by side with viewer operations for camera and view setup, zooming, view animation, ray picking,
 * freeform editing, polygon selection, touch-screen and 3D-mouse input, overlay and underlay
 * images, screenshots, serialization and loading tooth parts. Code that holds an IScene can drive
 * a scene without knowing its concrete class. C# matches implicit interface implementations by
 * signature, so a class deriving from a Windows Forms control can satisfy the mirrored control
 * members with the ones it inherits and implement only the viewer-specific rest. The interface
 * carries no state and enforces no call order. Sequences such as InitializeStart, Initialize and
 * InitializeDone, and the Raise…/Invoke… methods that share names with the events at the end, are
 * left to the implementing class.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Concurrent;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using System.Windows.Forms.Integration;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using System.ComponentModel;

using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Linq;

using Newtonsoft.Json;
using System.Xml.Linq;

using System.Security.Cryptography.X509Certificates;

using DentalBaseDotNet;
using DentalConfig;

using DentalGUIHelper;

namespace EvreNor
{
    /// <summary>
    /// Inheriting IPartialViewerNativeSupplements makes every implementer provide that interface's
    /// members as well. A member redeclared below with new hides the inherited one only when
    /// accessed through an IScene reference. A cast to the base interface reaches the other
    /// declaration, which a class can serve with the same public method or separate with an
    /// explicit implementation.
    /// </summary>
    public interface IScene : IPartialViewerNativeSupplements
    {
        // viewer and native stuff
        Viewer Viewer { get; }
        Cursor Cursor { get; set; }
        /// <summary>
        /// Read-only here. AnimateTo(bool) takes no duration while AnimateTo(int, bool) does, and
        /// this value is the default duration the scene exposes for callers that want to pass it
        /// explicitly.
        /// </summary>
        int AnimateDefaultDuration { get; }
        /// <summary>
        /// There are three independent slider slots, one each for Shift, Control, and Control plus
        /// Shift. The property type does not exclude null, so code reading a slot should allow for
        /// one that was never assigned.
        /// </summary>
        IValueSlider MouseWheelShiftSlider { get; set; }
        IValueSlider MouseWheelControlSlider { get; set; }
        IValueSlider MouseWheelControlAndShiftSlider { get; set; }
        bool InputDeviceHotKeysEnabled { get; set; }
        Matrix4 TemporaryDefaultViewTransformCoordinateSystemChange { get; set; }
        /// <summary>
        /// Nullable, so null is a state of its own, distinct from any rate including 0. Reading
        /// Value while HasValue is false throws InvalidOperationException.
        /// InitializeSceneDirtyTimerForViewerEnforceDrawSoonFPSIfRequired and
        /// FireSceneDirtyTimerForViewerEnforceDrawSoonFPSIfRequired share this name.
        /// </summary>
        Nullable<int> ViewerEnforceDrawSoonFPS { get; set; }

        /// <summary>
        /// The two Last…Description getters and LastTouchScreenButtonDescriptionNonEmpty are
        /// read-only here. Through IScene, the only members that take button description text are
        /// SetTouchScreenButtonDescription, ClearTouchScreenButtonDescription and the two
        /// SetTouchScreenButtonDescriptionFrom… methods.
        /// </summary>
        bool SetTouchScreenButtonDescriptionFromFreeformSettingsAutomatically { get; set; }
        string TouchScreenButton_LastShiftDescription { get; }
        string TouchScreenButton_LastCtrlDescription { get; }
        bool LastTouchScreenButtonDescriptionNonEmpty { get; }
        bool IsTemporaryOrBackgroundThreadSceneThatWillNeverBeShown { get; }

        // IComponentDotNet
        System.ComponentModel.ISite Site { get; set; }
        /// <summary>
        /// Site and Container match System.ComponentModel.Component. On Component, Container is
        /// read-only and reports the container of the current Site, so it stays null while the
        /// component is not sited.
        /// </summary>
        System.ComponentModel.IContainer Container { get; }
        /// <summary>
        /// From here down to PreferredSize the properties repeat public properties of
        /// System.Windows.Forms.Control with the same names and types. A Control subclass therefore
        /// satisfies them with inherited members, and get-only entries such as Bottom, Right or
        /// Handle are get-only on Control too.
        /// </summary>
        AccessibleObject AccessibilityObject { get; }
        string AccessibleDefaultActionDescription { get; set; }
        string AccessibleDescription { get; set; }
        string AccessibleName { get; set; }
        AccessibleRole AccessibleRole { get; set; }
        bool AllowDrop { get; set; }
        AnchorStyles Anchor { get; set; }
        bool AutoSize { get; set; }
        Point AutoScrollOffset { get; set; }
        LayoutEngine LayoutEngine { get; }
        Color BackColor { get; set; }
        Image BackgroundImage { get; set; }
        ImageLayout BackgroundImageLayout { get; set; }
        BindingContext BindingContext { get; set; }
        int Bottom { get; }
        Rectangle Bounds { get; set; }
        bool CanFocus { get; }
        bool CanSelect { get; }
        bool Capture { get; set; }
        bool CausesValidation { get; set; }
        Rectangle ClientRectangle { get; }
        Size ClientSize { get; set; }
        string CompanyName { get; }
        bool ContainsFocus { get; }
        ContextMenuStrip ContextMenuStrip { get; set; }
        Control.ControlCollection Controls { get; }
        bool Created { get; }
        ControlBindingsCollection DataBindings { get; }
        int DeviceDpi { get; }
        Rectangle DisplayRectangle { get; }
        bool IsDisposed { get; }
        bool Disposing { get; }
        DockStyle Dock { get; set; }
        bool Enabled { get; set; }
        bool Focused { get; }
        Font Font { get; set; }
        Color ForeColor { get; set; }
        /// <summary>
        /// On a Control, reading Handle creates the native window if it does not exist yet. Check
        /// IsHandleCreated first wherever that side effect is unwanted, for example before the
        /// scene is shown. Initialize(IntPtr) further down takes an IntPtr of the same kind.
        /// </summary>
        IntPtr Handle { get; }
        bool HasChildren { get; }
        int Height { get; set; }
        bool IsHandleCreated { get; }
        /// <summary>
        /// On a Control this is true when the calling thread differs from the thread that owns the
        /// handle. In that case use Invoke or BeginInvoke declared below instead of touching the
        /// scene directly.
        /// </summary>
        bool InvokeRequired { get; }
        bool IsAccessible { get; set; }

        bool IsMirrored { get; } // property

        int Left { get; set; }
        Point Location { get; set; }
        Padding Margin { get; set; }
        Size MaximumSize { get; set; }
        Size MinimumSize { get; set; }
        string Name { get; set; }
        Control Parent { get; set; }
        string ProductName { get; }
        string ProductVersion { get; }
        bool RecreatingHandle { get; }
        Region Region { get; set; }
        int Right { get; }
        RightToLeft RightToLeft { get; set; }
        Size Size { get; set; }
        int TabIndex { get; set; }
        bool TabStop { get; set; }
        object Tag { get; set; }
        string Text { get; set; }
        int Top { get; set; }
        Control TopLevelControl { get; }
        bool UseWaitCursor { get; set; }
        bool Visible { get; set; }
        int Width { get; set; }
        IWindowTarget WindowTarget { get; set; }
        Size PreferredSize { get; }

        //IViewerComponentDotNet
        Padding Padding { get; set; }
        ImeMode ImeMode { get; set; }

        //  IScrollableControlDotNet
        bool AutoScroll { get; set; }
        Size AutoScrollMargin { get; set; }
        Point AutoScrollPosition { get; set; }
        Size AutoScrollMinSize { get; set; }
        HScrollProperties HorizontalScroll { get; }
        VScrollProperties VerticalScroll { get; }
        ScrollableControl.DockPaddingEdges DockPadding { get; }

        //  IContainerControlDotNet
        SizeF AutoScaleDimensions { get; set; }
        AutoScaleMode AutoScaleMode { get; set; }
        AutoValidate AutoValidate { get; set; }
        Control ActiveControl { get; set; }
        SizeF CurrentAutoScaleDimensions { get; }
        Form ParentForm { get; }
        AutoSizeMode AutoSizeMode { get; set; }

        //  IViewerComponentDotNet
        BorderStyle BorderStyle { get; set; }

        void ResetBindings(); // method
        System.Drawing.Size GetPreferredSize(System.Drawing.Size proposedSize); // method
        /// <summary>
        /// The new modifier hides a same-signature member the base interface may declare. A call
        /// through IScene binds to this declaration. On a Control, BeginInvoke queues the delegate
        /// to the handle's thread and returns at once. It throws InvalidOperationException when no
        /// handle has been created yet.
        /// </summary>
        new IAsyncResult BeginInvoke(Delegate method);
        /// <summary>
        /// The params array is handed to the delegate as its arguments, in order. Their count and
        /// types must match the delegate's parameters or the queued call fails when it runs.
        /// </summary>
        new IAsyncResult BeginInvoke(Delegate method, params object[] args);
        new void BringToFront();
        new bool Contains(System.Windows.Forms.Control ctl);
        /// <summary>
        /// Control.CreateGraphics returns a new Graphics on each call. The caller owns it and must
        /// dispose it, typically with a using block, because it holds a device context.
        /// </summary>
        new Graphics CreateGraphics();
        new void CreateControl();
        void DefWndProc(ref System.Windows.Forms.Message msg);
        DragDropEffects DoDragDrop(object data, DragDropEffects allowedEffects);
        /// <summary>
        /// The caller supplies the bitmap and keeps ownership of it. targetBounds is in the
        /// bitmap's pixel coordinates, not in screen or client coordinates.
        /// </summary>
        void DrawToBitmap(Bitmap bitmap, Rectangle targetBounds);
        /// <summary>
        /// Blocks until the call started by the matching BeginInvoke has run, then returns its
        /// result. The IAsyncResult passed in must come from BeginInvoke on this same scene.
        /// </summary>
        object EndInvoke(IAsyncResult asyncResult);
        Form FindForm();
        void Focus();
        /// <summary>
        /// Both overloads take the point in client coordinates and, on a Control, return null when
        /// no child is there. GetOverlayControlAtPoint further down is the lookup for overlay
        /// render controls.
        /// </summary>
        Control GetChildAtPoint(Point pt, GetChildAtPointSkip skipValue);
        Control GetChildAtPoint(Point pt);
        IContainerControl GetContainerControl();
        Control GetNextControl(Control ctl, bool forward);
        void Hide();
        /// <summary>
        /// These six overloads cover the whole area, a Region or a Rectangle, each with or without
        /// children. Invalidating only marks the area for a later paint message. Update forces
        /// pending paints now, and Refresh does both.
        /// </summary>
        void Invalidate(Region region);
        void Invalidate(Region region, bool invalidateChildren);
        void Invalidate();
        void Invalidate(bool invalidateChildren);
        void Invalidate(Rectangle rc);
        void Invalidate(Rectangle rc, bool invalidateChildren);
        /// <summary>
        /// On a Control, Invoke blocks the caller until the delegate has run on the handle's
        /// thread, and a call from that thread runs directly. Waiting on the handle's thread for
        /// the caller's thread while the caller sits in Invoke deadlocks both.
        /// </summary>
        new object Invoke(Delegate method);
        new object Invoke(Delegate method, params object[] args);
        /// <summary>
        /// Scales by DeviceDpi / 96. At DeviceDpi 144 the factor is 1.5, so 10 becomes 15. At 96
        /// values pass unchanged. ScaleBitmapLogicalToDevice takes the bitmap by ref, so the
        /// caller's variable can end up referring to a different Bitmap object afterwards.
        /// </summary>
        int LogicalToDeviceUnits(int value);
        Size LogicalToDeviceUnits(Size value);
        void ScaleBitmapLogicalToDevice(ref Bitmap logicalBitmap);
        void PerformLayout();
        void PerformLayout(Control affectedControl, string affectedProperty);
        /// <summary>
        /// These convert between screen and client coordinates. If the client origin sits at screen
        /// (100, 200), PointToClient((150, 260)) gives (50, 60) and PointToScreen reverses it.
        /// RectangleToClient and RectangleToScreen shift rectangles the same way.
        /// </summary>
        Point PointToClient(Point p);
        Point PointToScreen(Point p);
        bool PreProcessMessage(ref System.Windows.Forms.Message msg);
        PreProcessControlState PreProcessControlMessage(ref System.Windows.Forms.Message msg);
        void ResetBackColor();
        void ResetCursor();
        void ResetFont();
        void ResetForeColor();
        void ResetRightToLeft();
        Rectangle RectangleToClient(Rectangle r);
        Rectangle RectangleToScreen(Rectangle r);
        new void Refresh();
        void ResetText();
        /// <summary>
        /// On a Control, SuspendLayout and ResumeLayout nest through a counter. Each SuspendLayout
        /// needs its own ResumeLayout, or layout stays suspended. ResumeLayout(false) lowers the
        /// counter without running the pending layout.
        /// </summary>
        void ResumeLayout();
        void ResumeLayout(bool performLayout);
        new void Scale(float ratio);
        void Scale(float dx, float dy);
        void Scale(System.Drawing.SizeF factor);
        void Select();
        bool SelectNextControl(Control ctl, bool forward, bool tabStopOnly, bool nested, bool wrap);
        void SendToBack();
        void SetBounds(int x, int y, int width, int height);
        void SetBounds(int x, int y, int width, int height, System.Windows.Forms.BoundsSpecified specified);
        void Show();
        void SuspendLayout();
        void Update();
        void ResetImeMode(); // method

        // IComponentBasicEventsDotNet
        event EventHandler AutoSizeChanged;
        /// <summary>
        /// These …Changed events repeat Control's property-change events. Handlers added through
        /// IScene go to whatever add accessor the implementing class provides, which for a Control
        /// subclass is the inherited one.
        /// </summary>
        event EventHandler BackColorChanged;
        event EventHandler BackgroundImageChanged;
        event EventHandler BackgroundImageLayoutChanged;
        event EventHandler BindingContextChanged;
        event EventHandler CausesValidationChanged;
        event EventHandler ClientSizeChanged;
        event EventHandler ContextMenuStripChanged;
        event EventHandler CursorChanged;
        event EventHandler DockChanged;
        event EventHandler EnabledChanged;
        event EventHandler FontChanged;
        event EventHandler ForeColorChanged;
        event EventHandler LocationChanged;
        event EventHandler MarginChanged;
        event EventHandler RegionChanged;
        event EventHandler RightToLeftChanged;
        event EventHandler SizeChanged;
        event EventHandler TabIndexChanged;
        event EventHandler TabStopChanged;
        event EventHandler TextChanged;
        event EventHandler VisibleChanged;

        // IControlEventsDotNet
        new event EventHandler Click;
        event ControlEventHandler ControlAdded;
        event ControlEventHandler ControlRemoved;
        event DragEventHandler DragDrop;
        event DragEventHandler DragEnter;
        event DragEventHandler DragOver;
        event EventHandler DragLeave;
        event GiveFeedbackEventHandler GiveFeedback;
        event EventHandler HandleCreated;
        event EventHandler HandleDestroyed;
        event HelpEventHandler HelpRequested;
        event InvalidateEventHandler Invalidated;
        event EventHandler PaddingChanged;
        /// <summary>
        /// The Graphics in PaintEventArgs is valid only while the handler runs. Keep no reference
        /// to it after the handler returns.
        /// </summary>
        event PaintEventHandler Paint;
        event QueryContinueDragEventHandler QueryContinueDrag;
        event QueryAccessibilityHelpEventHandler QueryAccessibilityHelp;
        event EventHandler DoubleClick;
        event EventHandler Enter;
        event EventHandler GotFocus;
        event KeyEventHandler KeyDown;
        event System.Windows.Forms.KeyPressEventHandler KeyPress;
        event KeyEventHandler KeyUp;
        event LayoutEventHandler Layout;
        event EventHandler Leave;
        event EventHandler LostFocus;
        event MouseEventHandler MouseClick;
        event MouseEventHandler MouseDoubleClick;
        event EventHandler MouseCaptureChanged;
        event MouseEventHandler MouseDown;
        event EventHandler MouseEnter;
        event EventHandler MouseLeave;
        event EventHandler DpiChangedBeforeParent;
        event EventHandler DpiChangedAfterParent;
        event EventHandler MouseHover;
        event MouseEventHandler MouseMove;
        event MouseEventHandler MouseUp;
        event MouseEventHandler MouseWheel;
        event EventHandler Move;
        event PreviewKeyDownEventHandler PreviewKeyDown;
        event EventHandler Resize;
        event UICuesEventHandler ChangeUICues;
        event EventHandler StyleChanged;
        event EventHandler SystemColorsChanged;
        /// <summary>
        /// Setting the CancelEventArgs.Cancel flag to true in a Validating handler cancels
        /// validation, which on a Control keeps focus where it is and suppresses Validated.
        /// </summary>
        event CancelEventHandler Validating;
        event EventHandler Validated;
        event EventHandler ParentChanged;
        event EventHandler ImeModeChanged;

        // IScrollableControlDotNet
        void ScrollControlIntoView(Control activeControl);
        void SetAutoScrollMargin(int x, int y);
        event ScrollEventHandler Scroll;

        // IContainerControlDotNet
        void PerformAutoScale();
        /// <summary>
        /// The ContainerControl forms return false when validation was cancelled by a Validating
        /// handler. ValidateChildren takes ValidationConstraints to limit which children are
        /// checked.
        /// </summary>
        bool Validate();
        bool Validate(bool checkAutoValidate);
        bool ValidateChildren();
        bool ValidateChildren(System.Windows.Forms.ValidationConstraints validationConstraints);
        event EventHandler AutoValidateChanged;
        /// <summary>
        /// On a UserControl, Load is raised once, when the control is first created and before it
        /// first becomes visible.
        /// </summary>
        event EventHandler Load;


        // interface methods
        void InitializeStart();
        /// <summary>
        /// Uninitialize, InitializeStart, the two Initialize overloads and InitializeDone(bool)
        /// form the lifecycle entry points by name. IsInitialized and RendererInitializationState
        /// further down are the read side of that state.
        /// </summary>
        RetVal Uninitialize();
        void CustomViewsTransformByMatrix(Matrix4 mat);
        void SetDefaultViewByAngleValue(double angle);
        /// <summary>
        /// animate defaults to null here. C# takes optional values from the static type at the call
        /// site, so a call through IScene that omits animate passes null even if the implementing
        /// method declares another default. GetDefaultViewByAngleValue takes the same first five
        /// parameters and returns the axes through out parameters instead of applying them.
        /// </summary>
        void SetDefaultViewByAngleValue(double angleInDegrees, bool zoomToFullScene, bool findPreparations,
            bool ignoreVisibilityOnAxisDetermination, double rotUpDown, Nullable<bool> animate = null);
        void SetKioskModeDefaultViewToCurrentView();
        void InvokeOnViewerAnimateFinished(bool forcedStop);
        void InvokeMouseDown(MouseEventArgs e);
        void InvokeMouseUp(MouseEventArgs e);
        void InvokeMouseMove(MouseEventArgs e);
        void InvokeMouseDoubleClick(MouseEventArgs e);

        void InvokeOnViewerInitializationStateChanged(OnViewerInitializationState stateChange);
        bool ViewerCheckWindowVisibility();
        void SetRenderingOffset(Vec4 rect, Vec4 localRect);
        /// <summary>
        /// One int-mode form plus three named forms that share their suffixes with EnforceDrawNow,
        /// EnforceDrawSoon and EnforceDrawLater on this scene. Each returns an int.
        /// ViewerSharingChildrenAutoEnforceDrawMode and ViewerSharingChildren further down carry
        /// the same name prefix.
        /// </summary>
        int ViewerSharingChildrenEnforceDraw(int mode);
        int ViewerSharingChildrenEnforceDrawNow();
        int ViewerSharingChildrenEnforceDrawSoon();
        int ViewerSharingChildrenEnforceDrawLater();
        void InvokeOnViewerCameraChangedByUserInput();
        void InvokeOnViewerDrawingAfterInput();
        void InvokeOnViewerDrawingAfterFreeform(RetVal rvFreeform);
        void InvokeOnViewerDrawingViewChanged();
        void InvokeOnViewerFreeformMovement(ViewerObject vobj, Matrix4 mat, ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent);
        /// <summary>
        /// cancelFreeform is passed by ref, so a value written by the implementation or its
        /// handlers reaches the caller after the call. The last parameter, by its name, stands for
        /// a different object than vobj that was the one originally dragged.
        /// </summary>
        void InvokeOnViewerFreeformMovementBegin(ViewerObject vobj, ref bool cancelFreeform, ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent);
        void InvokeOnViewerInputDeviceEvent(InputDeviceEventType itype, int keyState, ulong param, int inputDeviceIdentifier);
        void TouchScreenResetTouchDownFingerDataNow();
        bool TouchScreenWM_MOUSEMOVE_IS_TOUCHSCREEN_EVENT();
        float GetTouchScreenWidgetModeWorldSize(Vec3 pos);
        void SetTouchScreenButtonForegroundUntexturedColor(Color color, Color color2);
        void SetTouchScreenButtonByImage(Bitmap ctrlImage, Bitmap shiftImage, Bitmap ctrlImageActivated, Bitmap shiftImageActivated);
        /// <summary>
        /// The three flags follow the same Shift, Control, and Control plus Shift split as the
        /// three IValueSlider properties. GetTouchScreenButtonState assigns all three out values on
        /// every return, as C# requires of out parameters, whatever bool it gives back.
        /// </summary>
        bool SetTouchScreenButtonState(bool shift, bool ctrl, bool ctrlShift);
        bool GetTouchScreenButtonState(out bool out_shift, out bool out_ctrl, out bool out_ctrlShift);
        bool SetTouchScreenButtonStateAllOff();
        void SetTouchScreenButtonActivationStates(TouchScreenButtonActivationStates shiftButton, TouchScreenButtonActivationStates ctrlButton);
        int GetTouchScreenButtonIndexBelowMousePos(int mousePosX, int mousePosY);
        void RaiseOnVisiblityOfObjectChangedEvent(ViewerObject obj);
        /// <summary>
        /// Both test an oriented box against the drawing area. By their names, the first asks for
        /// full containment and the second for any visible part, so a box straddling the edge would
        /// answer differently.
        /// </summary>
        bool IsCompletly_InDrawArea(OBox3 box);
        bool IsVisible_InDrawArea(OBox3 box);
        /// <summary>
        /// Three getters report the pointer in different coordinate spaces, and
        /// SetMousePositionDirectlyByRenderer writes the renderer's space. Keep values from two of
        /// them apart unless converted.
        /// </summary>
        Point GetMousePositionInScreenCoordinates();
        Point GetMousePositionInViewerCoordinates();
        Point GetMousePositionDirectlyByRenderer();
        void SetMousePositionDirectlyByRenderer(Point v);
        /// <summary>
        /// This matches IDeserializationCallback.OnDeserialization(object). The runtime calls that
        /// method after a whole object graph is deserialized, but only on types that implement the
        /// interface. Declaring the same signature here does not register anything on its own.
        /// </summary>
        void OnDeserialization(object sender);
        void SetContextMenuDisabledForNextMouseUpEvent();
        /// <summary>
        /// Each getter returns an object of a nested Viewer lock type. IScene declares no method
        /// that ends such a lock, so ending one goes through the returned object's own members. The
        /// computed ContextMenusDisabled, SuppressDraw, SuppressUserInput and SuppressUserZoom
        /// properties share these names.
        /// </summary>
        Viewer.ContextMenusDisabledLock GetContextMenusDisabledLock(bool alsoDisabledExpertWizardButton);
        Viewer.ContextMenusDisabledLock GetContextMenusDisabledLock();
        Viewer.SuppressDrawLock GetSuppressDrawLock(int waitForAllDrawingToBeFinishedTimeout);
        Viewer.SuppressDrawLock GetSuppressDrawLock();
        Viewer.SuppressUserInputLock GetSuppressUserInputLock();
        Viewer.SuppressUserZoomLock GetSuppressUserZoomLock();
        /// <summary>
        /// The five overloads accept a menu at every level, from one ToolStripItem to a whole
        /// ContextMenuStrip, and only the single-item form takes maxDepth. The point is nullable,
        /// so null means no target position. By its name a given point is in screen coordinates,
        /// such as one from PointToScreen.
        /// </summary>
        void PerformLayoutOnContextMenu(ToolStripItem tm, int maxDepth, Nullable<Point> pointInScreenCoordinatesWhereItIsSupposedToBeShown);
        void PerformLayoutOnContextMenu(ToolStripItem tm, Nullable<Point> pointInScreenCoordinatesWhereItIsSupposedToBeShown);
        void PerformLayoutOnContextMenu(ToolStripItemCollection tm, Nullable<Point> pointInScreenCoordinatesWhereItIsSupposedToBeShown);
        void PerformLayoutOnContextMenu(ToolStrip strip, Nullable<Point> pointInScreenCoordinatesWhereItIsSupposedToBeShown);
        void PerformLayoutOnContextMenu(ContextMenuStrip strip, Nullable<Point> pointInScreenCoordinatesWhereItIsSupposedToBeShown);
        /// <summary>
        /// Raise… and Invoke… methods throughout share names with the events at the end of the
        /// interface, here OnCreateCutViewContextMenu. The menu collection is passed in, so entries
        /// are added to the caller's menu rather than to a new one.
        /// </summary>
        void RaiseOnCreateCutViewContextMenuEvent(ToolStripItemCollection contextMenu, ObjectPartInfo partInfo);
        void InvokeOnViewerKeyDownEvent(KeyEventArgs e);
        void InvokeOnViewerKeyUpEvent(KeyEventArgs e);
        void InvokeOnViewerObjectSelectedEvent(ViewerObject obj);
        void ClearScene();
        int SetPickableObjectTypes(ViewerObjectType objectTypes);
        void SetPickableObjectTypes();
        /// <summary>
        /// System.Drawing.Image implements IDisposable, so whoever ends up owning the returned
        /// image must dispose it. The same holds for DrawToImage and the Image-returning
        /// ScreenshotHuge.
        /// </summary>
        Image Screenshot(Rectangle rectangle);
        /// <summary>
        /// The region is given in world space by a corner and two edge vectors. The pixel width
        /// comes from horizontalResolution, and the height only has an optional cap. The shorter
        /// overloads drop saveAlphaChannel, then the cap, then
        /// restoreProjectionSettingsAndMatrices, from the right.
        /// </summary>
        Image DrawToImage(Vec3 bottomLeft, Vec3 right, Vec3 up, int horizontalResolution, bool restoreProjectionSettingsAndMatrices, int maximumVerticalResolution, bool saveAlphaChannel);
        Image DrawToImage(Vec3 bottomLeft, Vec3 right, Vec3 up, int horizontalResolution, bool restoreProjectionSettingsAndMatrices, int maximumVerticalResolution);
        Image DrawToImage(Vec3 bottomLeft, Vec3 right, Vec3 up, int horizontalResolution, bool restoreProjectionSettingsAndMatrices);
        Image DrawToImage(Vec3 bottomLeft, Vec3 right, Vec3 up, int horizontalResolution);
        ViewerObject DeleteObjectUnderCursor(bool showMessageBox);
        bool IlluminatePickableStateIgnore();
        int CountObjectsByType(ViewerObjectType type);
        void EnqueueWMPaintEvent(bool onlyIfNoWMPaintInMessageBuffer);
        /// <summary>
        /// Unlike the IdleMode setter, IdleModeSet also takes whether to draw immediately when idle
        /// turns off. RefreshTimeInMillisecondsIdleModeOn and RefreshTimeInMillisecondsIdleModeOff
        /// hold one refresh period for each state.
        /// </summary>
        void IdleModeSet(bool onOff, bool callEnforceDrawNowWhenIdleIsTurnedOff);
        void MoveView(float stepsX, float stepsY, float stepsZ);
        void MoveView(float stepsX, float stepsY);
        /// <summary>
        /// By the parameter name, a pivot whose components are NaN means no pivot. Testing for it
        /// needs double.IsNaN or float.IsNaN, because NaN == NaN is false and an equality check
        /// never matches.
        /// </summary>
        void RotateView(float stepsX, float stepsY, float stepsZ, Vec3 NaN_Or_optional_pivot_point);
        ViewerLightFlags GetLightFlags(int lightId);
        Light GetLight(int lightId);
        void SetLight(int lightId, Light light, ViewerLightFlags flags);
        void SetLight(int lightId, bool onOff);
        /// <summary>
        /// Mouse timing comes in two forms, DateTime values and ulong millisecond counts. The ulong
        /// getters through GetCurrentTimePointInMs belong together. Subtracting them in the wrong
        /// order wraps instead of going negative: 1000UL - 1500UL gives 18446744073709551116, so
        /// compute later minus earlier.
        /// </summary>
        int GetLastMouseDownOrMouseHoldTimeDistanceInMs(bool left, bool right, bool middle);
        DateTime GetLastMouseDownTime(MouseButtons mouseButtonsAllowed);
        DateTime GetLastMouseDownTime(bool left, bool right, bool middle);
        DateTime GetLastMouseUpTime(MouseButtons mouseButtonsAllowed);
        DateTime GetLastMouseUpTime(bool left, bool right, bool middle);
        ulong GetLastMouseViewModeTimeInMs();
        ulong GetLastMouseDownMilliseconds(bool left, bool right, bool middle);
        ulong GetLastMouseUpTimeInMs(bool left, bool right, bool middle);
        ulong GetLastDrawTimeInMs();
        ulong GetLastDrawForTheFrameBeforeTheLastFrameTimeInMs();
        ulong GetTimeOfLastInput();
        ulong GetCurrentTimePointInMs();
        /// <summary>
        /// By their names, passing 0 for either time point leaves that end of the range open. Both
        /// methods return new lists built from mouse-move data that has accumulated since the last
        /// mouse-move events.
        /// </summary>
        List<KeyValuePair<Point, ObjectPartInfo>> GenerateObjectPartInfosSinceLastMouseMoveEvents(ulong optionalTimePointStartLimitOr0, ulong optionalTimePointEndLimitOr0);
        List<ViewerMouseEventArgs> GenerateViewerMouseEventArgsSinceLastMouseMoveEvents(ViewerMouseEventArgs baseArg, ulong optionalTimePointStartLimitOr0, ulong optionalTimePointEndLimitOr0);
        void ViewRotationPivotSetToSceneCenter();
        void FreeformSettingsResetAll();
        bool IsFreeformingGoingOnRightNow(bool localDeformationsOnly);
        /// <summary>
        /// The setter has a parameterless overload and a force flag that, by its name, applies it
        /// even while no button is held.
        /// GetMouseMoveHandlingDoNotForceObjectsUnderMouseUpdateUntilNextMouseUp reads the flag
        /// back.
        /// </summary>
        void MouseMoveHandlingDoNotForceObjectsUnderMouseUpdateUntilNextMouseUp(bool force_evenWhenMouseIsNotPressedRightNow);
        void MouseMoveHandlingDoNotForceObjectsUnderMouseUpdateUntilNextMouseUp();
        bool GetMouseMoveHandlingDoNotForceObjectsUnderMouseUpdateUntilNextMouseUp();
        /// <summary>
        /// Two ways to mute freeform events: until the next mouse-up, or for a span given in
        /// milliseconds.
        /// </summary>
        void FreeformSetIgnoreEventsUntilNextMouseUp();
        void FreeformSetIgnoreEventsForThisNumberOfMilliSeconds(int ms);
        /// <summary>
        /// forceStartObjectEvenIfNotUnderMouse is needed only when the object passed in is not the
        /// one under the cursor. The parameterless overload leaves the choice of start object to
        /// the implementation.
        /// </summary>
        RetVal FreeformRestartNow(ViewerObject startWithThisObject, Vec3 startLocationLocal, bool forceStartObjectEvenIfNotUnderMouse);
        RetVal FreeformRestartNow();
        void ShowFreeformBrushOnMesh_SetBrushColorsDefault();
        void ShowFreeformBrushOnMesh_SetBrushColors(Color colA, Color colB, Color colC, Color colD);
        void ShowFreeformBrushOnMesh_GetBrushColors(out Color colA, out Color colB, out Color colC, out Color colD);
        void SetShowFreeformScalingVisualizationColors(Color isotropic, Color anisotropic, Color localOrGlobalDirection, Color planeNormalDirection);
        /// <summary>
        /// The zoom families drop trailing arguments. ZoomToBox accepts both box kinds, ABox3 and
        /// OBox3, and only the four-argument OBox3 form takes a Padding.
        /// </summary>
        void ResetView();
        void ZoomToObjects(IEnumerable<ViewerObject> viewerObjects);
        void ZoomToFullScene(Vec3 viewDirection, Vec3 vUpDirection, bool makeSoSmallThatAnyRotationIsInView);
        void ZoomToFullScene(Vec3 viewDirection, bool makeSoSmallThatAnyRotationIsInView);
        void ZoomToFullScene(Vec3 viewDirection);
        void ZoomToFullScene();
        void ZoomToFullScene(bool makeSoSmallThatAnyRotationIsInView);
        void ZoomToScene(ABox3 sceneBox, bool makeSoSmallThatAnyRotationIsInView, Vec3 viewDirection, Vec3 vUp);
        void ZoomToScene(ABox3 sceneBox, bool makeSoSmallThatAnyRotationIsInView, Vec3 viewDirection);
        void ZoomToScene(ABox3 sceneBox, bool makeSoSmallThatAnyRotationIsInView);
        void ZoomToScene(ABox3 sceneBox);
        /// <summary>
        /// The Padding constructor takes left, top, right, bottom in that order, unlike the order
        /// in the parameter name. new Padding(20, 0, 20, 0) therefore reserves 20 pixels at the
        /// left and right edges and none at the top or bottom.
        /// </summary>
        void ZoomToBox(OBox3 scenebox, Vec3 viewDirection, Vec3 vUp, Padding customPixelOffsetLeftRightTopBottom);
        void ZoomToBox(OBox3 scenebox, Vec3 viewDirection, Vec3 vUp);
        void ZoomToBox(OBox3 scenebox, Vec3 viewDirection);
        void ZoomToBox(OBox3 scenebox);
        void ZoomToBox(ABox3 scenebox, Vec3 viewDirection, Vec3 vUp);
        void ZoomToBox(ABox3 scenebox, Vec3 viewDirection);
        void ZoomToBox(ABox3 scenebox);
        bool ZoomOutUntilFullyVisible(OBox3 box);
        void ZoomToSphere(Vec3 position, double radius, Vec3 viewDirection, Vec3 viewUp);
        void ActivateDefaultView();
        /// <summary>
        /// The three flags name separate permissions: drawing directly off the GUI thread, handing
        /// the draw to the main thread with BeginInvoke, and drawing while the window is hidden.
        /// The shorter overloads leave the later flags to the implementation. EnforceDrawSoon and
        /// EnforceDrawLater are the non-immediate forms.
        /// </summary>
        RetVal EnforceDrawNow(bool enforceDrawNowDirectlyEvenWhenThisThreadIsNotTheGUIThread, bool allowBeginInvokeToMainThread, bool forceDrawEvenIfWindowIsNotVisible);
        RetVal EnforceDrawNow(bool enforceDrawNowDirectlyEvenWhenThisThreadIsNotTheGUIThread);
        RetVal EnforceDrawNow();
        void EnforceDrawLater();
        /// <summary>
        /// ContextMenuStrip is a disposable component, so a strip returned here that is not
        /// attached to a control must be disposed by its owner. CreateContextMenuContent fills a
        /// collection the caller passes in and reports through its bool.
        /// </summary>
        ContextMenuStrip CreateContextMenu();
        bool CreateContextMenuContent(ToolStripItemCollection targetStrip, List<ViewerObject> vobjList);
        bool CreateContextMenuContent(ToolStripItemCollection targetStrip, ViewerObject obj);
        bool CreateContextMenuContent(ToolStripItemCollection targetStrip, ObjectPartInfo objPart);
        bool CreateContextMenuContent(ToolStripItemCollection targetStrip);
        void ShowContextMenu();
        void ShowContextMenu(ContextMenuStrip strip);
        void ShowContextMenu(ToolStripMenuItem objItem);
        void ShowContextMenu(List<ViewerObject> vobjList);
        void ShowContextMenu(ViewerObject vobj);
        void ShowContextMenu(ObjectPartInfo objPart);
        /// <summary>
        /// BeginInvoke queues the call on the message loop, so the menu appears after the current
        /// event handler returns, not during it.
        /// </summary>
        void ShowContextMenuByBeginInvoke();
        /// <summary>
        /// These have the (object, EventArgs) shape of EventHandler, so they can be attached
        /// directly to ToolStripItem events such as Click or DropDownOpening.
        /// </summary>
        void CatchContextMenuObjectDropDown(object sender, EventArgs args);
        void PerformanceTest_ToggleRenderMode();
        double GetDistanceToCamera(Vec3 locationGlobal);
        void CatchContextMenu_Option(object sender, EventArgs args);
        RetVal LoadSerializedData(string fileName);
        /// <summary>
        /// Nullable&lt;Vec3&gt; compiles only because Vec3 is a struct. Passing null leaves out the
        /// fixed point, and by the parameter name the angle is in degrees. PerspectiveViewFOV is
        /// the plain property form.
        /// </summary>
        void SetPerspectiveViewFOV(double fovInDeg, Nullable<Vec3> pointWithFixedZoomFactor);
        /// <summary>
        /// ISerializable reads back through a constructor taking SerializationInfo and
        /// StreamingContext, and interfaces cannot declare constructors. The reading side is
        /// therefore exposed as this method and SceneDeserializeCreateAndSetDataNow, paired with
        /// GetObjectData for writing.
        /// </summary>
        void ViewerDeserializeCreateAndSetDataNow(SerializationInfo info, StreamingContext context);
        /// <summary>
        /// Takes a native window handle such as the Handle property returns. Reading Handle creates
        /// the window first if needed.
        /// </summary>
        RetVal Initialize(IntPtr hwnd);
        RetVal Initialize();
        void PreInitializeComponent();
        bool isPickableType(ViewerObjectType type);
        bool IsAddedObject(ViewerObject obj);
        void OnAddObjectFinished(ViewerObject obj);
        void AddObject(ViewerObject obj);
        void OnRemoveObjectFinished(ViewerObject obj);
        /// <summary>
        /// By the parameter name, passing false leaves disposing the removed object to the caller.
        /// OnRemoveObjectFinished and the OnRemoveObject event share names with this step, as
        /// OnAddObjectFinished and OnAddObject do with AddObject.
        /// </summary>
        void RemoveObject(ViewerObject obj, bool disposeObjectNow_otherwise_you_have_to_dispose_it);
        /// <summary>
        /// The overloads take the center from a list of objects, one object, a picked part or a
        /// global point. visualizeToUser in each controls whether the new center is shown.
        /// GetRotationCenter reads it back.
        /// </summary>
        void SetRotationCenter(List<ViewerObject> objectListForcenter, bool onlyVisibleObjects, bool visualizeToUser);
        void SetRotationCenter(ViewerObject obj, bool visualizeToUser);
        void SetRotationCenter(ObjectPartInfo info, bool visualizeToUser);
        void SetRotationCenter(Vec3 locationGlobal, bool visualizeToUser);
        void SetRotationCenterDefault(bool onlyVisibleObjects, bool visualizeToUser);
        void SetRotationCenterBySimulatedMouseWheelClick();
        Vec3 GetRotationCenter();
        float GetViewFrustumWidth();
        Rectangle GetViewport();
        float GetRendererPixelPerWorldUnitRatio(float perspectiveDepth);
        /// <summary>
        /// The bool on each marker, by its name, ties its size to the view instead of to world
        /// units. The arrow overloads drop the three shape ratios and then the 3D flag.
        /// </summary>
        CylinderObject AddCylinderMarker(Vec3 position, double radius, Vec3 axis, double height, Color color, bool SizeRelativeToView);
        SphereObject AddSphereMarker(Vec3 position, double radius, Color color, bool RadiusRelativeToView);
        ArrowObject AddArrowMarker(Vec3 sourcePosition, Vec3 targetPosition, Color color, bool is3DArrow, double BodyRadiusToLengthRatio, double HeadRadiusToBodyRadiusRatio, double BodyHeadLengthRatio);
        ArrowObject AddArrowMarker(Vec3 sourcePosition, Vec3 targetPosition, Color color, bool is3DArrow);
        ArrowObject AddArrowMarker(Vec3 sourcePosition, Vec3 targetPosition, Color color);
        TextObject AddTextMarker(Vec3 position, string text, double FontSize, Color color);
        CaptionTextObject AddCaptionTextMarker(ViewerObject captionObj, Vec3 position, string text, double fontSize, Color color);
        ArrowTextObject AddArrowTextMarker(ArrowObject arrow, string text, double fontSize);
        BoxObject AddBoxMarker(OBox3 box, Color color);
        WeightFunctionShapeObject AddWeightFunctionShapeObject(Vec3 position);
        WeightFunctionShapeObject AddWeightFunctionShapeObject(Vec3 position, Vec3 direction);
        bool IsPickableObject(ViewerObject pObj);
        void SetPickableObject(ViewerObject pObj, bool onOff);
        void ShowAllObjects();
        byte[] CreateU3D(Dictionary<ViewerObject, List<string>> treePathes);
        /// <summary>
        /// castRay exposes every filter as an argument. By their names, tMin and tMax bound the
        /// distance along the ray that counts as a hit.
        /// castRayRespectingMouseColliderStatesVisibilityAndTransparency instead takes its filters
        /// from the scene's current states.
        /// </summary>
        List<ObjectPartInfo> castRay(Ray ray, bool multipleHitsPerObject, bool restrictToMouseColliders, bool restrictToVisibleObjects, double tMin, double tMax);
        List<ObjectPartInfo> castRayRespectingMouseColliderStatesVisibilityAndTransparency(Ray ray, bool ConsideringRenderDepthOffsetForOrder);
        void UpdateObjectsUnderMouseCursor(bool recastRay, MouseEventArgs argsMayBeNull);
        int IsObjectUnderCursor(ViewerObject obj);
        ObjectPartInfo FindObjectUnderCursor(List<ViewerObject> allowed_objects);
        ObjectPartInfo FindObjectUnderCursor(ViewerObject obj);
        List<ObjectPartInfo> FindObjectsUnderCursor(List<ViewerObject> allowed_objects);
        List<ObjectPartInfo> FindObjectsUnderCursor();
        /// <summary>
        /// The mouse-ray queries differ in their source. FindObjectsUnderCursor uses the current
        /// cursor, optionally restricted to allowed_objects, while ObjectsUnderCustomMouseRay takes
        /// any Ray the caller builds, for example from MouseRayAtMousePositionInViewer.
        /// </summary>
        List<ObjectPartInfo> ObjectsUnderCustomMouseRay(Ray MouseRay, bool ConsideringRenderDepthOffsetForOrder);
        void ContextMenu_OnClick_SelectObject(object sender, EventArgs e);
        void ClearViewClipPlanes();
        void RemoveViewClipPlane(int planeID);
        /// <summary>
        /// The two differ only in the coordinate space of X and Y. A screen point from
        /// GetMousePositionInScreenCoordinates belongs with the OnScreen form.
        /// </summary>
        Ray MouseRayAtMousePositionInViewer(int X, int Y);
        Ray MouseRayAtMousePositionOnScreen(int X, int Y);
        double GetZoomFactor(Vec3 position);
        void GetDPISettings(out double dpiX, out double dpiY);
        Vec3 GetViewDirection(Vec3 target);
        /// <summary>
        /// Both ViewDefinitionCreateForCustomViewAxes forms return a ViewDefinition that can be
        /// assigned to the ViewDefinition property. The shorter form leaves the view center to the
        /// implementation.
        /// </summary>
        ViewDefinition ViewDefinitionCreateForCustomViewAxes(Vec3 axisRight, Vec3 axisUp, Vec3 viewDirection, Vec3 viewCenter);
        ViewDefinition ViewDefinitionCreateForCustomViewAxes(Vec3 axisRight, Vec3 axisUp, Vec3 viewDirection);
        void SetViewAxes(Vec3 axisRight, Vec3 axisUp, Vec3 viewDirection);
        /// <summary>
        /// The array forms return the axes in an order set by the implementation. The out forms
        /// name right, up and view direction explicitly, so prefer them when order matters. Their
        /// out values are assigned whatever the bool result is.
        /// </summary>
        Vec3[] GetViewAxes();
        bool GetViewAxes(out Vec3 axisRight, out Vec3 axisUp, out Vec3 viewDirection);
        Vec3[] GetViewAxesForViewMatrix(Matrix4 viewMatrix);
        bool GetViewAxesForViewMatrix(Matrix4 viewMatrix, out Vec3 axisRight, out Vec3 axisUp, out Vec3 viewDirection);
        void SetViewCenter(Vec3 centerGlobal);
        void FixFlippedProjectionSettings();
        /// <summary>
        /// AnimateFrom and the AnimateTo overloads start view animation. AnimateStop and
        /// AnimateFinishNow end it by name without or with reaching the target, and AnimatePause
        /// and AnimateContinue report through their bool. AnimateFromIsActive,
        /// AnimationOfViewIsGoingOn and AnimationOfViewMillisecondsRemaining are the read side.
        /// </summary>
        void AnimateFrom();
        void AnimateTo(bool interruptCurrentAnimation);
        void AnimateTo(int duration, bool interruptCurrentAnimation);
        void AnimateStop();
        void AnimateFinishNow();
        bool AnimatePause();
        bool AnimateContinue();
        int AnimationOfViewGoingOnPremultiplyViewMatrixToAll(Matrix4 viewMatToPremultiply);
        Viewer.AnimateDisabledLock GetAnimateDisabledLock();
        Viewer.PolygonSelectionDisabledLock GetPolygonSelectionDisabledLock();
        MinMaxDouble GetSceneSizeFromPointInDirection(Vec3 point, Vec3 direction);
        MinMaxDouble GetSceneSizeInDirection(Vec3 direction);
        /// <summary>
        /// AcquireNextViewerObjectID, GetViewerObject and ReleaseViewerObjectID share one int ID
        /// space: the value returned by the first is the kind the other two accept.
        /// LockMapIDToViewerObjectIsAcquiredByThisThread reports, per thread, the lock named for
        /// the map between them.
        /// </summary>
        ViewerObject GetSetObject3DRefRunningRightNowForThisObject();
        ViewerObject GetViewerObject(int ViewerObject_ViewerObjectID);
        void ReleaseViewerObjectID(int id);
        int AcquireNextViewerObjectID(ViewerObject obj);
        void InvokeOnRemoveObjectEvent(ViewerObject obj);
        List<ViewerObject> GetViewerObjectsSortedByDistanceTo(Vec3 location, ViewerObjectType type);
        List<ViewerObject> GetViewerObjectsSortedByDistanceTo(Vec3 location);
        bool InvokeOnNativeViewerStartsDrawing(bool updateInput, bool doFreeformingIfNeeded);
        void InvokeOnNativeViewerFinishedDrawing();
        void InvokeOnViewerCallbackMessage(object sender, string message);
        /// <summary>
        /// UpdateOverlayRenderControlOnlyIfItWasAdded differs from AddOrUpdateOverlayRenderControl
        /// only in the case of a control not yet added. Both, like RemoveOverlayRenderControl,
        /// report through RetVal.
        /// </summary>
        RetVal AddOrUpdateOverlayRenderControl(Control ctrl);
        RetVal UpdateOverlayRenderControlOnlyIfItWasAdded(Control ctrl);
        RetVal RemoveOverlayRenderControl(Control ctrl);
        Control GetOverlayControlAtPoint(Point pointInViewerCoordinates, bool findOverlayControlsChildAtPoint);
        ViewerObject CreateMeshFromWholeScene(bool visibleOnly);
        void InitMeshAcceleratorsForRays();
        /// <summary>
        /// ProcessPrintfFromDentalBaseInternal shares its name with the OnPrintfFromDentalBase
        /// event below. ErrorIndicator is an int, so the meaning of its values is defined by the
        /// implementation.
        /// </summary>
        void ProcessPrintfFromDentalBaseInternal(string msg, int ErrorIndicator);
        void DestroyOverlayImage();
        /// <summary>
        /// By the parameter name, passing false does not create an image, so a caller passing false
        /// should be ready for null. The overlay and underlay pairs are symmetric.
        /// </summary>
        Bitmap GetOverlayImage(bool create_if_does_not_exist);
        void DestroyUnderlayImage();
        Bitmap GetUnderlayImage(bool create_if_does_not_exist);
        void SetOverlayOrUnderlayImage(bool setOverlay, Bitmap bmp);
        /// <summary>
        /// One method serves both layers, selected by setOverlay. deleteOldBmp, by its name,
        /// decides whether the bitmap being replaced is disposed or left to its owner.
        /// SetOverlayOrUnderlayImagePosition takes the position as a string instead of coordinates.
        /// </summary>
        void SetOverlayOrUnderlayImage(bool setOverlay, Bitmap bmp, int targetX, int targetY, bool deleteOldBmp);
        /// <summary>
        /// These have the standard Windows Forms handler shapes, so they can be subscribed directly
        /// to the scene's own KeyDown, KeyUp, KeyPress, MouseMove, Resize, MouseDown and MouseUp
        /// events.
        /// </summary>
        void ViewerDotNet_KeyDown(object sender, KeyEventArgs e);
        void ViewerDotNet_KeyUp(object sender, KeyEventArgs e);
        void ViewerDotNet_KeyPress(object sender, KeyPressEventArgs e);
        void ViewerDotNet_MouseMove(object sender, MouseEventArgs e);
        void ViewerDotNet_Resize(object sender, EventArgs e);
        void ViewerDotNet_MouseDown(object sender, MouseEventArgs e);
        void ViewerDotNet_MouseUp(object sender, MouseEventArgs e);
        /// <summary>
        /// Being declared on the interface, these intern_ members are public to any holder of an
        /// IScene regardless of their prefix.
        /// </summary>
        bool intern_IsViewKeyboardHotkeyAllowed(int key, int shift, int control);
        void intern_MyIViewerCallbacks_OnDrawObjectsBefore();
        void intern_MyIViewerCallbacks_OnDrawObjectsAfter();
        void intern_MyIViewerCallbacks_OnDrawHudBefore();
        void intern_MyIViewerCallbacks_OnDrawHudAfter();
        /// <summary>
        /// PolygonSelectionModeAddClickPoint and PolygonSelectionCalculateNext each accept either a
        /// Ray or mouse args that may be null. The clicks gathered are exposed through the
        /// PolygonSelectionClicks property.
        /// </summary>
        void PolygonSelectonPrepareAcceleration();
        void PolygonSelectionModeAddClickPoint(Ray ray);
        void PolygonSelectionModeAddClickPoint(MouseEventArgs argsOrNull);
        void PolygonSelectionModeRemoveLastPoint();
        void PolygonSelectionModeFinishCurrent(bool cancel);
        void PolygonSelectionModeUpdateViewChange();
        /// <summary>
        /// Nullable&lt;PolygonSelectionClick&gt; compiles only because PolygonSelectionClick is a
        /// struct, and null means no next click could be calculated.
        /// </summary>
        Nullable<PolygonSelectionClick> PolygonSelectionCalculateNext(Ray ray);
        Nullable<PolygonSelectionClick> PolygonSelectionCalculateNext(MouseEventArgs argsOrNull);
        /// <summary>
        /// Nullable&lt;bool&gt; gives three answers: true, false, and null for undecided. Checking
        /// the result with == true treats null like false, so test HasValue first when undecided
        /// must be handled apart.
        /// </summary>
        Nullable<bool> PolygonSelectionIsHalfPlaneMode(List<PolygonSelectionClick> currentClicks, Nullable<PolygonSelectionClick> optionalNextClick);
        void PolygonSelectionResetVertexSelection(List<ViewerObject> affectedObjects, int selectionMode, int textureCoord);
        void OneClickPolygonSelectionResetVertexSelection(ViewerObject clickedObject, int clickedVertexId, int selectionMode, int textureCoord);
        List<KeyValuePair<ViewerObject, int>> PolygonSelectionCountVertexSelections(List<ViewerObject> affectedObjects, int textureCoord);
        /// <summary>
        /// Returns an int count. selectionMode, frontBackTesting and textureCoord are plain ints
        /// whose valid values the implementation defines, not enum members the compiler can check.
        /// </summary>
        int PolygonSelectionApplyToViewerObjectVertexSelection(List<PolygonSelectionClick> clicks, List<ViewerObject> affectedObjects, int selectionMode, int frontBackTesting, int textureCoord);
        void SetFocusAnimation(Vec3 location, double radius, Color color, int duration);
        void SphereAnimation(Vec3 position, Color color, double renderDepthOffset, int duration, double startRadius, double finalScale);
        void PolygonSelectionDeleteVertices(List<ViewerObject> affectedObjects, bool cropInsteadDelete, bool keepBackupOfAllObjectsSynchronized, int textureCoord);
        int PolygonSelectionCloseHoles(List<ViewerObject> affectedObjects, bool useCurvature, bool keepBackupOfAllObjectsSynchronized, int textureCoord, bool with_broken_topology);
        void PolygonSelectionDivideParts(List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks, bool keepBackupOfAllObjectsSynchronized, int textureCoord);
        /// <summary>
        /// Five overloads share the leading parameters and add trailing ones. Those ending in Vec3
        /// viewDir and those ending in bool flags differ by type, so overload resolution keeps them
        /// apart. Each returns a dictionary whose values are lists of ViewerObjects keyed by a
        /// ViewerObject.
        /// </summary>
        Dictionary<ViewerObject, List<ViewerObject>> PolygonSelectionCutOutPieces(List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks,
            bool keepBackupOfAllObjectsSynchronized, int textureCoord, Vec3 viewDir);
        Dictionary<ViewerObject, List<ViewerObject>> PolygonSelectionCutOutPieces(List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks,
            bool keepBackupOfAllObjectsSynchronized, int textureCoord);
        Dictionary<ViewerObject, List<ViewerObject>> PolygonSelectionCutOutPieces(List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks,
            bool keepBackupOfAllObjectsSynchronized, int textureCoord, bool cropInsteadOfCut, bool CutMeshAtPrism, bool cutMeshAtPrism_surfaceOnly_elseThrough);
        Dictionary<ViewerObject, List<ViewerObject>> PolygonSelectionCutOutPieces(List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks,
            bool keepBackupOfAllObjectsSynchronized, int textureCoord, bool cropInsteadOfCut, bool CutMeshAtPrism, bool cutMeshAtPrism_surfaceOnly_elseThrough,
            bool checkForHalfPlaneCutModeWhereUserMightWantedToDrawAStraightLine);
        Dictionary<ViewerObject, List<ViewerObject>> PolygonSelectionCutOutPieces(List<ViewerObject> affectedObjects, List<PolygonSelectionClick> currentClicks,
            bool keepBackupOfAllObjectsSynchronized, int textureCoord, bool cropInsteadOfCut, bool CutMeshAtPrism, bool cutMeshAtPrism_surfaceOnly_elseThrough,
            bool checkForHalfPlaneCutModeWhereUserMightWantedToDrawAStraightLine, Vec3 viewDir);
        /// <summary>
        /// Matches ToolStripDropDownClosedEventHandler, so it can be attached to the Closed event
        /// of a ContextMenuStrip. args.CloseReason tells how the menu was closed.
        /// </summary>
        void OnContextMenuStrip_Closed(object obj, ToolStripDropDownClosedEventArgs args);
        void RaiseOnVisibilityGroupNameChanged(ViewerObject vobjOrnull);
        RetVal do_native_draw(bool calledFromGUITimer, bool forceDrawEvenIfWindowIsNotVisible);
        bool SetLimitViewRotationToAxisAndAngle(Vec3 viewDirection, double angle);
        RetVal InputDeviceTriggerFreeformingRefresh();
        void SetMainWindowHandle(IntPtr handle);

        // must be implemented methods

        WindowsFormsHost FindWindowsFormsHost();
        /// <summary>
        /// The trailing parameters and IntPtr result follow the WPF HwndSourceHook shape, where
        /// setting the ref flag marks the message as handled. The extra leading Window parameter
        /// means it cannot be passed as the hook directly; a lambda capturing the window has to
        /// adapt it.
        /// </summary>
        IntPtr WndProc_OfContainingWindowProcessMouseWheelOfSceneIfRequired(System.Windows.Window callerWindow,
                                                    IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handle);
        /// <summary>
        /// Has the MouseEventHandler shape, so it can be attached to MouseWheel.
        /// MouseEventArgs.Delta carries the wheel amount, a multiple of 120 per notch on standard
        /// wheels.
        /// </summary>
        void ViewerDotNet_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e);
        /// <summary>
        /// ignoreFurtherEvents is by ref, so a value written inside reaches the caller, which can
        /// then skip remaining processing of the same device event.
        /// </summary>
        void Scene_OnViewerInputDeviceEvent(Viewer viewer, InputDeviceEventType itype, int keyState, ulong param, int inputDeviceIdentifier, ref bool ignoreFurtherEvents);
        void InitializeDone(bool success);
        void SetOverlayOrUnderlayImagePosition(bool isOverlay, string Position, Bitmap bmp);
        /// <summary>
        /// Matches ISerializable.GetObjectData, which writes the state that
        /// ViewerDeserializeCreateAndSetDataNow and SceneDeserializeCreateAndSetDataNow take back
        /// from a SerializationInfo.
        /// </summary>
        void GetObjectData(SerializationInfo info, StreamingContext context);
        void SceneDeserializeCreateAndSetDataNow(SerializationInfo info, StreamingContext context);
        void AddDebugArrow(Vec3 from, Vec3 to, System.Drawing.Color color);
        void EnforceDrawSoon();
        void SetDefaultView();
        /// <summary>
        /// null for animate is a state of its own here as well. The parameterless forms leave the
        /// choice to the implementation.
        /// </summary>
        void SetDefaultView(Nullable<bool> animate);
        void SetDefaultViewOnStart();
        void SetDefaultViewOnStart(Nullable<bool> animate);
        /// <summary>
        /// ignoreVisibility defaults to false. As with every optional parameter here, a call
        /// through IScene uses this default regardless of the one the implementing method declares.
        /// </summary>
        ABox3 DetermineSceneBox(ToothPartTypeCollection ignoreTheseTypes, bool ignoreVisibility = false);
        ABox3 DetermineSceneBox(IEnumerable<ViewerObject> onlyConsiderThese, bool onlyViewerObjectsWithTriangles, bool considerOnlyVisible);
        bool GetDefaultViewByAngleValue(double angleInDegrees, bool zoomToFullScene, bool findPreparations, bool ignoreVisibilityOnAxisDetermination,
            double rotUpDown, out Vec3 axisX, out Vec3 axisY, out Vec3 axisZ);
        /// <summary>
        /// Unlike GetDefaultViewByAngleValue, this variant takes needToFlipCamera directly. Both
        /// assign all three out axes on every return, which SetDefaultViewByAxes can then apply.
        /// </summary>
        bool GetDefaultViewByAngleValueAndParameters(double angleInDegrees, bool needToFlipCamera, double rotUpDown,
            out Vec3 axisX, out Vec3 axisY, out Vec3 axisZ);
        void SetDefaultViewByAxes(Vec3 axisX, Vec3 axisY, Vec3 axisZ, bool zoomToFullScene, Nullable<bool> animate = null);
        void SetViewToObjects(IEnumerable<ViewerObject> objects, Vec3 viewDirection, Nullable<bool> animate = null);
        Image2DPart LoadImage2DByFilename(string filename, ToothPartType type);
        Image2DPart LoadImageFromClipboard(string filename);
        /// <summary>
        /// The chosen path comes back through the out filename. projectDir defaults to null, which
        /// leaves the starting folder to the implementation.
        /// </summary>
        Image2DPart LoadImage2DByDialog(string title, ToothPartType type, out string filename, string projectDir = null);
        ToothPart LoadToothPartByDialog(string title, ToothPartType type, out string filename,
            bool defaultSelectionShowsTriangulatedFiles = true, string projectDir = null);
        /// <summary>
        /// A Task-returning method cannot deliver an out value after it awaits, so the path is
        /// returned as Item2 of the tuple instead. useAwait and the helper are optional, with the
        /// helper null by default.
        /// </summary>
        Task<Tuple<ToothPart, string>> LoadToothPartByDialogAsync(string title, ToothPartType type,
            bool defaultSelectionShowsTriangulatedFiles = true, string projectDir = null,
            bool useAwait = true, AsyncAwaitHelperBase _asyncAwaitHelperBase = null);
        List<ToothPart> LoadToothPartsByDialog(string title, ToothPartType type,
            bool defaultSelectionShowsTriangulatedFiles = true, string projectDir = null);
        Task<List<ToothPart>> LoadToothPartsByDialogAsync(string title, ToothPartType type,
            bool defaultSelectionShowsTriangulatedFiles = true, string projectDir = null,
            bool useAwait = true, AsyncAwaitHelperBase _asyncAwaitHelperBase = null);
        List<ToothPart> LoadToothPartsByFileNames(string title, ToothPartType type, string[] fileNames);
        Task<List<ToothPart>> LoadToothPartsByFileNamesAsync(string title, ToothPartType type, string[] fileNames,
            bool useAwait = true, AsyncAwaitHelperBase _asyncAwaitHelperBase = null);
        /// <summary>
        /// A null or empty fileName is, by the method name, the case that falls back to the dialog.
        /// The async twin takes the same first four parameters.
        /// </summary>
        ToothPart LoadToothPartByDialogOrFileName(string title, ToothPartType type, string fileName,
            string projectDir = null);
        Task<ToothPart> LoadToothPartByDialogOrFileNameAsync(string title, ToothPartType type, string fileName,
            string projectDir = null, bool useAwait = true, AsyncAwaitHelperBase _asyncAwaitHelperBase = null);
        void ConfigureScene();
        void CheckAndAskToFixFlippedProjectionSettings();
        void InitializeSceneDirtyTimerForViewerEnforceDrawSoonFPSIfRequired();
        void FireSceneDirtyTimerForViewerEnforceDrawSoonFPSIfRequired();
        void SetTouchScreenButtonDescriptionFromFreeformSettings();
        void SetTouchScreenButtonDescriptionFromFreeformType(FreeformType ft);
        /// <summary>
        /// forceRecreateToUpdateAfterPositionOrDPIOrSizeChange defaults to false, so plain calls do
        /// not force a rebuild. Pass true after the scene moved, resized or changed DPI.
        /// </summary>
        void SetTouchScreenButtonDescription(string shiftDescription, string ctrlDescription,
            bool forceRecreateToUpdateAfterPositionOrDPIOrSizeChange = false);
        void ClearTouchScreenButtonDescription(bool forceRecreateToUpdateAfterPositionOrDPIOrSizeChange = false);
        void UpdateBackgroundImage();
        /// <summary>
        /// Two forms: one takes a WPF container and, through selectInExplorerWindow, relates to a
        /// file, returning a string; the other returns an Image that the caller must dispose.
        /// nStepsX and nStepsY split the capture into tiles along each axis.
        /// </summary>
        string ScreenshotHuge(System.Windows.FrameworkElement containerOfScene, int nStepsX, int nStepsY,
            bool selectInExplorerWindow);
        System.Drawing.Image ScreenshotHuge(int nStepsX, int nStepsY, System.Drawing.Color backColor);
        RetVal SaveToFileWithGUIDialog(ViewerObject obj, bool showErrorMessageBoxes);
        void ResetScaleSettings();
        void SwitchScaleSettingsModes();
        void AdjustViewerGridColorToBackgroundColor();
        /// <summary>
        /// settings defaults to null and addScreenshotInScreenshotsData to true, so a plain call
        /// with only a jaw also records the result in the screenshots data.
        /// </summary>
        ScreenshotItemInformation GenerateScreenshotPersistent(Jaw jaw, ScreenshotsSettings settings = null,
            bool addScreenshotInScreenshotsData = true);
        /// <summary>
        /// Any class satisfies ToString through object.ToString. GetLifetimeService and
        /// InitializeLifetimeService match MarshalByRefObject, which Control inherits through
        /// Component, and on .NET Core and later they throw PlatformNotSupportedException. Dispose
        /// and Disposed match Component.
        /// </summary>
        string ToString();
        object GetLifetimeService();
        object InitializeLifetimeService();
        void Dispose();
        event EventHandler Disposed;
        /// <summary>
        /// With forceOnOff null the name implies a toggle, and true or false set the mode outright.
        /// </summary>
        void ToggleRemoteViewMode(Nullable<bool> forceOnOff = null);

        // viewer events
        event EventHandler OnVisibilityGroupNameChanged;
        /// <summary>
        /// The mouse object events come in three layers for up, down and move:
        /// …OverrideListenersAndIgnoreFurtherEvents, …BeforeProcessingObjects, and the plain
        /// OnMouse…Object events. By their names they run from most to least preemptive, so choose
        /// the layer by how early a handler must act.
        /// </summary>
        event Viewer.OnAnimationPlayerFrameDelegate OnAnimationPlayerFrame;
        event Viewer.OnSetRotationCenterBySimulatedMouseWheelDelegate OnSetRotationCenterBySimulatedMouseWheel;
        event Viewer.OnUpdatedContextMenusDisabledDelegate OnUpdatedContextMenusDisabled;
        event OnMouseUpObjectEvent OnMouseUpObjectEventOverrideListenersAndIgnoreFurtherEvents;
        event OnMouseDownObjectEvent OnMouseDownObjectOverrideListenersAndIgnoreFurtherEvents;
        event OnMouseMoveOverObjectEvent OnMouseMoveOverObjectOverrideListenersAndIgnoreFurtherEvents;
        event OnViewerDrawingViewChangedEvent OnViewerDrawingViewChanged;
        event OnViewerAnimateFinishedEvent OnViewerAnimateFinished;
        event OnViewerDrawingAfterFreformEvent OnViewerDrawingAfterFreeform;
        event OnViewerDrawingAfterInputEvent OnViewerDrawingAfterInput;
        event OnViewerCameraChangedByUserInputEvent OnViewerCameraChangedByUserInput;
        event OnTouchScreenInputEvent OnTouchScreenInput;
        event EventHandler OnTouchScreenButtonsRenderedAtLeastOnceChanged;
        event OnBeginFrameEvent OnBeginFrame;
        event OnFinishedFrameEvent OnFinishedFrame;
        event OnMouseUpObjectEvent OnMouseUpObjectBeforeProcessingObjects;
        event OnMouseMoveOverObjectEvent OnMouseMoveOverObjectBeforeProcessingObjects;
        event OnMouseDownObjectEvent OnMouseDownObjectBeforeProcessingObjects;
        event OnMouseUpObjectEvent OnMouseUpObject;
        event OnMouseDownObjectEvent OnMouseDownObject;
        event OnMouseMoveOverObjectEvent OnMouseMoveOverObject;
        event OnMouseLeaveObjectEvent OnMouseLeaveObject;
        event OnMouseEnterObjectEvent OnMouseEnterObject;
        event OnRemoveObjectEvent OnRemoveObject;
        event OnAddObjectEvent OnAddObject;
        event OnObjectsUnderCursorChangedEvent OnObjectsUnderCursorChanged;
        event OnViewerObjectSelectedEvent OnViewerObjectSelected;
        event KeyEventHandler OnViewerKeyUp;
        event KeyEventHandler OnViewerKeyDown;
        event TemporaryExternal3DMouseEventBlockedCheckerEventHandler TemporaryExternal3DMouseEventBlockedChecker;
        event OnCreateCutViewContextMenuEvent OnCreateCutViewContextMenu;
        event OnContextMenuImmediatlyBeforeShowEvent OnContextMenuImmediatlyBeforeShow;
        event OnContextMenuBeforePerformLayoutEvent OnContextMenuBeforePerformLayout;
        event GetContextMenuStripContentEvent GetContextMenuStripContent;
        event OnCreateContextMenuEvent OnCreateContextMenu;
        event OnPrintfFromDentalBaseEvent OnPrintfFromDentalBase;
        event OnVisibilityChangedEvent OnVisibilityOfObjectChanged;
        event OnViewerInputDeviceEventHandler OnViewerInputDeviceEvent;
        event OnViewerFreeformMovementBeginEventHandler OnViewerFreeformMovementBegin;
        event EventHandler OnViewerFreeformModePropertiesChanged;
        event OnViewerFreeformMovementEventHandler OnViewerFreeformMovement;
        /// <summary>
        /// Both events use PolygonSelectionModeDoneEventHandler, so one handler method can
        /// subscribe to both and must tell them apart by which event it was attached to.
        /// </summary>
        event PolygonSelectionModeDoneEventHandler OnPolygonSelectionPolygonDrawingChanged;
        event PolygonSelectionModeDoneEventHandler OnPolygonSelectionModeDone;
        event OnViewerInitializationStateChangedEventHandler OnViewerInitializationStateChanged;

        #region attributes
        /// <summary>
        /// Read-only here. By their names, CheckAndAskToFixFlippedProjectionSettings and
        /// FixFlippedProjectionSettings act on the state this reports.
        /// </summary>
        bool IsProjectionSettingFlipped { get; }

        #endregion

        #region properties

        // Properties
        bool SetRotationCenterByMouseWheelClickDisabled { get; set; }

        ViewDefinition ViewDefinition { get; set; }
        double ViewHeight { get; set; }
        double ViewWidth { get; set; }
        Vec3 ViewCenter { get; set; }
        Vec3 ViewAxisZ { get; set; }
        Vec3 ViewAxisUp { get; set; }
        Vec3 ViewAxisRight { get; set; }
        Vec3 ViewDirection { get; set; }
        double WindowsDPIScalingFactor { get; }
        double ZoomFactor { get; set; }
        CPlane ViewPlane { get; }
        /// <summary>
        /// MouseRayOfLastFrame and MouseRay are separate read-only rays, so comparing the two gives
        /// the change of the mouse ray since the previous frame.
        /// </summary>
        Ray MouseRayOfLastFrame { get; }
        Ray MouseRay { get; }
        Color WireframeColor { get; set; }
        /// <summary>
        /// A List of KeyValuePair does not enforce unique keys the way a Dictionary would, so the
        /// same int ID can appear twice if assigned that way. RemoveViewClipPlane and
        /// ClearViewClipPlanes manage the same planes by ID.
        /// </summary>
        List<KeyValuePair<int, CPlane>> ViewClipPlanesWithID { get; set; }
        Viewer.CutViewOverlayWindowProperties CutViewOverlayWindow { get; set; }
        List<ObjectPartInfo> ObjectsUnderCursorConsideringRenderDepthOffset { get; }
        List<ObjectPartInfo> ObjectsUnderCursor { get; }
        /// <summary>
        /// ObjectsUnderCursorCount is a count without building a list.
        /// ObjectsUnderCursorConsideringRenderDepthOffset orders by render depth offset, as the
        /// ConsideringRenderDepthOffsetForOrder flag on the ray methods does.
        /// </summary>
        int ObjectsUnderCursorCount { get; }

        List<ViewerObject> ViewerObjectsKnown { get; }
        List<ViewerObject> ViewerObjects { get; }
        int PickableObjectCount { get; }
        int ViewerIdentifierBySetViewerNativeCallNumber { get; }
        Cursor CursorOnFocus { get; set; }
        bool IsInitialized { get; }
        double PerspectiveViewFOV { get; set; }
        Matrix4 ProjectionMatrix { get; }
        Matrix4 ScreenMatrix { get; set; }
        Matrix4 RenderMatrix { get; }
        Matrix4 ViewMatrix { get; set; }
        bool FixMouseCursorOnViewRotation { get; set; }
        bool RendererSortsMeshTrianglesForTransparency { get; set; }
        ToolStripProfessionalRenderer ContextMenuToolStripRenderer { get; set; }
        string Description { get; } // property

        // Properties
        List<ViewerObject> FreeformObjectsCurrentlyActive { get; }
        /// <summary>
        /// Nullable&lt;bool&gt; gives a third state, null, besides on and off. Code that reads
        /// Value without checking HasValue throws InvalidOperationException in that state.
        /// </summary>
        Nullable<bool> IsFreeformingDisallowedGrayOutEnabled { get; set; }
        FreeformSettings FreeformSettings { get; set; }
        double zValueMinPercentage { get; set; }
        bool ShowBoundingBoxes { get; set; }
        bool ShowViewRotation { get; set; }
        /// <summary>
        /// Marked computed, as is SceneSize. Store the value in a local rather than reading it
        /// repeatedly within one step.
        /// </summary>
        ABox3 SceneBox { get; } // computed
        Vec3 ViewRotationPivot { get; set; }
        bool VSync { get; set; }
        int MaxLightCount { get; } // computed
        bool LightingEnabled { get; set; }
        double DeltaTime { get; }
        int MouseViewZoom { get; set; }
        float KeyboardViewRotateSpeedFactor { get; set; }
        float KeyboardViewMoveSpeedFactor { get; set; }
        int KeyboardViewMove { get; set; }
        bool ViewRotationByUserDisabled { get; set; }
        int MouseViewRotateTemporaryDisabledTimeout { get; set; }
        ViewerMouseButtons MouseViewMove { get; set; }
        ViewerMouseButtons MouseViewRotate { get; set; }
        bool IsMouseViewIsActivated { get; }
        bool IsMouseDirectlyAboveThisViewerRightNow { get; }
        int MouseWheelZoom { get; set; }
        double Fps { get; }
        RetVal RendererInitializationState { get; }
        int RefreshTimeInMillisecondsIdleModeOn { get; set; }
        int RefreshTimeInMillisecondsIdleModeOff { get; set; }
        bool IdleMode { get; set; }
        bool AlwaysRedrawForBenchmarks { get; set; }
        /// <summary>
        /// Computed and read-only, while AlwaysRedrawForBenchmarks above is settable. Set the
        /// latter when forcing continuous redraws.
        /// </summary>
        bool AlwaysRedraw { get; } // computed
        bool ViewerTestModus { get; set; }

        bool ShowFPS { get; set; }
        bool ShowHud { get; set; }
        bool IlluminatePickableState { get; set; }
        bool MouseLocalMeshNeighborhoodVisualization { get; set; }
        List<ViewerObject> SelectedObjects { get; set; }
        bool MathUseLAPACK { get; set; }
        bool VisualizeSelectedDisabled { get; set; }
        /// <summary>
        /// These computed flags share names with the Get…Lock methods and are read-only, so they
        /// are changed through locks, not by assignment.
        /// </summary>
        bool TemporaryExternal3DMouseEventBlocked { get; } // computed
        bool SuppressUserZoom { get; } // computed
        bool SuppressUserInput { get; } // computed
        bool SuppressDraw { get; } // computed

        // Properties
        bool UseAmbientOcclusion { get; set; }
        PointF UnderlayImagePosition { get; set; }
        PointF OverlayImagePosition { get; set; }
        /// <summary>
        /// Color is a struct, so null here is distinct from Color.Empty. Null means no replacement
        /// color is set.
        /// </summary>
        Nullable<Color> BackColorWhenContextMenuDisabled { get; set; }
        bool ContextMenusDisabled_AlsoDisableExpertWizardButton { get; }
        bool ContextMenusDisabled { get; }
        bool ViewerIsDrawingOverlayControlsRightNow { get; }
        /// <summary>
        /// The …_Filter strings have the shape FileDialog.Filter expects: alternating description
        /// and pattern parts separated by '|', such as "Mesh|*.stl". An odd number of parts makes
        /// the dialog throw ArgumentException. FileDialog_SavePointCloud_Extensions is named for
        /// extensions rather than a filter.
        /// </summary>
        string FileDialog_SavePointCloud_Extensions { get; } // computed
        bool FileDialog_ShowOnlyStandardMeshes { get; set; }
        string FileDialog_Save2dImage_Filter { get; } // computed
        string FileDialog_SaveMesh_Filter { get; } // computed
        string FileDialog_LoadMesh_Filter { get; } // computed
        bool IsSerializingRightNow { get; } // computed
        ScaleSettings ScaleSettings { get; set; }
        bool DrawScale { get; set; }
        Vec3 Grid3D { get; set; }
        bool IsForegroundWindowOrItsOwner { get; } // computed
        bool IsForegroundWindowAndWillReceiveMouseEventsDirectly { get; } // computed
        bool IsForegroundWindow { get; } // computed
        bool IsForegroundProcess { get; } // computed
        bool BackgroundGradientAllowed { get; set; }
        BackgroundGradient BackgroundGradient { get; set; }

        bool DoEventsDuringForcedDraws { get; set; }

        /// <summary>
        /// Write-only, like TouchScreenButtonBackgroundColor, TouchScreenButtonForegroundColor and
        /// the four user zoom limits, so callers cannot read the current value back through IScene.
        /// </summary>
        bool IsSingleObjectModeViewer { set; }
        bool StylusPenWasUsedOnceSinceStart { get; }
        /// <summary>
        /// Nullable&lt;WeightFunction&gt; compiles only because WeightFunction is a struct. null
        /// leaves pen pressure without a weight function for that use.
        /// </summary>
        Nullable<WeightFunction> StylusPenPressureWeightFunctionForDrawBrushRadius { get; set; }
        Nullable<WeightFunction> StylusPenPressureWeightFunctionForFreeformStrength { get; set; }
        bool StylusPenSupportEnabled { get; set; }
        string Input3DMouseDescriptor { get; }
        bool Input3DMouseDisableButtonBindings { get; set; }
        int Input3DMouseModeFlags { get; set; }
        /// <summary>
        /// Input3DMouseEnabled, TouchPadEnabled and TouchScreenEnabled are ints rather than bools,
        /// so more than two states are possible. Compare against the values the implementation
        /// defines instead of treating nonzero as on.
        /// </summary>
        int Input3DMouseEnabled { get; set; }
        bool RangeImageGPURendererSupported { get; set; }
        double SuggestedControlPointSizeFactor { get; set; }
        int TouchPadEnabled { get; set; }
        bool TouchScreenAutoResetToggleButtonsOnLostFocus { get; set; }
        bool TouchScreenButtonToggling { get; set; }
        Vec3 AdditionalMouseOrTouchRayDisplacement { get; set; }
        Color TouchScreenButtonBackgroundColor { set; }
        Color TouchScreenButtonForegroundColor { set; }
        /// <summary>
        /// By its name this rectangle is in screen coordinates. Convert with RectangleToClient
        /// before comparing it with client-space points.
        /// </summary>
        Rectangle TouchScreenButtonAreaScreenRectangle { get; set; }
        Ray TouchScreenFingerTipRay { get; }
        bool TouchScreenFingerTipRayIsCurrentlyUsed { get; }
        float TouchScreenWidgetVisualizationOpacity { get; set; }
        float TouchScreenWidgetMaxWorldSizeParameter { get; set; }
        float TouchScreenWidgetDrawReductionFactor { get; set; }
        float TouchScreenWidgetModePixelSize { get; set; }
        bool TouchScreenWidgetModeEnabledNow { get; }
        int TouchScreenWidgetMode { get; set; }
        int TouchScreenFingersOnScreenCountRightNow { get; }
        float TouchScreenThreeFingerRotationSpeedFactorZ { get; set; }
        float TouchScreenThreeFingerRotationSpeedFactorXY { get; set; }
        int TouchScreenThreeFingerRotationSmoothTime { get; set; }
        int TouchScreenThreeFingerRotationFlags { get; set; }
        bool TouchScreenOneFingerRotationMode { get; set; }
        int TouchScreenFreeformSingleFingerDelay { get; set; }
        ulong TouchScreenWasUsedLastTimeValue { get; }
        bool TouchScreenWasUsedOnceSinceStart { get; set; }
        int TouchScreenButtonVisibilityByDefault { get; set; }
        int TouchScreenMouseMoveInvokeTimeSteps { get; set; }
        bool TouchScreenInitWithFineTouch { get; set; }
        bool TouchScreenInitWithWantPalm { get; set; }
        bool TouchScreenShowRulerWithTwoFingers { get; set; }
        int TouchScreenEnabled { get; set; }
        PolygonSelectionMode PolygonSelectionMode { get; set; }
        ViewerRendererSettings ViewerRendererSettingsForThisViewer { get; set; }
        Nullable<bool> HasShaderSupport { get; }
        int TransparencyMode { get; set; }
        int AntiAliasingSampleCount { get; }
        double ViewAxisRotationAreaSize { get; set; }
        int ShowViewAxisRotationArea { get; set; }
        bool DicomSupported { get; }
        double KioskModeRotationAngleSpeed { get; set; }
        ulong KioskModeAnimationStartMS { get; set; }
        int KioskModeAnimationRunning { get; set; }
        int KioskMode { get; set; }
        int ViewerSharingChildrenAutoEnforceDrawMode { get; set; }
        /// <summary>
        /// ViewerSharingChildren is read-only while ViewerSharingParent is settable, so links are
        /// made from the child side. The ViewerSharingChildrenEnforceDraw methods act on this list.
        /// </summary>
        List<Viewer> ViewerSharingChildren { get; }
        Viewer ViewerSharingParent { get; set; }
        bool ViewerInputFocus { get; set; }

        // Properties
        bool LockMapIDToViewerObjectIsAcquiredByThisThread { get; } // computed
        Vec3 __Vec3_For_Any_DebuggingTests_WhoKnows_What_It_Does { get; set; }

        ABox3 SceneSize { get; } // computed
        MinMaxDouble SceneSizeFromViewPointInViewDirection { get; } // computed
        bool AmbientOcclusionMultiBounceApprox { get; set; }
        /// <summary>
        /// Input and output each have separate min and max clamps. The setters are independent
        /// properties, so keeping each min at or below its max is left to the caller.
        /// </summary>
        float AmbientOcclusionInputMaxClamp { get; set; }
        float AmbientOcclusionInputMinClamp { get; set; }
        float AmbientOcclusionOutputMaxClamp { get; set; }
        float AmbientOcclusionOutputMinClamp { get; set; }
        int AmbientOcclusionDownsamplingFactor { get; set; }
        float AmbientOcclusionIntensityVariance { get; set; }
        float AmbientOcclusionSpatialVariance { get; set; }
        bool AmbientOcclusionUseCS { get; set; }
        int AmbientOcclusionKernelsize { get; set; }
        float AmbientOcclusionPower { get; set; }
        float AmbientOcclusionDistance { get; set; }
        bool ViewerHibernation { get; set; }
        bool ViewerIsDrawingOverlayControls { get; }
        Vec3 ViewPosition { get; set; }
        bool AnimateFromIsActive { get; }
        int AnimationOfViewMillisecondsRemaining { get; }
        bool AnimationOfViewIsGoingOn { get; }

        bool ViewerIsDrawingRightNow { get; } // computed

        /// <summary>
        /// Marked computed. If the sequence is enumerated lazily over the live planes, removing
        /// planes while iterating could fail, so copy it with ToList first.
        /// </summary>
        IEnumerable<int> ViewClipPlaneIDs { get; } // computed

        double TextOutlineDeviation { get; set; }
        bool VisualizeRotationCenterDuringRotation { get; set; }
        double RotationCenterVisualizationRadius { get; set; }
        Color RotationCenterVisualizationColor { get; set; }

        // Properties

        List<PolygonSelectionClick> PolygonSelectionClicks { get; set; }
        /// <summary>
        /// The four limits are write-only and take effect through LimitUserZoom, which is the only
        /// readable member of the group.
        /// </summary>
        float MaximumUserZoomHeight { set; }
        float MinimumUserZoomHeight { set; }
        float MaximumUserZoomWidth { set; }
        float MinimumUserZoomWidth { set; }
        bool LimitUserZoom { get; set; }
        PointF MouseTranslationSpeed { get; set; }
        PointF MouseRotationSpeed { get; set; }
        bool ShowAxesFullSceneBoxCalcutionIgnore { get; set; }
        bool ShowAxes { get; set; }
        bool ShowAxesInOverlay { get; set; }
        bool ShowFreeformScalingVisualization { get; set; }
        bool ShowBrushOnMeshes { get; set; }

        #region ShowFreeformBrushInOverlayRectangle

        Rectangle ShowFreeformBrushInOverlayRectangle { get; set; }

        #endregion

        double FreeformBrushTransparency { get; set; }
        Color FreeformBrushColor { get; set; }
        bool FreeformBrushColorByWeights { get; set; }
        bool ShowFreeformBrushInOverlay { get; set; }
        bool ShowFreeformSphereOfInfluence { get; set; }
        float BrushClipValue { get; set; }
        Color BrushColorOnMeshes { get; set; }
        bool FreeformBrushObjectDisableCulling { get; set; }
        bool ShowFreeformBrushOnMesh { get; set; }
        /// <summary>
        /// Shares the ViewerMouseButtons type with MouseViewMove and MouseViewRotate, so the same
        /// button can be assigned to several of them; the types do not prevent overlapping
        /// assignments.
        /// </summary>
        ViewerMouseButtons FreeformButtons { get; set; }

        #endregion
    }
}
