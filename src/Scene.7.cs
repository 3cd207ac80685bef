/*
 * Exposes the scene viewer through the IScene interface by implementing each interface member
 * explicitly and forwarding it to the member of the same name that Scene declares or inherits.
 * Properties pass values straight through in both directions, and methods pass their arguments in
 * the same order and return the inner result wherever the interface declares a return type. Events
 * attach and detach handlers on the underlying control events. Nothing here keeps its own state or
 * adds a call order beyond what the forwarded members need. Because the implementations are
 * explicit, only an IScene reference reaches them, while code holding a Scene calls the inner
 * members directly; both paths end in the same code.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.ComponentModel;
using DentalBaseDotNet;

namespace EvreNor
{
    public partial class Scene : Viewer, IScene, IPartialViewerNativeSupplements
    {
        #region IScene methods and properties

        #region start - please insert wrapper for change
        /// <summary>
        /// Each property wrapper reads or writes the Scene property of the same name. Any
        /// validation, redraw or side effect in that property's setter therefore also runs when the
        /// value is set through IScene. No extra checks are added here, so a value set through the
        /// interface behaves exactly as one set on the Scene.
        /// </summary>
        bool IScene.DrawScale { get { return DrawScale; } set { DrawScale = value; } }
        Vec3 IScene.Grid3D { get { return Grid3D; } set { Grid3D = value; } }
        /// <summary>
        /// The three foreground queries are get-only in the interface. IScene callers can only
        /// observe these states and cannot set them; the value is computed or held by the Scene
        /// members they forward to.
        /// </summary>
        bool IScene.IsForegroundWindowOrItsOwner { get { return IsForegroundWindowOrItsOwner; } }
        bool IScene.IsForegroundWindow { get { return IsForegroundWindow; } }
        bool IScene.IsForegroundProcess { get { return IsForegroundProcess; } }
        bool IScene.BackgroundGradientAllowed { get { return BackgroundGradientAllowed; } set { BackgroundGradientAllowed = value; } }
        BackgroundGradient IScene.BackgroundGradient { get { return BackgroundGradient; } set { BackgroundGradient = value; } }
        bool IScene.DoEventsDuringForcedDraws { get { return DoEventsDuringForcedDraws; } set { DoEventsDuringForcedDraws = value; } }
        /// <summary>
        /// IsSingleObjectModeViewer is set-only through the interface, so an IScene caller can
        /// switch the mode but cannot read it back this way. Reading it needs a Scene reference.
        /// </summary>
        bool IScene.IsSingleObjectModeViewer { set { IsSingleObjectModeViewer = value; } }
        bool IScene.StylusPenWasUsedOnceSinceStart { get { return StylusPenWasUsedOnceSinceStart; } }
        /// <summary>
        /// The nullable WeightFunction values are forwarded as they are, so null passes through in
        /// both directions. Whatever the Scene property does with a null pressure function also
        /// applies to callers using IScene.
        /// </summary>
        WeightFunction? IScene.StylusPenPressureWeightFunctionForDrawBrushRadius { get { return StylusPenPressureWeightFunctionForDrawBrushRadius; } set { StylusPenPressureWeightFunctionForDrawBrushRadius = value; } }
        WeightFunction? IScene.StylusPenPressureWeightFunctionForFreeformStrength { get { return StylusPenPressureWeightFunctionForFreeformStrength; } set { StylusPenPressureWeightFunctionForFreeformStrength = value; } }
        bool IScene.StylusPenSupportEnabled { get { return StylusPenSupportEnabled; } set { StylusPenSupportEnabled = value; } }
        string IScene.Input3DMouseDescriptor { get { return Input3DMouseDescriptor; } }
        bool IScene.Input3DMouseDisableButtonBindings { get { return Input3DMouseDisableButtonBindings; } set { Input3DMouseDisableButtonBindings = value; } }
        /// <summary>
        /// Several mode and enable switches here and below are plain ints, not bools or enums. Any
        /// int is passed on without range checks, so the meaning of each value, and any clamping,
        /// is decided entirely by the Scene property that receives it.
        /// </summary>
        int IScene.Input3DMouseModeFlags { get { return Input3DMouseModeFlags; } set { Input3DMouseModeFlags = value; } }
        int IScene.Input3DMouseEnabled { get { return Input3DMouseEnabled; } set { Input3DMouseEnabled = value; } }
        bool IScene.RangeImageGPURendererSupported { get { return RangeImageGPURendererSupported; } set { RangeImageGPURendererSupported = value; } }
        double IScene.SuggestedControlPointSizeFactor { get { return SuggestedControlPointSizeFactor; } set { SuggestedControlPointSizeFactor = value; } }
        bool IScene.TouchScreenAutoResetToggleButtonsOnLostFocus { get { return TouchScreenAutoResetToggleButtonsOnLostFocus; } set { TouchScreenAutoResetToggleButtonsOnLostFocus = value; } }
        bool IScene.TouchScreenButtonToggling { get { return TouchScreenButtonToggling; } set { TouchScreenButtonToggling = value; } }
        Vec3 IScene.AdditionalMouseOrTouchRayDisplacement { get { return AdditionalMouseOrTouchRayDisplacement; } set { AdditionalMouseOrTouchRayDisplacement = value; } }
        /// <summary>
        /// The two touch-button colors are write-only through the interface, so an IScene caller
        /// can style the buttons but cannot query the current colors through this path.
        /// </summary>
        Color IScene.TouchScreenButtonBackgroundColor { set { TouchScreenButtonBackgroundColor = value; } }
        Color IScene.TouchScreenButtonForegroundColor { set { TouchScreenButtonForegroundColor = value; } }
        Rectangle IScene.TouchScreenButtonAreaScreenRectangle { get { return TouchScreenButtonAreaScreenRectangle; } set { TouchScreenButtonAreaScreenRectangle = value; } }
        /// <summary>
        /// The finger-tip ray and its in-use flag are get-only. They report the current touch
        /// state, so a caller that needs both should read them together, since the touch state can
        /// change between two separate reads.
        /// </summary>
        Ray IScene.TouchScreenFingerTipRay { get { return TouchScreenFingerTipRay; } }
        bool IScene.TouchScreenFingerTipRayIsCurrentlyUsed { get { return TouchScreenFingerTipRayIsCurrentlyUsed; } }
        float IScene.TouchScreenWidgetVisualizationOpacity { get { return TouchScreenWidgetVisualizationOpacity; } set { TouchScreenWidgetVisualizationOpacity = value; } }
        float IScene.TouchScreenWidgetMaxWorldSizeParameter { get { return TouchScreenWidgetMaxWorldSizeParameter; } set { TouchScreenWidgetMaxWorldSizeParameter = value; } }
        float IScene.TouchScreenWidgetDrawReductionFactor { get { return TouchScreenWidgetDrawReductionFactor; } set { TouchScreenWidgetDrawReductionFactor = value; } }
        float IScene.TouchScreenWidgetModePixelSize { get { return TouchScreenWidgetModePixelSize; } set { TouchScreenWidgetModePixelSize = value; } }
        bool IScene.TouchScreenWidgetModeEnabledNow { get { return TouchScreenWidgetModeEnabledNow; } }
        int IScene.TouchScreenWidgetMode { get { return TouchScreenWidgetMode; } set { TouchScreenWidgetMode = value; } }
        int IScene.TouchScreenFingersOnScreenCountRightNow { get { return TouchScreenFingersOnScreenCountRightNow; } }
        float IScene.TouchScreenThreeFingerRotationSpeedFactorZ { get { return TouchScreenThreeFingerRotationSpeedFactorZ; } set { TouchScreenThreeFingerRotationSpeedFactorZ = value; } }
        float IScene.TouchScreenThreeFingerRotationSpeedFactorXY { get { return TouchScreenThreeFingerRotationSpeedFactorXY; } set { TouchScreenThreeFingerRotationSpeedFactorXY = value; } }
        int IScene.TouchScreenThreeFingerRotationSmoothTime { get { return TouchScreenThreeFingerRotationSmoothTime; } set { TouchScreenThreeFingerRotationSmoothTime = value; } }
        int IScene.TouchScreenThreeFingerRotationFlags { get { return TouchScreenThreeFingerRotationFlags; } set { TouchScreenThreeFingerRotationFlags = value; } }
        bool IScene.TouchScreenOneFingerRotationMode { get { return TouchScreenOneFingerRotationMode; } set { TouchScreenOneFingerRotationMode = value; } }
        int IScene.TouchScreenFreeformSingleFingerDelay { get { return TouchScreenFreeformSingleFingerDelay; } set { TouchScreenFreeformSingleFingerDelay = value; } }
        /// <summary>
        /// TouchScreenWasUsedLastTimeValue is get-only and an unsigned long. The flag below it is
        /// read-write, so an IScene caller can reset or set the used-once state, but not the
        /// last-use value.
        /// </summary>
        ulong IScene.TouchScreenWasUsedLastTimeValue { get { return TouchScreenWasUsedLastTimeValue; } }
        bool IScene.TouchScreenWasUsedOnceSinceStart { get { return TouchScreenWasUsedOnceSinceStart; } set { TouchScreenWasUsedOnceSinceStart = value; } }
        int IScene.TouchScreenButtonVisibilityByDefault { get { return TouchScreenButtonVisibilityByDefault; } set { TouchScreenButtonVisibilityByDefault = value; } }
        int IScene.TouchScreenMouseMoveInvokeTimeSteps { get { return TouchScreenMouseMoveInvokeTimeSteps; } set { TouchScreenMouseMoveInvokeTimeSteps = value; } }
        bool IScene.TouchScreenInitWithFineTouch { get { return TouchScreenInitWithFineTouch; } set { TouchScreenInitWithFineTouch = value; } }
        bool IScene.TouchScreenInitWithWantPalm { get { return TouchScreenInitWithWantPalm; } set { TouchScreenInitWithWantPalm = value; } }
        bool IScene.TouchScreenShowRulerWithTwoFingers { get { return TouchScreenShowRulerWithTwoFingers; } set { TouchScreenShowRulerWithTwoFingers = value; } }
        int IScene.TouchScreenEnabled { get { return TouchScreenEnabled; } set { TouchScreenEnabled = value; } }
        PolygonSelectionMode IScene.PolygonSelectionMode { get { return PolygonSelectionMode; } set { PolygonSelectionMode = value; } }
        ViewerRendererSettings IScene.ViewerRendererSettingsForThisViewer { get { return ViewerRendererSettingsForThisViewer; } set { ViewerRendererSettingsForThisViewer = value; } }
        /// <summary>
        /// HasShaderSupport is a nullable bool and is forwarded as is, so IScene callers see three
        /// states: true, false, or null. A null value must be handled separately from false.
        /// </summary>
        bool? IScene.HasShaderSupport { get { return HasShaderSupport; } }
        TransparencyRenderMode IScene.TransparencyMode { get { return TransparencyMode; } set { TransparencyMode = value; } }
        int IScene.AntiAliasingSampleCount { get { return AntiAliasingSampleCount; } }
        double IScene.ViewAxisRotationAreaSize { get { return ViewAxisRotationAreaSize; } set { ViewAxisRotationAreaSize = value; } }
        int IScene.ShowViewAxisRotationArea { get { return ShowViewAxisRotationArea; } set { ShowViewAxisRotationArea = value; } }
        bool IScene.DicomSupported { get { return DicomSupported; } }
        double IScene.KioskModeRotationAngleSpeed { get { return KioskModeRotationAngleSpeed; } set { KioskModeRotationAngleSpeed = value; } }
        ulong IScene.KioskModeAnimationStartMS { get { return KioskModeAnimationStartMS; } set { KioskModeAnimationStartMS = value; } }
        int IScene.KioskModeAnimationRunning { get { return KioskModeAnimationRunning; } set { KioskModeAnimationRunning = value; } }
        int IScene.KioskMode { get { return KioskMode; } set { KioskMode = value; } }
        int IScene.ViewerSharingChildrenAutoEnforceDrawMode { get { return ViewerSharingChildrenAutoEnforceDrawMode; } set { ViewerSharingChildrenAutoEnforceDrawMode = value; } }
        /// <summary>
        /// Only a getter is exposed for the list of sharing children. IScene callers cannot swap in
        /// a different list object, although the parent on the next line can be replaced through
        /// its setter.
        /// </summary>
        List<Viewer> IScene.ViewerSharingChildren { get { return ViewerSharingChildren; } }
        Viewer IScene.ViewerSharingParent { get { return ViewerSharingParent; } set { ViewerSharingParent = value; } }
        bool IScene.ViewerInputFocus { get { return ViewerInputFocus; } set { ViewerInputFocus = value; } }

        /// <summary>
        /// Forwards the three filters unchanged and in the same order to DetermineSceneBox. The
        /// returned ABox3 is whatever that method computes from the given objects, the triangle
        /// filter and the visibility filter.
        /// </summary>
        ABox3 IScene.DetermineSceneBox(IEnumerable<ViewerObject> onlyConsiderThese, bool onlyViewerObjectsWithTriangles, bool considerOnlyVisible) { return DetermineSceneBox(onlyConsiderThese, onlyViewerObjectsWithTriangles, considerOnlyVisible); }

        /// <summary>
        /// Passes the step counts in X and Y and the background color straight to ScreenshotHuge.
        /// The caller receives the Image that method produces.
        /// </summary>
        Image IScene.ScreenshotHuge(int nStepsX, int nStepsY, Color backColor) { return ScreenshotHuge(nStepsX, nStepsY, backColor); }
        #endregion end - please insert wrapper for change

        #region start - please insert wrapper for change
        /// <summary>
        /// These two members forward to the inherited GetLifetimeService and ResetBindings with no
        /// arguments. Any behavior or exceptions come from those inherited members.
        /// </summary>
        object IScene.GetLifetimeService() { return GetLifetimeService(); }
        void IScene.ResetBindings() { ResetBindings(); }
        #endregion end - please insert wrapper for change
        #region start - please insert wrapper for change
        /// <summary>
        /// BeginInvoke and Invoke, further down, queue or run the delegate on the thread that owns
        /// the control's window handle. This is how callers on other threads should reach the
        /// viewer. BeginInvoke returns immediately with an IAsyncResult, while Invoke blocks and
        /// returns the delegate's result. The cast here is to the parameter's own type.
        /// </summary>
        IAsyncResult IScene.BeginInvoke(Delegate method) { return BeginInvoke((Delegate)method); }
        void IScene.BringToFront() { BringToFront(); }
        /// <summary>
        /// Contains reports whether the given control is a child of this viewer, nested children
        /// included, as in the standard Control.Contains.
        /// </summary>
        bool IScene.Contains(Control ctl) { return Contains((Control)ctl); }
        /// <summary>
        /// CreateGraphics returns a new Graphics for the control's client area. The caller owns it
        /// and should dispose it after drawing.
        /// </summary>
        Graphics IScene.CreateGraphics() { return CreateGraphics(); }
        void IScene.CreateControl() { CreateControl(); }
        /// <summary>
        /// DoDragDrop starts a drag operation and returns only when the drag ends, yielding the
        /// effect that was finally applied.
        /// </summary>
        DragDropEffects IScene.DoDragDrop(object data, DragDropEffects allowedEffects) { return DoDragDrop(data, allowedEffects); }
        void IScene.DrawToBitmap(Bitmap bitmap, Rectangle targetBounds) { DrawToBitmap(bitmap, targetBounds); }
        Form IScene.FindForm() { return FindForm(); }
        /// <summary>
        /// Control.Focus returns whether focus was obtained, but this interface member is void. The
        /// result is dropped, so an IScene caller cannot tell from this call whether the viewer
        /// received focus.
        /// </summary>
        void IScene.Focus() { Focus(); }
        /// <summary>
        /// The skip flags let the caller ignore invisible, disabled or transparent children when
        /// searching at the point. The one-argument overload below uses the default search.
        /// </summary>
        Control IScene.GetChildAtPoint(Point pt, GetChildAtPointSkip skipValue) { return GetChildAtPoint(pt, (GetChildAtPointSkip)skipValue); }
        Control IScene.GetChildAtPoint(Point pt) { return GetChildAtPoint(pt); }
        IContainerControl IScene.GetContainerControl() { return GetContainerControl(); }
        Control IScene.GetNextControl(Control ctl, bool forward) { return GetNextControl(ctl, forward); }
        /// <summary>
        /// Hide calls the base class implementation explicitly. A Hide declared on Scene itself is
        /// not used on this path, while Show below does the same with the base Show.
        /// </summary>
        void IScene.Hide() { base.Hide(); }
        /// <summary>
        /// The Invalidate overloads mark all or part of the control for repainting. The Region and
        /// Rectangle forms limit the area, and invalidateChildren set to true also marks child
        /// controls. Painting happens later, unless Update is called afterward.
        /// </summary>
        void IScene.Invalidate(Region region) { Invalidate(region); }
        void IScene.Invalidate(Region region, bool invalidateChildren) { Invalidate(region, invalidateChildren); }
        void IScene.Invalidate() { Invalidate(); }
        void IScene.Invalidate(bool invalidateChildren) { Invalidate(invalidateChildren); }
        void IScene.Invalidate(Rectangle rc) { Invalidate(rc); }
        void IScene.Invalidate(Rectangle rc, bool invalidateChildren) { Invalidate(rc, invalidateChildren); }
        /// <summary>
        /// Invoke runs the delegate synchronously on the UI thread and returns its result. If the
        /// current thread is the UI thread, the call blocks until the delegate finishes.
        /// </summary>
        object IScene.Invoke(Delegate method) { return Invoke(method); }
        /// <summary>
        /// LogicalToDeviceUnits scales by the control's current DPI relative to 96. For example, at
        /// 144 DPI a logical value of 10 becomes 15, and a Size of 20 by 40 becomes 30 by 60.
        /// </summary>
        int IScene.LogicalToDeviceUnits(int value) { return LogicalToDeviceUnits(value); }
        Size IScene.LogicalToDeviceUnits(Size value) { return LogicalToDeviceUnits(value); }
        /// <summary>
        /// The bitmap is passed by ref, so when the inner call replaces it with a scaled copy, the
        /// caller's variable receives the new bitmap.
        /// </summary>
        void IScene.ScaleBitmapLogicalToDevice(ref Bitmap logicalBitmap) { ScaleBitmapLogicalToDevice(ref logicalBitmap); }
        void IScene.PerformLayout() { PerformLayout(); }
        void IScene.PerformLayout(Control affectedControl, string affectedProperty) { PerformLayout(affectedControl, affectedProperty); }
        /// <summary>
        /// PointToClient and PointToScreen convert between screen and client coordinates. For
        /// example, if the client origin sits at screen point (100, 50), screen point (130, 70)
        /// maps to client point (30, 20), and back again. The rectangle variants shift the location
        /// the same way.
        /// </summary>
        Point IScene.PointToClient(Point p) { return PointToClient(p); }
        Point IScene.PointToScreen(Point p) { return PointToScreen(p); }
        /// <summary>
        /// The message is passed by ref, so any change the inner preprocessing makes to it is
        /// visible to the caller.
        /// </summary>
        PreProcessControlState IScene.PreProcessControlMessage(ref Message msg) { return PreProcessControlMessage(ref msg); }
        Rectangle IScene.RectangleToClient(Rectangle r) { return RectangleToClient(r); }
        Rectangle IScene.RectangleToScreen(Rectangle r) { return RectangleToScreen(r); }
        /// <summary>
        /// ResumeLayout should follow a matching SuspendLayout. Passing false resumes without
        /// running pending layout right away, while the parameterless form performs it.
        /// </summary>
        void IScene.ResumeLayout() { ResumeLayout(); }
        void IScene.ResumeLayout(bool performLayout) { ResumeLayout(performLayout); }
        void IScene.Scale(float ratio) { Scale(ratio); }
        void IScene.Scale(float dx, float dy) { Scale(dx, dy); }
        void IScene.Scale(SizeF factor) { Scale(factor); }
        void IScene.Select() { Select(); }
        bool IScene.SelectNextControl(Control ctl, bool forward, bool tabStopOnly, bool nested, bool wrap) { return SelectNextControl(ctl, forward, tabStopOnly, nested, wrap); }
        void IScene.SendToBack() { SendToBack(); }
        /// <summary>
        /// The five-argument SetBounds applies only the components named in the BoundsSpecified
        /// flags. For example, BoundsSpecified.Width changes just the width and keeps x, y and
        /// height.
        /// </summary>
        void IScene.SetBounds(int x, int y, int width, int height) { SetBounds(x, y, width, height); }
        void IScene.SetBounds(int x, int y, int width, int height, BoundsSpecified specified) { SetBounds(x, y, width, height, specified); }
        /// <summary>
        /// Like Hide above, Show calls the base implementation, not a Show declared on Scene.
        /// </summary>
        void IScene.Show() { base.Show(); }
        void IScene.SuspendLayout() { SuspendLayout(); }
        /// <summary>
        /// Update synchronously paints any regions already invalidated, so calling Invalidate then
        /// Update through IScene redraws immediately rather than on the next paint message.
        /// </summary>
        void IScene.Update() { Update(); }
        void IScene.ResetImeMode() { ResetImeMode(); }
        /// <summary>
        /// Each event wrapper adds or removes the handler on the control's own event of the same
        /// name. A handler attached through IScene is the same subscription as one attached
        /// directly, so it can be removed through either path and is raised by the normal control
        /// logic.
        /// </summary>
        event EventHandler IScene.AutoSizeChanged { add { AutoSizeChanged += value; } remove { AutoSizeChanged -= value; } }
        event EventHandler IScene.BackColorChanged { add { BackColorChanged += value; } remove { BackColorChanged -= value; } }
        event EventHandler IScene.BackgroundImageChanged { add { BackgroundImageChanged += value; } remove { BackgroundImageChanged -= value; } }
        event EventHandler IScene.BackgroundImageLayoutChanged { add { BackgroundImageLayoutChanged += value; } remove { BackgroundImageLayoutChanged -= value; } }
        event EventHandler IScene.BindingContextChanged { add { BindingContextChanged += value; } remove { BindingContextChanged -= value; } }
        event EventHandler IScene.CausesValidationChanged { add { CausesValidationChanged += value; } remove { CausesValidationChanged -= value; } }
        event EventHandler IScene.ClientSizeChanged { add { ClientSizeChanged += value; } remove { ClientSizeChanged -= value; } }
        event EventHandler IScene.ContextMenuStripChanged { add { ContextMenuStripChanged += value; } remove { ContextMenuStripChanged -= value; } }
        event EventHandler IScene.CursorChanged { add { CursorChanged += value; } remove { CursorChanged -= value; } }
        event EventHandler IScene.DockChanged { add { DockChanged += value; } remove { DockChanged -= value; } }
        event EventHandler IScene.EnabledChanged { add { EnabledChanged += value; } remove { EnabledChanged -= value; } }
        event EventHandler IScene.FontChanged { add { FontChanged += value; } remove { FontChanged -= value; } }
        event EventHandler IScene.ForeColorChanged { add { ForeColorChanged += value; } remove { ForeColorChanged -= value; } }
        event EventHandler IScene.LocationChanged { add { LocationChanged += value; } remove { LocationChanged -= value; } }
        event EventHandler IScene.MarginChanged { add { MarginChanged += value; } remove { MarginChanged -= value; } }
        event EventHandler IScene.RegionChanged { add { RegionChanged += value; } remove { RegionChanged -= value; } }
        event EventHandler IScene.RightToLeftChanged { add { RightToLeftChanged += value; } remove { RightToLeftChanged -= value; } }
        event EventHandler IScene.SizeChanged { add { SizeChanged += value; } remove { SizeChanged -= value; } }
        event EventHandler IScene.TabIndexChanged { add { TabIndexChanged += value; } remove { TabIndexChanged -= value; } }
        event EventHandler IScene.TabStopChanged { add { TabStopChanged += value; } remove { TabStopChanged -= value; } }
        event EventHandler IScene.TextChanged { add { TextChanged += value; } remove { TextChanged -= value; } }
        event EventHandler IScene.VisibleChanged { add { VisibleChanged += value; } remove { VisibleChanged -= value; } }
        event EventHandler IScene.Click { add { Click += value; } remove { Click -= value; } }
        event ControlEventHandler IScene.ControlAdded { add { ControlAdded += value; } remove { ControlAdded -= value; } }
        event ControlEventHandler IScene.ControlRemoved { add { ControlRemoved += value; } remove { ControlRemoved -= value; } }
        event DragEventHandler IScene.DragDrop { add { DragDrop += value; } remove { DragDrop -= value; } }
        event DragEventHandler IScene.DragEnter { add { DragEnter += value; } remove { DragEnter -= value; } }
        event DragEventHandler IScene.DragOver { add { DragOver += value; } remove { DragOver -= value; } }
        event EventHandler IScene.DragLeave { add { DragLeave += value; } remove { DragLeave -= value; } }
        event GiveFeedbackEventHandler IScene.GiveFeedback { add { GiveFeedback += value; } remove { GiveFeedback -= value; } }
        event EventHandler IScene.HandleCreated { add { HandleCreated += value; } remove { HandleCreated -= value; } }
        event EventHandler IScene.HandleDestroyed { add { HandleDestroyed += value; } remove { HandleDestroyed -= value; } }
        event HelpEventHandler IScene.HelpRequested { add { HelpRequested += value; } remove { HelpRequested -= value; } }
        event InvalidateEventHandler IScene.Invalidated { add { Invalidated += value; } remove { Invalidated -= value; } }
        event EventHandler IScene.PaddingChanged { add { PaddingChanged += value; } remove { PaddingChanged -= value; } }
        event PaintEventHandler IScene.Paint { add { Paint += value; } remove { Paint -= value; } }
        event QueryContinueDragEventHandler IScene.QueryContinueDrag { add { QueryContinueDrag += value; } remove { QueryContinueDrag -= value; } }
        event QueryAccessibilityHelpEventHandler IScene.QueryAccessibilityHelp { add { QueryAccessibilityHelp += value; } remove { QueryAccessibilityHelp -= value; } }
        event EventHandler IScene.DoubleClick { add { DoubleClick += value; } remove { DoubleClick -= value; } }
        event EventHandler IScene.Enter { add { Enter += value; } remove { Enter -= value; } }
        event EventHandler IScene.GotFocus { add { GotFocus += value; } remove { GotFocus -= value; } }
        event KeyEventHandler IScene.KeyDown { add { KeyDown += value; } remove { KeyDown -= value; } }
        event KeyPressEventHandler IScene.KeyPress { add { KeyPress += value; } remove { KeyPress -= value; } }
        event KeyEventHandler IScene.KeyUp { add { KeyUp += value; } remove { KeyUp -= value; } }
        event LayoutEventHandler IScene.Layout { add { Layout += value; } remove { Layout -= value; } }
        event EventHandler IScene.Leave { add { Leave += value; } remove { Leave -= value; } }
        event EventHandler IScene.LostFocus { add { LostFocus += value; } remove { LostFocus -= value; } }
        event MouseEventHandler IScene.MouseClick { add { MouseClick += value; } remove { MouseClick -= value; } }
        event MouseEventHandler IScene.MouseDoubleClick { add { MouseDoubleClick += value; } remove { MouseDoubleClick -= value; } }
        event EventHandler IScene.MouseCaptureChanged { add { MouseCaptureChanged += value; } remove { MouseCaptureChanged -= value; } }
        event MouseEventHandler IScene.MouseDown { add { MouseDown += value; } remove { MouseDown -= value; } }
        event EventHandler IScene.MouseEnter { add { MouseEnter += value; } remove { MouseEnter -= value; } }
        event EventHandler IScene.MouseLeave { add { MouseLeave += value; } remove { MouseLeave -= value; } }
        event EventHandler IScene.DpiChangedBeforeParent { add { DpiChangedBeforeParent += value; } remove { DpiChangedBeforeParent -= value; } }
        event EventHandler IScene.DpiChangedAfterParent { add { DpiChangedAfterParent += value; } remove { DpiChangedAfterParent -= value; } }
        event EventHandler IScene.MouseHover { add { MouseHover += value; } remove { MouseHover -= value; } }
        event MouseEventHandler IScene.MouseMove { add { MouseMove += value; } remove { MouseMove -= value; } }
        event MouseEventHandler IScene.MouseUp { add { MouseUp += value; } remove { MouseUp -= value; } }
        event MouseEventHandler IScene.MouseWheel { add { MouseWheel += value; } remove { MouseWheel -= value; } }
        event EventHandler IScene.Move { add { Move += value; } remove { Move -= value; } }
        event PreviewKeyDownEventHandler IScene.PreviewKeyDown { add { PreviewKeyDown += value; } remove { PreviewKeyDown -= value; } }
        event EventHandler IScene.Resize { add { Resize += value; } remove { Resize -= value; } }
        event UICuesEventHandler IScene.ChangeUICues { add { ChangeUICues += value; } remove { ChangeUICues -= value; } }
        event EventHandler IScene.StyleChanged { add { StyleChanged += value; } remove { StyleChanged -= value; } }
        event EventHandler IScene.SystemColorsChanged { add { SystemColorsChanged += value; } remove { SystemColorsChanged -= value; } }
        event CancelEventHandler IScene.Validating { add { Validating += value; } remove { Validating -= value; } }
        event EventHandler IScene.Validated { add { Validated += value; } remove { Validated -= value; } }
        event EventHandler IScene.ParentChanged { add { ParentChanged += value; } remove { ParentChanged -= value; } }
        event EventHandler IScene.ImeModeChanged { add { ImeModeChanged += value; } remove { ImeModeChanged -= value; } }
        /// <summary>
        /// ScrollControlIntoView, SetAutoScrollMargin and the Scroll event, like Validate,
        /// AutoValidateChanged and Load below, are not declared on Control itself. They forward to
        /// members that Scene inherits further down its class hierarchy.
        /// </summary>
        void IScene.ScrollControlIntoView(Control activeControl) { ScrollControlIntoView(activeControl); }
        void IScene.SetAutoScrollMargin(int x, int y) { SetAutoScrollMargin(x, y); }
        event ScrollEventHandler IScene.Scroll { add { Scroll += value; } remove { Scroll -= value; } }
        void IScene.PerformAutoScale() { PerformAutoScale(); }
        /// <summary>
        /// Validate returns whether validation of the contained controls succeeded. The overload
        /// with checkAutoValidate takes the AutoValidate setting into account before validating.
        /// </summary>
        bool IScene.Validate() { return Validate(); }
        bool IScene.Validate(bool checkAutoValidate) { return Validate(checkAutoValidate); }
        event EventHandler IScene.AutoValidateChanged { add { AutoValidateChanged += value; } remove { AutoValidateChanged -= value; } }
        /// <summary>
        /// Handlers added to Load through IScene after the load has already happened are not called
        /// for that earlier load.
        /// </summary>
        event EventHandler IScene.Load { add { Load += value; } remove { Load -= value; } }
        #endregion end - please insert wrapper for change
        #region start - please insert wrapper for change
        /// <summary>
        /// Forwards the given state change to InvokeOnViewerInitializationStateChanged unchanged,
        /// so IScene callers can trigger the same initialization-state notification the Scene
        /// raises itself.
        /// </summary>
        void IScene.InvokeOnViewerInitializationStateChanged(OnViewerInitializationState stateChange) { InvokeOnViewerInitializationStateChanged(stateChange); }
        #endregion end - please insert wrapper for change

        #region start - please insert wrapper for change
        /// <summary>
        /// The two Vec4 arguments, rect and localRect, are passed in the same order to
        /// SetRenderingOffset. Swapping them at the call site would not be caught here, because
        /// both have the same type.
        /// </summary>
        void IScene.SetRenderingOffset(Vec4 rect, Vec4 localRect) { SetRenderingOffset(rect, localRect); }

        /// <summary>
        /// The mode is passed to ViewerSharingChildrenEnforceDraw, and its int result is returned
        /// as is. What the mode values and the result mean is defined by that method.
        /// </summary>
        int IScene.ViewerSharingChildrenEnforceDraw(int mode) { return ViewerSharingChildrenEnforceDraw(mode); }
        #endregion end - please insert wrapper for change
        #endregion IScene methods and properties
    }
}
