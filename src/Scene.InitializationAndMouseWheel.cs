using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DentalGUIHelper;
using Newtonsoft.Json;
using System.Reflection;

namespace EvreNor
{
    [Serializable]
    [DesignerCategory("code")]
    public partial class Scene : DentalBaseDotNet.Viewer, IScene, DentalBaseDotNet.IPartialViewerNativeSupplements
    {
        /// <summary>
        /// Saved view definitions that belong to this scene. They are serialized with it, are never
        /// left null after deserialization, and CustomViewsTransformByMatrix moves them together
        /// with the scene content.
        /// </summary>
        public List<DentalBaseDotNet.ViewDefinition> CustomViews = new List<DentalBaseDotNet.ViewDefinition>();
        /// <summary>
        /// Arrow objects added through AddDebugArrow. The list is created on the first call and
        /// locked while an arrow is appended.
        /// </summary>
        List<DentalBaseDotNet.ViewerObject> m_DebugArrows;
        /// <summary>
        /// One-shot redraw timer. Its Tag holds the last draw time, captured by EnforceDrawSoon
        /// before a draw was requested, and the tick handler compares that value against the
        /// current last draw time.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _sceneDirtyTimer;
        /// <summary>
        /// Backup redraw timer. Its Tag holds the UTC time it was started, and it forces the fast
        /// timer's tick once at least one full interval has passed since that time.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _sceneDirtyTimerSlowButHighPriority;

        private bool _TouchScreenButtonDescriptionFromFreeformSettings;
        private string _TouchScreenButton_LastShiftDescription;
        private string _TouchScreenButton_LastCtrlDescription;
        private bool? _SetTouchScreenButtonDescriptionWasWritten;
        private Dictionary<string, System.Drawing.Bitmap> _GenerateTouchScreenButtonImageCache;

        [NonSerialized]
        public System.Windows.FrameworkElement Background;

        /// <summary>
        /// Returns this instance typed as the base viewer class.
        /// </summary>
        public DentalBaseDotNet.Viewer Viewer
        {
            get 
            {
                return this;
            }
        }

