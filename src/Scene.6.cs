/*
 * Exposes the inherited viewer and Windows Forms control members of Scene through the IScene
 * interface. Each member is an explicit interface implementation whose getter or setter only
 * forwards to the same-named member reached with base. Because the members are explicit, callers
 * reach them only through a reference typed as IScene, while a reference typed as Scene sees the
 * inherited members directly. Using base rather than this calls the inherited implementation
 * non-virtually, so an override declared on Scene is not reached through these members. No member
 * here keeps its own state or checks its argument, so the value, validation and side effects of
 * every read or write are those of the base member.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace EvreNor
{
    public partial class Scene : DentalBaseDotNet.Viewer, IScene, DentalBaseDotNet.IPartialViewerNativeSupplements
    {
        /// <summary>
        /// Which accessors exist is set by IScene alone. Where IScene declares only a getter, as
        /// for Bottom below, writing through an IScene reference does not compile even if the base
        /// member has a setter. The reverse holds for setter-only members such as Bounds.
        /// </summary>
        string IScene.AccessibleDefaultActionDescription
        {
            get { return base.AccessibleDefaultActionDescription; }
            set { base.AccessibleDefaultActionDescription = value; }
        }

        string IScene.AccessibleDescription
        {
            get { return base.AccessibleDescription; }
            set { base.AccessibleDescription = value; }
        }

        /// <summary>
        /// The Accessible* strings go to the base setters exactly as given, so a null or empty
        /// string reaches the base unchanged; no forward here trims, substitutes or rejects
        /// anything.
        /// </summary>
        string IScene.AccessibleName
        {
            get { return base.AccessibleName; }
            set { base.AccessibleName = value; }
        }

        /// <summary>
        /// The enum value is not range-checked here, so a cast such as (AccessibleRole)999 reaches
        /// the base setter as it is, and any rejection comes from there.
        /// </summary>
        AccessibleRole IScene.AccessibleRole
        {
            get { return base.AccessibleRole; }
            set { base.AccessibleRole = value; }
        }

        /// <summary>
        /// This is read-only through IScene. For a Windows Forms control, Bottom is Top plus
        /// Height, so Top 10 with Height 200 reads 210; to move the bottom edge, a caller changes
        /// Top or Height.
        /// </summary>
        int IScene.Bottom
        {
            get { return base.Bottom; }
        }

        /// <summary>
        /// This is setter-only, so IScene users can place and size the control in one assignment
        /// but must read Location and Size separately. In Windows Forms, new Rectangle(10, 20, 300,
        /// 200) sets Left 10, Top 20, Width 300 and Height 200 together, which gives Right 310 and
        /// Bottom 220.
        /// </summary>
        Rectangle IScene.Bounds
        {
            set { base.Bounds = value; }
        }

        bool IScene.CanFocus
        {
            get { return base.CanFocus; }
        }

        bool IScene.CanSelect
        {
            get { return base.CanSelect; }
        }

        /// <summary>
        /// In Windows Forms, setting true routes mouse input to this control even after the pointer
        /// leaves it. A later read can still return false, because capture can be lost to another
        /// window without any call through here.
        /// </summary>
        bool IScene.Capture
        {
            get { return base.Capture; }
            set { base.Capture = value; }
        }

        bool IScene.CausesValidation
        {
            get { return base.CausesValidation; }
            set { base.CausesValidation = value; }
        }

        /// <summary>
        /// This is read-only. In Windows Forms its origin is (0, 0) in client coordinates and its
        /// size equals ClientSize, which leaves out the border and scroll bars.
        /// </summary>
        Rectangle IScene.ClientRectangle
        {
            get { return base.ClientRectangle; }
        }

        /// <summary>
        /// Unlike ClientRectangle, this can be assigned. Windows Forms then recomputes Size to add
        /// the current border, so with a border style set, Size afterwards is larger than the value
        /// assigned.
        /// </summary>
        Size IScene.ClientSize
        {
            get { return base.ClientSize; }
            set { base.ClientSize = value; }
        }

        string IScene.CompanyName
        {
            get { return base.CompanyName; }
        }

        bool IScene.ContainsFocus
        {
            get { return base.ContainsFocus; }
        }

        /// <summary>
        /// No setter only means the collection reference cannot be replaced. In Windows Forms the
        /// returned collection is the control's live child list, so calling Add or Remove on it
        /// still changes the children.
        /// </summary>
        Control.ControlCollection IScene.Controls
        {
            get { return base.Controls; }
        }

        /// <summary>
        /// Windows Forms reports Created as true only after control creation has finished, while
        /// IsHandleCreated below turns true as soon as a window handle exists. The two can
        /// therefore differ for a short time.
        /// </summary>
        bool IScene.Created
        {
            get { return base.Created; }
        }

        /// <summary>
        /// In Windows Forms this reads 96 at 100 percent display scaling and 144 at 150 percent.
        /// Each forward reads its own base member, so nothing here ties this value to
        /// WindowsDPIScalingFactor further down.
        /// </summary>
        int IScene.DeviceDpi
        {
            get { return base.DeviceDpi; }
        }

        /// <summary>
        /// Disposing is true while disposal is under way and IsDisposed once it has finished.
        /// Reading both through IScene lets a caller tell the two phases apart.
        /// </summary>
        bool IScene.IsDisposed
        {
            get { return base.IsDisposed; }
        }

        bool IScene.Disposing
        {
            get { return base.Disposing; }
        }

        bool IScene.HasChildren
        {
            get { return base.HasChildren; }
        }

        /// <summary>
        /// Left, Top, Width and Height each forward on their own. Setting Width and then Height
        /// through IScene makes two base assignments, while Size or Bounds change both dimensions
        /// in one.
        /// </summary>
        int IScene.Height
        {
            get { return base.Height; }
            set { base.Height = value; }
        }

        bool IScene.IsHandleCreated
        {
            get { return base.IsHandleCreated; }
        }

        bool IScene.IsAccessible
        {
            get { return base.IsAccessible; }
            set { base.IsAccessible = value; }
        }

        bool IScene.IsMirrored
        {
            get { return base.IsMirrored; }
        }

        int IScene.Left
        {
            get { return base.Left; }
            set { base.Left = value; }
        }

        /// <summary>
        /// Point is a struct, so the getter returns a copy. Writing Location.X = 5 through IScene
        /// does not compile; a caller must assign a whole new Point, such as new Point(5,
        /// current.Y).
        /// </summary>
        Point IScene.Location
        {
            get { return base.Location; }
            set { base.Location = value; }
        }

        /// <summary>
        /// Padding is a struct as well, so one edge is changed by assigning a new Padding. Changing
        /// a field of the returned copy does not reach the control.
        /// </summary>
        Padding IScene.Margin
        {
            get { return base.Margin; }
            set { base.Margin = value; }
        }

        string IScene.Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        /// <summary>
        /// In Windows Forms, assigning another container here moves the control into that
        /// container's Controls and out of the old one. Assigning null detaches the control.
        /// </summary>
        Control IScene.Parent
        {
            get { return base.Parent; }
            set { base.Parent = value; }
        }

        /// <summary>
        /// CompanyName above, together with ProductName and ProductVersion, returns whatever string
        /// the base member gives, and IScene offers no way to change any of them.
        /// </summary>
        string IScene.ProductName
        {
            get { return base.ProductName; }
        }

        string IScene.ProductVersion
        {
            get { return base.ProductVersion; }
        }

        bool IScene.RecreatingHandle
        {
            get { return base.RecreatingHandle; }
        }

        /// <summary>
        /// The Region object passes through by reference in both directions. Windows Forms clips
        /// the control's window to this region, and assigning null restores the full rectangle.
        /// </summary>
        Region IScene.Region
        {
            get { return base.Region; }
            set { base.Region = value; }
        }

        int IScene.Right
        {
            get { return base.Right; }
        }

        Size IScene.Size
        {
            get { return base.Size; }
            set { base.Size = value; }
        }

        int IScene.TabIndex
        {
            get { return base.TabIndex; }
            set { base.TabIndex = value; }
        }

        bool IScene.TabStop
        {
            get { return base.TabStop; }
            set { base.TabStop = value; }
        }

        /// <summary>
        /// This accepts any object and passes it through without copying or inspecting it, so the
        /// caller and the base hold the same reference.
        /// </summary>
        object IScene.Tag
        {
            get { return base.Tag; }
            set { base.Tag = value; }
        }

        int IScene.Top
        {
            get { return base.Top; }
            set { base.Top = value; }
        }

        /// <summary>
        /// This is read-only, and in Windows Forms it can be null when no top-level window contains
        /// the control.
        /// </summary>
        Control IScene.TopLevelControl
        {
            get { return base.TopLevelControl; }
        }

        bool IScene.UseWaitCursor
        {
            get { return base.UseWaitCursor; }
            set { base.UseWaitCursor = value; }
        }

        /// <summary>
        /// A read can return false even right after setting true, because Windows Forms reports
        /// Visible as false while any parent is hidden.
        /// </summary>
        bool IScene.Visible
        {
            get { return base.Visible; }
            set { base.Visible = value; }
        }

        int IScene.Width
        {
            get { return base.Width; }
            set { base.Width = value; }
        }

        IWindowTarget IScene.WindowTarget
        {
            get { return base.WindowTarget; }
            set { base.WindowTarget = value; }
        }

        Size IScene.PreferredSize
        {
            get { return base.PreferredSize; }
        }

        Padding IScene.Padding
        {
            get { return base.Padding; }
            set { base.Padding = value; }
        }

        ImeMode IScene.ImeMode
        {
            get { return base.ImeMode; }
            set { base.ImeMode = value; }
        }

        /// <summary>
        /// AutoScrollMargin and AutoScrollMinSize are Size structs, so each must be replaced as a
        /// whole value, as with Location.
        /// </summary>
        Size IScene.AutoScrollMargin
        {
            get { return base.AutoScrollMargin; }
            set { base.AutoScrollMargin = value; }
        }

        /// <summary>
        /// Windows Forms reports this position as negative offsets but takes positive ones when
        /// set. After scrolling 50 pixels down, the getter returns (0, -50), while scrolling there
        /// again needs new Point(0, 50). Copying the value that was read straight back into the
        /// setter therefore scrolls to the top.
        /// </summary>
        Point IScene.AutoScrollPosition
        {
            get { return base.AutoScrollPosition; }
            set { base.AutoScrollPosition = value; }
        }

        Size IScene.AutoScrollMinSize
        {
            get { return base.AutoScrollMinSize; }
            set { base.AutoScrollMinSize = value; }
        }

        /// <summary>
        /// IScene gives no setter here, but HorizontalScroll and VerticalScroll return the scroll
        /// property objects themselves, so properties such as Value and Maximum on them can still
        /// be written.
        /// </summary>
        HScrollProperties IScene.HorizontalScroll
        {
            get { return base.HorizontalScroll; }
        }

        VScrollProperties IScene.VerticalScroll
        {
            get { return base.VerticalScroll; }
        }

        ScrollableControl.DockPaddingEdges IScene.DockPadding
        {
            get { return base.DockPadding; }
        }

        /// <summary>
        /// Windows Forms scales child layout by the ratio of CurrentAutoScaleDimensions to this
        /// value. For example, design dimensions of 6x13 against current dimensions of 12x26 double
        /// the sizes.
        /// </summary>
        SizeF IScene.AutoScaleDimensions
        {
            get { return base.AutoScaleDimensions; }
            set { base.AutoScaleDimensions = value; }
        }

        AutoScaleMode IScene.AutoScaleMode
        {
            get { return base.AutoScaleMode; }
            set { base.AutoScaleMode = value; }
        }

        SizeF IScene.CurrentAutoScaleDimensions
        {
            get { return base.CurrentAutoScaleDimensions; }
        }

        /// <summary>
        /// This is read-only, and in Windows Forms it returns null when no enclosing Form exists.
        /// </summary>
        Form IScene.ParentForm
        {
            get { return base.ParentForm; }
        }

        AutoSizeMode IScene.AutoSizeMode
        {
            get { return base.AutoSizeMode; }
            set { base.AutoSizeMode = value; }
        }

        BorderStyle IScene.BorderStyle
        {
            get { return base.BorderStyle; }
            set { base.BorderStyle = value; }
        }

        /// <summary>
        /// The members from here on belong to the viewer rather than to Windows Forms. Each is
        /// still a plain pass-through, so its units, valid range and effect are defined by the base
        /// Viewer alone.
        /// </summary>
        double IScene.TextOutlineDeviation
        {
            get { return base.TextOutlineDeviation; }
            set { base.TextOutlineDeviation = value; }
        }

        /// <summary>
        /// The three rotation-center members each forward on their own. Setting the radius or color
        /// here calls only that one base setter, so any link between them lies in the base Viewer.
        /// </summary>
        bool IScene.VisualizeRotationCenterDuringRotation
        {
            get { return base.VisualizeRotationCenterDuringRotation; }
            set { base.VisualizeRotationCenterDuringRotation = value; }
        }

        double IScene.RotationCenterVisualizationRadius
        {
            get { return base.RotationCenterVisualizationRadius; }
            set { base.RotationCenterVisualizationRadius = value; }
        }

        Color IScene.RotationCenterVisualizationColor
        {
            get { return base.RotationCenterVisualizationColor; }
            set { base.RotationCenterVisualizationColor = value; }
        }

        bool IScene.SetRotationCenterByMouseWheelClickDisabled
        {
            get { return base.SetRotationCenterByMouseWheelClickDisabled; }
            set { base.SetRotationCenterByMouseWheelClickDisabled = value; }
        }

        /// <summary>
        /// The list reference passes through unchanged in both directions. A caller that assigns
        /// its own list and keeps changing it afterwards shares that object with whatever the base
        /// does with it.
        /// </summary>
        List<DentalBaseDotNet.PolygonSelectionClick> IScene.PolygonSelectionClicks
        {
            get { return base.PolygonSelectionClicks; }
            set { base.PolygonSelectionClicks = value; }
        }

        /// <summary>
        /// The four zoom bounds can be written but not read through IScene. LimitUserZoom below is
        /// the only member of this zoom group with both a getter and a setter.
        /// </summary>
        float IScene.MaximumUserZoomHeight
        {
            set { base.MaximumUserZoomHeight = value; }
        }

        float IScene.MinimumUserZoomHeight
        {
            set { base.MinimumUserZoomHeight = value; }
        }

        float IScene.MaximumUserZoomWidth
        {
            set { base.MaximumUserZoomWidth = value; }
        }

        float IScene.MinimumUserZoomWidth
        {
            set { base.MinimumUserZoomWidth = value; }
        }

        bool IScene.LimitUserZoom
        {
            get { return base.LimitUserZoom; }
            set { base.LimitUserZoom = value; }
        }

        /// <summary>
        /// The ambient occlusion members are all get/set pairs. The minimum and maximum clamps for
        /// input and output go to separate setters, so no ordering between a minimum and its
        /// maximum is enforced at this level.
        /// </summary>
        bool IScene.AmbientOcclusionUseCS
        {
            get { return base.AmbientOcclusionUseCS; }
            set { base.AmbientOcclusionUseCS = value; }
        }

        bool IScene.AmbientOcclusionMultiBounceApprox
        {
            get { return base.AmbientOcclusionMultiBounceApprox; }
            set { base.AmbientOcclusionMultiBounceApprox = value; }
        }

        float IScene.AmbientOcclusionInputMaxClamp
        {
            get { return base.AmbientOcclusionInputMaxClamp; }
            set { base.AmbientOcclusionInputMaxClamp = value; }
        }

        float IScene.AmbientOcclusionInputMinClamp
        {
            get { return base.AmbientOcclusionInputMinClamp; }
            set { base.AmbientOcclusionInputMinClamp = value; }
        }

        float IScene.AmbientOcclusionOutputMaxClamp
        {
            get { return base.AmbientOcclusionOutputMaxClamp; }
            set { base.AmbientOcclusionOutputMaxClamp = value; }
        }

        float IScene.AmbientOcclusionOutputMinClamp
        {
            get { return base.AmbientOcclusionOutputMinClamp; }
            set { base.AmbientOcclusionOutputMinClamp = value; }
        }

        /// <summary>
        /// Integer settings such as this factor and AmbientOcclusionKernelsize are passed on
        /// without a check, so zero or a negative value reaches the base setter as it is.
        /// </summary>
        int IScene.AmbientOcclusionDownsamplingFactor
        {
            get { return base.AmbientOcclusionDownsamplingFactor; }
            set { base.AmbientOcclusionDownsamplingFactor = value; }
        }

        float IScene.AmbientOcclusionIntensityVariance
        {
            get { return base.AmbientOcclusionIntensityVariance; }
            set { base.AmbientOcclusionIntensityVariance = value; }
        }

        float IScene.AmbientOcclusionSpatialVariance
        {
            get { return base.AmbientOcclusionSpatialVariance; }
            set { base.AmbientOcclusionSpatialVariance = value; }
        }

        int IScene.AmbientOcclusionKernelsize
        {
            get { return base.AmbientOcclusionKernelsize; }
            set { base.AmbientOcclusionKernelsize = value; }
        }

        float IScene.AmbientOcclusionPower
        {
            get { return base.AmbientOcclusionPower; }
            set { base.AmbientOcclusionPower = value; }
        }

        float IScene.AmbientOcclusionDistance
        {
            get { return base.AmbientOcclusionDistance; }
            set { base.AmbientOcclusionDistance = value; }
        }

        /// <summary>
        /// This flag has its own setter. Writing any of the ambient occlusion values above does not
        /// change it here.
        /// </summary>
        bool IScene.UseAmbientOcclusion
        {
            get { return base.UseAmbientOcclusion; }
            set { base.UseAmbientOcclusion = value; }
        }

        /// <summary>
        /// The underlay and overlay positions are PointF structs and must be replaced as whole
        /// values.
        /// </summary>
        PointF IScene.UnderlayImagePosition
        {
            get { return base.UnderlayImagePosition; }
            set { base.UnderlayImagePosition = value; }
        }

        PointF IScene.OverlayImagePosition
        {
            get { return base.OverlayImagePosition; }
            set { base.OverlayImagePosition = value; }
        }

        /// <summary>
        /// The two overlay drawing flags, this one and ViewerIsDrawingOverlayControls, are
        /// read-only through IScene, so callers can observe the drawing state but not force it.
        /// </summary>
        bool IScene.ViewerIsDrawingOverlayControlsRightNow
        {
            get { return base.ViewerIsDrawingOverlayControlsRightNow; }
        }

        bool IScene.ViewerHibernation
        {
            get { return base.ViewerHibernation; }
            set { base.ViewerHibernation = value; }
        }

        bool IScene.ViewerIsDrawingOverlayControls
        {
            get { return base.ViewerIsDrawingOverlayControls; }
        }

        /// <summary>
        /// This is read-only, so IScene lets a caller ask about the lock but gives no member to
        /// take or release it.
        /// </summary>
        bool IScene.LockMapIDToViewerObjectIsAcquiredByThisThread
        {
            get { return base.LockMapIDToViewerObjectIsAcquiredByThisThread; }
        }

        /// <summary>
        /// This is forwarded under the same name as the base member, and nothing in this class
        /// reads or uses the value.
        /// </summary>
        DentalBaseDotNet.Vec3 IScene.__Vec3_For_Any_DebuggingTests_WhoKnows_What_It_Does
        {
            get { return base.__Vec3_For_Any_DebuggingTests_WhoKnows_What_It_Does; }
            set { base.__Vec3_For_Any_DebuggingTests_WhoKnows_What_It_Does = value; }
        }

        /// <summary>
        /// SceneSize here and SceneBox further down both return ABox3 and have no setter, but each
        /// reads a separate base member.
        /// </summary>
        DentalBaseDotNet.ABox3 IScene.SceneSize
        {
            get { return base.SceneSize; }
        }

        DentalBaseDotNet.MinMaxDouble IScene.SceneSizeFromViewPointInViewDirection
        {
            get { return base.SceneSizeFromViewPointInViewDirection; }
        }

        DentalBaseDotNet.Vec3 IScene.ViewPosition
        {
            get { return base.ViewPosition; }
            set { base.ViewPosition = value; }
        }

        /// <summary>
        /// AnimateFromIsActive, AnimationOfViewMillisecondsRemaining and AnimationOfViewIsGoingOn
        /// are separate reads. A caller combining them gets three snapshots taken one after another
        /// rather than one consistent state.
        /// </summary>
        bool IScene.AnimateFromIsActive
        {
            get { return base.AnimateFromIsActive; }
        }

        int IScene.AnimationOfViewMillisecondsRemaining
        {
            get { return base.AnimationOfViewMillisecondsRemaining; }
        }

        bool IScene.AnimationOfViewIsGoingOn
        {
            get { return base.AnimationOfViewIsGoingOn; }
        }

        bool IScene.IsProjectionSettingFlipped
        {
            get { return base.IsProjectionSettingFlipped; }
        }

        DentalBaseDotNet.ViewDefinition IScene.ViewDefinition
        {
            get { return base.ViewDefinition; }
            set { base.ViewDefinition = value; }
        }

        double IScene.ViewHeight
        {
            get { return base.ViewHeight; }
            set { base.ViewHeight = value; }
        }

        double IScene.ViewWidth
        {
            get { return base.ViewWidth; }
            set { base.ViewWidth = value; }
        }

        /// <summary>
        /// ViewCenter and the four direction vectors below each have their own setter. Assigning
        /// ViewAxisZ alone passes one vector to the base, and nothing here changes ViewAxisUp,
        /// ViewAxisRight or ViewDirection to match.
        /// </summary>
        DentalBaseDotNet.Vec3 IScene.ViewCenter
        {
            get { return base.ViewCenter; }
            set { base.ViewCenter = value; }
        }

        DentalBaseDotNet.Vec3 IScene.ViewAxisZ
        {
            get { return base.ViewAxisZ; }
            set { base.ViewAxisZ = value; }
        }

        DentalBaseDotNet.Vec3 IScene.ViewAxisUp
        {
            get { return base.ViewAxisUp; }
            set { base.ViewAxisUp = value; }
        }

        DentalBaseDotNet.Vec3 IScene.ViewAxisRight
        {
            get { return base.ViewAxisRight; }
            set { base.ViewAxisRight = value; }
        }

        DentalBaseDotNet.Vec3 IScene.ViewDirection
        {
            get { return base.ViewDirection; }
            set { base.ViewDirection = value; }
        }

        double IScene.WindowsDPIScalingFactor
        {
            get { return base.WindowsDPIScalingFactor; }
        }

        double IScene.ZoomFactor
        {
            get { return base.ZoomFactor; }
            set { base.ZoomFactor = value; }
        }

        /// <summary>
        /// The view plane and both mouse rays below are read-only through IScene, so they can only
        /// be derived by the base, not assigned.
        /// </summary>
        DentalBaseDotNet.CPlane IScene.ViewPlane
        {
            get { return base.ViewPlane; }
        }

        DentalBaseDotNet.Ray IScene.MouseRayOfLastFrame
        {
            get { return base.MouseRayOfLastFrame; }
        }

        DentalBaseDotNet.Ray IScene.MouseRay
        {
            get { return base.MouseRay; }
        }

        Color IScene.WireframeColor
        {
            get { return base.WireframeColor; }
            set { base.WireframeColor = value; }
        }

        bool IScene.ViewerIsDrawingRightNow
        {
            get { return base.ViewerIsDrawingRightNow; }
        }

        /// <summary>
        /// This ID sequence has no setter, so a caller that wants to change the clip planes through
        /// IScene uses the ViewClipPlanesWithID list instead.
        /// </summary>
        IEnumerable<int> IScene.ViewClipPlaneIDs
        {
            get { return base.ViewClipPlaneIDs; }
        }

        /// <summary>
        /// Each entry pairs an integer ID with a plane. This forward does not check for repeated
        /// IDs and passes the list reference on as given.
        /// </summary>
        List<KeyValuePair<int, DentalBaseDotNet.CPlane>> IScene.ViewClipPlanesWithID
        {
            get { return base.ViewClipPlanesWithID; }
            set { base.ViewClipPlanesWithID = value; }
        }

        DentalBaseDotNet.Viewer.CutViewOverlayWindowProperties IScene.CutViewOverlayWindow
        {
            get { return base.CutViewOverlayWindow; }
            set { base.CutViewOverlayWindow = value; }
        }

        /// <summary>
        /// The two cursor-hit lists and the count below come from three separate base getters, so
        /// the count is not computed from either list here.
        /// </summary>
        List<DentalBaseDotNet.ObjectPartInfo> IScene.ObjectsUnderCursorConsideringRenderDepthOffset
        {
            get { return base.ObjectsUnderCursorConsideringRenderDepthOffset; }
        }

        List<DentalBaseDotNet.ObjectPartInfo> IScene.ObjectsUnderCursor
        {
            get { return base.ObjectsUnderCursor; }
        }

        int IScene.ObjectsUnderCursorCount
        {
            get { return base.ObjectsUnderCursorCount; }
        }

        /// <summary>
        /// ViewerObjectsKnown and ViewerObjects are separate read-only lists. Whether they hold the
        /// same objects is decided by the base, not here.
        /// </summary>
        List<DentalBaseDotNet.ViewerObject> IScene.ViewerObjectsKnown
        {
            get { return base.ViewerObjectsKnown; }
        }

        List<DentalBaseDotNet.ViewerObject> IScene.ViewerObjects
        {
            get { return base.ViewerObjects; }
        }

        int IScene.PickableObjectCount
        {
            get { return base.PickableObjectCount; }
        }

        int IScene.ViewerIdentifierBySetViewerNativeCallNumber
        {
            get { return base.ViewerIdentifierBySetViewerNativeCallNumber; }
        }

        System.Windows.Forms.Cursor IScene.CursorOnFocus
        {
            get { return base.CursorOnFocus; }
            set { base.CursorOnFocus = value; }
        }

        bool IScene.IsInitialized
        {
            get { return base.IsInitialized; }
        }

        double IScene.PerspectiveViewFOV
        {
            get { return base.PerspectiveViewFOV; }
            set { base.PerspectiveViewFOV = value; }
        }

        /// <summary>
        /// ProjectionMatrix and RenderMatrix are read-only here, while ScreenMatrix and ViewMatrix
        /// can be assigned. IScene therefore lets callers replace the screen and view transforms
        /// but only observe the other two.
        /// </summary>
        DentalBaseDotNet.Matrix4 IScene.ProjectionMatrix
        {
            get { return base.ProjectionMatrix; }
        }

        DentalBaseDotNet.Matrix4 IScene.ScreenMatrix
        {
            get { return base.ScreenMatrix; }
            set { base.ScreenMatrix = value; }
        }

        DentalBaseDotNet.Matrix4 IScene.RenderMatrix
        {
            get { return base.RenderMatrix; }
        }

        DentalBaseDotNet.Matrix4 IScene.ViewMatrix
        {
            get { return base.ViewMatrix; }
            set { base.ViewMatrix = value; }
        }

        bool IScene.FixMouseCursorOnViewRotation
        {
            get { return base.FixMouseCursorOnViewRotation; }
            set { base.FixMouseCursorOnViewRotation = value; }
        }

        bool IScene.RendererSortsMeshTrianglesForTransparency
        {
            get { return base.RendererSortsMeshTrianglesForTransparency; }
            set { base.RendererSortsMeshTrianglesForTransparency = value; }
        }

        /// <summary>
        /// The renderer object passes through by reference, so changes made to the returned
        /// renderer affect the instance the base holds.
        /// </summary>
        ToolStripProfessionalRenderer IScene.ContextMenuToolStripRenderer
        {
            get { return base.ContextMenuToolStripRenderer; }
            set { base.ContextMenuToolStripRenderer = value; }
        }

        string IScene.Description
        {
            get { return base.Description; }
        }

        /// <summary>
        /// The translation and rotation speeds are PointF structs and must be replaced as whole
        /// values, such as new PointF(x, y).
        /// </summary>
        PointF IScene.MouseTranslationSpeed
        {
            get { return base.MouseTranslationSpeed; }
            set { base.MouseTranslationSpeed = value; }
        }

        PointF IScene.MouseRotationSpeed
        {
            get { return base.MouseRotationSpeed; }
            set { base.MouseRotationSpeed = value; }
        }

        bool IScene.ShowAxesFullSceneBoxCalcutionIgnore
        {
            get { return base.ShowAxesFullSceneBoxCalcutionIgnore; }
            set { base.ShowAxesFullSceneBoxCalcutionIgnore = value; }
        }

        bool IScene.ShowAxes
        {
            get { return base.ShowAxes; }
            set { base.ShowAxes = value; }
        }

        bool IScene.ShowAxesInOverlay
        {
            get { return base.ShowAxesInOverlay; }
            set { base.ShowAxesInOverlay = value; }
        }

        /// <summary>
        /// Every member from here through FreeformSettings has both a getter and a setter through
        /// IScene, except FreeformObjectsCurrentlyActive, which is read-only.
        /// </summary>
        bool IScene.ShowFreeformScalingVisualization
        {
            get { return base.ShowFreeformScalingVisualization; }
            set { base.ShowFreeformScalingVisualization = value; }
        }

        bool IScene.ShowBrushOnMeshes
        {
            get { return base.ShowBrushOnMeshes; }
            set { base.ShowBrushOnMeshes = value; }
        }

        /// <summary>
        /// Rectangle is a struct, so moving or resizing this overlay area means assigning a new
        /// Rectangle.
        /// </summary>
        Rectangle IScene.ShowFreeformBrushInOverlayRectangle
        {
            get { return base.ShowFreeformBrushInOverlayRectangle; }
            set { base.ShowFreeformBrushInOverlayRectangle = value; }
        }

        double IScene.FreeformBrushTransparency
        {
            get { return base.FreeformBrushTransparency; }
            set { base.FreeformBrushTransparency = value; }
        }

        Color IScene.FreeformBrushColor
        {
            get { return base.FreeformBrushColor; }
            set { base.FreeformBrushColor = value; }
        }

        bool IScene.FreeformBrushColorByWeights
        {
            get { return base.FreeformBrushColorByWeights; }
            set { base.FreeformBrushColorByWeights = value; }
        }

        bool IScene.ShowFreeformBrushInOverlay
        {
            get { return base.ShowFreeformBrushInOverlay; }
            set { base.ShowFreeformBrushInOverlay = value; }
        }

        bool IScene.ShowFreeformSphereOfInfluence
        {
            get { return base.ShowFreeformSphereOfInfluence; }
            set { base.ShowFreeformSphereOfInfluence = value; }
        }

        float IScene.BrushClipValue
        {
            get { return base.BrushClipValue; }
            set { base.BrushClipValue = value; }
        }

        Color IScene.BrushColorOnMeshes
        {
            get { return base.BrushColorOnMeshes; }
            set { base.BrushColorOnMeshes = value; }
        }

        bool IScene.FreeformBrushObjectDisableCulling
        {
            get { return base.FreeformBrushObjectDisableCulling; }
            set { base.FreeformBrushObjectDisableCulling = value; }
        }

        bool IScene.ShowFreeformBrushOnMesh
        {
            get { return base.ShowFreeformBrushOnMesh; }
            set { base.ShowFreeformBrushOnMesh = value; }
        }

        DentalBaseDotNet.ViewerMouseButtons IScene.FreeformButtons
        {
            get { return base.FreeformButtons; }
            set { base.FreeformButtons = value; }
        }

        /// <summary>
        /// The list of active objects is read-only here, so IScene offers no setter to replace it.
        /// </summary>
        List<DentalBaseDotNet.ViewerObject> IScene.FreeformObjectsCurrentlyActive
        {
            get { return base.FreeformObjectsCurrentlyActive; }
        }

        DentalBaseDotNet.FreeformSettings IScene.FreeformSettings
        {
            get { return base.FreeformSettings; }
            set { base.FreeformSettings = value; }
        }

        /// <summary>
        /// The name is kept as the base spells it, with a lowercase first letter.
        /// </summary>
        double IScene.zValueMinPercentage
        {
            get { return base.zValueMinPercentage; }
            set { base.zValueMinPercentage = value; }
        }

        bool IScene.ShowBoundingBoxes
        {
            get { return base.ShowBoundingBoxes; }
            set { base.ShowBoundingBoxes = value; }
        }

        bool IScene.ShowViewRotation
        {
            get { return base.ShowViewRotation; }
            set { base.ShowViewRotation = value; }
        }

        DentalBaseDotNet.ABox3 IScene.SceneBox
        {
            get { return base.SceneBox; }
        }

        DentalBaseDotNet.Vec3 IScene.ViewRotationPivot
        {
            get { return base.ViewRotationPivot; }
            set { base.ViewRotationPivot = value; }
        }

        bool IScene.VSync
        {
            get { return base.VSync; }
            set { base.VSync = value; }
        }

        /// <summary>
        /// MaxLightCount, DeltaTime and Fps further down can only be read. IScene callers receive
        /// these values and cannot set them.
        /// </summary>
        int IScene.MaxLightCount
        {
            get { return base.MaxLightCount; }
        }

        bool IScene.LightingEnabled
        {
            get { return base.LightingEnabled; }
            set { base.LightingEnabled = value; }
        }

        double IScene.DeltaTime
        {
            get { return base.DeltaTime; }
        }

        /// <summary>
        /// The mouse and keyboard view settings below each forward on their own. None of them
        /// checks a combination, such as the same button assigned to both MouseViewMove and
        /// MouseViewRotate.
        /// </summary>
        int IScene.MouseViewZoom
        {
            get { return base.MouseViewZoom; }
            set { base.MouseViewZoom = value; }
        }

        float IScene.KeyboardViewRotateSpeedFactor
        {
            get { return base.KeyboardViewRotateSpeedFactor; }
            set { base.KeyboardViewRotateSpeedFactor = value; }
        }

        float IScene.KeyboardViewMoveSpeedFactor
        {
            get { return base.KeyboardViewMoveSpeedFactor; }
            set { base.KeyboardViewMoveSpeedFactor = value; }
        }

        int IScene.KeyboardViewMove
        {
            get { return base.KeyboardViewMove; }
            set { base.KeyboardViewMove = value; }
        }

        bool IScene.ViewRotationByUserDisabled
        {
            get { return base.ViewRotationByUserDisabled; }
            set { base.ViewRotationByUserDisabled = value; }
        }

        int IScene.MouseViewRotateTemporaryDisabledTimeout
        {
            get { return base.MouseViewRotateTemporaryDisabledTimeout; }
            set { base.MouseViewRotateTemporaryDisabledTimeout = value; }
        }

        DentalBaseDotNet.ViewerMouseButtons IScene.MouseViewMove
        {
            get { return base.MouseViewMove; }
            set { base.MouseViewMove = value; }
        }

        DentalBaseDotNet.ViewerMouseButtons IScene.MouseViewRotate
        {
            get { return base.MouseViewRotate; }
            set { base.MouseViewRotate = value; }
        }

        /// <summary>
        /// The name is kept as the base spells it.
        /// </summary>
        bool IScene.IsMouseViewIsActivated
        {
            get { return base.IsMouseViewIsActivated; }
        }

        bool IScene.IsMouseDirectlyAboveThisViewerRightNow
        {
            get { return base.IsMouseDirectlyAboveThisViewerRightNow; }
        }

        int IScene.MouseWheelZoom
        {
            get { return base.MouseWheelZoom; }
            set { base.MouseWheelZoom = value; }
        }

        double IScene.Fps
        {
            get { return base.Fps; }
        }

        DentalBaseDotNet.RetVal IScene.RendererInitializationState
        {
            get { return base.RendererInitializationState; }
        }

        /// <summary>
        /// The two refresh intervals and the IdleMode flag below are set independently. Choosing
        /// which interval applies is left to the base.
        /// </summary>
        int IScene.RefreshTimeInMillisecondsIdleModeOn
        {
            get { return base.RefreshTimeInMillisecondsIdleModeOn; }
            set { base.RefreshTimeInMillisecondsIdleModeOn = value; }
        }

        int IScene.RefreshTimeInMillisecondsIdleModeOff
        {
            get { return base.RefreshTimeInMillisecondsIdleModeOff; }
            set { base.RefreshTimeInMillisecondsIdleModeOff = value; }
        }

        bool IScene.IdleMode
        {
            get { return base.IdleMode; }
            set { base.IdleMode = value; }
        }

        /// <summary>
        /// AlwaysRedrawForBenchmarks can be set through IScene, while AlwaysRedraw below can only
        /// be read, so IScene callers change redraw behavior only through the benchmark flag.
        /// </summary>
        bool IScene.AlwaysRedrawForBenchmarks
        {
            get { return base.AlwaysRedrawForBenchmarks; }
            set { base.AlwaysRedrawForBenchmarks = value; }
        }

        bool IScene.AlwaysRedraw
        {
            get { return base.AlwaysRedraw; }
        }

        bool IScene.ViewerTestModus
        {
            get { return base.ViewerTestModus; }
            set { base.ViewerTestModus = value; }
        }

        bool IScene.ShowFPS
        {
            get { return base.ShowFPS; }
            set { base.ShowFPS = value; }
        }

        bool IScene.ShowHud
        {
            get { return base.ShowHud; }
            set { base.ShowHud = value; }
        }

        bool IScene.IlluminatePickableState
        {
            get { return base.IlluminatePickableState; }
            set { base.IlluminatePickableState = value; }
        }

        bool IScene.MouseLocalMeshNeighborhoodVisualization
        {
            get { return base.MouseLocalMeshNeighborhoodVisualization; }
            set { base.MouseLocalMeshNeighborhoodVisualization = value; }
        }

        /// <summary>
        /// The selection list passes through by reference both ways. Assigning it hands the
        /// caller's list object to the base setter without copying it here.
        /// </summary>
        List<DentalBaseDotNet.ViewerObject> IScene.SelectedObjects
        {
            get { return base.SelectedObjects; }
            set { base.SelectedObjects = value; }
        }

        bool IScene.MathUseLAPACK
        {
            get { return base.MathUseLAPACK; }
            set { base.MathUseLAPACK = value; }
        }

        bool IScene.VisualizeSelectedDisabled
        {
            get { return base.VisualizeSelectedDisabled; }
            set { base.VisualizeSelectedDisabled = value; }
        }

        /// <summary>
        /// This flag and the three Suppress flags below are read-only through IScene. Callers can
        /// see whether zoom, input or drawing is held back, but they cannot set that here.
        /// </summary>
        bool IScene.TemporaryExternal3DMouseEventBlocked
        {
            get { return base.TemporaryExternal3DMouseEventBlocked; }
        }

        bool IScene.SuppressUserZoom
        {
            get { return base.SuppressUserZoom; }
        }

        bool IScene.SuppressUserInput
        {
            get { return base.SuppressUserInput; }
        }

        bool IScene.SuppressDraw
        {
            get { return base.SuppressDraw; }
        }

        /// <summary>
        /// The nullable color passes through as it is, including null, which reaches the base
        /// setter unchanged.
        /// </summary>
        Color? IScene.BackColorWhenContextMenuDisabled
        {
            get { return base.BackColorWhenContextMenuDisabled; }
            set { base.BackColorWhenContextMenuDisabled = value; }
        }

        /// <summary>
        /// Both context menu flags are read-only, so this interface can report the disabled state
        /// but not change it.
        /// </summary>
        bool IScene.ContextMenusDisabled_AlsoDisableExpertWizardButton
        {
            get { return base.ContextMenusDisabled_AlsoDisableExpertWizardButton; }
        }

        bool IScene.ContextMenusDisabled
        {
            get { return base.ContextMenusDisabled; }
        }

        /// <summary>
        /// The FileDialog strings are read-only through IScene. Among the FileDialog members, only
        /// FileDialog_ShowOnlyStandardMeshes has a setter.
        /// </summary>
        string IScene.FileDialog_SavePointCloud_Extensions
        {
            get { return base.FileDialog_SavePointCloud_Extensions; }
        }

        bool IScene.FileDialog_ShowOnlyStandardMeshes
        {
            get { return base.FileDialog_ShowOnlyStandardMeshes; }
            set { base.FileDialog_ShowOnlyStandardMeshes = value; }
        }

        string IScene.FileDialog_Save2dImage_Filter
        {
            get { return base.FileDialog_Save2dImage_Filter; }
        }

        string IScene.FileDialog_SaveMesh_Filter
        {
            get { return base.FileDialog_SaveMesh_Filter; }
        }

        string IScene.FileDialog_LoadMesh_Filter
        {
            get { return base.FileDialog_LoadMesh_Filter; }
        }

        /// <summary>
        /// This is the last forwarded member. Like the rest, it passes the settings object through
        /// in both directions without checking or copying it here.
        /// </summary>
        DentalBaseDotNet.ScaleSettings IScene.ScaleSettings
        {
            get { return base.ScaleSettings; }
            set { base.ScaleSettings = value; }
        }
    }
}
