/*
 * Exposes the scene control through the IScene interface by explicitly implementing each interface
 * property as a one-line forward to the member of the same name on this instance. Those members
 * cover control state such as size, tab order and scrolling, and viewer state such as view
 * geometry, ambient occlusion, brushes, input and file-dialog settings. Nothing is stored,
 * converted or checked here, so every read and write lands on the underlying member and its rules
 * and side effects apply unchanged. The implementations are explicit, so they are reachable only
 * through an IScene reference. The interface's shape decides which accessors exist here, so a few
 * members are read-only or write-only.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using DentalBaseDotNet;

namespace EvreNor
{
	public partial class Scene : Viewer, IScene, IPartialViewerNativeSupplements
	{
		#region IScene Members

		/// <summary>
		/// Inside the class, a bare name such as ProductVersion binds to the class's own or
		/// inherited member and never to this explicit implementation, because explicit interface
		/// members are not reachable by simple name. So each forward reaches the real member and
		/// does not call itself; renaming an interface member without renaming its target would
		/// break that pairing at compile time rather than recurse.
		/// </summary>
		string IScene.ProductVersion => ProductVersion;

		bool IScene.RecreatingHandle => RecreatingHandle;

		/// <summary>
		/// The setter passes the region object through as given, null included; any disposal or
		/// copying is left to the underlying Region member.
		/// </summary>
		System.Drawing.Region IScene.Region
		{
			get => Region;
			set => Region = value;
		}

		/// <summary>
		/// Only a getter exists here, so IScene callers cannot move the right edge directly; they
		/// change it through the writable Width member.
		/// </summary>
		int IScene.Right => Right;

		/// <summary>
		/// Size is a struct, so the getter hands back a copy: after var s = scene.Size; s.Width =
		/// 800; the scene is unchanged until the caller assigns scene.Size = s, which runs the
		/// underlying setter once with the whole value.
		/// </summary>
		System.Drawing.Size IScene.Size
		{
			get => Size;
			set => Size = value;
		}

		int IScene.TabIndex
		{
			get => TabIndex;
			set => TabIndex = value;
		}

		bool IScene.TabStop
		{
			get => TabStop;
			set => TabStop = value;
		}

		object IScene.Tag
		{
			get => Tag;
			set => Tag = value;
		}

		int IScene.Top
		{
			get => Top;
			set => Top = value;
		}

		/// <summary>
		/// Read-only on the interface; the control returned is whatever the underlying member
		/// reports at the moment of the call, and nothing is cached here.
		/// </summary>
		Control IScene.TopLevelControl => TopLevelControl;

		bool IScene.UseWaitCursor
		{
			get => UseWaitCursor;
			set => UseWaitCursor = value;
		}

		bool IScene.Visible
		{
			get => Visible;
			set => Visible = value;
		}

		int IScene.Width
		{
			get => Width;
			set => Width = value;
		}

		IWindowTarget IScene.WindowTarget
		{
			get => WindowTarget;
			set => WindowTarget = value;
		}

		System.Drawing.Size IScene.PreferredSize => PreferredSize;

		Padding IScene.Padding
		{
			get => Padding;
			set => Padding = value;
		}

		ImeMode IScene.ImeMode
		{
			get => ImeMode;
			set => ImeMode = value;
		}

		/// <summary>
		/// Like Size, these Size and Point values are structs, so editing a copy read through the
		/// interface has no effect until it is assigned back.
		/// </summary>
		System.Drawing.Size IScene.AutoScrollMargin
		{
			get => AutoScrollMargin;
			set => AutoScrollMargin = value;
		}

		System.Drawing.Point IScene.AutoScrollPosition
		{
			get => AutoScrollPosition;
			set => AutoScrollPosition = value;
		}

		System.Drawing.Size IScene.AutoScrollMinSize
		{
			get => AutoScrollMinSize;
			set => AutoScrollMinSize = value;
		}

		/// <summary>
		/// Although the interface offers only a getter, HScrollProperties, VScrollProperties and
		/// DockPaddingEdges are WinForms reference types. Callers can therefore still change scroll
		/// and padding settings through the returned object without any setter here.
		/// </summary>
		HScrollProperties IScene.HorizontalScroll => HorizontalScroll;

		VScrollProperties IScene.VerticalScroll => VerticalScroll;

		ScrollableControl.DockPaddingEdges IScene.DockPadding => DockPadding;

		System.Drawing.SizeF IScene.AutoScaleDimensions
		{
			get => AutoScaleDimensions;
			set => AutoScaleDimensions = value;
		}

		System.Windows.Forms.AutoScaleMode IScene.AutoScaleMode
		{
			get => AutoScaleMode;
			set => AutoScaleMode = value;
		}

		System.Drawing.SizeF IScene.CurrentAutoScaleDimensions => CurrentAutoScaleDimensions;

		Form IScene.ParentForm => ParentForm;

		AutoSizeMode IScene.AutoSizeMode
		{
			get => AutoSizeMode;
			set => AutoSizeMode = value;
		}

		BorderStyle IScene.BorderStyle
		{
			get => BorderStyle;
			set => BorderStyle = value;
		}

		double IScene.TextOutlineDeviation
		{
			get => TextOutlineDeviation;
			set => TextOutlineDeviation = value;
		}

		bool IScene.VisualizeRotationCenterDuringRotation
		{
			get => VisualizeRotationCenterDuringRotation;
			set => VisualizeRotationCenterDuringRotation = value;
		}

		double IScene.RotationCenterVisualizationRadius
		{
			get => RotationCenterVisualizationRadius;
			set => RotationCenterVisualizationRadius = value;
		}

		System.Drawing.Color IScene.RotationCenterVisualizationColor
		{
			get => RotationCenterVisualizationColor;
			set => RotationCenterVisualizationColor = value;
		}

		bool IScene.SetRotationCenterByMouseWheelClickDisabled
		{
			get => SetRotationCenterByMouseWheelClickDisabled;
			set => SetRotationCenterByMouseWheelClickDisabled = value;
		}

		/// <summary>
		/// This forward neither copies nor checks the list. Any null handling or copying is up to
		/// the underlying PolygonSelectionClicks property, and the getter returns whatever that
		/// property returns.
		/// </summary>
		List<PolygonSelectionClick> IScene.PolygonSelectionClicks
		{
			get => PolygonSelectionClicks;
			set => PolygonSelectionClicks = value;
		}

		/// <summary>
		/// The four zoom-limit members are write-only on the interface. An IScene caller can set
		/// the bounds but cannot read them back through IScene; only LimitUserZoom, a few members
		/// below, has both accessors.
		/// </summary>
		float IScene.MaximumUserZoomHeight
		{
			set => MaximumUserZoomHeight = value;
		}

		float IScene.MinimumUserZoomHeight
		{
			set => MinimumUserZoomHeight = value;
		}

		float IScene.MaximumUserZoomWidth
		{
			set => MaximumUserZoomWidth = value;
		}

		float IScene.MinimumUserZoomWidth
		{
			set => MinimumUserZoomWidth = value;
		}

		bool IScene.LimitUserZoom
		{
			get => LimitUserZoom;
			set => LimitUserZoom = value;
		}

		/// <summary>
		/// Every ambient-occlusion member below forwards one to one. Any range checking, for
		/// example between the min and max clamps or on a zero downsampling factor or kernel size,
		/// happens in the underlying setters if at all, never in this layer.
		/// </summary>
		bool IScene.AmbientOcclusionUseCS
		{
			get => AmbientOcclusionUseCS;
			set => AmbientOcclusionUseCS = value;
		}

		bool IScene.AmbientOcclusionMultiBounceApprox
		{
			get => AmbientOcclusionMultiBounceApprox;
			set => AmbientOcclusionMultiBounceApprox = value;
		}

		/// <summary>
		/// The input and output clamps come as separate max and min members. Setting a pair takes
		/// two independent assignments in the caller's order, with no step here that keeps min
		/// below max between them.
		/// </summary>
		float IScene.AmbientOcclusionInputMaxClamp
		{
			get => AmbientOcclusionInputMaxClamp;
			set => AmbientOcclusionInputMaxClamp = value;
		}

		float IScene.AmbientOcclusionInputMinClamp
		{
			get => AmbientOcclusionInputMinClamp;
			set => AmbientOcclusionInputMinClamp = value;
		}

		float IScene.AmbientOcclusionOutputMaxClamp
		{
			get => AmbientOcclusionOutputMaxClamp;
			set => AmbientOcclusionOutputMaxClamp = value;
		}

		float IScene.AmbientOcclusionOutputMinClamp
		{
			get => AmbientOcclusionOutputMinClamp;
			set => AmbientOcclusionOutputMinClamp = value;
		}

		int IScene.AmbientOcclusionDownsamplingFactor
		{
			get => AmbientOcclusionDownsamplingFactor;
			set => AmbientOcclusionDownsamplingFactor = value;
		}

		float IScene.AmbientOcclusionIntensityVariance
		{
			get => AmbientOcclusionIntensityVariance;
			set => AmbientOcclusionIntensityVariance = value;
		}

		float IScene.AmbientOcclusionSpatialVariance
		{
			get => AmbientOcclusionSpatialVariance;
			set => AmbientOcclusionSpatialVariance = value;
		}

		int IScene.AmbientOcclusionKernelsize
		{
			get => AmbientOcclusionKernelsize;
			set => AmbientOcclusionKernelsize = value;
		}

		float IScene.AmbientOcclusionPower
		{
			get => AmbientOcclusionPower;
			set => AmbientOcclusionPower = value;
		}

		float IScene.AmbientOcclusionDistance
		{
			get => AmbientOcclusionDistance;
			set => AmbientOcclusionDistance = value;
		}

		bool IScene.UseAmbientOcclusion
		{
			get => UseAmbientOcclusion;
			set => UseAmbientOcclusion = value;
		}

		System.Drawing.PointF IScene.UnderlayImagePosition
		{
			get => UnderlayImagePosition;
			set => UnderlayImagePosition = value;
		}

		System.Drawing.PointF IScene.OverlayImagePosition
		{
			get => OverlayImagePosition;
			set => OverlayImagePosition = value;
		}

		/// <summary>
		/// The state flags that follow are read-only and evaluated by the underlying member on
		/// every access. A value read here reflects the moment of the call and may differ on the
		/// next read.
		/// </summary>
		bool IScene.ViewerIsDrawingOverlayControlsRightNow => ViewerIsDrawingOverlayControlsRightNow;

		bool IScene.ViewerHibernation
		{
			get => ViewerHibernation;
			set => ViewerHibernation = value;
		}

		/// <summary>
		/// This is a separate member from ViewerIsDrawingOverlayControlsRightNow above; each
		/// forwards to its own same-named member.
		/// </summary>
		bool IScene.ViewerIsDrawingOverlayControls => ViewerIsDrawingOverlayControls;

		bool IScene.LockMapIDToViewerObjectIsAcquiredByThisThread => LockMapIDToViewerObjectIsAcquiredByThisThread;

		Vec3 IScene.__Vec3_For_Any_DebuggingTests_WhoKnows_What_It_Does
		{
			get => __Vec3_For_Any_DebuggingTests_WhoKnows_What_It_Does;
			set => __Vec3_For_Any_DebuggingTests_WhoKnows_What_It_Does = value;
		}

		/// <summary>
		/// SceneSize and SceneSizeFromViewPointInViewDirection are read-only here; IScene callers
		/// cannot set the scene extent through the interface.
		/// </summary>
		ABox3 IScene.SceneSize => SceneSize;

		MinMaxDouble IScene.SceneSizeFromViewPointInViewDirection => SceneSizeFromViewPointInViewDirection;

		/// <summary>
		/// Each view member is forwarded on its own. Setting several, for example ViewCenter and
		/// then ViewDirection, makes separate assignments to the underlying members in the caller's
		/// order; this layer does not batch or reconcile them.
		/// </summary>
		Vec3 IScene.ViewPosition
		{
			get => ViewPosition;
			set => ViewPosition = value;
		}

		bool IScene.AnimateFromIsActive => AnimateFromIsActive;

		int IScene.AnimationOfViewMillisecondsRemaining => AnimationOfViewMillisecondsRemaining;

		bool IScene.AnimationOfViewIsGoingOn => AnimationOfViewIsGoingOn;

		bool IScene.IsProjectionSettingFlipped => IsProjectionSettingFlipped;

		/// <summary>
		/// ViewDefinition is writable alongside the individual view members; how the two ways of
		/// setting the view interact is decided by the underlying members.
		/// </summary>
		ViewDefinition IScene.ViewDefinition
		{
			get => ViewDefinition;
			set => ViewDefinition = value;
		}

		double IScene.ViewHeight
		{
			get => ViewHeight;
			set => ViewHeight = value;
		}

		double IScene.ViewWidth
		{
			get => ViewWidth;
			set => ViewWidth = value;
		}

		Vec3 IScene.ViewCenter
		{
			get => ViewCenter;
			set => ViewCenter = value;
		}

		Vec3 IScene.ViewAxisZ
		{
			get => ViewAxisZ;
			set => ViewAxisZ = value;
		}

		Vec3 IScene.ViewAxisUp
		{
			get => ViewAxisUp;
			set => ViewAxisUp = value;
		}

		Vec3 IScene.ViewAxisRight
		{
			get => ViewAxisRight;
			set => ViewAxisRight = value;
		}

		Vec3 IScene.ViewDirection
		{
			get => ViewDirection;
			set => ViewDirection = value;
		}

		/// <summary>
		/// The DPI scaling factor is read-only on the interface, while ZoomFactor just below can be
		/// both read and written.
		/// </summary>
		double IScene.WindowsDPIScalingFactor => WindowsDPIScalingFactor;

		double IScene.ZoomFactor
		{
			get => ZoomFactor;
			set => ZoomFactor = value;
		}

		/// <summary>
		/// ViewPlane and both mouse rays are read-only; IScene callers can only observe them.
		/// </summary>
		CPlane IScene.ViewPlane => ViewPlane;

		Ray IScene.MouseRayOfLastFrame => MouseRayOfLastFrame;

		Ray IScene.MouseRay => MouseRay;

		System.Drawing.Color IScene.WireframeColor
		{
			get => WireframeColor;
			set => WireframeColor = value;
		}

		bool IScene.ViewerIsDrawingRightNow => ViewerIsDrawingRightNow;

		/// <summary>
		/// Typed as IEnumerable&lt;int&gt;, so IScene callers can only enumerate the IDs.
		/// ViewClipPlanesWithID below is the writable list pairing each ID with its plane.
		/// </summary>
		IEnumerable<int> IScene.ViewClipPlaneIDs => ViewClipPlaneIDs;

		List<KeyValuePair<int, CPlane>> IScene.ViewClipPlanesWithID
		{
			get => ViewClipPlanesWithID;
			set => ViewClipPlanesWithID = value;
		}

		CutViewOverlayWindowProperties IScene.CutViewOverlayWindow
		{
			get => CutViewOverlayWindow;
			set => CutViewOverlayWindow = value;
		}

		/// <summary>
		/// These getters return List&lt;T&gt;, a mutable reference type, even though no setter is
		/// offered. Whether changes a caller makes to a returned list reach the scene depends on
		/// whether the underlying member hands out its own list.
		/// </summary>
		List<ObjectPartInfo> IScene.ObjectsUnderCursorConsideringRenderDepthOffset => ObjectsUnderCursorConsideringRenderDepthOffset;
		List<ObjectPartInfo> IScene.ObjectsUnderCursor => ObjectsUnderCursor;
		int IScene.ObjectsUnderCursorCount => ObjectsUnderCursorCount;
		List<ViewerObject> IScene.ViewerObjectsKnown => ViewerObjectsKnown;
		List<ViewerObject> IScene.ViewerObjects => ViewerObjects;
		int IScene.PickableObjectCount => PickableObjectCount;
		int IScene.ViewerIdentifierBySetViewerNativeCallNumber => ViewerIdentifierBySetViewerNativeCallNumber;

		Cursor IScene.CursorOnFocus
		{
			get => CursorOnFocus;
			set => CursorOnFocus = value;
		}

		bool IScene.IsInitialized => IsInitialized;

		double IScene.PerspectiveViewFOV
		{
			get => PerspectiveViewFOV;
			set => PerspectiveViewFOV = value;
		}

		/// <summary>
		/// ProjectionMatrix and RenderMatrix are read-only here, while ScreenMatrix and ViewMatrix
		/// below are writable through the interface.
		/// </summary>
		Matrix4 IScene.ProjectionMatrix => ProjectionMatrix;

		Matrix4 IScene.ScreenMatrix
		{
			get => ScreenMatrix;
			set => ScreenMatrix = value;
		}

		Matrix4 IScene.RenderMatrix => RenderMatrix;

		Matrix4 IScene.ViewMatrix
		{
			get => ViewMatrix;
			set => ViewMatrix = value;
		}

		bool IScene.FixMouseCursorOnViewRotation
		{
			get => FixMouseCursorOnViewRotation;
			set => FixMouseCursorOnViewRotation = value;
		}

		bool IScene.RendererSortsMeshTrianglesForTransparency
		{
			get => RendererSortsMeshTrianglesForTransparency;
			set => RendererSortsMeshTrianglesForTransparency = value;
		}

		/// <summary>
		/// The renderer object is passed by reference in both directions; this layer keeps no copy
		/// of it.
		/// </summary>
		ToolStripProfessionalRenderer IScene.ContextMenuToolStripRenderer
		{
			get => ContextMenuToolStripRenderer;
			set => ContextMenuToolStripRenderer = value;
		}

		string IScene.Description => Description;

		System.Drawing.PointF IScene.MouseTranslationSpeed
		{
			get => MouseTranslationSpeed;
			set => MouseTranslationSpeed = value;
		}

		System.Drawing.PointF IScene.MouseRotationSpeed
		{
			get => MouseRotationSpeed;
			set => MouseRotationSpeed = value;
		}

		bool IScene.ShowAxesFullSceneBoxCalcutionIgnore
		{
			get => ShowAxesFullSceneBoxCalcutionIgnore;
			set => ShowAxesFullSceneBoxCalcutionIgnore = value;
		}

		bool IScene.ShowAxes
		{
			get => ShowAxes;
			set => ShowAxes = value;
		}

		bool IScene.ShowAxesInOverlay
		{
			get => ShowAxesInOverlay;
			set => ShowAxesInOverlay = value;
		}

		bool IScene.ShowFreeformScalingVisualization
		{
			get => ShowFreeformScalingVisualization;
			set => ShowFreeformScalingVisualization = value;
		}

		bool IScene.ShowBrushOnMeshes
		{
			get => ShowBrushOnMeshes;
			set => ShowBrushOnMeshes = value;
		}

		System.Drawing.Rectangle IScene.ShowFreeformBrushInOverlayRectangle
		{
			get => ShowFreeformBrushInOverlayRectangle;
			set => ShowFreeformBrushInOverlayRectangle = value;
		}

		double IScene.FreeformBrushTransparency
		{
			get => FreeformBrushTransparency;
			set => FreeformBrushTransparency = value;
		}

		System.Drawing.Color IScene.FreeformBrushColor
		{
			get => FreeformBrushColor;
			set => FreeformBrushColor = value;
		}

		bool IScene.FreeformBrushColorByWeights
		{
			get => FreeformBrushColorByWeights;
			set => FreeformBrushColorByWeights = value;
		}

		bool IScene.ShowFreeformBrushInOverlay
		{
			get => ShowFreeformBrushInOverlay;
			set => ShowFreeformBrushInOverlay = value;
		}

		bool IScene.ShowFreeformSphereOfInfluence
		{
			get => ShowFreeformSphereOfInfluence;
			set => ShowFreeformSphereOfInfluence = value;
		}

		float IScene.BrushClipValue
		{
			get => BrushClipValue;
			set => BrushClipValue = value;
		}

		System.Drawing.Color IScene.BrushColorOnMeshes
		{
			get => BrushColorOnMeshes;
			set => BrushColorOnMeshes = value;
		}

		bool IScene.FreeformBrushObjectDisableCulling
		{
			get => FreeformBrushObjectDisableCulling;
			set => FreeformBrushObjectDisableCulling = value;
		}

		bool IScene.ShowFreeformBrushOnMesh
		{
			get => ShowFreeformBrushOnMesh;
			set => ShowFreeformBrushOnMesh = value;
		}

		ViewerMouseButtons IScene.FreeformButtons
		{
			get => FreeformButtons;
			set => FreeformButtons = value;
		}

		List<ViewerObject> IScene.FreeformObjectsCurrentlyActive => FreeformObjectsCurrentlyActive;

		FreeformSettings IScene.FreeformSettings
		{
			get => FreeformSettings;
			set => FreeformSettings = value;
		}

		/// <summary>
		/// The lower-case name is forwarded as it stands to the matching class member.
		/// </summary>
		double IScene.zValueMinPercentage
		{
			get => zValueMinPercentage;
			set => zValueMinPercentage = value;
		}

		bool IScene.ShowBoundingBoxes
		{
			get => ShowBoundingBoxes;
			set => ShowBoundingBoxes = value;
		}

		bool IScene.ShowViewRotation
		{
			get => ShowViewRotation;
			set => ShowViewRotation = value;
		}

		ABox3 IScene.SceneBox => SceneBox;

		Vec3 IScene.ViewRotationPivot
		{
			get => ViewRotationPivot;
			set => ViewRotationPivot = value;
		}

		bool IScene.VSync
		{
			get => VSync;
			set => VSync = value;
		}

		/// <summary>
		/// MaxLightCount is read-only, so IScene callers can query the limit but not change it.
		/// </summary>
		int IScene.MaxLightCount => MaxLightCount;

		bool IScene.LightingEnabled
		{
			get => LightingEnabled;
			set => LightingEnabled = value;
		}

		/// <summary>
		/// DeltaTime, like Fps further below, is read-only and recomputed by the underlying member,
		/// not stored here.
		/// </summary>
		double IScene.DeltaTime => DeltaTime;

		int IScene.MouseViewZoom
		{
			get => MouseViewZoom;
			set => MouseViewZoom = value;
		}

		float IScene.KeyboardViewRotateSpeedFactor
		{
			get => KeyboardViewRotateSpeedFactor;
			set => KeyboardViewRotateSpeedFactor = value;
		}

		float IScene.KeyboardViewMoveSpeedFactor
		{
			get => KeyboardViewMoveSpeedFactor;
			set => KeyboardViewMoveSpeedFactor = value;
		}

		int IScene.KeyboardViewMove
		{
			get => KeyboardViewMove;
			set => KeyboardViewMove = value;
		}

		bool IScene.ViewRotationByUserDisabled
		{
			get => ViewRotationByUserDisabled;
			set => ViewRotationByUserDisabled = value;
		}

		int IScene.MouseViewRotateTemporaryDisabledTimeout
		{
			get => MouseViewRotateTemporaryDisabledTimeout;
			set => MouseViewRotateTemporaryDisabledTimeout = value;
		}

		ViewerMouseButtons IScene.MouseViewMove
		{
			get => MouseViewMove;
			set => MouseViewMove = value;
		}

		ViewerMouseButtons IScene.MouseViewRotate
		{
			get => MouseViewRotate;
			set => MouseViewRotate = value;
		}

		bool IScene.IsMouseViewIsActivated => IsMouseViewIsActivated;

		bool IScene.IsMouseDirectlyAboveThisViewerRightNow => IsMouseDirectlyAboveThisViewerRightNow;

		int IScene.MouseWheelZoom
		{
			get => MouseWheelZoom;
			set => MouseWheelZoom = value;
		}

		double IScene.Fps => Fps;

		/// <summary>
		/// Read-only; returns the RetVal the underlying member reports for renderer initialization.
		/// </summary>
		RetVal IScene.RendererInitializationState => RendererInitializationState;

		/// <summary>
		/// The two refresh intervals are separate members and are forwarded independently of
		/// IdleMode. This layer does not choose between them; it only reads and writes each one.
		/// </summary>
		int IScene.RefreshTimeInMillisecondsIdleModeOn
		{
			get => RefreshTimeInMillisecondsIdleModeOn;
			set => RefreshTimeInMillisecondsIdleModeOn = value;
		}

		int IScene.RefreshTimeInMillisecondsIdleModeOff
		{
			get => RefreshTimeInMillisecondsIdleModeOff;
			set => RefreshTimeInMillisecondsIdleModeOff = value;
		}

		bool IScene.IdleMode
		{
			get => IdleMode;
			set => IdleMode = value;
		}

		bool IScene.AlwaysRedrawForBenchmarks
		{
			get => AlwaysRedrawForBenchmarks;
			set => AlwaysRedrawForBenchmarks = value;
		}

		/// <summary>
		/// AlwaysRedraw is read-only on the interface, while AlwaysRedrawForBenchmarks just above
		/// is writable.
		/// </summary>
		bool IScene.AlwaysRedraw => AlwaysRedraw;

		bool IScene.ViewerTestModus
		{
			get => ViewerTestModus;
			set => ViewerTestModus = value;
		}

		bool IScene.ShowFPS
		{
			get => ShowFPS;
			set => ShowFPS = value;
		}

		bool IScene.ShowHud
		{
			get => ShowHud;
			set => ShowHud = value;
		}

		bool IScene.IlluminatePickableState
		{
			get => IlluminatePickableState;
			set => IlluminatePickableState = value;
		}

		bool IScene.MouseLocalMeshNeighborhoodVisualization
		{
			get => MouseLocalMeshNeighborhoodVisualization;
			set => MouseLocalMeshNeighborhoodVisualization = value;
		}

		List<ViewerObject> IScene.SelectedObjects
		{
			get => SelectedObjects;
			set => SelectedObjects = value;
		}

		bool IScene.MathUseLAPACK
		{
			get => MathUseLAPACK;
			set => MathUseLAPACK = value;
		}

		bool IScene.VisualizeSelectedDisabled
		{
			get => VisualizeSelectedDisabled;
			set => VisualizeSelectedDisabled = value;
		}

		/// <summary>
		/// The suppression flags are read-only through IScene, so interface callers can test them
		/// but cannot set them here.
		/// </summary>
		bool IScene.TemporaryExternal3DMouseEventBlocked => TemporaryExternal3DMouseEventBlocked;

		bool IScene.SuppressUserZoom => SuppressUserZoom;

		bool IScene.SuppressUserInput => SuppressUserInput;

		bool IScene.SuppressDraw => SuppressDraw;

		/// <summary>
		/// A nullable colour; null is forwarded unchanged in both directions.
		/// </summary>
		System.Drawing.Color? IScene.BackColorWhenContextMenuDisabled
		{
			get => BackColorWhenContextMenuDisabled;
			set => BackColorWhenContextMenuDisabled = value;
		}

		/// <summary>
		/// This flag and ContextMenusDisabled are read-only here; the interface offers no way to
		/// toggle them.
		/// </summary>
		bool IScene.ContextMenusDisabled_AlsoDisableExpertWizardButton => ContextMenusDisabled_AlsoDisableExpertWizardButton;

		bool IScene.ContextMenusDisabled => ContextMenusDisabled;

		/// <summary>
		/// The file-dialog filter and extension strings are read-only, while
		/// FileDialog_ShowOnlyStandardMeshes below can be set through the interface.
		/// </summary>
		string IScene.FileDialog_SavePointCloud_Extensions => FileDialog_SavePointCloud_Extensions;

		bool IScene.FileDialog_ShowOnlyStandardMeshes
		{
			get => FileDialog_ShowOnlyStandardMeshes;
			set => FileDialog_ShowOnlyStandardMeshes = value;
		}

		string IScene.FileDialog_Save2dImage_Filter => FileDialog_Save2dImage_Filter;

		string IScene.FileDialog_SaveMesh_Filter => FileDialog_SaveMesh_Filter;

		string IScene.FileDialog_LoadMesh_Filter => FileDialog_LoadMesh_Filter;

		ScaleSettings IScene.ScaleSettings
		{
			get => ScaleSettings;
			set => ScaleSettings = value;
		}

		bool IScene.DrawScale
		{
			get => DrawScale;
			set => DrawScale = value;
		}

		Vec3 IScene.Grid3D
		{
			get => Grid3D;
			set => Grid3D = value;
		}

		/// <summary>
		/// The four foreground checks are read-only and evaluated by the underlying members at each
		/// call.
		/// </summary>
		bool IScene.IsForegroundWindowOrItsOwner => IsForegroundWindowOrItsOwner;

		bool IScene.IsForegroundWindowAndWillReceiveMouseEventsDirectly => IsForegroundWindowAndWillReceiveMouseEventsDirectly;

		bool IScene.IsForegroundWindow => IsForegroundWindow;

		bool IScene.IsForegroundProcess => IsForegroundProcess;

		bool IScene.BackgroundGradientAllowed
		{
			get => BackgroundGradientAllowed;
			set => BackgroundGradientAllowed = value;
		}

		BackgroundGradient IScene.BackgroundGradient
		{
			get => BackgroundGradient;
			set => BackgroundGradient = value;
		}

		bool IScene.DoEventsDuringForcedDraws
		{
			get => DoEventsDuringForcedDraws;
			set => DoEventsDuringForcedDraws = value;
		}

		/// <summary>
		/// Write-only on the interface: IScene callers can switch this mode but cannot read it back
		/// through IScene.
		/// </summary>
		bool IScene.IsSingleObjectModeViewer
		{
			set => IsSingleObjectModeViewer = value;
		}

		bool IScene.StylusPenWasUsedOnceSinceStart => StylusPenWasUsedOnceSinceStart;

		/// <summary>
		/// Both pen-pressure weight functions are nullable; null is passed through unchanged to the
		/// underlying setter.
		/// </summary>
		WeightFunction? IScene.StylusPenPressureWeightFunctionForDrawBrushRadius
		{
			get => StylusPenPressureWeightFunctionForDrawBrushRadius;
			set => StylusPenPressureWeightFunctionForDrawBrushRadius = value;
		}

		WeightFunction? IScene.StylusPenPressureWeightFunctionForFreeformStrength
		{
			get => StylusPenPressureWeightFunctionForFreeformStrength;
			set => StylusPenPressureWeightFunctionForFreeformStrength = value;
		}

		bool IScene.StylusPenSupportEnabled
		{
			get => StylusPenSupportEnabled;
			set => StylusPenSupportEnabled = value;
		}

		string IScene.Input3DMouseDescriptor => Input3DMouseDescriptor;

		bool IScene.Input3DMouseDisableButtonBindings
		{
			get => Input3DMouseDisableButtonBindings;
			set => Input3DMouseDisableButtonBindings = value;
		}

		/// <summary>
		/// The mode flags and the enabled value are plain ints, forwarded without any range or bit
		/// checking in this layer.
		/// </summary>
		int IScene.Input3DMouseModeFlags
		{
			get => Input3DMouseModeFlags;
			set => Input3DMouseModeFlags = value;
		}

		int IScene.Input3DMouseEnabled
		{
			get => Input3DMouseEnabled;
			set => Input3DMouseEnabled = value;
		}

		/// <summary>
		/// Writable through the interface, so an IScene caller can override this value directly.
		/// </summary>
		bool IScene.RangeImageGPURendererSupported
		{
			get => RangeImageGPURendererSupported;
			set => RangeImageGPURendererSupported = value;
		}

		#endregion
	}
}
