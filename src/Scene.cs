/*
 * Extends a viewer with scene behaviour driven by application settings: a list of custom views
 * that survives serialization, redraw requests spread over two dispatcher timers, routing of
 * mouse-wheel input, and view changes from input-device hotkeys. Both constructors apply the
 * 3D-mouse setting and call ConfigureScene, and the deserialization path also restores CustomViews
 * from the key that GetObjectData writes. Wheel input reaches Scene_MouseWheelHandler from the
 * viewer's own wheel override or from a containing WPF window's message hook. That handler either
 * passes the wheel to another scene under the cursor, focuses this scene, or feeds the delta to
 * sliders chosen by the modifier keys and held through weak references. InitializeDone runs only
 * after the base initializer and applies graphics-driver workaround flags and a one-time warning
 * about which graphics adapter is in use.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Extensions;
using DentalConfig.Utils.Threading.Tasks;
using DentalGUIHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

namespace EvreNor
{
    [Serializable]
    [DesignerCategory("code")]
    public partial class Scene : Viewer, IScene, IPartialViewerNativeSupplements
    {
        /// <summary>
        /// Field initializer, so each instance captures the stack trace of the call that
        /// constructed it.
        /// </summary>
        public readonly string DebugInformationConstructedByCallStack = Environment.StackTrace;
        /// <summary>
        /// Written by GetObjectData and read back by SceneDeserializeCreateAndSetDataNow under the
        /// key "SceneCustomViews". The deserialization path leaves it non-null.
        /// </summary>
        public List<ViewDefinition> CustomViews = new List<ViewDefinition>();
        private DentalBaseDotNet.Matrix4 _temporaryDefaultViewTransform = DentalBaseDotNet.Matrix4.Identity;

        /// <summary>
        /// Stays null until the first AddDebugArrow call creates it. The same list then also serves
        /// as the lock object.
        /// </summary>
        private List<ViewerObject> m_DebugArrows = null;

        /// <summary>
        /// EnforceDrawSoon uses this timer without a null check, so it must be assigned before that
        /// method runs. Uninitialize stops it.
        /// </summary>
        private DispatcherTimer _sceneDirtyTimer = null;
        /// <summary>
        /// May be null. While it runs, its Tag holds the UTC time at which EnforceDrawSoon started
        /// it.
        /// </summary>
        private DispatcherTimer _sceneDirtyTimerSlowButHighPriority = null;

        /// <summary>
        /// The scene holds the modifier-key sliders only through these wrappers. A null field means
        /// no slider is assigned.
        /// </summary>
        private WeakReferenceT<IValueSlider> _MouseWheelShiftSliderRef = null;
        private WeakReferenceT<IValueSlider> _MouseWheelControlSliderRef = null;
        private WeakReferenceT<IValueSlider> _MouseWheelControlAndShiftSliderRef = null;


        /// <summary>
        /// Win32 message identifiers, with the values defined by the Windows API.
        /// </summary>
        public const uint WM_MOUSEWHEEL = 0x020A;
        public const uint WM_LBUTTONDOWN = 0x0201;

        /// <summary>
        /// Returns the handle of the window that contains a screen point. Scene_MouseWheelHandler
        /// compares it with this control's Handle to learn whether the cursor is really over this
        /// scene.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr WindowFromPoint(POINT point);


        /// <summary>
        /// Marked NonSerialized, so a deserialized scene gets a new empty bag only if field
        /// initializers run.
        /// </summary>
        [NonSerialized] private TaskBag _backgroundTaskOnSceneToAwaitBeforeClearScene = new TaskBag();

        /// <summary>
        /// Read from configuration once, when the instance is constructed.
        /// </summary>
        public bool ViewerEnforceDrawSoonFPSAllowBeginInvokeIfRequired = Config.ApplicationSettings.ViewerEnforceDrawSoonAllowBeginInvokeIfRequired;
        private int? _ViewerEnforceDrawSoonFPS = null;



        /// <summary>
        /// Deserialization constructor: the base restores the viewer state, then the scene-specific
        /// data is read at once.
        /// </summary>
        public Scene(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            SceneDeserializeCreateAndSetDataNow(info, context);
        }
        /// <summary>
        /// When postPoneDeserialization is true, only the base data is read, and the caller must
        /// later call SceneDeserializeCreateAndSetDataNow with the same info and context.
        /// </summary>
        public Scene(SerializationInfo info, StreamingContext context, bool postPoneDeserialization)
            : base(info, context, postPoneDeserialization)
        {
            if (!postPoneDeserialization) { SceneDeserializeCreateAndSetDataNow(info, context); }
        }

        /// <summary>
        /// Applies the same settings as the default constructor, then reads CustomViews. A missing
        /// key throws SerializationException, which is ignored and leaves the current list in
        /// place. Any other failure is reported.
        /// </summary>
        public void SceneDeserializeCreateAndSetDataNow(SerializationInfo info, StreamingContext context)
        {
            Input3DMouseEnabled = Config.ApplicationSettings.InputMouse3D;
            ConfigureScene();
            try
            {
                // The "as" cast gives null when the stored value is null or of another type. The
                // finally block then replaces null with an empty list.
                CustomViews = info.GetValue("SceneCustomViews", typeof(List<ViewDefinition>)) as List<ViewDefinition>; ;
            }
            catch (System.Runtime.Serialization.SerializationException ex)
            {
                // missing file etc
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(new Exception("SceneCustomViews deserialization crash", ex), true); // NEVER kills process, just informes the user via message box as well as writes a crash file to disk
            }
            finally
            {
                // Runs on every path, so CustomViews is never left null here, whether the read
                // succeeded, the key was missing or reporting ran.
                if (CustomViews == null) { CustomViews = new List<ViewDefinition>(); }
            }
        }

        public void AddDebugArrow(Vec3 from, Vec3 to, Color color)
        {
            // The method does nothing unless allowAddDebugArrow is true.
            if (!allowAddDebugArrow) return;

            // The list is created on first use, outside the lock, and then used as its own lock
            // for the Add.
            if (m_DebugArrows == null) m_DebugArrows = new List<ViewerObject>();
            lock (m_DebugArrows)
            {
                // The marker returned by the base class is cast to ViewerObject and kept in the
                // list.
                m_DebugArrows.Add((ViewerObject)base.AddArrowMarker(from, to, color));
            }
        }

        /// <summary>
        /// Plain constructor: the same settings as the deserialization path, but CustomViews keeps
        /// its empty initializer list.
        /// </summary>
        public Scene()
        {
            Input3DMouseEnabled = Config.ApplicationSettings.InputMouse3D;
            ConfigureScene();
        }

        /// <summary>
        /// Requests a redraw in two ways. EnforceDrawLater is called, then the fast timer is
        /// restarted, and the slow timer is started or, if it is overdue, its callback is posted
        /// directly. Scenes that are never shown, and calls made while exception handling is
        /// running, return before any of this.
        /// </summary>
        public override void EnforceDrawSoon()
        {
            if (IsTemporaryOrBackgroundThreadSceneThatWillNeverBeShown)
                return;
            if (ErrorReporting.IsExceptionHandlingRunningNow)
                return;

            // The draw time is read before EnforceDrawLater, so the Tag holds the time of the last
            // draw before this request.
            object lastDrawTimeInMs = GetLastDrawTimeInMs();
            EnforceDrawLater();
            _sceneDirtyTimer.Tag = lastDrawTimeInMs;
            // When either the render-loop setting or D3D interop is on, only the Tag is updated
            // and the fast timer is not started.
            if (!Config.ApplicationSettings.WPFViewerUseRenderLoopInsteadOfTimers && !Config.ApplicationSettings.UseD3DInterop)
            {
                _sceneDirtyTimer.Start();
            }
            if (_sceneDirtyTimerSlowButHighPriority != null)
            {
                // Starting the timer stamps Tag with the start time. A timer that is already
                // running keeps its original stamp, so repeated calls do not push its firing
                // further out.
                if (!_sceneDirtyTimerSlowButHighPriority.IsEnabled)
                {
                    _sceneDirtyTimerSlowButHighPriority.Tag = DateTime.UtcNow;
                    _sceneDirtyTimerSlowButHighPriority.Start();
                }
                else
                {
                    try
                    {
                        // Example: Interval 200 ms, started at t, and a call at t+250 ms gives 250
                        // >= 200. The callback is then posted at Render priority. Every later call
                        // made while the timer is still enabled posts another callback. If Tag is
                        // not a DateTime, the cast throws and the catch ignores it.
                        if ((DateTime.UtcNow - (DateTime)_sceneDirtyTimerSlowButHighPriority.Tag).TotalMilliseconds >= _sceneDirtyTimerSlowButHighPriority.Interval.TotalMilliseconds)
                        {
                            _sceneDirtyTimerSlowButHighPriority.Dispatcher.BeginInvoke(new Action(FireSceneDirtyTimerForViewerEnforceDrawSoonFPSIfRequired), DispatcherPriority.Render); // timer may not have a chance to fire, then invoke the callback off-priority in order to not block up the event queue with treadmill style invokes
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Stops both timers before base teardown. A failure in Stop is swallowed, so
        /// base.Uninitialize always runs.
        /// </summary>
        public override DentalBaseDotNet.RetVal Uninitialize()
        {
            try
            {
                if (_sceneDirtyTimer != null) _sceneDirtyTimer.Stop();
                if (_sceneDirtyTimerSlowButHighPriority != null) _sceneDirtyTimerSlowButHighPriority.Stop();
            }
            catch { }
            return base.Uninitialize();
        }

        /// <summary>
        /// Applies mat to every custom view: each view matrix is pre-multiplied by the inverse of
        /// mat, and each view center is multiplied by mat. Nothing happens for an empty or null
        /// list, or when mat contains NaN or infinity, is all zero, or is the identity.
        /// </summary>
        public void CustomViewsTransformByMatrix(Matrix4 mat)
        {
            if (CustomViews != null && CustomViews.Count > 0 && !mat.isNaN_Or_Infinity && !mat.isZero && !mat.isIdentity)
            {
                for (int I = 0; I < CustomViews.Count; I++)
                {
                    ViewDefinition item = CustomViews[I];
                    Matrix4 m = mat.Inverse();
                    // The item is changed in place, so every holder of the same ViewDefinition
                    // sees the new matrix.
                    item.ViewMatrix = m * item.ViewMatrix;
                    Vec3 viewCenter = item.ViewCenter;
                    item.ViewCenter = mat * viewCenter;
                }
            }
        }

        /// <summary>
        /// Short overload that uses the configured zoom-to-full-scene flag and fixed remaining
        /// arguments. Its last argument is null, whereas the input-device handler passes false.
        /// </summary>
        public void SetDefaultViewByAngleValue(double angle)
        {
            SetDefaultViewByAngleValue(angle, Config.ApplicationSettings.ToolbarShowDefaultViewsZoomsToFullScene, false, true, 0d, null);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DentalGUIHelper.IValueSlider MouseWheelShiftSlider
        {
            // Returns null when no wrapper is stored, otherwise the wrapper's Target.
            get
            {
                if (_MouseWheelShiftSliderRef == null)
                    return null;
                else
                    return _MouseWheelShiftSliderRef.Target;
            }
            set
            {
                // Assigning null drops the wrapper. Any other value is wrapped rather than stored
                // directly.
                if (value == null)
                    _MouseWheelShiftSliderRef = null;
                else
                    _MouseWheelShiftSliderRef = new WeakReferenceT<DentalGUIHelper.IValueSlider>(value);
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DentalGUIHelper.IValueSlider MouseWheelControlSlider
        {
            get
            {
                if (_MouseWheelControlSliderRef == null)
                    return null;
                else
                    return _MouseWheelControlSliderRef.Target;
            }
            set
            {
                if (value == null)
                    _MouseWheelControlSliderRef = null;
                else
                    _MouseWheelControlSliderRef = new WeakReferenceT<DentalGUIHelper.IValueSlider>(value);
            }
        }
        /// <summary>
        /// Walks the WinForms Parent chain to the top control. If that control's runtime type name
        /// contains the WPF interop adapter's type name, it reads the adapter's non-public "_host"
        /// field through reflection. Any reflection failure, or a top control of another type,
        /// gives null.
        /// </summary>
        public System.Windows.Forms.Integration.WindowsFormsHost FindWindowsFormsHost()
        {
            var Top = Parent;
            while (Top.Parent != null) Top = Top.Parent;
            // The type is matched by its name as a string because the adapter type is not public.
            if (Top != null && Top.GetType().ToString().Contains("System.Windows.Forms.Integration.WinFormsAdapter"))
            {
                try
                {
                    return typeof(System.Windows.Forms.Integration.WindowsFormsHost).Assembly.GetType("System.Windows.Forms.Integration.WinFormsAdapter")
                        .InvokeMember("_host", System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, Top, new object[] { }) as System.Windows.Forms.Integration.WindowsFormsHost;
                }
                catch (Exception ex) { }
            }
            return null;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DentalGUIHelper.IValueSlider MouseWheelControlAndShiftSlider
        {
            // Works like the other two slider properties: null field gives null, otherwise the
            // wrapper's Target.
            get
            {
                if (_MouseWheelControlAndShiftSliderRef == null)
                    return null;
                else
                    return _MouseWheelControlAndShiftSliderRef.Target;
            }
            set
            {
                if (value == null)
                    _MouseWheelControlAndShiftSliderRef = null;
                else
                    _MouseWheelControlAndShiftSliderRef = new WeakReferenceT<DentalGUIHelper.IValueSlider>(value);
            }
        }

        /// <summary>
        /// Static and shared by every viewer. The getter returns null when the last viewer that
        /// received mouse events is not a Scene.
        /// </summary>
        public static Scene LastSceneWithMouse
        {
            get { return Viewer.ViewerWithLastMouseEvents as Scene; }
            set { Viewer.ViewerWithLastMouseEvents = value; }
        }

        /// <summary>
        /// Maps the key-state bits in the low word of a wheel message's wParam to MouseButtons.
        /// Bits other than these three are ignored. Example: 0x0011 gives Left | Middle, and 0x0008
        /// alone gives no buttons.
        /// </summary>
        public static MouseButtons WndProcWParamToMouseButtons(uint wParam)
        {
            MouseButtons result = 0;
            if ((wParam & 0x0001) != 0) result |= MouseButtons.Left;
            if ((wParam & 0x0002) != 0) result |= MouseButtons.Right;
            if ((wParam & 0x0010) != 0) result |= MouseButtons.Middle;
            return result;
        }

        /// <summary>
        /// Hook for a containing WPF window's message processing. It acts only while this scene is
        /// not receiving mouse events directly. It first lets Scene_MouseWheelHandler try the
        /// wheel, then hit-tests the caller window to give focus or the wheel to a slider under the
        /// cursor. It always returns IntPtr.Zero, and consumption is reported only by setting
        /// handle to true.
        /// </summary>
        public IntPtr WndProc_OfContainingWindowProcessMouseWheelOfSceneIfRequired(System.Windows.Window callerWindow, IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handle)
        {
            try
            {
                var scene = this;
                if (scene != null && !scene.IsForegroundWindowAndWillReceiveMouseEventsDirectly)
                {
                    // The low word of wParam holds key-state flags, and its high word is the
                    // signed wheel delta. The two words of lParam are signed screen x and y.
                    // Example: wParam 0xFF880008 gives delta (short)0xFF88 = -120 and flags
                    // 0x0008.
                    uint wParamUInt32 = (uint)(wParam.ToInt64() & 0xffff);
                    short wParamInt16 = (short)((wParam.ToInt64() >> 16) & 0xffff);
                    short lParamInt16 = (short)((lParam.ToInt64()) & 0xffff);
                    // Dividing by 0x10000 takes the high word, which is y.
                    short lParamInt16_b = (short)((lParam.ToInt64() / 0x10000) & 0xffff);


                    // A zero high word means there is no wheel delta, so the message is left
                    // alone.
                    if (wParamInt16 != 0)
                    {
                        // Passing true tells the handler that the coordinates are already in
                        // screen space.
                        var r = scene.Scene_MouseWheelHandler(scene, new MouseEventArgs(WndProcWParamToMouseButtons(wParamUInt32), 0, lParamInt16, lParamInt16_b, wParamInt16), true);
                        // A true result means the wheel went to a scene. False or null falls
                        // through to hit-testing the caller window.
                        if (r == true)
                        {
                            handle = true;
                        }
                        else
                        {
                            if (callerWindow != null)
                            {

                                // Still in screen coordinates here; PointFromScreen converts it
                                // below.
                                var windowPoint = new System.Windows.Point(lParamInt16, lParamInt16_b);
                                System.Windows.Media.HitTestResult hitTestResult = null;
                                try
                                {
                                    // A null PresentationSource means the window is not yet
                                    // attached to a native window, and PointFromScreen would
                                    // throw.
                                    if (System.Windows.PresentationSource.FromVisual(callerWindow) == null) // not realized yet
                                        hitTestResult = null;
                                    else if (callerWindow.Visibility == System.Windows.Visibility.Visible && callerWindow.IsVisible && callerWindow.IsHitTestVisible)
                                    {
                                        var windowPointInControlCoords = callerWindow.PointFromScreen(windowPoint);
                                        hitTestResult = System.Windows.Media.VisualTreeHelper.HitTest(callerWindow, windowPointInControlCoords);
                                    }
                                }
                                catch (Exception ex) // for "you cannot read X Y and Z during callback" etc, seems to be no way of detecting this before (reentrancy) it happens
                                {
                                    // Returns without setting handle, so the message continues
                                    // unhandled.
                                    return IntPtr.Zero;
                                }
                                var visualHit = hitTestResult == null ? null : hitTestResult.VisualHit as System.Windows.UIElement;
                                if (visualHit != null)
                                {
                                    // An element that is not visible is treated as no hit.
                                    if (visualHit.Visibility != Visibility.Visible || !visualHit.IsVisible)
                                        visualHit = null;
                                    else
                                    {
                                        System.Windows.Controls.Border visualHitBorder = visualHit as System.Windows.Controls.Border;
                                        if (visualHitBorder != null)
                                        {
                                            var visualParent = System.Windows.Media.VisualTreeHelper.GetParent(visualHitBorder);
                                            if (visualParent != null)
                                            {
                                                if (callerWindow == visualParent)
                                                {
                                                    // A Border whose visual parent is the window itself
                                                    // counts as the window background, so nothing is
                                                    // done for it.
                                                    visualHit = null; // ignore direct hits on the main window background
                                                }
                                            }
                                        }
                                    }
                                }
                                if (visualHit != null)
                                {
                                    FrameworkElement fe = visualHit as FrameworkElement;
                                    if (fe != null)
                                    {
                                        try
                                        {
                                            // try to find an instance of our own slider, because WPF original slider does not support accurate mouse wheel clicks on its slider thumb element by default
                                            var userControlSlider = fe as DentalGUIHelper.IValueSlider;
                                            var wpfSlider = fe as System.Windows.Controls.Slider;
                                            // The own slider interface is recognized only on the
                                            // element that was hit. A WPF Slider is searched
                                            // upward through the ancestors, and the nearest one
                                            // found is kept. The loop always walks to the root of
                                            // the visual tree.
                                            if (userControlSlider == null)
                                            {
                                                List<System.Windows.DependencyObject> objectsInTreeUp = new List<System.Windows.DependencyObject> { (System.Windows.DependencyObject)fe };

                                                while (true)
                                                {
                                                    var parent = System.Windows.Media.VisualTreeHelper.GetParent(objectsInTreeUp[objectsInTreeUp.Count - 1]);
                                                    if (parent == null) break;
                                                    objectsInTreeUp.Add(parent);
                                                    if (wpfSlider == null)
                                                    {
                                                        var parentCasted = parent as System.Windows.Controls.Slider;
                                                        if (parentCasted != null)
                                                            wpfSlider = parentCasted as System.Windows.Controls.Slider;
                                                    }
                                                }

                                            }
                                            if (userControlSlider != null)
                                            {
                                                // A focused own slider already receives the wheel
                                                // itself, so the message is not marked handled.
                                                if (userControlSlider.IsFocused)
                                                    return IntPtr.Zero;
                                                else if (userControlSlider.AllowMouseWheelWithoutFocus && !userControlSlider.IsFocused && userControlSlider.IsActualySliderElementFocused != true)
                                                {
                                                    // If the slider reports no inner element to focus,
                                                    // the control itself is focused instead. The wheel
                                                    // delta is then forwarded and the message marked
                                                    // handled.
                                                    if (userControlSlider.FocusActualSliderElement() == null)
                                                        userControlSlider.Focus();
                                                    userControlSlider.ValueSlider_MouseWheel(userControlSlider, new System.Windows.Input.MouseWheelEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, wParamInt16));
                                                    handle = true;
                                                    return IntPtr.Zero;
                                                }
                                            }
                                            else if (wpfSlider != null)
                                            {
                                                // A WPF Slider is only focused, and the message is
                                                // never marked handled on this path.
                                                if (wpfSlider.IsFocused)
                                                    return IntPtr.Zero;
                                                else
                                                {
                                                    wpfSlider.Focus();
                                                    return IntPtr.Zero;
                                                }
                                            }
                                        }
                                        catch (Exception ex) { }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            // Every path ends here or at an earlier IntPtr.Zero, and exceptions are swallowed by
            // the outer catch.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Returns true when the wheel was consumed by a scene, null when the cursor is over
        /// another window with no suitable scene, and false otherwise. False is also returned after
        /// a modifier slider got the delta, so the caller still runs the base wheel handling.
        /// </summary>
        private bool? Scene_MouseWheelHandler(object sender, MouseEventArgs e, bool eMouseCoordsAreInScreenCoordinates)
        {
            if (e != null && e.Delta != 0)
            {
                // Cursor checks run only when this scene is the sender and D3D interop is off.
                if (sender == this && !IsUsingD3DInterop)
                {
                    // The location is converted to screen space when it is given in client space.
                    // WindowFromPoint below needs screen coordinates.
                    var mouseCoordsInScreenSpace = eMouseCoordsAreInScreenCoordinates ? e.Location : PointToScreen(e.Location);
                    var mouseCoordsInClientSpace = eMouseCoordsAreInScreenCoordinates ? PointToClient(e.Location) : e.Location;
                    var windowHandle = WindowFromPoint(new POINT(mouseCoordsInScreenSpace.X, mouseCoordsInScreenSpace.Y));
                    // A zero handle or another window's handle means the cursor is not over this
                    // control.
                    if (windowHandle.ToInt64() == 0L || windowHandle != Handle)
                    {
                        // redirect
                        try
                        {
                            var sceneOther = LastSceneWithMouse;
                            // The wheel is redirected only to a different, initialized and visible
                            // scene that was last under the mouse and whose handle is exactly the
                            // window under the cursor.
                            if (sceneOther != null && this != sceneOther && sceneOther.IsInitialized && sceneOther.Visible && sceneOther.Handle == windowHandle)
                            {
                                var mouseCoordsInOtherClientSpace = sceneOther.PointToClient(mouseCoordsInScreenSpace); // see https://msdn.microsoft.com/en-us/library/windows/desktop/ms633547(v=vs.85).aspx
                                // Bounds check in the other scene's client space. Example: a width
                                // of 800 accepts x from 0 to 799.
                                if (mouseCoordsInOtherClientSpace.X >= 0 && mouseCoordsInOtherClientSpace.Y >= 0 && mouseCoordsInOtherClientSpace.X < sceneOther.Width && mouseCoordsInOtherClientSpace.Y < sceneOther.Height)
                                {
                                    // A scene that receives mouse events directly gets the wheel
                                    // on its own, so it is not forwarded again, yet true is still
                                    // returned.
                                    if (!sceneOther.IsForegroundWindowAndWillReceiveMouseEventsDirectly)
                                    {
                                        sceneOther.Focus();
                                        LastSceneWithMouse.ViewerDotNet_MouseWheel(sender, e);
                                    }
                                    return true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception is rethrown only when CustomerID is 0. Otherwise it is
                            // ignored, and the method falls through to return null.
                            if (CustomerID == 0) throw;
                        }
                        // Null makes ViewerDotNet_MouseWheel skip the base handling, and makes the
                        // window hook try hit-testing.
                        return default(bool?); // we failed to find any good candidate
                    }
                    else if (IsInitialized && !IsForegroundWindowAndWillReceiveMouseEventsDirectly)
                    {
                        // The cursor is over this scene, but the scene does not get wheel events
                        // directly. It is focused and the base wheel handling runs here, so the
                        // caller skips it.
                        Focus();
                        base.ViewerDotNet_MouseWheel(sender, e);
                        return true;
                    }

                }
                try
                {
                    // Alt or other modifiers make both flags false. Example: Ctrl+Shift masked
                    // with ~Shift gives Control, and masked with ~Control gives Shift, so both
                    // flags are true. Ctrl+Alt gives false for both.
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
                            // With only one modifier pressed, there is no fallback to another
                            // slider.
                            cntrlOrShiftSlider = MouseWheelControlSlider;
                        }
                        else if (shiftPressed)
                        {
                            cntrlOrShiftSlider = MouseWheelShiftSlider;
                        }
                        // The raw delta, for example 120 per notch, goes only to a slider that
                        // reports itself visible for wheel scrolling.
                        if (cntrlOrShiftSlider != null && cntrlOrShiftSlider.IsSliderVisibleForMouseWheelScrolling)
                            cntrlOrShiftSlider.DoMouseWheelEvent(e.Delta, false);
                    }
                }
                catch (Exception ex)
                {
                    // Errors from a slider are reported and do not stop the method from returning
                    // false.
                    ErrorReporting.HandleException(ex, true); // crash safe
                }
            }
            // False means the event was not consumed, so the caller continues with its own wheel
            // handling.
            return false;
        }
        /// <summary>
        /// The base wheel handling runs only when the handler returns false. True or null skips it.
        /// </summary>
        public override void ViewerDotNet_MouseWheel(object sender, MouseEventArgs e)
        {
            if (Scene_MouseWheelHandler(sender, e, false) != false)
                return;
            base.ViewerDotNet_MouseWheel(sender, e);
        }

        /// <summary>
        /// Scenes that are never shown always report hotkeys as disabled, so
        /// Scene_OnViewerInputDeviceEvent returns early for them. The setter passes straight
        /// through to the base.
        /// </summary>
        public override bool InputDeviceHotKeysEnabled
        {
            get
            {
                if (IsTemporaryOrBackgroundThreadSceneThatWillNeverBeShown)
                    return false;
                else
                    return base.InputDeviceHotKeysEnabled;
            }
            set => base.InputDeviceHotKeysEnabled = value;
        }
        /// <summary>
        /// Handles input-device hotkeys in a chain of handlers. Setting ignoreFurtherEvents marks
        /// the event as consumed, and an event already consumed is skipped.
        /// </summary>
        public void Scene_OnViewerInputDeviceEvent(Viewer viewer, InputDeviceEventType itype, int keyState, ulong param, int inputDeviceIdentifier, ref bool ignoreFurtherEvents)
        {
            if (ignoreFurtherEvents)
                return;
            if (!InputDeviceHotKeysEnabled)
                return;

            // Views may be reset unless the camera is in image mode and the user has locked
            // view-mode changes.
            var cameraAllowsResettingViews = Camera.GetViewMode() != ViewerCamera.ViewMode.Image || !Camera.IsViewModeChangeByUserLocked;

            if (itype == InputDeviceEventType.HomeView)
            {
                if (cameraAllowsResettingViews)
                {
                    Camera.ExitImageViewerModeToNextBestPerspectiveView();
                    SetDefaultView();
                }
                // HomeView is consumed even when the view could not be reset.
                ignoreFurtherEvents = true;
                return;
            }

            // While rotation by the user is disabled, set-view events are neither applied nor
            // consumed.
            if (!ViewRotationByUserDisabled)
            {
                if (itype == InputDeviceEventType.SetViewLeft || itype == InputDeviceEventType.SetViewRight || itype == InputDeviceEventType.SetViewUp || itype == InputDeviceEventType.SetViewDown || itype == InputDeviceEventType.SetViewBack || itype == InputDeviceEventType.SetViewFront)
                {
                    // The list gets at most one object: the first entry under the cursor whose obj
                    // is not null.
                    UpdateObjectsUnderMouseCursor();
                    var objsUnderMouse = new List<ViewerObject>();
                    foreach (var x in ObjectsUnderCursor) if (x.obj != null) { objsUnderMouse.Add(x.obj); break; }
                    try
                    {
                        // AnimateFrom and AnimateTo read the same setting. The finally block makes
                        // sure AnimateTo follows even if a view change throws.
                        if (Config.ApplicationSettings.ViewerAnimateViewChanges)
                            AnimateFrom();

                        if (cameraAllowsResettingViews)
                        {
                            // Mapping from event to configured angle: left uses angle 4, right 3,
                            // up 1, down 2, back 6 and front 5.
                            if (itype == InputDeviceEventType.SetViewLeft)
                            {
                                Camera.ExitImageViewerModeToNextBestPerspectiveView();
                                SetDefaultViewByAngleValue(Config.ApplicationSettings.DefaultViewAngle4, Config.ApplicationSettings.ToolbarShowDefaultViewsZoomsToFullScene, false, true, 0d, false);
                            }
                            else if (itype == InputDeviceEventType.SetViewRight)
                            {
                                Camera.ExitImageViewerModeToNextBestPerspectiveView();
                                SetDefaultViewByAngleValue(Config.ApplicationSettings.DefaultViewAngle3, Config.ApplicationSettings.ToolbarShowDefaultViewsZoomsToFullScene, false, true, 0d, false);
                            }
                            else if (itype == InputDeviceEventType.SetViewUp)
                            {
                                Camera.ExitImageViewerModeToNextBestPerspectiveView();
                                SetDefaultViewByAngleValue(Config.ApplicationSettings.DefaultViewAngle1, Config.ApplicationSettings.ToolbarShowDefaultViewsZoomsToFullScene, false, true, 0d, false);
                            }
                            else if (itype == InputDeviceEventType.SetViewDown)
                            {
                                Camera.ExitImageViewerModeToNextBestPerspectiveView();
                                SetDefaultViewByAngleValue(Config.ApplicationSettings.DefaultViewAngle2, Config.ApplicationSettings.ToolbarShowDefaultViewsZoomsToFullScene, false, true, 0d, false);
                            }
                            else if (itype == InputDeviceEventType.SetViewBack)
                            {
                                Camera.ExitImageViewerModeToNextBestPerspectiveView();
                                SetDefaultViewByAngleValue(Config.ApplicationSettings.DefaultViewAngle6, Config.ApplicationSettings.ToolbarShowDefaultViewsZoomsToFullScene, false, true, 0d, false);
                            }
                            else if (itype == InputDeviceEventType.SetViewFront)
                            {
                                Camera.ExitImageViewerModeToNextBestPerspectiveView();
                                SetDefaultViewByAngleValue(Config.ApplicationSettings.DefaultViewAngle5, Config.ApplicationSettings.ToolbarShowDefaultViewsZoomsToFullScene, false, true, 0d, false);
                            }
                        }
                        // Zoom and rotation center are set even when the view itself could not be
                        // reset. With no object under the cursor, the full scene is used.
                        if (objsUnderMouse.Count > 0)
                        {
                            ZoomToObjects(objsUnderMouse);
                            SetRotationCenter(objsUnderMouse, false);
                        }
                        else
                        {
                            ZoomToFullScene();
                            SetRotationCenterDefault(false);
                        }
                    }
                    finally
                    {
                        if (Config.ApplicationSettings.ViewerAnimateViewChanges)
                            AnimateTo();
                    }
                    ignoreFurtherEvents = true;
                    return;
                }
            }
        }
        /// <summary>
        /// Builds the workaround flags from settings, starting from None and adding the single flag
        /// the configuration enables.
        /// </summary>
        protected DentalBaseDotNet.GpuDriverWorkaroundFlags CalculateActiveDriverWorkaroundFlags()
        {
            DentalBaseDotNet.GpuDriverWorkaroundFlags r = DentalBaseDotNet.GpuDriverWorkaroundFlags.None;
            if (Config.ApplicationSettings.GrapicsCardIssueMitigations_NVAdaNormals)
                r |= DentalBaseDotNet.GpuDriverWorkaroundFlags.NVIDIA_Ada_Normals;
            return r;
        }
        /// <summary>
        /// Runs after the base finishes initializing. Everything below only happens when
        /// initialization succeeded.
        /// </summary>
        public override void InitializeDone(bool success)
        {
            base.InitializeDone(success);
            if (success)
            {
                if (Config.ApplicationSettings.WPFViewerRunSelfTestOnAppStart)
                {
                    WPFViewer.RunSelfTest(this);
                    // The setting is cleared after the self test, so later InitializeDone calls
                    // skip it.
                    Config.ApplicationSettings.WPFViewerRunSelfTestOnAppStart = false;
                }
                GpuDriverWorkaroundFlags = CalculateActiveDriverWorkaroundFlags();
                DentalConfig.NVDriverHelper.TryApplyDriverSettingsAndRestart(GraphicsCardInfoOfLastRenderer);


                if (!IsTemporaryOrBackgroundThreadSceneThatWillNeverBeShown)
                {
                    // The done flag is set before the check, so an exception inside still stops
                    // the warning from being tried again.
                    if (!m_WarnUserThatUseIntelGraphicsCardWithNvidiaOrAMDChipDone && Config.ApplicationSettings.WarnUserThatUseIntelGraphicsCardWithNvidiaOrAMDChip)
                    {
                        m_WarnUserThatUseIntelGraphicsCardWithNvidiaOrAMDChipDone = true;

                        try
                        {
                            var GL_VENDOR_line = this.GraphicsCardInfoOfLastRenderer;
                            // GL_RENDERER: NVIDIA GeForce RTX 3060/PCIe/SSE2
                            // GL_VERSION: 3.2.0 NVIDIA 511.23
                            // GL_VENDOR: NVIDIA Corporation
                            if (GL_VENDOR_line != null)
                            {
                                // Takes the text after the vendor label up to the next newline or
                                // the end of the string. Example: "GL_RENDERER: abc\nGL_VENDOR:
                                // xyz" gives " xyz", with its leading space.
                                var vendorBeg = GL_VENDOR_line.IndexOf("GL_VENDOR:", StringComparison.OrdinalIgnoreCase);
                                if (vendorBeg >= 0)
                                {
                                    vendorBeg += "GL_VENDOR:".Length;
                                    var vendorEnd = GL_VENDOR_line.IndexOf('\n', vendorBeg);
                                    if (vendorEnd < 0)
                                        vendorEnd = GL_VENDOR_line.Length;
                                    var GL_VENDOR_value = GL_VENDOR_line.Substring(vendorBeg, vendorEnd - vendorBeg);
                                    // The warning needs both conditions: a vendor value containing
                                    // one substring, and display-adapter info containing one of
                                    // three other substrings. All comparisons are made in lower
                                    // case.
                                    if (GL_VENDOR_value.ToLowerInvariant().Contains("intel"))
                                    {
                                        var GL_DISPLAY_ADAPTER = ErrorReporting.DisplayAdapterInfo;
                                        if (!string.IsNullOrEmpty(GL_DISPLAY_ADAPTER))
                                        {
                                            if (GL_DISPLAY_ADAPTER.ToLowerInvariant().Contains("amd_") || GL_DISPLAY_ADAPTER.ToLowerInvariant().Contains("ati_") || GL_DISPLAY_ADAPTER.ToLowerInvariant().Contains("nvidia_"))
                                            {
                                                // Choosing Cancel ends the process with a fixed exit
                                                // code. Choosing OK continues start-up.
                                                if (System.Windows.MessageBoxResult.Cancel == SolverenMessageBox.Show(ConfigBase.Translation["Warning_Intel_Graphics_Card_Is_Used_Instead_of_Dedicated_Graphics_Card_Please_Change_Windows_Graphics_Driver_Settings"] + System.Environment.NewLine + "Graphics Card Used:" + System.Environment.NewLine + GL_VENDOR_line + System.Environment.NewLine + System.Environment.NewLine + "Graphics Cards Available:" + System.Environment.NewLine + GL_DISPLAY_ADAPTER, "DentalCAD", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Warning))
                                                {
                                                    Environment.Exit(-3544); // does not restart the app, must relaunch manually
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex) { }
                    }
                }

                // ConfigureScene runs again here, after the constructor's call, now that
                // initialization has succeeded.
                ConfigureScene();
            }
        }

        /// <summary>
        /// Sets the bitmap at offset 0,0 first. A null bitmap is passed on, and the method then
        /// returns without changing any position. Hidden background scenes do nothing at all.
        /// </summary>
        public void SetOverlayOrUnderlayImagePosition(bool isOverlay, string Position, Bitmap bmp)
        {
            if (IsTemporaryOrBackgroundThreadSceneThatWillNeverBeShown)
                return;

            SetOverlayOrUnderlayImage(isOverlay, bmp, 0, 0, false);
            if (bmp == null)
                return;

            System.Drawing.PointF posR;
            // The offsets are the negated bitmap size on each axis that points to the right or
            // lower edge. Example for a 200x100 bitmap: "TopRight" gives (-200, 0), and any
            // unrecognized string, including null, gives (-200, -100).
            switch (Position)
            {
                case "TopRight": posR = new System.Drawing.PointF(-bmp.Width, 0); break;
                case "TopLeft": posR = new System.Drawing.PointF(0, 0); break;
                case "LowerLeft": posR = new System.Drawing.PointF(0, -bmp.Height); break;
                default: posR = new System.Drawing.PointF(-bmp.Width, -bmp.Height); break;
            }
            if (isOverlay)
                OverlayImagePosition = posR;
            else
                UnderlayImagePosition = posR;
        }



        /// <summary>
        /// Must use the same key that SceneDeserializeCreateAndSetDataNow reads.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("SceneCustomViews", CustomViews);
        }

        /// <summary>
        /// Excluded from binary serialization.
        /// </summary>
        [System.NonSerialized]
        public System.Windows.FrameworkElement Background;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string DebugInformationDeveloperTag { get; set; }

        /// <summary>
        /// Exposes this object itself as the Viewer of the scene.
        /// </summary>
        public Viewer Viewer => this;

        /// <summary>
        /// Returns the base cursor for hidden scenes and for calls off the control's thread. On the
        /// WPF dispatcher thread, a WPF Wait or AppStarting override cursor is mapped to the
        /// WinForms cursor of the same kind. Errors are reported only when CustomerID is 0.
        /// </summary>
        public override System.Windows.Forms.Cursor Cursor
        {
            get
            {
                if (IsTemporaryOrBackgroundThreadSceneThatWillNeverBeShown)
                    return base.Cursor;
                if (InvokeRequired)
                {
                    return base.Cursor;
                }

                try
                {
                    if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher.CheckAccess())
                    {
                        if (System.Windows.Input.Mouse.OverrideCursor == System.Windows.Input.Cursors.Wait)
                            return System.Windows.Forms.Cursors.WaitCursor;
                        if (System.Windows.Input.Mouse.OverrideCursor == System.Windows.Input.Cursors.AppStarting)
                            return System.Windows.Forms.Cursors.AppStarting;
                    }
                }
                catch (Exception ex) { if (CustomerID == 0) ErrorReporting.HandleException(ex, false); }

                return base.Cursor;
            }
            set => base.Cursor = value;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public System.Windows.Forms.Cursor OverrideCursor { get; set; }

        /// <summary>
        /// Read from the settings on every access, so a change takes effect with the next
        /// animation.
        /// </summary>
        public override int AnimateDefaultDuration => Config.ApplicationSettings.AnimateViewTransitionDuration;

        /// <summary>
        /// Remote view mode is on when FixMouseCursorOnViewRotation is false. Example: forceOnOff
        /// true sets it to false, and null flips its current value.
        /// </summary>
        public void ToggleRemoteViewMode(bool? forceOnOff = null)
        {
            if (forceOnOff != null)
            {
                FixMouseCursorOnViewRotation = !forceOnOff.Value;
            }
            else
            {
                FixMouseCursorOnViewRotation = !FixMouseCursorOnViewRotation;
            }
        }

        /// <summary>
        /// All touch and context-menu settings are assigned before base.InitializeStart runs.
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
            TruSmileSelectedColorInfluence = Config.ApplicationSettings.TruSmileSelectedColorInfluence;
            // A null or empty setting gives no color. Otherwise the string is parsed as an HTML
            // color, so "#FF0000" gives red.
            TruSmileSelectedColor = !Config.ApplicationSettings.TruSmileSelectedColor.IsNullOrEmpty() ? (Color?)System.Drawing.ColorTranslator.FromHtml(Config.ApplicationSettings.TruSmileSelectedColor) : null;
            base.InitializeStart();
        }

        private bool _TouchScreenButtonDescriptionFromFreeformSettings = false;
        private string _TouchScreenButton_LastShiftDescription = null;
        private string _TouchScreenButton_LastCtrlDescription = null;
        private bool? _SetTouchScreenButtonDescriptionWasWritten = null;
        private Dictionary<string, Bitmap> _GenerateTouchScreenButtonImageCache = null;
    }
}
