/*
 * Applies the application configuration to a 3D viewer scene: renderer and transparency settings,
 * mouse, keyboard, 3D-mouse, stylus and touch input, redraw timers, background colors and the
 * first light. ConfigureScene reads Config.ApplicationSettings and Config.ColorParams and writes
 * them into Viewer properties, and it can run more than once because every event hookup removes
 * the handler before adding it. The second half builds the touch-screen Shift and Ctrl button
 * images, whose help text depends on the current freeform type. When automatic mode is on, a
 * freeform-property change flows through the freeform-settings check and the type-to-text mapping
 * into SetTouchScreenButtonDescription. That method caches the last pair of descriptions and a
 * written flag, and it skips rebuilding the bitmaps when nothing changed.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

using DentalBaseDotNet;
using DentalBaseDotNet.Attribute.MeshSubset;
using DentalConfig;
using DentalConfig.Utils;

namespace EvreNor
{
    public partial class Scene
        : Viewer, IScene, DentalBaseDotNet.IPartialViewerNativeSupplements
    {
		/// <summary>
		/// Copies configuration into this viewer; it can be called again to re-apply settings. A
		/// temporary or background-thread scene gets only DrawToImageUseInvoke, because it is never
		/// shown and needs no input, rendering or touch setup.
		/// </summary>
		public virtual void ConfigureScene()
		{
			DrawToImageUseInvoke = Config.ApplicationSettings.SceneDrawToImageUseInvoke;
			if(IsTemporaryOrBackgroundThreadSceneThatWillNeverBeShown)
				return;

			DoEventsDuringForcedDraws = Config.ApplicationSettings.DoEventsDuringForcedDraws;
		    ViewerRendererSettings vrs = ViewerRendererSettingsForThisViewer;
		    vrs.RendererAPI = Config.ApplicationSettings.RendererAPI;
		    vrs.AAMode = Config.ApplicationSettings.ViewerRendererSettings_AAMode;
		    // A stored AA mode of -2 becomes 2 before use; every other value is used as stored.
		    if (vrs.AAMode == -2)
		        vrs.AAMode = 2;

		    vrs.ShaderSupport = Config.ApplicationSettings.ViewerRendererSettings_Shader;

            // Picks the transparency mode: forbidden forces 0; otherwise default-on gives 1, and 1
            // is upgraded to 2 when UseOIT is true. For example, ByDefault true with UseOIT true
            // gives 2, while ByDefault false with UseOIT true stays 0.
            if(Config.ApplicationSettings.ActivateAdvancedTransparencyForbidden)
                vrs.TransparencyMode = 0;
		    else
            {
		        vrs.TransparencyMode = (Config.ApplicationSettings.ActivateAdvancedTransparencyByDefault == true ? 1 : 0);
                if (vrs.TransparencyMode == 1 && Config.ApplicationSettings.UseOIT == true)
                    vrs.TransparencyMode = 2;
            }

		    // The GPU range-image renderer needs both the global switch and the viewer-level
		    // switch to be true.
		    vrs.RangeImageGPURendererSupported = Config.ApplicationSettings.RangeImageGPU && Config.ApplicationSettings.RangeImageGPUViewerSupport;
		    vrs.GPGPUSupportEnabled = Config.ApplicationSettings.GPGPUSupportEnabled;

		    // NaN leaves SuggestedControlPointSizeFactor untouched. Zero or a negative value falls
		    // back to the Windows DPI scaling factor, and a positive value such as 1.5 is used
		    // directly.
		    if(!double.IsNaN(Config.ApplicationSettings.ControlPointSizeFactor))
            {
                double cpsf = Config.ApplicationSettings.ControlPointSizeFactor;
                if(cpsf <= 0)
                    cpsf = WindowsDPIScalingFactor;
                SuggestedControlPointSizeFactor = cpsf;
		    }

		    ViewerSharingChildrenAutoEnforceDrawMode = Config.ApplicationSettings.ViewerSharingChildrenAutoEnforceDrawMode;

		    // Zero freeform buttons means no freeform input, and
		    // SetTouchScreenButtonDescriptionFromFreeformSettings treats that as a reason to clear
		    // the button descriptions.
		    FreeformButtons = (ViewerMouseButtons) 0;
            FreeformSettings = FreeformSettings.GetDefaultSettings();
		    // The edited renderer settings are written back only after every renderer field above
		    // has been set.
		    ViewerRendererSettingsForThisViewer = vrs;

		    // Removing the handler before adding it keeps exactly one subscription when
		    // ConfigureScene runs again.
		    this.Resize -= Scene_Resize;
		    this.Resize += Scene_Resize;

			// A string that matches no case leaves MouseViewMove at its current value.
			string na = Config.ApplicationSettings.MouseViewMove;
			switch(na)
			{
				case "Left":
					MouseViewMove = ViewerMouseButtons.Left;
					break;
				case "Right":
					MouseViewMove = ViewerMouseButtons.Right;
					break;
				case "Shift":
					MouseViewMove = ViewerMouseButtons.Shift;
					break;
				case "Center":
					MouseViewMove = ViewerMouseButtons.Middle;
					break;
				case "Both":
					MouseViewMove = ViewerMouseButtons.Both;
					break;
			}
			// Unlike the move mapping, there is no "Both" case here, so "Both" or any unknown
			// string leaves MouseViewRotate unchanged.
			na = Config.ApplicationSettings.MouseViewRotate;
			switch(na)
			{
				case "Left":
					MouseViewRotate = ViewerMouseButtons.Left;
					break;
				case "Right":
					MouseViewRotate = ViewerMouseButtons.Right;
					break;
				case "Center":
					MouseViewRotate = ViewerMouseButtons.Middle;
					break;
				case "Shift":
					MouseViewRotate = ViewerMouseButtons.Shift;
					break;
			}

            // The timer is created only once. It uses the WPF application dispatcher when a WPF
            // Application exists, and otherwise the dispatcher of the calling thread, so ticks run
            // on that thread at Background priority.
            if (_sceneDirtyTimer == null)
			    _sceneDirtyTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Background,
                                    System.Windows.Application.Current != null ? System.Windows.Application.Current.Dispatcher : System.Windows.Threading.Dispatcher.CurrentDispatcher);
			_sceneDirtyTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);
			// As with Resize, the tick handler is removed and then re-added so that repeated
			// configuration does not stack handlers.
			_sceneDirtyTimer.Tick -= _sceneDirtyTimer_Tick;
			_sceneDirtyTimer.Tick += _sceneDirtyTimer_Tick;

		    ShowAxesInOverlay = Config.ApplicationSettings.ViewerShowAxesInOverlay;
		    ShowAxes = Config.ApplicationSettings.ViewerShowAxes;
		    ShowAxesFullSceneBoxCalcutionIgnore = Config.ApplicationSettings.ViewerShowAxesFullSceneBoxCalcutionIgnore;

		    ShowHud = Config.ApplicationSettings.ViewerShowHUD;
		    ShowFPS = Config.ApplicationSettings.ViewerShowFPS;

		    // The wheel direction sign is -1 only when the inverted setting is true; any other
		    // value gives +1.
		    MouseWheelZoom = (Config.ApplicationSettings.MouseWheelZoomInverted == true ? -1 : +1);
            Input3DMouseEnabled = Config.ApplicationSettings.InputMouse3D;

		    SetRotationCenterByMouseWheelClickDisabled = false;
		    RotationCenterVisualizationColor = Config.ColorParams.GetColor("RotationCenterVisualizationColor", Color.LimeGreen);
		    RotationCenterVisualizationRadius = Config.ApplicationSettings.RotationCenterVisualizationRadius;
		    VisualizeRotationCenterDuringRotation = Config.ApplicationSettings.VisualizeRotationCenterDuringRotation;

		    VisualizeDisableAllHighlightEffects = Config.ApplicationSettings.ViewerVisualizeDisableAllHighlightEffects;

            // A non-null tuple holds two colors. Equal colors give a plain background with the
            // grid color adjusted to match it, and different colors give a gradient from Item1 to
            // Item2. When the tuple is null, the top color comes from XAML or the config.
            var bgcol = Config.ApplicationSettings.GetViewerDefaultBackgroundColor();
		    if(bgcol != null)
            {
                this.BackColor = bgcol.Item1.ToWinformsColor();
                if(bgcol.Item1 == bgcol.Item2)
                    AdjustViewerGridColorToBackgroundColor();
                else
                {
                    BackgroundGradient = new BackgroundGradient(this.BackColor, bgcol.Item2.ToWinformsColor(),
                                                                Config.ApplicationSettings.GradientAngle,
                                                                Config.ApplicationSettings.GradientBeginTop,
                                                                Config.ApplicationSettings.GradientBeginBottom);
                    BackgroundGradientAllowed = BackgroundGradientAllowed;
                }
		    }
            else
            {
                this.BackColor = Config.ColorParams.GetColorFromXamlOrConfig("ViewerBackgroundTop", "ViewerBackgroundTop");
		    }

            KeyboardViewMove = Config.ApplicationSettings.ViewerKeyboardViewMove;
            KeyboardViewMoveSpeedFactor = (float)Config.ApplicationSettings.ViewerKeyboardViewMoveSpeedFactor;
            KeyboardViewRotateSpeedFactor = (float)Config.ApplicationSettings.ViewerKeyboardViewRotateSpeedFactor;

            this.Cursor = Viewer.CursorOnFocusDefault;

            // Switches off every view clip plane, so the scene starts without clipping.
            foreach (int clipplaneid in ViewClipPlaneIDs)
                set_ViewClipPlanesEnabled(clipplaneid, false);

            // Resets the view-axis rotation area and re-enables user rotation on each
            // configuration pass.
            ShowViewAxisRotationArea = 0;
            ViewAxisRotationAreaSize = 0.1;
            ViewRotationByUserDisabled = false;

            SetShowFreeformScalingVisualizationColors(
                Config.ColorParams.GetColor("FreeformScalingVisualizationIsotropic", Color.Green),
                Config.ColorParams.GetColor("FreeformScalingVisualizationAnisotropic", Color.Orange),
                Config.ColorParams.GetColor("FreeformScalingVisualizationLocalOrGlobalDirection", Color.Cyan),
                Config.ColorParams.GetColor("FreeformScalingVisualizationPlaneNormalDirection", Color.Magenta));

            OnMouseDownObject -= scene_OnMouseDownObject;
            OnMouseDownObject += scene_OnMouseDownObject;

            Viewer.Input3DMouseViewModeFlagsForAllViewers = Config.ApplicationSettings.InputMouse3DViewStyle;
            StylusPenSupportEnabled = Config.ApplicationSettings.StylusPenSupportEnabled;

            // A pressure weight function is built only for a positive, non-NaN influence. A zero,
            // negative or NaN influence sets it to null.
            if (Config.ApplicationSettings.StylusPenPressureFreeformInfluence > 0 && !double.IsNaN(Config.ApplicationSettings.StylusPenPressureFreeformInfluence))
            {
                StylusPenPressureWeightFunctionForFreeformStrength = DentalBaseDotNet.WeightFunction.smoothDistribution(
                    1, 
                    Config.ApplicationSettings.StylusPenPressureFreeformInfluence,
                    Config.ApplicationSettings.StylusPenPressureFreeformInfluenceParam1,
                    Config.ApplicationSettings.StylusPenPressureFreeformInfluenceParam2);
            }
            else
            {
                StylusPenPressureWeightFunctionForFreeformStrength = null;
            }

            // Uses the same rule as the freeform strength above, applied to the draw brush radius.
            if (Config.ApplicationSettings.StylusPenPressureDrawBrushInfluence > 0 && !double.IsNaN(Config.ApplicationSettings.StylusPenPressureDrawBrushInfluence))
            {
                StylusPenPressureWeightFunctionForDrawBrushRadius = DentalBaseDotNet.WeightFunction.smoothDistribution(
                    1, 
                    Config.ApplicationSettings.StylusPenPressureDrawBrushInfluence,
                    Config.ApplicationSettings.StylusPenPressureDrawBrushInfluenceParam1,
                    Config.ApplicationSettings.StylusPenPressureDrawBrushInfluenceParam2);
            }
            else
            {
                StylusPenPressureWeightFunctionForDrawBrushRadius = null;
            }
            Input3DMouseDisableButtonBindings = Config.ApplicationSettings.InputMouse3DDisableButtonBindings;

            // The setting is nullable. When it is set, the cursor is fixed exactly when moving is
            // not allowed; when it is null, FixMouseCursorOnViewRotation keeps its current value.
            if (Config.ApplicationSettings.InputMouseAllowMoveMouseCursorOnViewRotation != null)
                FixMouseCursorOnViewRotation = !Config.ApplicationSettings.InputMouseAllowMoveMouseCursorOnViewRotation.Value;

            // Light 0 and its material are read, changed and written back with the flags they
            // already had. Only finite configured values override the current ones.
            DentalBaseDotNet.Light l = GetLight(0);
            DentalBaseDotNet.RenderMaterial m = l.Material;
            DentalBaseDotNet.Vec3 vec = new DentalBaseDotNet.Vec3(Config.ApplicationSettings.LightDirectionX,
                                                                    Config.ApplicationSettings.LightDirectionY,
                                                                    Config.ApplicationSettings.LightDirectionZ);
            // A NaN, infinite or zero direction keeps the old direction. A valid one is
            // normalized, so (0, 0, 2) becomes (0, 0, 1).
            if (!vec.isNaN_Or_Infinity && !vec.isZeroVector)
                l.Direction = vec.GetNormalized(); // just to make sure that it is normalized
            if (!double.IsNaN(Config.ApplicationSettings.LightSpecular) && !double.IsInfinity(Config.ApplicationSettings.LightSpecular))
                m.ColorSpecular = DentalBaseDotNet.Light.LightColorFromDouble(Config.ApplicationSettings.LightSpecular);
            if (!double.IsNaN(Config.ApplicationSettings.LightDiffuse) && !double.IsInfinity(Config.ApplicationSettings.LightDiffuse))
                m.ColorDiffuse = DentalBaseDotNet.Light.LightColorFromDouble(Config.ApplicationSettings.LightDiffuse);
            if (!double.IsNaN(Config.ApplicationSettings.LightAmbient) && !double.IsInfinity(Config.ApplicationSettings.LightAmbient))
                m.ColorAmbient = DentalBaseDotNet.Light.LightColorFromDouble(Config.ApplicationSettings.LightAmbient);
            if (!double.IsNaN(Config.ApplicationSettings.LightShininess) && !double.IsInfinity(Config.ApplicationSettings.LightShininess))
                m.ColorShininess = Config.ApplicationSettings.LightShininess;
            l.Material = m;
            SetLight(0, l, GetLightFlags(0));

            // When touch use is assumed from startup, the scene marks touch as used and turns
            // touch on if it is off and the viewer is already initialized.
            if(Config.ApplicationSettings.TouchScreenWasUsedOnceSinceStartAlwaysAssumed)
            {
                TouchScreenWasUsedOnceSinceStart = true;
                if(TouchScreenEnabled <= 0 && IsInitialized)
                    TouchScreenEnabled = 1;
            }
            // Button colors and images are set up only when touch is enabled or touch debugging is
            // on.
            if(TouchScreenEnabled > 0 || Config.ApplicationSettings.DebugTouchScreen)
            {
				// col is passed by ref and reused, so each lookup starts from whatever value the
				// previous lookup left in it. The untextured second color starts again from
				// yellow.
				Color col = Color.Yellow;
				Config.ColorParams.TryGetColor("TouchScreenButtonAreaScreenRectangle", ref col);
				TouchScreenButtonBackgroundColor = col;

				Config.ColorParams.TryGetColor("TouchScreenButtonForeground", ref col);
				TouchScreenButtonForegroundColor = col;
                Config.ColorParams.TryGetColor("TouchScreenButtonUntexturedForeground", ref col);
				Color col2 = Color.Yellow;
				Config.ColorParams.TryGetColor("TouchScreenButtonUntexturedForeground2", ref col2);
                SetTouchScreenButtonForegroundUntexturedColor(col, col2);

                System.Drawing.Bitmap bitmapTouchScreenButtonShift = Config.Icon.GetBitmap("touchscreen_shift");
                System.Drawing.Bitmap bitmapTouchScreenButtonCtrl = Config.Icon.GetBitmap("touchscreen_ctrl");
                // The setter takes the Ctrl image first and the Shift image second.
                SetTouchScreenButtonByImage(bitmapTouchScreenButtonCtrl, bitmapTouchScreenButtonShift);
            }

            // Touch-screen buttons are forbidden by default, whatever the configuration enabled
            // above.
            TouchScreenButtonVisibilityByDefault = DentalBaseDotNet.DefaultVisibility.Forbidden;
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

            // Records the 3D mouse descriptor in error-report metadata, but only when the 3D mouse
            // is enabled and the descriptor is non-empty.
            if (Input3DMouseEnabled > 0)
            {
                string desc = Input3DMouseDescriptor;
                if(!string.IsNullOrEmpty(desc))
                    ErrorReporting.AddMetaData("Input3DMouseDescriptor", desc);
            }

            WireframeColor = Config.ColorParams.GetColor("WireframeColor", Color.Black);

            AMDFlickeringMitigation = Config.ApplicationSettings.GrapicsCardIssueMitigations_AMDFlickering;

            MinFOVByUser = (double)Config.ApplicationSettings.ViewerCameraMinimumFOVByUser;
            MaxFOVByUser = (double)Config.ApplicationSettings.ViewerCameraMaximumFOVByUser;
            ViewDefinitionAllowPerspectiveMode = Config.ApplicationSettings.ViewerCameraCustomViewAllowPerspective;
            ViewDefinitionAllowPerspectiveImageViewerMode = Config.ApplicationSettings.ViewerCameraCustomViewAllowPerspectiveImageViewerMode;
            ViewDefinitionAllowFrustumOffset = Config.ApplicationSettings.ViewerCameraCustomViewAllowFrustumOffset;

            // This can open a modal question while the scene is being configured, but only when
            // the projection setting is flipped.
            CheckAndAskToFixFlippedProjectionSettings();

            MeshFileIO.SaveOptions.Default_SaveTextureForcePNGFormat = Config.ApplicationSettings.SaveTextureForcePNGFormat;
        }

        /// <summary>
        /// The &amp;&amp; short-circuit means no dialog appears unless the projection is flipped.
        /// Choosing the first button (index 0, the fix option) runs FixFlippedProjectionSettings,
        /// and any other answer leaves the settings as they are.
        /// </summary>
        public void CheckAndAskToFixFlippedProjectionSettings()
        {
            if (IsProjectionSettingFlipped && DentalConfig.MultiMessageBoxMoveable.Show("ProjectionSettingsFlippedQuestion", new[] { "ProjectionSettingsFlippedFix", "ProjectionSettingsFlippedLeaveAsis" }) == 0)
                FixFlippedProjectionSettings();
        } // CheckAndAskToFixFlippedProjectionSettings

        /// <summary>
        /// Per-viewer override of the enforced-draw rate; null means the configured application
        /// value is used instead.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int? ViewerEnforceDrawSoonFPS
		{
			get { return _ViewerEnforceDrawSoonFPS; }
			set { _ViewerEnforceDrawSoonFPS = value; }
		} // ViewerEnforceDrawSoonFPS

		/// <summary>
		/// Creates the Input-priority timer once, and only when the effective rate is positive. The
		/// interval is 1000 / fps milliseconds with integer division and a floor of 1 ms: 60 fps
		/// gives 16 ms, and 2000 fps would give 0, which is raised to 1.
		/// </summary>
		public void InitializeSceneDirtyTimerForViewerEnforceDrawSoonFPSIfRequired()
		{
			int fpsEDS = ViewerEnforceDrawSoonFPS ?? Config.ApplicationSettings.ViewerEnforceDrawSoonFPS;
            if (_sceneDirtyTimerSlowButHighPriority == null && fpsEDS > 0)
            {
                _sceneDirtyTimerSlowButHighPriority = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Input,
                    System.Windows.Application.Current != null ? System.Windows.Application.Current.Dispatcher : System.Windows.Threading.Dispatcher.CurrentDispatcher);
                int ms = Math.Max(1 /*to prevent infinite loops*/, 1000 / fpsEDS);
                _sceneDirtyTimerSlowButHighPriority.Interval = new TimeSpan(0, 0, 0, 0, ms);
                _sceneDirtyTimerSlowButHighPriority.Tick += _sceneDirtyTimerSlowButHighPriority_Tick;
            }
        }

		/// <summary>
		/// Runs the tick handler directly, with null event args, but only when the timer exists and
		/// is enabled. Otherwise it does nothing.
		/// </summary>
		public void FireSceneDirtyTimerForViewerEnforceDrawSoonFPSIfRequired()
		{
            if (_sceneDirtyTimerSlowButHighPriority != null && _sceneDirtyTimerSlowButHighPriority.IsEnabled)
                _sceneDirtyTimerSlowButHighPriority_Tick(_sceneDirtyTimerSlowButHighPriority, null);
        }

        private void scene_OnMouseDownObject(DentalBaseDotNet.ViewerMouseEventArgs argsMayBeNull)
        {
        }


        /// <summary>
        /// Rebuilds the background image after each resize; ConfigureScene attaches this handler.
        /// </summary>
        private void Scene_Resize(object sender, EventArgs e)
        {
            UpdateBackgroundImage();
        }

	    /// <summary>
	    /// When the value switches to true, the property subscribes to freeform-property changes
	    /// and updates the descriptions at once. When it switches to false, it unsubscribes and
	    /// clears the descriptions. Setting the same value again does nothing.
	    /// </summary>
	    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool SetTouchScreenButtonDescriptionFromFreeformSettingsAutomatically
		{
            get { return _TouchScreenButtonDescriptionFromFreeformSettings; }
            set
            {
                if (_TouchScreenButtonDescriptionFromFreeformSettings != value)
                {
                    // Unsubscribing first ensures that a true setting leaves exactly one
                    // subscription and a false setting leaves none.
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

        /// <summary>
        /// Changes that arrive before the viewer is initialized are ignored.
        /// </summary>
        private void handle_ViewerFreeformModePropertiesChanged(object sender, EventArgs args)
        {
			if (!IsInitialized)
				return;

            SetTouchScreenButtonDescriptionFromFreeformSettings();
        }

		/// <summary>
		/// Buttons set to -1 or 0, or an undefined freeform type, clear both descriptions.
		/// Otherwise the texts are chosen from the freeform type.
		/// </summary>
		public void SetTouchScreenButtonDescriptionFromFreeformSettings()
		{
            DentalBaseDotNet.FreeformSettings fs = FreeformSettings;
            DentalBaseDotNet.ViewerMouseButtons fb = FreeformButtons;
            if (fb == (ViewerMouseButtons)(-1) || fb == 0 || fs.type == FreeformType.Undefined)
            {
                ClearTouchScreenButtonDescription();
                return;
            }

            SetTouchScreenButtonDescriptionFromFreeformType(fs.type);
		} // SetTouchScreenButtonDescriptionFromFreeformSettings

		/// <summary>
		/// Maps a freeform type to translation keys for the Shift text (sd) and the Ctrl text (cd),
		/// where an empty key means no text for that button. For example, scaling_rotation gives
		/// Scale on Shift and Rotate on Ctrl, while translation leaves both empty.
		/// </summary>
		public void SetTouchScreenButtonDescriptionFromFreeformType(DentalBaseDotNet.FreeformType ft)
		{
            string sd = "";
            string cd = "";
            switch (ft)
            {
                case FreeformType.brushingRemove_add_smooth:
                    sd = "CTRLSHIFTButtonHelp.FreeformRemove";
                    cd = "CTRLSHIFTButtonHelp.FreeformAddSmooth";
                    break;
                case FreeformType.brushingFlatten_shapePreservingSmooth:
                    sd = "CTRLSHIFTButtonHelp.FreeformFlatten";
                    cd = "CTRLSHIFTButtonHelp.FreeformShapePreservingSmooth";
                    break;
                case FreeformType.scaling:
                    sd = "CTRLSHIFTButtonHelp.FreeformScale";
                    cd = "";
                    break;
                case FreeformType.scalingXY:
                    sd = "";
                    cd = "CTRLSHIFTButtonHelp.FreeformScaleNonUniform";
                    break;
                case FreeformType.translation:
                    sd = "";
                    cd = "";
                    break;
                case FreeformType.translationLocal:
                    sd = "";
                    cd = "";
                    break;
                case FreeformType.rotation:
                    sd = "";
                    cd = "CTRLSHIFTButtonHelp.FreeformRotate";
                    break;
                case FreeformType.rotationLocal:
                    sd = "CTRLSHIFTButtonHelp.FreeformRotate";
                    cd = "";
                    break;
                case FreeformType.scaling_rotation:
                    sd = "CTRLSHIFTButtonHelp.FreeformScale";
                    cd = "CTRLSHIFTButtonHelp.FreeformRotate";
                    break;
                case FreeformType.translationOrRotationLocal:
                    sd = "CTRLSHIFTButtonHelp.FreeformMoveInAxisOnly";
                    cd = "CTRLSHIFTButtonHelp.FreeformRotateInAxisOnly";
                    break;
                case FreeformType.brushingDraw_Passive:
                    sd = "CTRLSHIFTButtonHelp.FreeformBrushDrawPassiveSHIFT";
                    cd = "CTRLSHIFTButtonHelp.FreeformBrushDrawPassiveCTRL";
                    break;
                case FreeformType.brushingDraw_Active:
                    sd = "CTRLSHIFTButtonHelp.FreeformBrushDrawActiveSHIFT";
                    cd = "CTRLSHIFTButtonHelp.FreeformBrushDrawActiveCTRL";
                    break;
				case FreeformType.brushingDraw_Static:
					sd = "CTRLSHIFTButtonHelp.FreeformBrushDrawStaticSHIFT";
					cd = "CTRLSHIFTButtonHelp.FreeformBrushDrawStaticCTRL";
					break;
				case FreeformType.brushingDraw_Opposite:
				case (FreeformType)24:
                    sd = "CTRLSHIFTButtonHelp.FreeformBrushDrawOpposite";
                    cd = "";
                    break;
                // An unmapped type is reported through ErrorReporting, and both keys stay empty,
                // so the buttons still get set with empty descriptions.
                default:
                    ErrorReporting.HandleException(new Exception("SetTouchScreenButtonDescriptionFromFreeformSettings missing " + ft.ToString()), true);
                    break;
            }
            SetTouchScreenButtonDescription(sd, cd);
        }

        public string TouchScreenButton_LastShiftDescription
        {
            get { return _TouchScreenButton_LastShiftDescription; }
        }
        public string TouchScreenButton_LastCtrlDescription
        {
            get { return _TouchScreenButton_LastCtrlDescription; }
        }

        /// <summary>
        /// True when at least one of the two cached descriptions is non-empty, for example ("",
        /// "X").
        /// </summary>
        public bool LastTouchScreenButtonDescriptionNonEmpty
        {
            get
            {
                return !String.IsNullOrEmpty(TouchScreenButton_LastCtrlDescription) ||
                        !String.IsNullOrEmpty(TouchScreenButton_LastShiftDescription);
            }
        }

		/// <summary>
		/// Builds four bitmaps, Shift and Ctrl each in normal and pressed state, and caches the
		/// texts that were applied. Nothing happens when context-sensitive descriptions are off, or
		/// when touch is disabled and debugging is off; in those cases the cache stays unchanged.
		/// </summary>
		public void SetTouchScreenButtonDescription(string shiftDescription, string ctrlDescription, bool forceRecreateToUpdateAfterPositionOrDPIOrSizeChange = false)
		{
            if (!Config.ApplicationSettings.TouchScreenButtonContextSensitiveDescription)
                return;
            if (TouchScreenEnabled > 0 || Config.ApplicationSettings.DebugTouchScreen)
            {
                // A forced call clears the written flag, so the images are rebuilt even when the
                // texts match. Use this after a position, DPI or size change.
                if (forceRecreateToUpdateAfterPositionOrDPIOrSizeChange)
                {
                    _SetTouchScreenButtonDescriptionWasWritten = false;
                }
                else
                {
                    // The very first call always builds the images. After that, a call with the
                    // same Shift and Ctrl texts returns early: ("A", "B") followed by ("A", "B")
                    // rebuilds nothing.
                    if (_SetTouchScreenButtonDescriptionWasWritten != true)
                        forceRecreateToUpdateAfterPositionOrDPIOrSizeChange = true;
                    else if (string.Equals(_TouchScreenButton_LastShiftDescription, shiftDescription) && string.Equals(_TouchScreenButton_LastCtrlDescription, ctrlDescription))
                        return;
                }
                using(new BenchmarkToken("SetTouchScreenButtonDescription(" + shiftDescription + ", " + ctrlDescription + ")"))
                {
                    // Each image combines the translated button label, the translated description
                    // and the button icon. The configured show-text flag decides whether text is
                    // drawn, and the last argument selects the pressed variant.
                    Bitmap bpShift = GenerateTouchScreenButtonImage(Config.Translation["TouchScreenButton.Shift"],
                            Config.Translation[shiftDescription], Config.Icon["touchscreen_shift"],
                            Config.ApplicationSettings.TouchScreenButtonShowTextShift, false);
                    Bitmap bpShift_pressed = GenerateTouchScreenButtonImage(Config.Translation["TouchScreenButton.Shift"],
                            Config.Translation[shiftDescription], Config.Icon["touchscreen_shift"],
                            Config.ApplicationSettings.TouchScreenButtonShowTextShift, true);
                    Bitmap bpCtrl = GenerateTouchScreenButtonImage(Config.Translation["TouchScreenButton.Ctrl"],
                            Config.Translation[ctrlDescription], Config.Icon["touchscreen_ctrl"],
                            Config.ApplicationSettings.TouchScreenButtonShowTextCtrl, false);
                    Bitmap bpCtrl_pressed = GenerateTouchScreenButtonImage(Config.Translation["TouchScreenButton.Ctrl"],
                            Config.Translation[ctrlDescription], Config.Icon["touchscreen_ctrl"],
                            Config.ApplicationSettings.TouchScreenButtonShowTextCtrl, true);
                    SetTouchScreenButtonByImage(bpCtrl, bpShift, bpCtrl_pressed, bpShift_pressed);
                    // Requests a redraw so the new button images show up without waiting for other
                    // input.
                    EnforceDrawSoon();
                }
                // The cache is updated only after the images are applied, so the early-return
                // check compares against what is actually shown.
                _TouchScreenButton_LastShiftDescription = shiftDescription;
                _TouchScreenButton_LastCtrlDescription = ctrlDescription;
                _SetTouchScreenButtonDescriptionWasWritten = true;
            }
        }

		/// <summary>
		/// Clearing means setting both descriptions to empty, which goes through the same cache. A
		/// second clear is skipped unless it is forced.
		/// </summary>
		public void ClearTouchScreenButtonDescription(bool forceRecreateToUpdateAfterPositionOrDPIOrSizeChange = false)
		{ 
            SetTouchScreenButtonDescription("", "", forceRecreateToUpdateAfterPositionOrDPIOrSizeChange);
        }

    }
}
