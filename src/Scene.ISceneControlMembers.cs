/*
 * Exposes the scene viewer control through the IScene interface by implementing its members
 * explicitly and forwarding each one, with the same arguments and result, to the member of the
 * same name on this class or its base types. Viewer settings and operations pass through to the
 * class's own properties and methods: touch input, widget display, kiosk animation, rendering,
 * viewer sharing and the viewer notifications. Windows Forms members such as layout, invalidation,
 * focus, thread marshalling and events are routed through base instead. Because every
 * implementation is explicit, callers reach these members only through an IScene reference. No
 * state is kept in this file and it imposes no call order beyond what the forwarded members
 * require.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using DentalBaseDotNet.WindowsForms;
using DentalBaseDotNet;
using DentalConfig;
using EvreNor;

namespace EvreNor
{
    public partial class Scene : Viewer, IScene, IPartialViewerNativeSupplements
    {
        /// <summary>
        /// Each property below reads or writes the class property of the same name. Inside the
        /// class, an unqualified name binds to the class member and never to an explicit interface
        /// implementation, so these accessors cannot call themselves. Nothing is checked or clamped
        /// on the way through, so a value written through IScene reaches the class exactly as
        /// given.
        /// </summary>
        double IScene.SuggestedControlPointSizeFactor { get => SuggestedControlPointSizeFactor; set => SuggestedControlPointSizeFactor = value; }
        /// <summary>
        /// The value is an int, not a bool, and it is passed on without any range check. Whatever
        /// the class property accepts or rejects decides what values are valid.
        /// </summary>
        int IScene.TouchPadEnabled { get => TouchPadEnabled; set => TouchPadEnabled = value; }
        bool IScene.TouchScreenAutoResetToggleButtonsOnLostFocus { get => TouchScreenAutoResetToggleButtonsOnLostFocus; set => TouchScreenAutoResetToggleButtonsOnLostFocus = value; }
        bool IScene.TouchScreenButtonToggling { get => TouchScreenButtonToggling; set => TouchScreenButtonToggling = value; }
        DentalBaseDotNet.Vec3 IScene.AdditionalMouseOrTouchRayDisplacement { get => AdditionalMouseOrTouchRayDisplacement; set => AdditionalMouseOrTouchRayDisplacement = value; }
        /// <summary>
        /// The interface declares only a setter for this colour and for the foreground colour on
        /// the next line. Code holding an IScene can therefore change the touch button colours but
        /// cannot read them back through this interface.
        /// </summary>
        Color IScene.TouchScreenButtonBackgroundColor { set => TouchScreenButtonBackgroundColor = value; }
        Color IScene.TouchScreenButtonForegroundColor { set => TouchScreenButtonForegroundColor = value; }
        Rectangle IScene.TouchScreenButtonAreaScreenRectangle { get => TouchScreenButtonAreaScreenRectangle; set => TouchScreenButtonAreaScreenRectangle = value; }

        /// <summary>
        /// This ray and the flag on the next line are read-only through IScene. Callers can observe
        /// them, but only the class itself can change them.
        /// </summary>
        Ray IScene.TouchScreenFingerTipRay { get => TouchScreenFingerTipRay; }
        bool IScene.TouchScreenFingerTipRayIsCurrentlyUsed { get => TouchScreenFingerTipRayIsCurrentlyUsed; }

        /// <summary>
        /// These three float settings for the touch widget display are forwarded without
        /// validation. Zero, negative or non-finite values reach the class property unchanged.
        /// </summary>
        float IScene.TouchScreenWidgetVisualizationOpacity { get => TouchScreenWidgetVisualizationOpacity; set => TouchScreenWidgetVisualizationOpacity = value; }
        float IScene.TouchScreenWidgetMaxWorldSizeParameter { get => TouchScreenWidgetMaxWorldSizeParameter; set => TouchScreenWidgetMaxWorldSizeParameter = value; }
        float IScene.TouchScreenWidgetDrawReductionFactor { get => TouchScreenWidgetDrawReductionFactor; set => TouchScreenWidgetDrawReductionFactor = value; }

        float IScene.TouchScreenWidgetModePixelSize { get => TouchScreenWidgetModePixelSize; set => TouchScreenWidgetModePixelSize = value; }
        /// <summary>
        /// Read-only here, unlike the pixel size and the mode around it, which are both writable.
        /// Callers can query whether the widget mode is currently on, but they control it only
        /// through the mode and size settings.
        /// </summary>
        bool IScene.TouchScreenWidgetModeEnabledNow { get => TouchScreenWidgetModeEnabledNow; }
        int IScene.TouchScreenWidgetMode { get => TouchScreenWidgetMode; set => TouchScreenWidgetMode = value; }
        /// <summary>
        /// Read-only count of fingers touching the screen, as reported by the class. Callers can
        /// poll it but cannot reset it through this property.
        /// </summary>
        int IScene.TouchScreenFingersOnScreenCountRightNow { get => TouchScreenFingersOnScreenCountRightNow; }

        /// <summary>
        /// The two rotation speed factors, the smoothing time and the flags integer on the
        /// following lines are all forwarded unchanged. Any interpretation of the flag bits happens
        /// in the class, not here.
        /// </summary>
        float IScene.TouchScreenThreeFingerRotationSpeedFactorZ { get => TouchScreenThreeFingerRotationSpeedFactorZ; set => TouchScreenThreeFingerRotationSpeedFactorZ = value; }
        float IScene.TouchScreenThreeFingerRotationSpeedFactorXY { get => TouchScreenThreeFingerRotationSpeedFactorXY; set => TouchScreenThreeFingerRotationSpeedFactorXY = value; }
        int IScene.TouchScreenThreeFingerRotationSmoothTime { get => TouchScreenThreeFingerRotationSmoothTime; set => TouchScreenThreeFingerRotationSmoothTime = value; }
        int IScene.TouchScreenThreeFingerRotationFlags { get => TouchScreenThreeFingerRotationFlags; set => TouchScreenThreeFingerRotationFlags = value; }

        bool IScene.TouchScreenOneFingerRotationMode { get => TouchScreenOneFingerRotationMode; set => TouchScreenOneFingerRotationMode = value; }
        int IScene.TouchScreenFreeformSingleFingerDelay { get => TouchScreenFreeformSingleFingerDelay; set => TouchScreenFreeformSingleFingerDelay = value; }

        /// <summary>
        /// The last-used value can only be read through IScene, while the used-once flag on the
        /// next line can also be written. A caller can therefore clear or set that flag without
        /// touching the stored time value.
        /// </summary>
        ulong IScene.TouchScreenWasUsedLastTimeValue { get => TouchScreenWasUsedLastTimeValue; }
        bool IScene.TouchScreenWasUsedOnceSinceStart { get => TouchScreenWasUsedOnceSinceStart; set => TouchScreenWasUsedOnceSinceStart = value; }
        int IScene.TouchScreenButtonVisibilityByDefault { get => TouchScreenButtonVisibilityByDefault; set => TouchScreenButtonVisibilityByDefault = value; }
        int IScene.TouchScreenMouseMoveInvokeTimeSteps { get => TouchScreenMouseMoveInvokeTimeSteps; set => TouchScreenMouseMoveInvokeTimeSteps = value; }

        bool IScene.TouchScreenInitWithFineTouch { get => TouchScreenInitWithFineTouch; set => TouchScreenInitWithFineTouch = value; }
        bool IScene.TouchScreenInitWithWantPalm { get => TouchScreenInitWithWantPalm; set => TouchScreenInitWithWantPalm = value; }
        bool IScene.TouchScreenShowRulerWithTwoFingers { get => TouchScreenShowRulerWithTwoFingers; set => TouchScreenShowRulerWithTwoFingers = value; }

        /// <summary>
        /// Like the touch pad setting, this is an int rather than a bool and is forwarded without
        /// checks. The class property alone defines its valid range.
        /// </summary>
        int IScene.TouchScreenEnabled { get => TouchScreenEnabled; set => TouchScreenEnabled = value; }

        PolygonSelectionMode IScene.PolygonSelectionMode { get => PolygonSelectionMode; set => PolygonSelectionMode = value; }
        /// <summary>
        /// The settings object is exchanged as is: the getter returns whatever the class property
        /// returns, and the setter hands the caller's object to it. No copy is made in this file.
        /// </summary>
        ViewerRendererSettings IScene.ViewerRendererSettingsForThisViewer { get => ViewerRendererSettingsForThisViewer; set => ViewerRendererSettingsForThisViewer = value; }
        /// <summary>
        /// Nullable and read-only. A null result is passed straight through, so callers must handle
        /// null separately from true and false.
        /// </summary>
        bool? IScene.HasShaderSupport { get => HasShaderSupport; }
        int IScene.TransparencyMode { get => TransparencyMode; set => TransparencyMode = value; }

        /// <summary>
        /// Read-only. Callers can see the sample count in use but cannot change it through IScene.
        /// </summary>
        int IScene.AntiAliasingSampleCount { get => AntiAliasingSampleCount; }

        double IScene.ViewAxisRotationAreaSize { get => ViewAxisRotationAreaSize; set => ViewAxisRotationAreaSize = value; }
        int IScene.ShowViewAxisRotationArea { get => ShowViewAxisRotationArea; set => ShowViewAxisRotationArea = value; }
        bool IScene.DicomSupported { get => DicomSupported; }
        /// <summary>
        /// The kiosk speed, start time, running flag and mode on the following lines are all
        /// readable and writable through IScene. This lets callers adjust the animation and its
        /// start time directly.
        /// </summary>
        double IScene.KioskModeRotationAngleSpeed { get => KioskModeRotationAngleSpeed; set => KioskModeRotationAngleSpeed = value; }
        ulong IScene.KioskModeAnimationStartMS { get => KioskModeAnimationStartMS; set => KioskModeAnimationStartMS = value; }
        int IScene.KioskModeAnimationRunning { get => KioskModeAnimationRunning; set => KioskModeAnimationRunning = value; }
        int IScene.KioskMode { get => KioskMode; set => KioskMode = value; }

        int IScene.ViewerSharingChildrenAutoEnforceDrawMode { get => ViewerSharingChildrenAutoEnforceDrawMode; set => ViewerSharingChildrenAutoEnforceDrawMode = value; }
        /// <summary>
        /// Only a getter is declared, so callers cannot replace the list through IScene. The object
        /// the class property returns is handed out without a copy being made here.
        /// </summary>
        List<Viewer> IScene.ViewerSharingChildren { get => ViewerSharingChildren; }
        /// <summary>
        /// The parent can be both read and assigned through IScene. Assigning a viewer or null is
        /// passed straight to the class property.
        /// </summary>
        Viewer IScene.ViewerSharingParent { get => ViewerSharingParent; set => ViewerSharingParent = value; }

        bool IScene.ViewerInputFocus { get => ViewerInputFocus; set => ViewerInputFocus = value; }

        /// <summary>
        /// All three arguments are passed on unchanged, including a possibly null onlyConsiderThese
        /// collection. Whatever box the class computes is returned as is.
        /// </summary>
        ABox3 IScene.DetermineSceneBox(IEnumerable<ViewerObject> onlyConsiderThese, bool onlyViewerObjectsWithTriangles, bool considerOnlyVisible)
        {
            return DetermineSceneBox(onlyConsiderThese, onlyViewerObjectsWithTriangles, considerOnlyVisible);
        }

        /// <summary>
        /// The step counts and background colour reach the class method without validation. Zero or
        /// negative step counts are left for that method to handle.
        /// </summary>
        Image IScene.ScreenshotHuge(int nStepsX, int nStepsY, Color backColor)
        {
            return ScreenshotHuge(nStepsX, nStepsY, backColor);
        }

        #region Control

        /// <summary>
        /// From here to the end of the Control regions, every call goes through base. base binds to
        /// the inherited implementation at compile time, so an override declared in Scene itself is
        /// skipped, while an override in Viewer or an ancestor still runs.
        /// </summary>
        object IScene.GetLifetimeService()
        {
            return base.GetLifetimeService();
        }

        void IScene.ResetBindings()
        {
            base.ResetBindings();
        }

        /// <summary>
        /// Control.BeginInvoke queues the delegate to run on the thread that owns the control's
        /// window handle and returns at once. The handle must already exist for this to work.
        /// </summary>
        IAsyncResult IScene.BeginInvoke(Delegate method)
        {
            return base.BeginInvoke(method);
        }



        /// <summary>
        /// Changes only this control's z-order among its siblings in the parent's control
        /// collection. Its size and position are not affected.
        /// </summary>
        void IScene.BringToFront()
        {
            base.BringToFront();
        }

        bool IScene.Contains(Control ctl)
        {
            return base.Contains(ctl);
        }

        /// <summary>
        /// The Graphics object returned by Control.CreateGraphics belongs to the caller, who must
        /// dispose it. Drawing on it is not kept and disappears at the next repaint.
        /// </summary>
        Graphics IScene.CreateGraphics()
        {
            return base.CreateGraphics();
        }

        /// <summary>
        /// Forces creation of the control and its children if that has not already happened.
        /// Handle-dependent calls such as BeginInvoke rely on this step.
        /// </summary>
        void IScene.CreateControl()
        {
            base.CreateControl();
        }

        /// <summary>
        /// Control.DoDragDrop runs a modal drag loop and returns only when the drop completes or is
        /// cancelled. The result reports which of the allowed effects actually happened.
        /// </summary>
        DragDropEffects IScene.DoDragDrop(object data, DragDropEffects allowedEffects)
        {
            return base.DoDragDrop(data, allowedEffects);
        }

        /// <summary>
        /// Renders the control into the caller's bitmap at targetBounds. The caller keeps ownership
        /// of the bitmap.
        /// </summary>
        void IScene.DrawToBitmap(Bitmap bitmap, Rectangle targetBounds)
        {
            base.DrawToBitmap(bitmap, targetBounds);
        }

        Form IScene.FindForm()
        {
            return base.FindForm();
        }

        /// <summary>
        /// Control.Focus returns whether focus was obtained, but the interface method is void. That
        /// result is therefore discarded, and callers must check focus some other way.
        /// </summary>
        void IScene.Focus()
        {
            base.Focus();
        }

        /// <summary>
        /// The skipValue flags decide which children are ignored, for example invisible or disabled
        /// ones. The overload below passes the point alone and lets the base apply its default skip
        /// rule.
        /// </summary>
        Control IScene.GetChildAtPoint(Point pt, GetChildAtPointSkip skipValue)
        {
            return base.GetChildAtPoint(pt, skipValue);
        }
        Control IScene.GetChildAtPoint(Point pt)
        {
            return base.GetChildAtPoint(pt);
        }

        /// <summary>
        /// Walks up from this control to the nearest container control. The result is returned as
        /// is.
        /// </summary>
        IContainerControl IScene.GetContainerControl()
        {
            return base.GetContainerControl();
        }

        Control IScene.GetNextControl(Control ctl, bool forward)
        {
            return base.GetNextControl(ctl, forward);
        }

        void IScene.Hide()
        {
            base.Hide();
        }

        void IScene.Invalidate(Region region)
        {
            base.Invalidate(region);
        }

        void IScene.Invalidate(Region region, bool invalidateChildren)
        {
            base.Invalidate(region, invalidateChildren);
        }

        void IScene.Invalidate()
        {
            base.Invalidate();
        }

        /// <summary>
        /// When invalidateChildren is true, child controls inside the area are also marked for
        /// repainting.
        /// </summary>
        void IScene.Invalidate(bool invalidateChildren)
        {
            base.Invalidate(invalidateChildren);
        }

        void IScene.Invalidate(Rectangle rc)
        {
            base.Invalidate(rc);
        }

        void IScene.Invalidate(Rectangle rc, bool invalidateChildren)
        {
            base.Invalidate(rc, invalidateChildren);
        }

        /// <summary>
        /// Unlike BeginInvoke above, Control.Invoke blocks the calling thread until the delegate
        /// has run on the control's thread, then returns the delegate's return value.
        /// </summary>
        object IScene.Invoke(Delegate method)
        {
            return base.Invoke(method);
        }

        /// <summary>
        /// Scales a value from 96 DPI logical units to the control's current DPI. For example, at
        /// 144 DPI a logical 10 becomes 10 × 144 / 96 = 15 device pixels. The Size overload below
        /// applies the same factor to width and height.
        /// </summary>
        int IScene.LogicalToDeviceUnits(int value)
        {
            return base.LogicalToDeviceUnits(value);
        }

        Size IScene.LogicalToDeviceUnits(Size value)
        {
            return base.LogicalToDeviceUnits(value);
        }

        /// <summary>
        /// The bitmap is passed by ref, so the caller's variable may afterwards point to a new,
        /// rescaled bitmap rather than the one passed in.
        /// </summary>
        void IScene.ScaleBitmapLogicalToDevice(ref Bitmap logicalBitmap)
        {
            base.ScaleBitmapLogicalToDevice(ref logicalBitmap);
        }

        /// <summary>
        /// Runs layout immediately. The second overload names the affected control and property so
        /// that layout logic can see what triggered it.
        /// </summary>
        void IScene.PerformLayout()
        {
            base.PerformLayout();
        }

        void IScene.PerformLayout(Control affectedControl, string affectedProperty)
        {
            base.PerformLayout(affectedControl, affectedProperty);
        }

        /// <summary>
        /// Converts between screen and client coordinates. For example, with the client area's
        /// top-left at screen point (100, 50), PointToClient of (130, 70) gives (30, 20), and
        /// PointToScreen of (30, 20) gives (130, 70) back.
        /// </summary>
        Point IScene.PointToClient(Point p)
        {
            return base.PointToClient(p);
        }

        Point IScene.PointToScreen(Point p)
        {
            return base.PointToScreen(p);
        }

        /// <summary>
        /// The message is passed by ref to the base, so any change the base makes to it is visible
        /// to the caller after return.
        /// </summary>
        PreProcessControlState IScene.PreProcessControlMessage(ref System.Windows.Forms.Message msg)
        {
            return base.PreProcessControlMessage(ref msg);
        }

        /// <summary>
        /// Hands the message to the default window procedure, again by ref, so results written into
        /// the message reach the caller.
        /// </summary>
        void IScene.DefWndProc(ref System.Windows.Forms.Message msg)
        {
            base.DefWndProc(ref msg);
        }

        /// <summary>
        /// The rectangle versions apply the same offset as the point conversions above to the
        /// rectangle's location. Its size is unchanged.
        /// </summary>
        Rectangle IScene.RectangleToClient(Rectangle r)
        {
            return base.RectangleToClient(r);
        }

        Rectangle IScene.RectangleToScreen(Rectangle r)
        {
            return base.RectangleToScreen(r);
        }

        void IScene.ResumeLayout()
        {
            base.ResumeLayout();
        }

        void IScene.ResumeLayout(bool performLayout)
        {
            base.ResumeLayout(performLayout);
        }

        /// <summary>
        /// The three Scale overloads resize the control and its children. A single ratio scales
        /// both axes by the same amount, while the other two take separate x and y factors.
        /// </summary>
        void IScene.Scale(float ratio)
        {
            base.Scale(ratio);
        }

        void IScene.Scale(float dx, float dy)
        {
            base.Scale(dx, dy);
        }

        void IScene.Scale(SizeF factor)
        {
            base.Scale(factor);
        }

        void IScene.Select()
        {
            base.Select();
        }

        /// <summary>
        /// Returns whether another control was activated. The flags decide the direction of the
        /// search, whether only tab stops count, whether nested children are searched, and whether
        /// the search wraps around at the end.
        /// </summary>
        bool IScene.SelectNextControl(Control ctl, bool forward, bool tabStopOnly, bool nested, bool wrap)
        {
            return base.SelectNextControl(ctl, forward, tabStopOnly, nested, wrap);
        }

        void IScene.SendToBack()
        {
            base.SendToBack();
        }

        void IScene.SetBounds(int x, int y, int width, int height)
        {
            base.SetBounds(x, y, width, height);
        }

        /// <summary>
        /// The specified flags choose which of the four values are applied. For example,
        /// BoundsSpecified.Width changes only the width and ignores x, y and height.
        /// </summary>
        void IScene.SetBounds(int x, int y, int width, int height, BoundsSpecified specified)
        {
            base.SetBounds(x, y, width, height, specified);
        }

        void IScene.Show()
        {
            base.Show();
        }

        void IScene.SuspendLayout()
        {
            base.SuspendLayout();
        }

        /// <summary>
        /// Synchronously paints any area already invalidated instead of waiting for the message
        /// loop. If nothing is invalid, nothing is painted.
        /// </summary>
        void IScene.Update()
        {
            base.Update();
        }

        /// <summary>
        /// Restores the IME mode to its default value.
        /// </summary>
        void IScene.ResetImeMode()
        {
            base.ResetImeMode();
        }

        #region Control Events

        /// <internalonly/>
        event EventHandler IScene.AutoSizeChanged
        {
            // Each event below forwards add and remove to the base event of the same name. A
            // handler attached through IScene therefore joins the same invocation list as one
            // attached to the control directly, and it can be detached through either reference.
            add
            {
                base.AutoSizeChanged += value;
            }
            remove
            {
                base.AutoSizeChanged -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.BackColorChanged
        {
            add
            {
                base.BackColorChanged += value;
            }
            remove
            {
                base.BackColorChanged -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.BackgroundImageChanged
        {
            add
            {
                base.BackgroundImageChanged += value;
            }
            remove
            {
                base.BackgroundImageChanged -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.BackgroundImageLayoutChanged
        {
            add
            {
                base.BackgroundImageLayoutChanged += value;
            }
            remove
            {
                base.BackgroundImageLayoutChanged -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.BindingContextChanged
        {
            add
            {
                base.BindingContextChanged += value;
            }
            remove
            {
                base.BindingContextChanged -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.CausesValidationChanged
        {
            add
            {
                base.CausesValidationChanged += value;
            }
            remove
            {
                base.CausesValidationChanged -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.ClientSizeChanged
        {
            add
            {
                base.ClientSizeChanged += value;
            }
            remove
            {
                base.ClientSizeChanged -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.ContextMenuStripChanged
        {
            add
            {
                base.ContextMenuStripChanged += value;
            }
            remove
            {
                base.ContextMenuStripChanged -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.CursorChanged
        {
            add
            {
                base.CursorChanged += value;
            }
            remove
            {
                base.CursorChanged -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.DockChanged
        {
            add
            {
                base.DockChanged += value;
            }
            remove
            {
                base.DockChanged -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.EnabledChanged
        {
            add
            {
                base.EnabledChanged += value;
            }
            remove
            {
                base.EnabledChanged -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.FontChanged
        {
            add
            {
                base.FontChanged += value;
            }
            remove
            {
                base.FontChanged -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.ForeColorChanged
        {
            add
            {
                base.ForeColorChanged += value;
            }
            remove
            {
                base.ForeColorChanged -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.LocationChanged
        {
            add
            {
                base.LocationChanged += value;
            }
            remove
            {
                base.LocationChanged -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.MarginChanged
        {
            add
            {
                base.MarginChanged += value;
            }
            remove
            {
                base.MarginChanged -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.RegionChanged
        {
            add
            {
                base.RegionChanged += value;
            }
            remove
            {
                base.RegionChanged -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.RightToLeftChanged
        {
            add
            {
                base.RightToLeftChanged += value;
            }
            remove
            {
                base.RightToLeftChanged -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.SizeChanged
        {
            add
            {
                base.SizeChanged += value;
            }
            remove
            {
                base.SizeChanged -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.TabIndexChanged
        {
            add
            {
                base.TabIndexChanged += value;
            }
            remove
            {
                base.TabIndexChanged -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.TabStopChanged
        {
            add
            {
                base.TabStopChanged += value;
            }
            remove
            {
                base.TabStopChanged -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.TextChanged
        {
            add
            {
                base.TextChanged += value;
            }
            remove
            {
                base.TextChanged -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.VisibleChanged
        {
            add
            {
                base.VisibleChanged += value;
            }
            remove
            {
                base.VisibleChanged -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.Click
        {
            add
            {
                base.Click += value;
            }
            remove
            {
                base.Click -= value;
            }
        }

        /// <internalonly/>
        event ControlEventHandler IScene.ControlAdded
        {
            add
            {
                base.ControlAdded += value;
            }
            remove
            {
                base.ControlAdded -= value;
            }
        }

        /// <internalonly/>
        event ControlEventHandler IScene.ControlRemoved
        {
            add
            {
                base.ControlRemoved += value;
            }
            remove
            {
                base.ControlRemoved -= value;
            }
        }

        /// <internalonly/>
        event DragEventHandler IScene.DragDrop
        {
            // Windows Forms raises the drag events only when the control's AllowDrop property is
            // true. Subscribing through IScene alone does not enable dropping.
            add
            {
                base.DragDrop += value;
            }
            remove
            {
                base.DragDrop -= value;
            }
        }

        /// <internalonly/>
        event DragEventHandler IScene.DragEnter
        {
            add
            {
                base.DragEnter += value;
            }
            remove
            {
                base.DragEnter -= value;
            }
        }

        /// <internalonly/>
        event DragEventHandler IScene.DragOver
        {
            add
            {
                base.DragOver += value;
            }
            remove
            {
                base.DragOver -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.DragLeave
        {
            add
            {
                base.DragLeave += value;
            }
            remove
            {
                base.DragLeave -= value;
            }
        }

        /// <internalonly/>
        event GiveFeedbackEventHandler IScene.GiveFeedback
        {
            add
            {
                base.GiveFeedback += value;
            }
            remove
            {
                base.GiveFeedback -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.HandleCreated
        {
            add
            {
                base.HandleCreated += value;
            }
            remove
            {
                base.HandleCreated -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.HandleDestroyed
        {
            add
            {
                base.HandleDestroyed += value;
            }
            remove
            {
                base.HandleDestroyed -= value;
            }
        }
        /// <internalonly/>
        event HelpEventHandler IScene.HelpRequested
        {
            add
            {
                base.HelpRequested += value;
            }
            remove
            {
                base.HelpRequested -= value;
            }
        }

        /// <internalonly/>
        event InvalidateEventHandler IScene.Invalidated
        {
            add
            {
                base.Invalidated += value;
            }
            remove
            {
                base.Invalidated -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.PaddingChanged
        {
            add
            {
                base.PaddingChanged += value;
            }
            remove
            {
                base.PaddingChanged -= value;
            }
        }

        /// <internalonly/>
        event PaintEventHandler IScene.Paint
        {
            // Handlers run during painting, after the base class has processed the paint message.
            // They receive the Graphics object for the area being repainted.
            add
            {
                base.Paint += value;
            }
            remove
            {
                base.Paint -= value;
            }
        }

        /// <internalonly/>
        event QueryContinueDragEventHandler IScene.QueryContinueDrag
        {
            add
            {
                base.QueryContinueDrag += value;
            }
            remove
            {
                base.QueryContinueDrag -= value;
            }
        }

        /// <internalonly/>
        event QueryAccessibilityHelpEventHandler IScene.QueryAccessibilityHelp
        {
            add
            {
                base.QueryAccessibilityHelp += value;
            }
            remove
            {
                base.QueryAccessibilityHelp -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.DoubleClick
        {
            add
            {
                base.DoubleClick += value;
            }
            remove
            {
                base.DoubleClick -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.Enter
        {
            add
            {
                base.Enter += value;
            }
            remove
            {
                base.Enter -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.GotFocus
        {
            add
            {
                base.GotFocus += value;
            }
            remove
            {
                base.GotFocus -= value;
            }
        }

        event KeyEventHandler IScene.KeyDown
        {
            add
            {
                base.KeyDown += value;
            }
            remove
            {
                base.KeyDown -= value;
            }
        }

        /// <internalonly/>
        event KeyPressEventHandler IScene.KeyPress
        {
            add
            {
                base.KeyPress += value;
            }
            remove
            {
                base.KeyPress -= value;
            }
        }

        /// <internalonly/>
        event KeyEventHandler IScene.KeyUp
        {
            add
            {
                base.KeyUp += value;
            }
            remove
            {
                base.KeyUp -= value;
            }
        }

        /// <internalonly/>
        event LayoutEventHandler IScene.Layout
        {
            add
            {
                base.Layout += value;
            }
            remove
            {
                base.Layout -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.Leave
        {
            add
            {
                base.Leave += value;
            }
            remove
            {
                base.Leave -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.LostFocus
        {
            add
            {
                base.LostFocus += value;
            }
            remove
            {
                base.LostFocus -= value;
            }
        }

        /// <internalonly/>
        event MouseEventHandler IScene.MouseClick
        {
            add
            {
                base.MouseClick += value;
            }
            remove
            {
                base.MouseClick -= value;
            }
        }

        /// <internalonly/>
        event MouseEventHandler IScene.MouseDoubleClick
        {
            add
            {
                base.MouseDoubleClick += value;
            }
            remove
            {
                base.MouseDoubleClick -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.MouseCaptureChanged
        {
            add
            {
                base.MouseCaptureChanged += value;
            }
            remove
            {
                base.MouseCaptureChanged -= value;
            }
        }


        /// <internalonly/>
        event MouseEventHandler IScene.MouseDown
        {
            add
            {
                base.MouseDown += value;
            }
            remove
            {
                base.MouseDown -= value;
            }
        }


        /// <internalonly/>
        event EventHandler IScene.MouseEnter
        {
            add
            {
                base.MouseEnter += value;
            }
            remove
            {
                base.MouseEnter -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.MouseLeave
        {
            add
            {
                base.MouseLeave += value;
            }
            remove
            {
                base.MouseLeave -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.DpiChangedBeforeParent
        {
            // These two DPI events are forwarded like the rest. They let IScene holders react when
            // the control's DPI changes, before or after its parent has handled the change.
            add
            {
                base.DpiChangedBeforeParent += value;
            }
            remove
            {
                base.DpiChangedBeforeParent -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.DpiChangedAfterParent
        {
            add
            {
                base.DpiChangedAfterParent += value;
            }
            remove
            {
                base.DpiChangedAfterParent -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.MouseHover
        {
            add
            {
                base.MouseHover += value;
            }
            remove
            {
                base.MouseHover -= value;
            }
        }

        /// <internalonly/>
        event MouseEventHandler IScene.MouseMove
        {
            // Handlers receive client-area coordinates in MouseEventArgs, which can be turned into
            // screen coordinates with PointToScreen above.
            add
            {
                base.MouseMove += value;
            }
            remove
            {
                base.MouseMove -= value;
            }
        }

        /// <internalonly/>
        event MouseEventHandler IScene.MouseUp
        {
            add
            {
                base.MouseUp += value;
            }
            remove
            {
                base.MouseUp -= value;
            }
        }

        /// <internalonly/>
        event MouseEventHandler IScene.MouseWheel
        {
            add
            {
                base.MouseWheel += value;
            }
            remove
            {
                base.MouseWheel -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.Move
        {
            add
            {
                base.Move += value;
            }
            remove
            {
                base.Move -= value;
            }
        }

        /// <internalonly/>
        event PreviewKeyDownEventHandler IScene.PreviewKeyDown
        {
            add
            {
                base.PreviewKeyDown += value;
            }
            remove
            {
                base.PreviewKeyDown -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.Resize
        {
            add
            {
                base.Resize += value;
            }
            remove
            {
                base.Resize -= value;
            }
        }

        /// <internalonly/>
        event UICuesEventHandler IScene.ChangeUICues
        {
            add
            {
                base.ChangeUICues += value;
            }
            remove
            {
                base.ChangeUICues -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.StyleChanged
        {
            add
            {
                base.StyleChanged += value;
            }
            remove
            {
                base.StyleChanged -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.SystemColorsChanged
        {
            add
            {
                base.SystemColorsChanged += value;
            }
            remove
            {
                base.SystemColorsChanged -= value;
            }
        }

        /// <internalonly/>
        event CancelEventHandler IScene.Validating
        {
            add
            {
                base.Validating += value;
            }
            remove
            {
                base.Validating -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.Validated
        {
            add
            {
                base.Validated += value;
            }
            remove
            {
                base.Validated -= value;
            }
        }
        /// <internalonly/>
        event EventHandler IScene.ParentChanged
        {
            add
            {
                base.ParentChanged += value;
            }
            remove
            {
                base.ParentChanged -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.ImeModeChanged
        {
            add
            {
                base.ImeModeChanged += value;
            }
            remove
            {
                base.ImeModeChanged -= value;
            }
        }

        #endregion

        #region ScrollableControl

        /// <internalonly/>
        void IScene.ScrollControlIntoView(Control activeControl)
        {
            // Scrolls this scrollable control so that the given child becomes visible. The scroll
            // logic is entirely in the base.
            base.ScrollControlIntoView(activeControl);
        }

        /// <internalonly/>
        void IScene.SetAutoScrollMargin(int x, int y)
        {
            // Sets the auto-scroll margin to the given x and y values. The base decides which
            // values are accepted.
            base.SetAutoScrollMargin(x, y);
        }
        #endregion

        #region ScrollableControl Events

        /// <internalonly/>
        event ScrollEventHandler IScene.Scroll
        {
            // Raised when the base scrollable control scrolls. ScrollEventArgs carry the old and
            // new scroll values.
            add
            {
                base.Scroll += value;
            }
            remove
            {
                base.Scroll -= value;
            }
        }

        #endregion

        #region ContainerControl

        /// <internalonly/>
        void IScene.PerformAutoScale()
        {
            // Applies automatic scaling to this container and its children in the base
            // implementation.
            base.PerformAutoScale();
        }

        /// <internalonly/>
        bool IScene.Validate()
        {
            // Returns false when validation is cancelled, for example by a Validating handler. The
            // overload below also takes the AutoValidate setting into account when
            // checkAutoValidate is true.
            return base.Validate();
        }

        /// <internalonly/>
        bool IScene.Validate(bool checkAutoValidate)
        {
            return base.Validate(checkAutoValidate);
        }

        #endregion

        #region ContainerControl Events

        /// <internalonly/>
        event EventHandler IScene.AutoValidateChanged
        {
            add
            {
                base.AutoValidateChanged += value;
            }
            remove
            {
                base.AutoValidateChanged -= value;
            }
        }

        /// <internalonly/>
        event EventHandler IScene.Load
        {
            // Raised by the base user control before it is shown for the first time. Handlers
            // attached through IScene share that single notification with other subscribers.
            add
            {
                base.Load += value;
            }
            remove
            {
                base.Load -= value;
            }
        }

        #endregion

        #endregion
        /// <summary>
        /// From here on the calls drop base again and bind to the class's own methods, or to
        /// inherited ones. An unqualified call cannot resolve to these explicit implementations, so
        /// none of them loops back into itself.
        /// </summary>
        void IScene.InvokeOnViewerInitializationStateChanged(OnViewerInitializationState stateChange)
        {
            InvokeOnViewerInitializationStateChanged(stateChange);
        }
        /// <summary>
        /// Both four-component vectors are forwarded in the same order. Their meaning is defined by
        /// the class method.
        /// </summary>
        void IScene.SetRenderingOffset(Vec4 rect, Vec4 localRect)
        {
            SetRenderingOffset(rect, localRect);
        }
        /// <summary>
        /// The int returned by each of the enforce-draw methods below comes back from the class
        /// method unchanged. The mode argument is forwarded without checks.
        /// </summary>
        int IScene.ViewerSharingChildrenEnforceDraw(int mode)
        {
            return ViewerSharingChildrenEnforceDraw(mode);
        }
        int IScene.ViewerSharingChildrenEnforceDrawNow()
        {
            return ViewerSharingChildrenEnforceDrawNow();
        }
        int IScene.ViewerSharingChildrenEnforceDrawSoon()
        {
            return ViewerSharingChildrenEnforceDrawSoon();
        }
        int IScene.ViewerSharingChildrenEnforceDrawLater()
        {
            return ViewerSharingChildrenEnforceDrawLater();
        }
        /// <summary>
        /// Lets an IScene holder store the current view as the kiosk default, using the class
        /// method.
        /// </summary>
        void IScene.SetKioskModeDefaultViewToCurrentView()
        {
            SetKioskModeDefaultViewToCurrentView();
        }

        /// <summary>
        /// These InvokeOn methods let code holding only an IScene run the class's notification
        /// methods. The arguments, such as rvFreeform and forcedStop, are forwarded exactly as
        /// given.
        /// </summary>
        void IScene.InvokeOnViewerCameraChangedByUserInput()
        {
            InvokeOnViewerCameraChangedByUserInput();
        }
        void IScene.InvokeOnViewerDrawingAfterInput()
        {
            InvokeOnViewerDrawingAfterInput();
        }
        void IScene.InvokeOnViewerDrawingAfterFreeform(RetVal rvFreeform)
        {
            InvokeOnViewerDrawingAfterFreeform(rvFreeform);
        }
        void IScene.InvokeOnViewerAnimateFinished(bool forcedStop)
        {
            InvokeOnViewerAnimateFinished(forcedStop);
        }
        void IScene.InvokeOnViewerDrawingViewChanged()
        {
            InvokeOnViewerDrawingViewChanged();
        }
        /// <summary>
        /// The moved object, the matrix and the optional originally moved object are passed through
        /// in the same order.
        /// </summary>
        void IScene.InvokeOnViewerFreeformMovement(ViewerObject vobj, Matrix4 mat, ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent)
        {
            InvokeOnViewerFreeformMovement(vobj, mat, vobjThatWasOriginallyMovedByMouseIfDifferent);
        }
        /// <summary>
        /// cancelFreeform is passed by ref all the way through. Any value the class method stores
        /// in it is visible to the caller after return, so the caller should read it before going
        /// on.
        /// </summary>
        void IScene.InvokeOnViewerFreeformMovementBegin(ViewerObject vobj, ref bool cancelFreeform, ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent)
        {
            InvokeOnViewerFreeformMovementBegin(vobj, ref cancelFreeform, vobjThatWasOriginallyMovedByMouseIfDifferent);
        }
        /// <summary>
        /// Resets the stored touch-down finger data through the class method.
        /// </summary>
        void IScene.TouchScreenResetTouchDownFingerDataNow()
        {
            TouchScreenResetTouchDownFingerDataNow();
        }
        /// <summary>
        /// Returns the class method's bool answer unchanged.
        /// </summary>
        bool IScene.TouchScreenWM_MOUSEMOVE_IS_TOUCHSCREEN_EVENT()
        {
            return TouchScreenWM_MOUSEMOVE_IS_TOUCHSCREEN_EVENT();
        }
        /// <summary>
        /// Returns the world size the class computes for the given position. The position is passed
        /// by value.
        /// </summary>
        float IScene.GetTouchScreenWidgetModeWorldSize(Vec3 pos)
        {
            return GetTouchScreenWidgetModeWorldSize(pos);
        }
        /// <summary>
        /// Both colours are passed to the class method in the order given. Swapping them at the
        /// call site changes which value the class receives as each parameter.
        /// </summary>
        void IScene.SetTouchScreenButtonForegroundUntexturedColor(Color color, Color color2)
        {
            SetTouchScreenButtonForegroundUntexturedColor(color, color2);
        }
    }
}
