/*
 * Copies the application settings into this viewer and keeps the touch-screen SHIFT and CTRL
 * button images matched to the active freeform tool. ConfigureScene is the entry point: it fills
 * in the renderer settings, mouse, keyboard, 3D-mouse and stylus bindings, background, light 0 and
 * the touch-screen options, and it can run again because every handler is removed before it is
 * added. A second pair of methods creates and fires a higher-priority redraw timer whose rate
 * comes from ViewerEnforceDrawSoonFPS or the config. Button descriptions flow from
 * FreeformSettings through SetTouchScreenButtonDescriptionFromFreeformType into
 * SetTouchScreenButtonDescription, which renders bitmaps and caches the last strings so repeated
 * identical requests are skipped.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Drawing;
using System.Runtime;
using System.Collections.Concurrent;
using System.Linq;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using System.ComponentModel.Design;
using System.Windows.Threading;
using DentalConfig.Tasks;

namespace EvreNor
{
    public partial class Scene : DentalBaseDotNet.Viewer, IScene, DentalBaseDotNet.IPartialViewerNativeSupplements
    {
        /// <summary>
        /// Reads settings into viewer properties; safe to repeat because the Resize, timer Tick,
        /// OnMouseDownObject and OnViewerInputDeviceEvent handlers are unsubscribed before being
        /// subscribed, and the dirty timer is created only once. It ends with the
        /// flipped-projection check, which can show a modal question.
        /// </summary>
        public virtual void ConfigureScene()
        {
            // it is called very often, so I optimized standard case by this first lines
            if (IsTemporaryOrBackgroundThreadSceneThatWillNeverBeShown)
            {
                // Scenes that will never be shown leave here, so they get no settings, no event
                // subscriptions, no dirty timer and no projection dialog.
                return;
            }
            TouchPadEnabled = Config.ApplicationSettings.TouchPadSupportEnabled;
            DoEventsDuringForcedDraws = Config.ApplicationSettings.DoEventsDuringForcedDraws;
            // All renderer changes below are made on t and reach the viewer only when t is
            // assigned back to ViewerRendererSettingsForThisViewer after the freeform reset.
            ViewerRendererSettings t = ViewerRendererSettingsForThisViewer;
            t.AAMode = Config.ApplicationSettings.ViewerRendererSettings_AAMode;            
            // The stencil max sample count value from config is not kept; it is replaced by the
            // combined MastreSSMKAndStencil mode.
            if (t.AAMode == (int)ViewerRendererSettings.AAModeFlagsValue.StencilMaxSampleCount) t.AAMode = (int)ViewerRendererSettings.AAModeFlagsValue.MastreSSMKAndStencil;
            t.ShaderSupport = Config.ApplicationSettings.ViewerRendererSettings_Shader; // geforce 6200 does not support shader 3, so better disable automatic config to prevent software rendering
            // Forbidden beats by-default: if both flags are set, transparency stays
            // NoGPUTransparency. A null ActivateAdvancedTransparencyByDefault counts as false.
            if (Config.ApplicationSettings.ActivateAdvancedTransparencyForbidden)
            {
                t.TransparencyMode = (int)ViewerRendererSettings.TransparencyModeFlagsValue.NoGPUTransparency;
            }
            else if (Config.ApplicationSettings.ActivateAdvancedTransparencyByDefault.GetValueOrDefault(false))
            {
                t.TransparencyMode = (int)ViewerRendererSettings.TransparencyModeFlagsValue.FastTransparency;
                // The OIT variant replaces fast transparency only when UseOIT is true; a null
                // UseOIT counts as false, so fast transparency without OIT remains.
                if ((t.TransparencyMode == (int)ViewerRendererSettings.TransparencyModeFlagsValue.FastTransparency) && Config.ApplicationSettings.UseOIT.GetValueOrDefault())
                {
                    t.TransparencyMode = (int)ViewerRendererSettings.TransparencyModeFlagsValue.FastTransparencyOIT;
                }
            }
            else
            {
                t.TransparencyMode = (int)ViewerRendererSettings.TransparencyModeFlagsValue.NoGPUTransparency;
            }
            // GPU range-image rendering is enabled only when both the general flag and the
            // viewer-support flag are true.
            t.RangeImageGPURendererSupported = Config.ApplicationSettings.RangeImageGPU && Config.ApplicationSettings.RangeImageGPUViewerSupport;
            // NaN leaves SuggestedControlPointSizeFactor as it was. Zero or negative means "use
            // DPI scaling": with a setting of -1 and a Windows DPI factor of 1.5 the result is
            // 1.5, while a setting of 1.2 is taken as 1.2.
            if (!double.IsNaN(Config.ApplicationSettings.ControlPointSizeFactor))
            {
                double newFactor = Config.ApplicationSettings.ControlPointSizeFactor;
                if (newFactor <= 0)
                {
                    newFactor = WindowsDPIScalingFactor;
                }
                SuggestedControlPointSizeFactor = newFactor;
            }
            ViewerSharingChildrenAutoEnforceDrawMode = Config.ApplicationSettings.ViewerSharingChildrenAutoEnforceDrawMode;

            // Freeform editing starts inactive: no mouse buttons are bound, and the settings are
            // reset to defaults.
            FreeformButtons = ViewerMouseButtons.NoButtonsUsed;
            FreeformSettings = FreeformSettings.GetDefaultSettings(); // we better set them to surely set some bits in FreeformSettings.paramFlags
            ViewerRendererSettingsForThisViewer = t;
            // Remove-then-add keeps exactly one Resize subscription, however often ConfigureScene
            // runs.
            Resize -= Scene_Resize;
            Resize += Scene_Resize;

            {
                // mouse view move
                string valStr2 = Config.ApplicationSettings.MouseViewMove;
                // An unrecognised or null string leaves MouseViewMove unchanged. "Both" is the
                // only value that combines two flags, left and right.
                switch (valStr2)
                {
                    case "Left": MouseViewMove = ViewerMouseButtons.Left; break;
                    case "Right": MouseViewMove = ViewerMouseButtons.Right; break;
                    case "Shift": MouseViewMove = ViewerMouseButtons.Shift; break;
                    case "Center": MouseViewMove = ViewerMouseButtons.Center; break;
                    case "Both": MouseViewMove = ViewerMouseButtons.Left | ViewerMouseButtons.Right; break;
                }
                // mouse view rotate
                valStr2 = Config.ApplicationSettings.MouseViewRotate;
                // Rotation has no "Both" option; other strings leave MouseViewRotate unchanged.
                switch (valStr2)
                {
                    case "Left": MouseViewRotate = ViewerMouseButtons.Left; break;
                    case "Right": MouseViewRotate = ViewerMouseButtons.Right; break;
                    case "Center": MouseViewRotate = ViewerMouseButtons.Center; break;
                    case "Shift": MouseViewRotate = ViewerMouseButtons.Shift; break;
                }
                // The timer is created once, on the WPF application dispatcher when one exists,
                // otherwise on the calling thread's dispatcher. Background priority lets input and
                // rendering work run before its ticks.
                if (_sceneDirtyTimer == null)
                {
                    _sceneDirtyTimer = new DispatcherTimer(DispatcherPriority.Background, System.Windows.Application.Current != null ? System.Windows.Application.Current.Dispatcher : Dispatcher.CurrentDispatcher);
                }
                // The interval is reset on every call, even when the timer already existed.
                _sceneDirtyTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);// super faster because rendering should be super fast and 10ms delay more than enough to
                //merge more draw requests (at least if reneder engine can process with >3fps) and with 500ms the delay is also quite small in
                _sceneDirtyTimer.Tick -= _sceneDirtyTimer_Tick;
                // Removing the Tick handler before adding it keeps a single subscription across
                // repeated configuration.
                _sceneDirtyTimer.Tick += _sceneDirtyTimer_Tick;



                this.ShowAxesInOverlay = Config.ApplicationSettings.ViewerShowAxesInOverlay;
                this.ShowAxes = Config.ApplicationSettings.ViewerShowAxes;
                this.ShowAxesFullSceneBoxCalcutionIgnore = Config.ApplicationSettings.ViewerShowAxesFullSceneBoxCalcutionIgnore;
                this.ShowHud = Config.ApplicationSettings.ViewerShowHUD;
                this.ShowFPS = Config.ApplicationSettings.ViewerShowFPS;
                // The sign acts as a direction multiplier: an inverted wheel gives -1, so the zoom
                // direction flips.
                this.MouseWheelZoom = Config.ApplicationSettings.MouseWheelZoomInverted ? -1 : 1;
                this.Input3DMouseEnabled = Config.ApplicationSettings.InputMouse3D;
                this.SetRotationCenterByMouseWheelClickDisabled = false;

                RotationCenterVisualizationColor = Config.ColorParams.GetColor("RotationCenterVisualizationColor", System.Drawing.Color.LimeGreen);
                RotationCenterVisualizationRadius = Config.ApplicationSettings.RotationCenterVisualizationRadius;
                VisualizeRotationCenterDuringRotation = Config.ApplicationSettings.VisualizeRotationCenterDuringRotation;
                VisualizeDisableAllHighlightEffects = Config.ApplicationSettings.ViewerVisualizeDisableAllHighlightEffects;
                // A null tuple falls back to the XAML/config colour. Two equal colours give a
                // solid background and a grid colour adjusted to it. Different colours build a
                // gradient from the first to the second, using the configured angle and begin
                // values.
                Tuple<System.Windows.Media.Color, System.Windows.Media.Color> bgc = Config.ApplicationSettings.GetViewerDefaultBackgroundColor();
                if (bgc != null)
                {
                    BackColor = bgc.Item1.ToWinformsColor();
                    if (bgc.Item1 == bgc.Item2)
                    {
                        AdjustViewerGridColorToBackgroundColor();
                    }
                    else
                    {
                        BackgroundGradient = new BackgroundGradient(BackColor, bgc.Item2.ToWinformsColor(), Config.ApplicationSettings.GradientAngle, Config.ApplicationSettings.GradientBeginTop, Config.ApplicationSettings.GradientBeginBottom);
                        BackgroundGradientAllowed = BackgroundGradientAllowed; //important, otherwise the gradient is inactive by default and will be only activated when set this value to true
                    }
                }
                else
                {
                    BackColor = Config.ColorParams.GetColorFromXamlOrConfig("ViewerBackgroundTop", "ViewerBackgroundTop");
                }
                KeyboardViewMove = Config.ApplicationSettings.ViewerKeyboardViewMove;
                KeyboardViewMoveSpeedFactor = (float)Config.ApplicationSettings.ViewerKeyboardViewMoveSpeedFactor;
                KeyboardViewRotateSpeedFactor = (float)Config.ApplicationSettings.ViewerKeyboardViewRotateSpeedFactor;
                Cursor = Viewer.CursorOnFocusDefault;

                // Turns off every view clip plane ID the viewer defines.
                foreach (int i in Viewer.ViewClipPlaneIDs) set_ViewClipPlanesEnabled(i, false); // use isotropic clipplanes (normal vor each axis) for all

                // The rotation area is never shown, with its size fixed at 0.1, and the user may
                // rotate the view.
                ShowViewAxisRotationArea = Viewer.ViewAxisRotationArea_Never;
                ViewAxisRotationAreaSize = 0.1;
                ViewRotationByUserDisabled = false;

                this.SetShowFreeformScalingVisualizationColors(Config.ColorParams.GetColor("FreeformScalingVisualizationIsotropic", Color.Green), Config.ColorParams.GetColor("FreeformScalingVisualizationAnisotropic", Color.Orange), Config.ColorParams.GetColor("FreeformScalingVisualizationLocalOrGlobalDirection", Color.Cyan), Config.ColorParams.GetColor("FreeformScalingVisualizationPlaneNormalDirection", Color.Magenta));

                OnMouseDownObject -= scene_OnMouseDownObject;
                OnMouseDownObject += scene_OnMouseDownObject;
                Input3DMouseViewModeFlagsForAllViewers = Config.ApplicationSettings.InputMouse3DViewStyle;
                StylusPenSupportEnabled = Config.ApplicationSettings.StylusPenSupportEnabled;
                // A positive influence builds a smooth weight function from the influence and its
                // two parameters. Zero, negative or NaN stores null instead, so pen pressure does
                // not change freeform strength.
                if ((Config.ApplicationSettings.StylusPenPressureFreeformInfluence > 0.0) && (!double.IsNaN(Config.ApplicationSettings.StylusPenPressureFreeformInfluence)))
                {
                    StylusPenPressureWeightFunctionForFreeformStrength =DentalBaseDotNet.WeightFunction.smoothDistribution(1, Config.ApplicationSettings.StylusPenPressureFreeformInfluence, Config.ApplicationSettings.StylusPenPressureFreeformInfluenceParam1, Config.ApplicationSettings.StylusPenPressureFreeformInfluenceParam2);
                }
                else
                {
                    StylusPenPressureWeightFunctionForFreeformStrength = null;
                }
                // Same rule for the brush radius: only a positive, non-NaN influence yields a
                // weight function, otherwise null.
                if ((Config.ApplicationSettings.StylusPenPressureDrawBrushInfluence > 0.0) && (!double.IsNaN(Config.ApplicationSettings.StylusPenPressureDrawBrushInfluence)))
                {
                    StylusPenPressureWeightFunctionForDrawBrushRadius =DentalBaseDotNet.WeightFunction.smoothDistribution(1, Config.ApplicationSettings.StylusPenPressureDrawBrushInfluence, Config.ApplicationSettings.StylusPenPressureDrawBrushInfluenceParam1, Config.ApplicationSettings.StylusPenPressureDrawBrushInfluenceParam2);
                }
                else
                {
                    StylusPenPressureWeightFunctionForDrawBrushRadius = null;
                }
                Input3DMouseDisableButtonBindings = Config.ApplicationSettings.InputMouse3DDisableButtonBindings;
                // A null setting leaves FixMouseCursorOnViewRotation unchanged. Allowing cursor
                // movement (true) means the cursor is not fixed, hence the negation.
                if (Config.ApplicationSettings.InputMouseAllowMoveMouseCursorOnViewRotation.HasValue)
                {
                    FixMouseCursorOnViewRotation = !Config.ApplicationSettings.InputMouseAllowMoveMouseCursorOnViewRotation.Value;
                }
                // Light 0 and its material are read, edited and written back with the light's
                // existing flags, so settings left out here keep their current values.
                var light = this.GetLight(0);
                var mat = light.Material;
                var dir = new Vec3(Config.ApplicationSettings.LightDirectionX, Config.ApplicationSettings.LightDirectionY, Config.ApplicationSettings.LightDirectionZ);
                // The direction is used only when it is finite and non-zero, and it is normalised
                // first: (0, 0, 2) becomes (0, 0, 1). A zero vector keeps the old direction.
                if (!dir.isNaN_Or_Infinity && (!dir.isZeroVector))
                {
                    light.Direction = dir.GetNormalized();
                }
                // Each material component is applied only when its setting is a finite number; NaN
                // or infinity keeps the existing colour.
                if ((!double.IsNaN(Config.ApplicationSettings.LightSpecular) && (!double.IsInfinity(Config.ApplicationSettings.LightSpecular))))
                {
                    mat.ColorSpecular = Light.LightColorFromDouble(Config.ApplicationSettings.LightSpecular);
                }
                if ((!double.IsNaN(Config.ApplicationSettings.LightDiffuse) && (!double.IsInfinity(Config.ApplicationSettings.LightDiffuse))))
                {
                    mat.ColorDiffuse = Light.LightColorFromDouble(Config.ApplicationSettings.LightDiffuse);
                }
                if ((!double.IsNaN(Config.ApplicationSettings.LightAmbient) && (!double.IsInfinity(Config.ApplicationSettings.LightAmbient))))
                {
                    mat.ColorAmbient = Light.LightColorFromDouble(Config.ApplicationSettings.LightAmbient);
                }
                if ((!double.IsNaN(Config.ApplicationSettings.LightShininess) && (!double.IsInfinity(Config.ApplicationSettings.LightShininess))))
                {
                    mat.ColorShininess = Config.ApplicationSettings.LightShininess;
                }
                light.Material = mat;
                this.SetLight(0, light, this.GetLightFlags(0));
                // When touch use is always assumed, the flag is set. An initialized viewer whose
                // touch mode is at or below Auto is switched to mode 1.
                if (Config.ApplicationSettings.TouchScreenWasUsedOnceSinceStartAlwaysAssumed)
                {
                    TouchScreenWasUsedOnceSinceStart = true;
                    if ((TouchScreenEnabled <= TouchScreenEnabled_Auto) && this.IsInitialized)
                    {
                        TouchScreenEnabled = 1;// will support touch devices automatically
                    }
                }
                // Button colours and images are set only when touch is explicitly enabled above
                // Auto or touch debugging is on. bc is passed by ref to several lookups in turn,
                // starting from yellow.
                if ((TouchScreenEnabled > TouchScreenEnabled_Auto) || (Config.ApplicationSettings.DebugTouchScreen))
                {
                    Color bc = Color.Yellow;
                    Config.ColorParams.TryGetColor("TouchScreenButtonAreaScreenRectangle", ref bc);
                    this.TouchScreenButtonBackgroundColor = bc;
                    Config.ColorParams.TryGetColor("TouchScreenButtonForeground", ref bc);
                    this.TouchScreenButtonForegroundColor = bc;
                    Config.ColorParams.TryGetColor("TouchScreenButtonUntexturedForeground", ref bc);
                    Color bc2 = Color.Yellow;
                    Config.ColorParams.TryGetColor("TouchScreenButtonUntexturedForeground2", ref bc2);
                    this.SetTouchScreenButtonForegroundUntexturedColor(bc, bc2);
                    var bmpCTRL = ConfigBase.Icon.GetBitmap("touchscreen_shift");
                    var bmpSHIFT = ConfigBase.Icon.GetBitmap("touchscreen_ctrl");
                    // The two highlight images are passed as null here;
                    // SetTouchScreenButtonDescription later supplies real highlight bitmaps.
                    this.SetTouchScreenButtonByImage(bmpSHIFT, bmpCTRL, null, null);
                }
                // Touch buttons start hidden whatever the touch mode is.
                TouchScreenButtonVisibilityByDefault = Viewer.TouchScreenButtonVisibility_Hidden;
                TouchScreenShowRulerWithTwoFingers = Config.ApplicationSettings.TouchScreenShowRulerWithTwoFingers;
                TouchScreenOneFingerRotationMode = Config.ApplicationSettings.TouchScreenOneFingerRotationMode;
                TouchScreenThreeFingerRotationFlags = Config.ApplicationSettings.TouchScreenThreeFingerRotationFlags;
                TouchScreenThreeFingerRotationSmoothTime = Config.ApplicationSettings.TouchScreenThreeFingerRotationSmoothTime;
                TouchScreenThreeFingerRotationSpeedFactorXY = (float)Config.ApplicationSettings.TouchScreenThreeFingerRotationSpeedFactorXY;
                TouchScreenThreeFingerRotationSpeedFactorZ = (float)Config.ApplicationSettings.TouchScreenThreeFingerRotationSpeedFactorZ;
                TouchScreenButtonToggling = Config.ApplicationSettings.TouchScreenButtonToggling;
                TouchScreenWidgetMode = Config.ApplicationSettings.TouchScreenWidgetMode;
                TouchScreenWidgetModePixelSize = (float)Config.ApplicationSettings.TouchScreenWidgetModePixelSize;
                TouchScreenWidgetVisualizationOpacity = (float)Config.ApplicationSettings.TouchScreenWidgetVisualizationOpacity;
                TouchScreenWidgetMaxWorldSizeParameter = (float)Config.ApplicationSettings.TouchScreenWidgetMaxWorldSizeParameter;
                TouchScreenWidgetDrawReductionFactor = (float)Config.ApplicationSettings.TouchScreenWidgetDrawReductionFactor;
                TouchScreenFreeformSingleFingerDelay = Config.ApplicationSettings.TouchScreenFreeformSingleFingerDelay;




                TextOutlineDeviation = Config.ApplicationSettings.TextOutlineDeviation;

                OnViewerInputDeviceEvent -= Scene_OnViewerInputDeviceEvent;
                OnViewerInputDeviceEvent += Scene_OnViewerInputDeviceEvent;

                // When a 3D mouse is enabled and reports a non-empty descriptor, the descriptor is
                // attached to error reports as metadata.
                if (Input3DMouseEnabled > Input3DMouseEnabled_Disabled)
                {
                    string ErrorDescriptor = Input3DMouseDescriptor;
                    if (!string.IsNullOrEmpty(ErrorDescriptor))
                        ErrorReporting.AddMetaData("Input3DMouseDescriptor", ErrorDescriptor);
                }
                WireframeColor = Config.ColorParams.GetColor("WireframeColor", Color.Black);

                // Runs on every configuration, so a flipped projection keeps prompting until it is
                // fixed.
                CheckAndAskToFixFlippedProjectionSettings();
            }



        }

        /// <summary>
        /// Asks only when the projection is flipped. Answer index 0 is the fix option; any other
        /// result, such as the leave-as-is choice, changes nothing.
        /// </summary>
        public void CheckAndAskToFixFlippedProjectionSettings()
        {
            if (IsProjectionSettingFlipped)
            {
                if (MultiMessageBoxMoveable.Show("ProjectionSettingsFlippedQuestion", new[] { "ProjectionSettingsFlippedFix", "ProjectionSettingsFlippedLeaveAsis" }) == 0)
                {
                    FixFlippedProjectionSettings();
                }
            }
        }

        /// <summary>
        /// ViewerEnforceDrawSoonFPS from config gets prefered for all new scenes as this is adapted on onResume and users's action on hardware detection.
        /// This ViewerEnforceDrawSoonFPS may get set after new scene was created but before configuring new scene, to enforce scene specific button high responding times (e.g. for clickable widgets)
        /// </summary>
        public int? ViewerEnforceDrawSoonFPS
        {
            get
            {
                return _ViewerEnforceDrawSoonFPS;
            }
            set
            {
                _ViewerEnforceDrawSoonFPS = value;
            }
        }

        public void InitializeSceneDirtyTimerForViewerEnforceDrawSoonFPSIfRequired()
        {
            // A value set on this scene wins over the config value. A config value of zero or less
            // means no timer is created.
            int fps = ViewerEnforceDrawSoonFPS.GetValueOrDefault(Config.ApplicationSettings.ViewerEnforceDrawSoonFPS);
            // The timer is created at most once; later changes to the FPS value do not change an
            // existing timer's interval. Creating it does not start it.
            if ((_sceneDirtyTimerSlowButHighPriority == null) && (fps > 0))
            {
                // Input priority places its ticks ahead of the Background-priority dirty timer.
                _sceneDirtyTimerSlowButHighPriority = new DispatcherTimer(DispatcherPriority.Input, System.Windows.Application.Current != null ? System.Windows.Application.Current.Dispatcher : Dispatcher.CurrentDispatcher);
                // approximate interval by calculated factor
                int interval = Math.Max(1, 1000 / fps);
                // Integer division approximates the period: 30 fps gives 33 ms. Above 1000 fps the
                // quotient is 0, and Math.Max raises it to 1 ms.
                _sceneDirtyTimerSlowButHighPriority.Interval = new TimeSpan(0, 0, 0, 0, interval);
                _sceneDirtyTimerSlowButHighPriority.Tick += _sceneDirtyTimerSlowButHighPriority_Tick;
            }
        }

        public void FireSceneDirtyTimerForViewerEnforceDrawSoonFPSIfRequired()
        {
            // Calls the tick handler directly and synchronously with null event args, but only
            // while the timer exists and is running; otherwise it does nothing.
            if ((_sceneDirtyTimerSlowButHighPriority != null) && (_sceneDirtyTimerSlowButHighPriority.IsEnabled))
            {
                _sceneDirtyTimerSlowButHighPriority_Tick(_sceneDirtyTimerSlowButHighPriority, null);
            }
        }

        /// <summary>
        /// Has no body; ConfigureScene subscribes it to OnMouseDownObject.
        /// </summary>
        private void scene_OnMouseDownObject(DentalBaseDotNet.ViewerMouseEventArgs argsMayBeNull)
        {

        }

        private void Scene_Resize(object sender, EventArgs e)
        {
            // The background image is refreshed on each resize so it matches the new client size.
            UpdateBackgroundImage();

        }


        /// <summary>
        /// Setting the same value does nothing. On a change the handler is always removed first, so
        /// enabling twice never subscribes twice. Enabling also applies the current freeform
        /// settings at once, and disabling clears both descriptions.
        /// </summary>
        public bool SetTouchScreenButtonDescriptionFromFreeformSettingsAutomatically
        {
            get
            {
                return _TouchScreenButtonDescriptionFromFreeformSettings;
            }
            set
            {
                if (_TouchScreenButtonDescriptionFromFreeformSettings != value)
                {
                    OnViewerFreeformModePropertiesChanged -= handle_ViewerFreeformModePropertiesChanged;
                    _TouchScreenButtonDescriptionFromFreeformSettings = value;
                    if (_TouchScreenButtonDescriptionFromFreeformSettings)
                    {
                        OnViewerFreeformModePropertiesChanged += handle_ViewerFreeformModePropertiesChanged;
                        handle_ViewerFreeformModePropertiesChanged(this, null);
                    }
                    else
                    {
                        ClearTouchScreenButtonDescription();
                    }
                }
            }
        }

        private void handle_ViewerFreeformModePropertiesChanged(object sender, EventArgs args)
        {
            // Events that arrive before the viewer is initialized are ignored, including the
            // immediate call made when the automatic mode is enabled.
            if (!this.IsInitialized)
            {
                return;
            }

            SetTouchScreenButtonDescriptionFromFreeformSettings();
        }

        public void SetTouchScreenButtonDescriptionFromFreeformSettings()
        {
            var settings = this.FreeformSettings;
            var btn = this.FreeformButtons;
            // Buttons cast from -1, no bound buttons, or freeform type NO_FREEFORM all count as
            // "no freeform", and the button texts are cleared.
            if ((btn == (ViewerMouseButtons)(-1)) || (btn == ViewerMouseButtons.NoButtonsUsed) || (settings.type == FreeformType.NO_FREEFORM))
            {
                ClearTouchScreenButtonDescription();
            }
            else
            {
                SetTouchScreenButtonDescriptionFromFreeformType(settings.type);
            }
        }

        public void SetTouchScreenButtonDescriptionFromFreeformType(FreeformType ft)
        {
            // desc1 becomes the SHIFT description and desc2 the CTRL one. An empty string leaves
            // that button with no context text.
            string desc1 = "";
            string desc2 = "";
            switch (ft)
            {
                case FreeformType.REMORPH_FREEFORM: desc1 = "CTRLSHIFTButtonHelp.FreeformRemove";
                    desc2 = "CTRLSHIFTButtonHelp.FreeformAddSmooth"; break;
                case FreeformType.SMOOTH_FREEFORM: desc1 = "CTRLSHIFTButtonHelp.FreeformFlatten";
                    desc2 = "CTRLSHIFTButtonHelp.FreeformShapePreservingSmooth"; break;
                case FreeformType.SCALE_UNIFORM_FREEFORM: desc1 = "CTRLSHIFTButtonHelp.FreeformScale";
                    desc2 = ""; break;
                case FreeformType.SCALE_NON_UNIFORM_FREEFORM: desc1 = "";
                    desc2 = "CTRLSHIFTButtonHelp.FreeformScaleNonUniform"; break;
                case FreeformType.DRAG_FREEFORM: desc1 = "";
                    desc2 = ""; break;
                case FreeformType.DRAG_AXIS_FREEFORM: desc1 = "";
                    desc2 = ""; break;
                case FreeformType.TWIST_FREEFORM: desc1 = "";
                    desc2 = "CTRLSHIFTButtonHelp.FreeformRotate"; break;
                case FreeformType.TWIST_SINGLE_FINGER_FREEFORM: desc1 = "CTRLSHIFTButtonHelp.FreeformRotate";
                    desc2 = ""; break;
                case FreeformType.TWIST_TWO_FINGERS_FREEFORM: desc1 = "CTRLSHIFTButtonHelp.FreeformScale";
                    desc2 = "CTRLSHIFTButtonHelp.FreeformRotate"; break;
                case FreeformType.DRAG_AXIS_FREEFORM_PASSIVE: desc1 = "CTRLSHIFTButtonHelp.FreeformMoveInAxisOnly";
                    desc2 = "CTRLSHIFTButtonHelp.FreeformRotateInAxisOnly"; break;
                case FreeformType.BRUSH_DRAW_PASSIVE: desc1 = "CTRLSHIFTButtonHelp.FreeformBrushDrawPassiveSHIFT";
                    desc2 = "CTRLSHIFTButtonHelp.FreeformBrushDrawPassiveCTRL"; break;
                case FreeformType.BRUSH_DRAW_ACTIVE: desc1 = "CTRLSHIFTButtonHelp.FreeformBrushDrawActiveSHIFT";
                    desc2 = "CTRLSHIFTButtonHelp.FreeformBrushDrawActiveCTRL"; break;
                case FreeformType.BRUSH_DRAW_STATIC: desc1 = "CTRLSHIFTButtonHelp.FreeformBrushDrawStaticSHIFT";
                    desc2 = "CTRLSHIFTButtonHelp.FreeformBrushDrawStaticCTRL"; break;
                case FreeformType.BRUSH_DRAW_OPPOSITE: desc1 = "CTRLSHIFTButtonHelp.FreeformBrushDrawOpposite";
                    desc2 = ""; break;
                case FreeformType.BRUSH_DRAW_OPPOSITE_ACTIVE: desc1 = "CTRLSHIFTButtonHelp.FreeformBrushDrawOpposite";
                    desc2 = ""; break;
                // An unlisted type is reported through ErrorReporting, and both descriptions stay
                // empty, so the buttons end up cleared.
                default: ErrorReporting.HandleException(new Exception("SetTouchScreenButtonDescriptionFromFreeformSettings missing " + ft), true); break;
            }
            SetTouchScreenButtonDescription(desc1, desc2);
        }


        /// <summary>
        /// touch screen button image can be set context sensitive with these values, see sample impl. in dd_ring.fortool.cs
        /// see also ApplicationSettings.TouchScreenButtonContextSensitiveDescription
        /// </summary>
        public string TouchScreenButton_LastShiftDescription
        {
            get
            {
                return _TouchScreenButton_LastShiftDescription;
            }
        }

        /// <summary>
        /// touch screen button image can be set context sensitive with these values, see sample impl. in dd_ring.fortool.cs
        /// see also ApplicationSettings.TouchScreenButtonContextSensitiveDescription
        /// </summary>
        public string TouchScreenButton_LastCtrlDescription
        {
            get
            {
                return _TouchScreenButton_LastCtrlDescription;
            }
        }

        /// <summary>
        /// True when at least one of the two cached descriptions is non-null and non-empty.
        /// </summary>
        public bool LastTouchScreenButtonDescriptionNonEmpty { get { return !string.IsNullOrEmpty(TouchScreenButton_LastCtrlDescription) || !string.IsNullOrEmpty(TouchScreenButton_LastShiftDescription); } }

        /// <summary>
        /// touch screen button image can be set context sensitive with these values, see sample impl. in dd_ring.cs
        /// you MUST invalidate the touchscreen button everytime the view changes its position or size by calling ClearTouchScreenButtonDescription or SetTouchScreenButtonDescription(null)
        /// </summary>
        /// <param name="shiftDescription"></param>
        /// <param name="ctrlDescription"></param>
        /// <param name="forceRecreateToUpdateAfterPositionOrDPIOrSizeChange">Required after size changes, to e.g. start with a new version of memorized button position and reducet drawing scaling</param>
        public void SetTouchScreenButtonDescription(string shiftDescription, string ctrlDescription, bool forceRecreateToUpdateAfterPositionOrDPIOrSizeChange = false)
        {
            // The whole method does nothing unless context-sensitive descriptions are enabled in
            // config. Even then it acts only with touch enabled above Auto or touch debugging on.
            if (!(Config.ApplicationSettings.TouchScreenButtonContextSensitiveDescription)) return;
            if ((TouchScreenEnabled > TouchScreenEnabled_Auto) || (Config.ApplicationSettings.DebugTouchScreen))
            {
                // A forced call clears the written flag so the images are rebuilt. The first call
                // always builds them. Otherwise, strings equal to the cached ones return early
                // without drawing.
                if (forceRecreateToUpdateAfterPositionOrDPIOrSizeChange)
                {
                    _SetTouchScreenButtonDescriptionWasWritten = false;
                }
                else if (!(_SetTouchScreenButtonDescriptionWasWritten.GetValueOrDefault(false)))
                {
                    forceRecreateToUpdateAfterPositionOrDPIOrSizeChange = true;
                }
                else if (string.Equals(_TouchScreenButton_LastShiftDescription, shiftDescription) && (string.Equals(_TouchScreenButton_LastCtrlDescription, ctrlDescription)))
                {
                    return;
                }
                // The benchmark token is disposed when the using block ends, so it covers the
                // generation of all four images and the draw request.
                using (var bm = new BenchmarkToken("SetTouchScreenButtonDescription(" + shiftDescription + ", " + ctrlDescription + ")"))
                {
                    // Each button gets a normal image and a highlighted pressed image, built from
                    // the translated label, the translated description, the icon and the show-text
                    // setting. The final bool selects the highlight.
                    var bmpCTRL = GenerateTouchScreenButtonImage(ConfigBase.Translation["TouchScreenButton.Shift"], ConfigBase.Translation[shiftDescription], ConfigBase.Icon["touchscreen_shift"], Config.ApplicationSettings.TouchScreenButtonShowTextShift, false);
                    var bmpCTRL_HighlightWhenDown = GenerateTouchScreenButtonImage(ConfigBase.Translation["TouchScreenButton.Shift"], ConfigBase.Translation[shiftDescription], ConfigBase.Icon["touchscreen_shift"], Config.ApplicationSettings.TouchScreenButtonShowTextShift, true);
                    var bmpSHIFT = GenerateTouchScreenButtonImage(ConfigBase.Translation["TouchScreenButton.Ctrl"], ConfigBase.Translation[ctrlDescription], ConfigBase.Icon["touchscreen_ctrl"], Config.ApplicationSettings.TouchScreenButtonShowTextCtrl, false);
                    var bmpSHIFT_HighlightWhenDown = GenerateTouchScreenButtonImage(ConfigBase.Translation["TouchScreenButton.Ctrl"], ConfigBase.Translation[ctrlDescription], ConfigBase.Icon["touchscreen_ctrl"], Config.ApplicationSettings.TouchScreenButtonShowTextCtrl, true);
                    this.SetTouchScreenButtonByImage(bmpSHIFT, bmpCTRL, bmpSHIFT_HighlightWhenDown, bmpCTRL_HighlightWhenDown);
                    // Asks for a prompt redraw so the new button images appear without waiting for
                    // other changes.
                    EnforceDrawSoon();
                }
                // The strings are cached only after the images have been set, so a later identical
                // call takes the early return.
                _TouchScreenButton_LastShiftDescription = shiftDescription;
                _TouchScreenButton_LastCtrlDescription = ctrlDescription;
                _SetTouchScreenButtonDescriptionWasWritten = true;
            }
        }

        public void ClearTouchScreenButtonDescription(bool forceRecreateToUpdateAfterPositionOrDPIOrSizeChange = false)
        {
            // Clearing passes two empty strings, so clearing twice in a row redraws nothing unless
            // forced.
            SetTouchScreenButtonDescription("", "", forceRecreateToUpdateAfterPositionOrDPIOrSizeChange);
        }
    }
}