        public override Cursor Cursor
        {
            // Reports the WinForms wait cursor while WPF's global override cursor is the wait or
            // app-starting cursor. WPF's Mouse is read only on the thread that owns the current
            // application's dispatcher. Scenes that are never shown, and calls from other threads,
            // get the base cursor without touching WPF. An exception is reported only when
            // CustomerID is 0 and is otherwise swallowed, and the getter falls back to the base
            // cursor.
            get
            {
                if (IsTemporaryOrBackgroundThreadSceneThatWillNeverBeShown) return base.Cursor;
                if (this.InvokeRequired) return base.Cursor;

                try
                {
                    if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher.CheckAccess())
                    {
                        if (System.Windows.Input.Mouse.OverrideCursor == System.Windows.Input.Cursors.Wait)
                        {
                            return Cursors.WaitCursor;
                        }

                        if (System.Windows.Input.Mouse.OverrideCursor == System.Windows.Input.Cursors.AppStarting)
                        {
                            return Cursors.WaitCursor;
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (DentalBaseDotNet.Viewer.CustomerID == 0)
                    {
                        DentalConfig.ErrorReporting.HandleException(ex); // Something really bad is wrong
                    }
                }

                return base.Cursor;
            }
            set
            {
                base.Cursor = value;
            }
        }

        /// <summary>
        /// Read from application settings on every access, so a changed setting takes effect on the
        /// next animation.
        /// </summary>
        public override int AnimateDefaultDuration { get { return Config.ApplicationSettings.AnimateViewTransitionDuration; } }
        /// <summary>
        /// A given value sets FixMouseCursorOnViewRotation to its negation, so true turns fixing
        /// off and false turns it on. Without a value, the flag is toggled.
        /// </summary>
        public void ToggleRemoteViewMode(bool? forceOnOff = null)
        {
            if (forceOnOff.HasValue) FixMouseCursorOnViewRotation = !forceOnOff.Value;
            else FixMouseCursorOnViewRotation = !FixMouseCursorOnViewRotation;
        }

        /// <summary>
        /// Copies touch and context-menu settings onto base-class properties before
        /// base.InitializeStart runs, so the base initialization sees them. Reading Handle to turn
        /// off tablet gestures creates the window handle if it does not exist yet.
        /// </summary>
        public override void InitializeStart()
        {
            if (Config.ApplicationSettings.TouchScreenViewerDisableWindowsTabletTouchGestures)
            {
                DentalGUIHelper.WindowCommands.EnableTabletGestures(Handle, false);
            }

            TouchScreenInitWithWantPalm = Config.ApplicationSettings.TouchScreenViewerWantPalm;
            TouchScreenInitWithFineTouch = Config.ApplicationSettings.TouchScreenViewerFineTouch;
            TouchScreenMouseMoveInvokeTimeSteps = Config.ApplicationSettings.TouchScreenMouseMoveInvokeTimeSteps;

            ShowContextMenuObjectTransparency_10Percent = Config.ApplicationSettings.ViewerShowContextMenuObjectTransparency_10Percent;
            ShowContextMenuObjectTransparency_90Percent = Config.ApplicationSettings.ViewerShowContextMenuObjectTransparency_90Percent;

            base.InitializeStart();
        }

        /// <summary>
        /// Stops both redraw timers before base teardown so no tick fires against a viewer that is
        /// being uninitialized. Any error while stopping is swallowed so that base.Uninitialize
        /// always runs.
        /// </summary>
        public override DentalBaseDotNet.RetVal Uninitialize()
        {
            try
            {
                if (_sceneDirtyTimer != null)
                {
                    _sceneDirtyTimer.Stop();
                }
                if (_sceneDirtyTimerSlowButHighPriority != null)
                {
                    _sceneDirtyTimerSlowButHighPriority.Stop();
                }
            }
            catch { }

            return base.Uninitialize();
        }

        /// <summary>
        /// Applies a transform mat, applied to the scene content, to every custom view. Each view
        /// matrix is left-multiplied by the inverse of mat and each view center is multiplied by
        /// mat. A matrix that is NaN or infinite, zero (which cannot be inverted) or the identity
        /// (which would change nothing) leaves all views as they are.
        /// </summary>
        public void CustomViewsTransformByMatrix(DentalBaseDotNet.Matrix4 mat)
        {
            if (CustomViews != null && CustomViews.Count > 0 && !mat.isNaN_Or_Infinity && !mat.isZero && !mat.isIdentity)
            {
                for (int i = 0; i < CustomViews.Count; i++)
                {
                    DentalBaseDotNet.ViewDefinition v = CustomViews[i];
                    v.ViewMatrix = mat.Inverse() * v.ViewMatrix;
                    v.ViewCenter = mat * v.ViewCenter;
                }
            }
        }

        /// <summary>
        /// Forwards to the full overload. Whether to zoom to the whole scene comes from the toolbar
        /// setting, and the remaining arguments are fixed.
        /// </summary>
        public void SetDefaultViewByAngleValue(double angle)
        {
            SetDefaultViewByAngleValue(angle, Config.ApplicationSettings.ToolbarShowDefaultViewsZoomsToFullScene, false, true, 0, null);
        }

        /// <summary>
        /// The slider driven by Shift plus the mouse wheel. It is stored through a weak wrapper so
        /// the scene does not hold the slider alive. The getter returns the wrapper's Target, or
        /// null if nothing was set, and assigning null clears it.
        /// </summary>
        public DentalGUIHelper.IValueSlider MouseWheelShiftSlider
        {
            get
            {
                if (_MouseWheelShiftSliderRef == null)
                    return null;

                return _MouseWheelShiftSliderRef.Target;
            }
            set
            {
                if (value == null)
                    _MouseWheelShiftSliderRef = null;
                else
                    _MouseWheelShiftSliderRef = new DentalBaseDotNet.WeakReferenceT<DentalGUIHelper.IValueSlider>(value);
            }
        }
        DentalBaseDotNet.WeakReferenceT<DentalGUIHelper.IValueSlider> _MouseWheelShiftSliderRef;

        /// <summary>
        /// The slider driven by Control plus the mouse wheel, held in a weak wrapper in the same
        /// way as the Shift slider.
        /// </summary>
        public DentalGUIHelper.IValueSlider MouseWheelControlSlider
        {
            get
            {
                if (_MouseWheelControlSliderRef == null)
                    return null;

                return _MouseWheelControlSliderRef.Target;
            }
            set
            {
                if (value == null)
                    _MouseWheelControlSliderRef = null;
                else
                    _MouseWheelControlSliderRef = new DentalBaseDotNet.WeakReferenceT<DentalGUIHelper.IValueSlider>(value);
            }
        }
        DentalBaseDotNet.WeakReferenceT<DentalGUIHelper.IValueSlider> _MouseWheelControlSliderRef;

        /// <summary>
        /// Walks up to the top-most WinForms parent. If that parent's runtime type name contains
        /// the internal adapter type that WindowsFormsHost uses, the private _host field is read
        /// through reflection. The method returns null when the scene is not hosted that way or
        /// when the reflection call throws.
        /// </summary>
        public System.Windows.Forms.Integration.WindowsFormsHost FindWindowsFormsHost()
        {
            Control p = Parent;
            while (p != null && p.Parent != null) p = p.Parent;
            if (p != null && p.GetType().ToString().Contains("System.Windows.Forms.Integration.WinFormsAdapter"))
            {
                try
                {
                    return typeof(System.Windows.Forms.Integration.WindowsFormsHost).Assembly.GetType("System.Windows.Forms.Integration.WinFormsAdapter").InvokeMember("_host", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, null, p, new object[] { }) as System.Windows.Forms.Integration.WindowsFormsHost;
                }
                catch (Exception) { }
            }
            return null;
        }

        /// <summary>
        /// The slider driven by Control plus Shift plus the mouse wheel. Scene_MouseWheelHandler
        /// falls back to the Control slider when this one is null.
        /// </summary>
        public DentalGUIHelper.IValueSlider MouseWheelControlAndShiftSlider
        {
            get
            {
                if (_MouseWheelControlAndShiftSliderRef == null)
                    return null;

                return _MouseWheelControlAndShiftSliderRef.Target;
            }
            set
            {
                if (value == null)
                    _MouseWheelControlAndShiftSliderRef = null;
                else
                    _MouseWheelControlAndShiftSliderRef = new DentalBaseDotNet.WeakReferenceT<DentalGUIHelper.IValueSlider>(value);
            }
        }
        DentalBaseDotNet.WeakReferenceT<DentalGUIHelper.IValueSlider> _MouseWheelControlAndShiftSliderRef;

        /// <summary>
        /// Static and shared by all viewers. The getter returns null when the viewer that last got
        /// mouse events is not a Scene.
        /// </summary>
        public static Scene LastSceneWithMouse
        {
            get { return DentalBaseDotNet.Viewer.ViewerWithLastMouseEvents as Scene; }
            set { DentalBaseDotNet.Viewer.ViewerWithLastMouseEvents = value; }
        }

        public const uint WM_MOUSEWHEEL = 0x020A;
        public const uint WM_LBUTTONDOWN = 0x0201;

        /// <summary>
        /// Maps the MK_* button bits of a wheel message's key-state word to WinForms buttons. For
        /// example, 0x0003 gives Left | Right and 0x0012 gives Right | Middle, while the Shift
        /// (0x0004) and Control (0x0008) bits are ignored.
        /// </summary>
        public static MouseButtons WndProcWParamToMouseButtons(uint wParam)
        {
            MouseButtons buttons = MouseButtons.None;
            if ((wParam & 0x0001) != 0) // wParam: MK_LBUTTON?
                buttons = buttons | System.Windows.Forms.MouseButtons.Left;
            if ((wParam & 0x0002) != 0) // wParam: MK_RBUTTON?
                buttons = buttons | System.Windows.Forms.MouseButtons.Right;
            if ((wParam & 0x0010) != 0) // wParam: MK_MBUTTON?
                buttons = buttons | System.Windows.Forms.MouseButtons.Middle;
            return buttons;
        }

        /// <summary>
        /// Returns the handle of the window under a screen point. Scene_MouseWheelHandler compares
        /// it with this scene's Handle to tell whether the cursor is over the scene.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr WindowFromPoint(DentalGUIHelper.POINT point);

        /// <summary>
        /// Message hook for a containing WPF window. The return value is always zero, and only
        /// setting handle to true tells the caller that the message was consumed. The scene handler
        /// is tried first with screen coordinates. When it does not take the event, the window is
        /// hit-tested at the cursor so a slider under it can get the wheel.
        /// </summary>
        public IntPtr WndProc_OfContainingWindowProcessMouseWheelOfSceneIfRequired(System.Windows.Window callerWindow, IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handle)
        {
            try
            {
                if (this is Scene scene)
                {
                    // Runs only when the scene will not get wheel input directly; otherwise the
                    // scene's own wheel handling deals with the event.
                    if (!scene.IsForegroundWindowAndWillReceiveMouseEventsDirectly)
                    {
                        // The low word of wParam holds the MK_* key and button flags, and the high
                        // word holds the signed wheel delta. Shifting right by 16 moves the high
                        // word down. For example, wParam 0x00780000 gives flags 0 and delta 120,
                        // one notch away from the user.
                        uint uwParam = (uint)(wParam.ToInt64() & 0xFFFF);
                        short wheelDelta = (short)((wParam.ToInt64() >> 16) & 0xFFFF);
                        // lParam packs the screen X in its low word and the screen Y in its high
                        // word, each signed. For example, 0x01F40064 gives X = 100 and Y = 500.
                        short pointX = (short)((lParam.ToInt64()) & 0xFFFF);
                        short pointY = (short)((lParam.ToInt64() / 65536) & 0xFFFF);

                        // A zero delta has nothing to scroll, so the message is left unhandled.
                        if (wheelDelta != 0)
                        {
                            // The result can be true, false or null, and only true marks the
                            // message as consumed. False and null both fall through to the
                            // hit-test fallback.
                            bool? processed = scene.Scene_MouseWheelHandler(scene, new System.Windows.Forms.MouseEventArgs(WndProcWParamToMouseButtons(uwParam), 0, pointX, pointY, wheelDelta), true);
                            if (processed == true)
                            {
                                handle = true;
                                return (IntPtr)0;
                            }
                            else
                            {
                                if (callerWindow != null)
                                {
                                    System.Windows.Window wnd = callerWindow;
                                    System.Windows.Media.HitTestResult hitRes;
                                    try
                                    {
                                        // PointFromScreen needs the window to be connected to a
                                        // presentation source. A window without one, or one that
                                        // is hidden or not hit-testable, yields no hit.
                                        if (System.Windows.PresentationSource.FromVisual(wnd) == null)
                                            hitRes = null;
                                        else if (wnd.Visibility == System.Windows.Visibility.Visible && wnd.IsVisible && wnd.IsHitTestVisible)
                                            hitRes = System.Windows.Media.VisualTreeHelper.HitTest(wnd, wnd.PointFromScreen(new System.Windows.Point(pointX, pointY)));
                                        else
                                            hitRes = null;
                                    }
                                    catch (Exception)
                                    {
                                        // Errors during hit testing end processing without marking
                                        // the message as handled.
                                        return (IntPtr)0;
                                    }
                                    // Only hits on UIElements count, and an element that is hidden
                                    // is treated as no hit.
                                    System.Windows.UIElement el = (hitRes == null ? null : hitRes.VisualHit) as System.Windows.UIElement;
                                    if (el != null)
                                    {
                                        if (el.Visibility != System.Windows.Visibility.Visible || !el.IsVisible)
                                            el = null;
                                        else if (el is System.Windows.Controls.Border)
                                        {
                                            // when only hit was window border then ignore this
                                            System.Windows.DependencyObject vParent = System.Windows.Media.VisualTreeHelper.GetParent(el as System.Windows.Media.Visual);
                                            // A Border whose direct visual parent is the window
                                            // itself is the window's outer frame, so a hit on it
                                            // is ignored.
                                            if (vParent != null && wnd == vParent)
                                                el = null;
                                        }
                                    }

                                    if (el != null && el != null)
                                    {
                                        // The hit element is used directly when it implements
                                        // IValueSlider. Otherwise the loop below walks the visual
                                        // tree up to its root and remembers the nearest Slider
                                        // ancestor. IValueSlider ancestors are not searched for.
                                        System.Windows.FrameworkElement fe = el as System.Windows.FrameworkElement;
                                        if (fe != null)
                                        {
                                            try
                                            {
                                                var valueSlider = fe as DentalGUIHelper.IValueSlider;
                                                var slider = fe as System.Windows.Controls.Slider;

                                                if (valueSlider == null)
                                                {
                                                    // The list keeps the chain from the hit element
                                                    // upward, and each step asks for the parent of the
                                                    // last entry. The loop stops when GetParent returns
                                                    // null at the root.
                                                    List<System.Windows.DependencyObject> controlsList = new List<System.Windows.DependencyObject>() { fe };
                                                    bool cancel = false;
                                                    while (!cancel)
                                                    {
                                                        System.Windows.DependencyObject DO = System.Windows.Media.VisualTreeHelper.GetParent(controlsList[controlsList.Count - 1]);
                                                        if (DO == null)
                                                            cancel = true;
                                                        else
                                                        {
                                                            controlsList.Add(DO);
                                                            if (slider == null)
                                                            {
                                                                if (DO is System.Windows.Controls.Slider)
                                                                    slider = DO as System.Windows.Controls.Slider;
                                                            }
                                                            cancel = false;
                                                        }
                                                    }
                                                }

                                                if (valueSlider != null)
                                                {
                                                    // A value slider that already has focus is left to
                                                    // its own input handling, and handle stays false.
                                                    if (valueSlider.IsFocused)
                                                    {
                                                        return (IntPtr)0;
                                                    }
                                                    // Only sliders that allow wheel input without focus
                                                    // are driven here. The inner slider element is
                                                    // focused, or the control itself when
                                                    // FocusActualSliderElement returns null. The delta
                                                    // is then fed into the slider's wheel handler and
                                                    // the message is marked as handled. An
                                                    // IsActualySliderElementFocused value of null counts
                                                    // as not focused.
                                                    if (valueSlider.AllowMouseWheelWithoutFocus)
                                                    {
                                                        if (!valueSlider.IsFocused && valueSlider.IsActualySliderElementFocused != true)
                                                        {
                                                            if (!valueSlider.FocusActualSliderElement().HasValue)
                                                                valueSlider.Focus();
                                                            valueSlider.ValueSlider_MouseWheel(valueSlider, new System.Windows.Input.MouseWheelEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, wheelDelta));
                                                            handle = true;
                                                            return (IntPtr)0;
                                                        }
                                                    }
                                                }
                                                else if (slider != null)
                                                {
                                                    // A plain WPF Slider only gets focus here, and
                                                    // handle stays false, so the message goes on to
                                                    // normal processing.
                                                    if (slider.IsFocused)
                                                    {
                                                        return (IntPtr)0;
                                                    }
                                                    slider.Focus();
                                                    return (IntPtr)0;
                                                }

                                            }
                                            catch (Exception) { }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            // Any exception in the hook is swallowed, and the message stays unhandled.
            return new IntPtr(0);
        }

        /// <summary>
        /// Returns true when the event was delivered to this scene or another one, null when the
        /// cursor is over another window and no scene there could take the event, and false
        /// otherwise. False is also returned after a modifier slider was driven, so
        /// ViewerDotNet_MouseWheel still passes the event to the base viewer.
        /// ViewerDotNet_MouseWheel treats null as handled, while the window hook treats only true
        /// as handled.
        /// </summary>
        private bool? Scene_MouseWheelHandler(object sender, MouseEventArgs e, bool eMouseCoordsAreInScreenCoordinates)
        {
            if (e != null && e.Delta != 0)
            {
                // The window check and redirection apply only to events sent by this scene itself
                // outside the D3D interop mode. Other events go straight to the modifier-slider
                // step.
                if (sender == this && !IsUsingD3DInterop)
                {
                    // The event is worked out in both screen and client coordinates, whichever one
                    // e carries, so the code below can use either.
                    var mouseCoordsInScreenSpace = eMouseCoordsAreInScreenCoordinates ? e.Location : PointToScreen(e.Location);
                    var mouseCoordsInClientSpace = eMouseCoordsAreInScreenCoordinates ? PointToClient(e.Location) : e.Location;
                    var windowHandle = WindowFromPoint(new POINT(mouseCoordsInScreenSpace.X, mouseCoordsInScreenSpace.Y));
                    // The cursor is over some other window, or over no window at all.
                    if (windowHandle.ToInt64() == 0L || windowHandle != Handle)
                    {
                        // redirect
                        try
                        {
                            var sceneOther = LastSceneWithMouse;
                            // The only candidate for a redirect is the scene that last had mouse
                            // events. It must be a different scene, be initialized and visible,
                            // and own the window under the cursor.
                            if (sceneOther != null && this != sceneOther && sceneOther.IsInitialized && sceneOther.Visible && sceneOther.Handle == windowHandle)
                            {
                                var mouseCoordsInOtherClientSpace = sceneOther.PointToClient(mouseCoordsInScreenSpace); // see https://msdn.microsoft.com/en-us/library/windows/desktop/ms633547(v=vs.85).aspx
                                // Client-space bounds check with exclusive upper limits. For
                                // example, with a width of 800, X values 0 to 799 pass and X = 800
                                // is rejected.
                                if (mouseCoordsInOtherClientSpace.X >= 0 && mouseCoordsInOtherClientSpace.Y >= 0 && mouseCoordsInOtherClientSpace.X < sceneOther.Width && mouseCoordsInOtherClientSpace.Y < sceneOther.Height)
                                {
                                    // The other scene gets the event only if it would not get it
                                    // directly. Either way true is returned so that this scene
                                    // does nothing more with it.
                                    if (!sceneOther.IsForegroundWindowAndWillReceiveMouseEventsDirectly)
                                    {
                                        sceneOther.Focus();
                                        // Because sender is still this scene, the other scene's
                                        // handler skips this redirect branch, runs the
                                        // modifier-slider step, returns false, and its base wheel
                                        // handling runs.
                                        LastSceneWithMouse.ViewerDotNet_MouseWheel(sender, e);
                                    }
                                    return true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Rethrows only when CustomerID is 0; otherwise the error is swallowed
                            // and null is returned.
                            if (CustomerID == 0) throw;
                        }
                        // Null makes ViewerDotNet_MouseWheel skip the base handling, so the scene
                        // does not react to wheel turns over other windows.
                        return default(bool?); // we failed to find any good candidate
                    }
                    else if (IsInitialized && !IsForegroundWindowAndWillReceiveMouseEventsDirectly)
                    {
                        Focus();
                        base.ViewerDotNet_MouseWheel(sender, e);
                        return true;
                    }

                }
                try
                {
                    // Each flag masks out the other modifier before comparing, so Ctrl+Shift sets
                    // both flags while Ctrl+Alt or Shift+Alt sets neither. For example, Control |
                    // Shift makes both flags true, and Control | Alt makes both false.
                    bool controlPressed = (System.Windows.Forms.Control.ModifierKeys & ~System.Windows.Forms.Keys.Shift) == System.Windows.Forms.Keys.Control;
                    bool shiftPressed = (System.Windows.Forms.Control.ModifierKeys & ~System.Windows.Forms.Keys.Control) == System.Windows.Forms.Keys.Shift;

                    if (controlPressed || shiftPressed)
                    {
                        IValueSlider cntrlOrShiftSlider = null;
                        if (controlPressed && shiftPressed)
                        {
                            cntrlOrShiftSlider = MouseWheelControlAndShiftSlider;
                            if (cntrlOrShiftSlider == null)
                                cntrlOrShiftSlider = MouseWheelControlSlider; // sometimes a focused control takes away the first mouse wheel event from this scene, so if we have focus weirdness, favour the simpler control slider and accept non-functional shift+control slider
                        }
                        else if (controlPressed)
                        {
                            cntrlOrShiftSlider = MouseWheelControlSlider;
                        }
                        else if (shiftPressed)
                        {
                            cntrlOrShiftSlider = MouseWheelShiftSlider;
                        }
                        // A slider is driven only if it reports that it is visible for wheel
                        // scrolling, and a missing slider is skipped without error.
                        if (cntrlOrShiftSlider != null && cntrlOrShiftSlider.IsSliderVisibleForMouseWheelScrolling)
                            cntrlOrShiftSlider.DoMouseWheelEvent(e.Delta, false);
                    }
                }
                catch (Exception ex)
                {
                    // Errors here are reported but not rethrown, so the wheel event still reaches
                    // the base viewer.
                    DentalConfig.ErrorReporting.HandleException(ex, true); // crash safe
                }
            }
            return false;
        }
        /// <summary>
        /// Events from WinForms carry client coordinates. The result is treated as handled on true
        /// or null, so only false goes on to the base viewer.
        /// </summary>
        public override void ViewerDotNet_MouseWheel(object sender, MouseEventArgs e)
        {
            if (Scene_MouseWheelHandler(sender, e, false).GetValueOrDefault(true)) return;
            base.ViewerDotNet_MouseWheel(sender, e);
        }

        /// <summary>
        /// Scenes that are never shown always report hot keys as turned off, whatever was set.
        /// </summary>
        public override bool InputDeviceHotKeysEnabled
        {
            get
            {
                if (IsTemporaryOrBackgroundThreadSceneThatWillNeverBeShown) return false;
                return base.InputDeviceHotKeysEnabled;
            }
            set
            {
                base.InputDeviceHotKeysEnabled = value;
            }
        }
        /// <summary>
        /// ignoreFurtherEvents is both input and output: when it is already true nothing happens,
        /// and it is set to true once this handler consumes the event. Reset restores the default
        /// view even while user rotation is turned off. Any event type not handled here leaves the
        /// flag unchanged.
        /// </summary>
        public void Scene_OnViewerInputDeviceEvent(DentalBaseDotNet.Viewer viewer, DentalBaseDotNet.InputDeviceEventType itype, int keyState, ulong param, int inputDeviceIdentifier, ref bool ignoreFurtherEvents)
        {
            if (ignoreFurtherEvents) return;
            if (!InputDeviceHotKeysEnabled) return;

            if (itype == DentalBaseDotNet.InputDeviceEventType.IDE_Reset)
            {
                SetDefaultView();
                ignoreFurtherEvents = true;
                return;
            }
            else if (!ViewRotationByUserDisabled)
            {
                if (itype == DentalBaseDotNet.InputDeviceEventType.IDE_3Down || itype == DentalBaseDotNet.InputDeviceEventType.IDE_3Up || itype == DentalBaseDotNet.InputDeviceEventType.IDE_4Down || itype == DentalBaseDotNet.InputDeviceEventType.IDE_4Up ||
                    itype == DentalBaseDotNet.InputDeviceEventType.IDE_5Down || itype == DentalBaseDotNet.InputDeviceEventType.IDE_5Up)
                {
                    // Refreshes what is under the cursor so the new view centers on what the user
                    // is pointing at. Only the first entry with a non-null object is taken.
                    UpdateObjectsUnderMouseCursor(true);
                    List<DentalBaseDotNet.ViewerObject> objectsToLookAt = new List<DentalBaseDotNet.ViewerObject>();
                    foreach (var oui in ObjectsUnderCursor)
                    {
                        if (oui.obj != null)
                        {
                            objectsToLookAt.Add(oui.obj);
                            break;
                        }
                    }

                    try
                    {
                        // AnimateFrom runs before the view changes, and AnimateTo runs in the
                        // finally block, so the animation pair is closed even if a view change
                        // throws.
                        if (Config.ApplicationSettings.ViewerAnimateViewChanges)
                            AnimateFrom();

                        // Event-to-setting mapping: 3Down → DefaultViewAngle4, 3Up → 3, 4Down → 1,
                        // 4Up → 2, 5Down → 6 and 5Up → 5.
                        if (itype == DentalBaseDotNet.InputDeviceEventType.IDE_3Down)
                            SetDefaultViewByAngleValue(Config.ApplicationSettings.DefaultViewAngle4, Config.ApplicationSettings.ToolbarShowDefaultViewsZoomsToFullScene, false, true, 0, false);
                        else if (itype == DentalBaseDotNet.InputDeviceEventType.IDE_3Up)
                            SetDefaultViewByAngleValue(Config.ApplicationSettings.DefaultViewAngle3, Config.ApplicationSettings.ToolbarShowDefaultViewsZoomsToFullScene, false, true, 0, false);
                        else if (itype == DentalBaseDotNet.InputDeviceEventType.IDE_4Down)
                            SetDefaultViewByAngleValue(Config.ApplicationSettings.DefaultViewAngle1, Config.ApplicationSettings.ToolbarShowDefaultViewsZoomsToFullScene, false, true, 0, false);
                        else if (itype == DentalBaseDotNet.InputDeviceEventType.IDE_4Up)
                            SetDefaultViewByAngleValue(Config.ApplicationSettings.DefaultViewAngle2, Config.ApplicationSettings.ToolbarShowDefaultViewsZoomsToFullScene, false, true, 0, false);
                        else if (itype == DentalBaseDotNet.InputDeviceEventType.IDE_5Down)
                            SetDefaultViewByAngleValue(Config.ApplicationSettings.DefaultViewAngle6, Config.ApplicationSettings.ToolbarShowDefaultViewsZoomsToFullScene, false, true, 0, false);
                        else if (itype == DentalBaseDotNet.InputDeviceEventType.IDE_5Up)
                            SetDefaultViewByAngleValue(Config.ApplicationSettings.DefaultViewAngle5, Config.ApplicationSettings.ToolbarShowDefaultViewsZoomsToFullScene, false, true, 0, false);

                        // With an object under the cursor, the view zooms to it and the rotation
                        // center is set to it. Otherwise the view zooms to the whole scene and the
                        // rotation center goes back to the default.
                        if (objectsToLookAt.Count > 0)
                        {
                            ZoomToObjects(objectsToLookAt);
                            SetRotationCenter(objectsToLookAt, false, true);
                        }
                        else
                        {
                            ZoomToFullScene(true);
                            SetRotationCenterDefault(false, true);
                        }
                    }
                    finally
                    {
                        if (Config.ApplicationSettings.ViewerAnimateViewChanges)
                            AnimateTo(true);
                    }

                    ignoreFurtherEvents = true;
                    return;
                }
            }
        }

        /// <summary>
        /// After the base initialization succeeds, the graphics-adapter warning runs at most once,
        /// guarded by a flag that is set before the check so that an exception cannot make it
        /// repeat. ConfigureScene runs on every successful initialization, whether or not the
        /// warning was shown.
        /// </summary>
        public override void InitializeDone(bool success)
        {
            base.InitializeDone(success);
            if (success)
            {
                if (!IsTemporaryOrBackgroundThreadSceneThatWillNeverBeShown && !m_WarnUserThatUseIntelGraphicsCardWithNvidiaOrAMDChipDone && Config.ApplicationSettings.WarnUserThatUseIntelGraphicsCardWithNvidiaOrAMDChip)
                {
                    m_WarnUserThatUseIntelGraphicsCardWithNvidiaOrAMDChipDone = true;
                    try
                    {
                        string usedDriver = DentalBaseDotNet.Viewer.GraphicsCardInfoOfLastRenderer;
                        if (usedDriver != null)
                        {
                            // Takes the text after "GL_VENDOR:", which is 10 characters long, up
                            // to the next newline or the end of the string. For example,
                            // "GL_VENDOR: X\nGL_RENDERER: Y" gives " X".
                            int iPos = usedDriver.IndexOf("GL_VENDOR:");
                            if (iPos >= 0)
                            {
                                iPos = iPos + 10;
                                int iPosEnd = usedDriver.IndexOf("\n", iPos);
                                if (iPosEnd < 0) iPosEnd = usedDriver.Length;
                                string s = usedDriver.Substring(iPos, iPosEnd - iPos);

                                if (s.ToLowerInvariant().Contains("intel"))
                                {
                                    string cardsAvailable = DentalConfig.ErrorReporting.DisplayAdapterInfo;

                                    if (!string.IsNullOrEmpty(cardsAvailable))
                                    {
                                        // The warning is shown only when the renderer's vendor
                                        // text matches one name and the display adapter list
                                        // contains one of the other names checked here.
                                        if (cardsAvailable.ToLowerInvariant().Contains("amd_") || cardsAvailable.ToLowerInvariant().Contains("ati_") || cardsAvailable.ToLowerInvariant().Contains("nvidia_"))
                                        {
                                            if (DentalConfig.SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["Warning_Intel_Graphics_Card_Is_Used_Instead_of_Dedicated_Graphics_Card_Please_Change_Windows_Graphics_Driver_Settings"] +
                                            Environment.NewLine + "Graphics Card Used:" +
                                            Environment.NewLine + usedDriver + Environment.NewLine + Environment.NewLine + "Graphics Cards Available:" + Environment.NewLine + cardsAvailable, "DentalCAD", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.Cancel)
                                            {
                                                // Choosing Cancel in the warning ends the process at
                                                // once with a fixed exit code.
                                                Environment.Exit(-3544);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                ConfigureScene();
            }
        }

        /// <summary>
        /// Set the position to a image that has been loaded via <paramref name="bmp"/> to either TopRight, TopLeft or LowerLeft
        /// </summary>
        public void SetOverlayOrUnderlayImagePosition(bool isOverlay, string Position, System.Drawing.Bitmap bmp)
        {
            // Scenes that are never shown get no image. The image is set first at offset 0,0, and
            // a null bitmap ends the method after that call. Any Position string other than the
            // three named cases, including null, takes the default branch with offsets -width and
            // -height. For example, a 64×32 bitmap at "TopRight" is placed at (-64, 0).
            if (IsTemporaryOrBackgroundThreadSceneThatWillNeverBeShown) return;

            SetOverlayOrUnderlayImage(isOverlay, bmp, 0, 0, false);

            if (bmp == null) return; // there is no image

            System.Drawing.PointF pos;
            switch (Position)
            {
                case "TopRight":
                    pos = new System.Drawing.PointF(-bmp.Width, 0);
                    break;
                case "TopLeft":
                    pos = new System.Drawing.PointF(0, 0);
                    break;
                case "LowerLeft":
                    pos = new System.Drawing.PointF(0, -bmp.Height);
                    break;
                default:
                    pos = new System.Drawing.PointF(-bmp.Width, -bmp.Height);
                    break;
            }

            if (isOverlay)
                OverlayImagePosition = pos;
            else UnderlayImagePosition = pos;
        }

        /// <summary>
        /// Writes the custom views after the base data, under the key that
        /// SceneDeserializeCreateAndSetDataNow reads back.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("SceneCustomViews", CustomViews);
        }

        /// <summary>
        /// Deserialization constructor that restores the scene data right away.
        /// </summary>
        public Scene(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            SceneDeserializeCreateAndSetDataNow(info, context);
            return;
        }

        /// <summary>
        /// When postPoneDeserialization is true, no scene-specific data is restored here.
        /// SceneDeserializeCreateAndSetDataNow does that when it is called later with the same
        /// info.
        /// </summary>
        public Scene(SerializationInfo info, StreamingContext context, bool postPoneDeserialization) : base(info, context, postPoneDeserialization)
        {
            if (!postPoneDeserialization)
                SceneDeserializeCreateAndSetDataNow(info, context);
        }

        /// <summary>
        /// Applies the 3D-mouse setting and ConfigureScene before the custom views are read. A
        /// stream without the "SceneCustomViews" key throws SerializationException, which is
        /// ignored. Other errors are reported, and the finally block leaves CustomViews as an empty
        /// list in any case.
        /// </summary>
        public void SceneDeserializeCreateAndSetDataNow(SerializationInfo info, StreamingContext context)
        {
            Input3DMouseEnabled = Config.ApplicationSettings.InputMouse3D;
            ConfigureScene();

            try
            {
                CustomViews = info.GetValue("SceneCustomViews", typeof(List<DentalBaseDotNet.ViewDefinition>)) as List<DentalBaseDotNet.ViewDefinition>;
            }
            catch (SerializationException)
            {
            }
            catch (Exception ex)
            {
                DentalConfig.ErrorReporting.HandleException(new Exception("SceneCustomViews deserialization crash", ex), true); // Something really bad is wrong
            }
            finally
            {
                if (CustomViews == null)
                    CustomViews = new List<DentalBaseDotNet.ViewDefinition>();
            }
        }

        /// <summary>
        /// Does nothing unless allowAddDebugArrow is set. Each arrow object returned by
        /// AddArrowMarker is kept in m_DebugArrows.
        /// </summary>
        public void AddDebugArrow(DentalBaseDotNet.Vec3 from, DentalBaseDotNet.Vec3 to, System.Drawing.Color color)
        {
            if (!allowAddDebugArrow) return;

            if (m_DebugArrows == null) m_DebugArrows = new List<DentalBaseDotNet.ViewerObject>();

            lock (m_DebugArrows)
            {
                m_DebugArrows.Add(AddArrowMarker(from, to, color));
            }
        }

        private DentalBaseDotNet.Matrix4 _temporaryDefaultViewTransform = DentalBaseDotNet.Matrix4.Identity;

        /// <summary>
        /// Parameterless constructor that applies the 3D-mouse setting and ConfigureScene, like the
        /// deserialization path.
        /// </summary>
        public Scene()
        {
            Input3DMouseEnabled = Config.ApplicationSettings.InputMouse3D;
            ConfigureScene();
        }

        /// <summary>
        /// Read from settings once, when the field is initialized at construction.
        /// </summary>
        public bool ViewerEnforceDrawSoonFPSAllowBeginInvokeIfRequired = Config.ApplicationSettings.ViewerEnforceDrawSoonAllowBeginInvokeIfRequired;
        private int? _ViewerEnforceDrawSoonFPS = null;
        /// <summary>
        /// Asks the base for a deferred draw and also schedules the backup timers. Scenes that are
        /// never shown, and calls made while exception handling is running, return at once. The
        /// fast timer is started only outside the render-loop and D3D interop modes, but the slow
        /// timer is handled in every mode.
        /// </summary>
        public override void EnforceDrawSoon()
        {
            if (IsTemporaryOrBackgroundThreadSceneThatWillNeverBeShown) return;
            if (DentalConfig.ErrorReporting.IsExceptionHandlingRunningNow) return;

            // The last draw time is captured before EnforceDrawLater runs. If a draw happens in
            // between, the fast tick sees a newer draw time and skips its own draw.
            object prevTime = GetLastDrawTimeInMs();
            EnforceDrawLater();

            _sceneDirtyTimer.Tag = prevTime; // prevent an endless loop
            if (Config.ApplicationSettings.WPFViewerUseRenderLoopInsteadOfTimers == false && Config.ApplicationSettings.UseD3DInterop == false)
                _sceneDirtyTimer.Start(); // just in case internal viewer small animations that are not covered by EnforceDrawLater()

            // An idle slow timer is stamped with the current time and started. A running one that
            // is already at least one interval old posts an extra firing at Render priority. For
            // example, with a 200 ms interval and a start 250 ms ago, 250 ≥ 200 and the extra
            // firing is posted.
            if (_sceneDirtyTimerSlowButHighPriority != null)
            {
                if (!_sceneDirtyTimerSlowButHighPriority.IsEnabled)
                {
                    _sceneDirtyTimerSlowButHighPriority.Tag = DateTime.UtcNow;
                    _sceneDirtyTimerSlowButHighPriority.Start();
                }
                else
                {
                    try
                    {
                        if ((DateTime.UtcNow - (DateTime)_sceneDirtyTimerSlowButHighPriority.Tag).TotalMilliseconds >= _sceneDirtyTimerSlowButHighPriority.Interval.TotalMilliseconds)
                            _sceneDirtyTimerSlowButHighPriority.Dispatcher.BeginInvoke(new Action(FireSceneDirtyTimerForViewerEnforceDrawSoonFPSIfRequired), System.Windows.Threading.DispatcherPriority.Render);
                    }
                    catch {
                    }
                }
            }
        }

        /// <summary>
        /// One-shot draw. The timer stops itself on each tick that gets this far, and it draws only
        /// if no draw has happened since EnforceDrawSoon recorded the time.
        /// </summary>
        private void _sceneDirtyTimer_Tick(object sender, EventArgs e)
        {
            if (IsTemporaryOrBackgroundThreadSceneThatWillNeverBeShown) return;
            if (DentalConfig.ErrorReporting.IsExceptionHandlingRunningNow) return;

            // When the field is null, the timer that raised the event is stopped, so that a timer
            // no longer referenced by the scene does not keep ticking.
            if (_sceneDirtyTimer == null) // crashed on dispose
            {
                var t = sender as System.Windows.Threading.DispatcherTimer;
                if (t != null && t.IsEnabled)
                    t.Stop();
                return;
            }

            // Skips the tick without stopping the timer while the viewer is not ready, so the draw
            // is retried on a later tick.
            if (!_sceneDirtyTimer.IsEnabled) return;
            if (IsDisposed || !IsInitialized || Disposing || SuppressDraw)
                return; // cannot start because viewer isn't ready yet

            object prevTime = _sceneDirtyTimer.Tag;
            _sceneDirtyTimer.Stop();

            if (prevTime != null)
            {
                try
                {
                    // Skips the draw if the last draw time moved past the stored value. For
                    // example, a stored 1000 with a current 1016 skips, while a stored 1000 with a
                    // current 1000 draws. Unboxing works only if the Tag holds a ulong; otherwise
                    // the exception is swallowed and the draw goes ahead.
                    if ((ulong)prevTime < GetLastDrawTimeInMs())
                    {
                        // another draw was done internally since then
                        return;
                    }
                }
                catch (Exception) { }
            }

            EnforceDrawNow();
        }

        /// <summary>
        /// Backup for the fast timer. It does nothing while async tasks are running, and it stops
        /// itself once the fast timer is no longer pending.
        /// </summary>
        private void _sceneDirtyTimerSlowButHighPriority_Tick(object sender, EventArgs e)
        {
            if (_sceneDirtyTimerSlowButHighPriority != null && _sceneDirtyTimerSlowButHighPriority.IsEnabled)
            {
                if (DentalConfig.ErrorReporting.IsExceptionHandlingRunningNow) return;
                if (IsDisposed || !IsInitialized || SuppressDraw || SuppressUserInput || !Visible)
                    return; // cannot start because viewer isn't ready yet

                // prevent first calling of this event after a longer lasting process as it is has done a draw before already and would prolong the running process
                // if this event pro-longs the process
                if (DentalConfig.AsyncAwaitHelperBase.TotalAsyncTasksRunning > 0)
                    return;

                if (_sceneDirtyTimer == null || !_sceneDirtyTimer.IsEnabled)
                {
                    _sceneDirtyTimerSlowButHighPriority.Stop();
                    return;
                }
                // Once a full interval has passed since the slow timer started, it stops and runs
                // the fast tick directly. That tick still skips the draw if a newer draw has
                // happened.
                if ((DateTime.UtcNow- (DateTime)_sceneDirtyTimerSlowButHighPriority.Tag).TotalMilliseconds >= _sceneDirtyTimerSlowButHighPriority.Interval.TotalMilliseconds)
                {
                    // a delay called was too short: do draw
                    _sceneDirtyTimerSlowButHighPriority.Stop();
                    _sceneDirtyTimer_Tick(sender, e);
                }
            }
        }

        /// <summary>
        /// Same as SetDefaultView(null), which leaves the choice to animate unset.
        /// </summary>
        public void SetDefaultView()
        {
            SetDefaultView(null);
        }
        /// <summary>
        /// Forwards to the full overload with the sentinel angle double.MaxValue, zooming to the
        /// whole scene, and the given animate value.
        /// </summary>
        public void SetDefaultView(bool? animate)
        {
            SetDefaultViewByAngleValue(double.MaxValue, true, true, false, 0, animate);
        }

        public void SetDefaultViewOnStart()
        {
            SetDefaultViewOnStart(null);
        }

        /// <summary>
        /// Sets animate in this order: the setting that turns off view animation forces false. A
        /// null value becomes true while a view animation still has time left, and otherwise takes
        /// the startup default from settings. An empty scene box then forces false. After these
        /// steps animate always has a value.
        /// </summary>
        public void SetDefaultViewOnStart(bool? animate)
        {
            if (!Config.ApplicationSettings.ViewerAnimateViewChanges) animate = false;
            if (!animate.HasValue && AnimationOfViewIsGoingOn && AnimationOfViewMillisecondsRemaining > 0)
                animate = true;
            if (!animate.HasValue)
                animate = Config.ApplicationSettings.DefaultViewAngleOnStartAnimateByDefault;

            if (animate == true)
            {
                if (SceneBox.IsEmpty) animate = false;
            }

            // A smile-design image, when one is found, takes the place of the configured startup
            // angle, and that method does its own zooming.
            if (Config.ApplicationSettings.DefaultViewAngleOnStartUseSmileDesignImageIfAvailable )
            {
                if (SetDefaultViewBySmileDesignImageIfAvailable()!=null)
                    return;
            }

            // A NaN startup angle means the standard default view is used. Any other value is
            // applied together with the configured up/down value.
            if (double.IsNaN(Config.ApplicationSettings.DefaultViewAngleOnStart))
            {
                SetDefaultView(animate);
            }
            else
            {
                SetDefaultViewByAngleValue(Config.ApplicationSettings.DefaultViewAngleOnStart, true, true, true, Config.ApplicationSettings.DefaultViewAngleOnStartUpDownValue, animate);
            }

            // Zooms to the whole scene only when the view change is not animated.
            if (!animate.GetValueOrDefault(Config.ApplicationSettings.ViewerAnimateViewChanges))
                ZoomToFullScene();
        }

        /// <summary>
        /// Looks for the first Image2DPart that has triangles, is added to the viewer and is
        /// flagged as the smile image, then does the same for the retracted image. The part found
        /// is zoomed to first and the whole scene after that. Returns the part, or null when there
        /// are no objects or none matches.
        /// </summary>
        public Image2DPart SetDefaultViewBySmileDesignImageIfAvailable()
        {
            var objs = ViewerObjects;
            if (objs == null || objs.Count == 0) return null;
            var p = objs.FirstOrDefault(x => x is Image2DPart && x.TriangleCount > 0 && x.IsAddedToViewer && x.GetMeshData_Int("SmileDesign.SmileImage") == 1) as Image2DPart;
            if (p == null)
                p = objs.FirstOrDefault(x => x is Image2DPart && x.TriangleCount > 0 && x.IsAddedToViewer && x.GetMeshData_Int("SmileDesign.RetractedImage") == 1) as Image2DPart;
            if (p != null)
            {
                p.ZoomToImage(true);
                ZoomToFullScene();
                return p;
            }
            return null;
        }
    }
}
