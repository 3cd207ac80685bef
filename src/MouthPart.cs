/*
 * Overlays a shadow on a cut-out mouth region of a 2D image: the constructor copies the clipping
 * part's mesh, attaches this part to the parent image and the scene, and then calls Initialize.
 * Initialize sets render flags, subdivides the mesh and writes a black alpha gradient into the
 * vertex colors below the region's upper boundary edges. Visibility follows two inputs, the
 * CastShadow flag and the parent image's visibility, through SyncVisibility, which both event
 * handlers and the CastShadow setter call. After a scene file is loaded, OnImage2DPartDeserialized
 * hands the part to the parent's jaw, and OnDeserializedSceneFile either disposes it or relinks it
 * to the parent's teeth and runs Initialize again.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using DentalBaseDotNet;
using System;
using System.Collections.Generic;
using System.Linq;
using DentalConfig.MathUtils;
using Newtonsoft.Json;
using System.Drawing;
using System.Runtime.Serialization;
using System.ComponentModel;
using DentalConfig;

namespace EvreNor
{
    [Serializable]
    public class MouthPart : ToothPart
    {
        #region Fields and Properties

        private Image2DPart _parentImage;
        private Image2DPart _clipping;
        /// <summary>
        /// Backs the visibility rule in SyncVisibility; it is separate from the
        /// "SmileDesign.CastShadow" mesh data that the CastShadow getter reads.
        /// </summary>
        private bool _castShadow;
        private bool _syncParentVisibility;

        public Image2DPart ParentImage
        {
            get => _parentImage;
            set => _parentImage = value;
        }

        public string DisplayName => ConfigBase.Translation["SmileDesignView.Mouth"];

        public Image2DPart Clipping
        {
            get => _clipping;
            set => _clipping = value;
        }

        /// <summary>
        /// Holds the world matrix from before it is baked into the vertices, so it can be reapplied
        /// relative to the mesh once the shadow is computed.
        /// </summary>
        private Matrix4 MatrixToWorldBeforeApplyToMesh { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// clipping must not be null, because its Scene is read before anything else runs.
        /// CopyMeshFrom has to come before Initialize, which returns at once on a mesh with no
        /// triangles.
        /// </summary>
        public MouthPart(Image2DPart clipping, Vec3 viewAxisRight, Vec3 viewAxisUp)
            : base(clipping.Scene)
        {
            FinishToothPartConstructor(ToothPartType.Marker_CutOutMouthPart, false);

            ParentImage = clipping.ParentImage;
            _clipping = clipping;

            NameShort = "SmileDesignView.Mouth";

            CopyMeshFrom(clipping);

            ParentImage?.ChildObjectAdd(this, true);

            Scene?.AddObject(this);

            Initialize(viewAxisRight, viewAxisUp);
        }

        #endregion

        #region private void UpdateMouthPartName()
        private void UpdateMouthPartName()
        {
            NameShort = "SmileDesignView.Mouth";
        }
        #endregion

        #region public override void OnDeserializedSceneFile()
        /// <summary>
        /// If the scene or parent image is gone, the part is removed and disposed, and any
        /// exceptions are swallowed. Otherwise it is relinked and initialized again with the
        /// scene's current view axes.
        /// </summary>
        public override void OnDeserializedSceneFile()
        {
            base.OnDeserializedSceneFile();

            if (Scene is null || IsDisposedViewerObject || ParentImage is null || ParentImage.IsDisposedViewerObject)
            {
                try { RemovePart(); } catch { }
                try { Dispose(); } catch { }

                return;
            }

            PartType = ToothPartType.Marker_CutOutMouthPart;

            // Runs only when the parent has teeth and this part has an empty but non-null tooth
            // list. It adds this part to every parent tooth that does not already hold it.
            if (ParentImage!.Teeth.Count > 0 && Teeth != null && Teeth.Count == 0)
            {
                foreach (Tooth tooth in ParentImage.Teeth)
                {
                    if (!IsInTooth(tooth))
                    {
                        tooth.AddPart(this);
                    }
                }
            }

            // Clears the stored flag, so CastShadow reads false after loading until it is set
            // again.
            SetMeshData_Int("SmileDesign.CastShadow", null);

            Initialize(Scene.ViewAxisRight, Scene.ViewAxisUp);
        }
        #endregion

        #region Initialization
        /// <summary>
        /// On an empty or disposed mesh this returns before any handler is subscribed. The world
        /// transform is baked into the vertices so that subdivision and the shadow use the same
        /// positions the view axes are compared against; after that, the saved matrix is reapplied
        /// relative to the mesh.
        /// </summary>
        private void Initialize(Vec3 viewAxisRight, Vec3 viewAxisUp)
        {
            if (TriangleCount == 0 ||
                IsDisposedViewerObject)
            {
                return;
            }

            UseVertexAlphaForRendering = true;
            UseVertexColoring = true;

            // Subscribes to the parent's visibility changes and syncs at once. _castShadow is
            // still false after construction, so the part starts hidden.
            SyncParentVisible = true;

            // Stays below 1 so that MouthPart_OnOpacityChanged leaves it unchanged, which matches
            // the 0.99 cap in SetOpacity.
            Opacity = 0.99;

            IsMouseCollider = MouseColliderState.Disabled;
            IsMouseColliderVisibilityHotkeyBehavior = MouseColliderVisibilityHotkeyBehavior.IndependentOfHostButSynchronizedToggle;

            SetColorAndOpacityByType();

            UpdateMouthPartName();

            MatrixToWorldBeforeApplyToMesh = MatrixToWorld;

            ApplyTransformationToMesh();

            IncreaseMeshResolution();

            ApplyShadowToMesh(1.0f, viewAxisRight, viewAxisUp);

            ApplyTransformationToMeshRelative(MatrixToWorldBeforeApplyToMesh);

            SyncVisibility();

            OnOpacityChanged += MouthPart_OnOpacityChanged;
            OnVisibilityChanged += MouthPart_OnVisibilityChanged;
        }
        #endregion

        #region void IncreaseMeshResolution()
        private void IncreaseMeshResolution()
        {
            if (TriangleCount == 0 ||
                IsDisposedViewerObject)
            {
                return;
            }

            // Adding vertices gives the per-vertex alpha gradient from ApplyShadowToMesh a finer
            // sampling.
            MeshFactoryDotNet.MidPointSubdivisionConsistent(this, 0.6f);
        }
        #endregion

        #region MouthPart 2d-shape

        /// <summary>
        /// Projects the triangle's third vertex v onto the edge along the right axis. The edge is
        /// upper when that point lies above v. Example: with up = (0,1,0), an edge at y=5 and v at
        /// y=2 give 3 &gt; 0, so the edge is upper.
        /// </summary>
        private bool IsUpperEdge(in Vec3 e0, in Vec3 e1, in Vec3 v, in Vec3 viewAxisRight, in Vec3 viewAxisUp)
        {
            var projectedPoint = ProjectPointOnSegment(v,
                                                       new LineSegment(e0, e1),
                                                       viewAxisRight,
                                                       out var _);

            return viewAxisUp.Dot(projectedPoint - v) > 0.0;
        }

        //
        // Summary:
        //     Gets the 2D line segments of the boundary collection.
        //     Boundary edges of the triangles form the 2d-shape Mouthpart.
        //
        // Parameters:
        //   onlyUpper: use only upper boundary edges. only relevant if true for updated shadow of mouth part
        //
        // Returns:
        //     The retrieved line segments.
        private List<LineSegment> GetBoundary(bool onlyUpper, Vec3 viewAxisRight, Vec3 viewAxisUp)
        {
            // Each triangle tests all three of its edges. With onlyUpper, the vertex opposite the
            // edge shows which side the interior lies on.
            var result = new List<LineSegment>();

            for (int i = 0; i < TriangleCount; i++)
            {
                Triangle t = GetTriangleAt(i);

                Vertex v1 = t.GetVertex(0);
                Vertex v2 = t.GetVertex(1);
                Vertex v3 = t.GetVertex(2);

                if (v1.IsBoundaryEdge(v2) == true)
                {
                    if (!onlyUpper || IsUpperEdge(v1.Position, v2.Position, v3.Position, viewAxisRight, viewAxisUp))
                        result.Add(new LineSegment(v1.Position, v2.Position));
                }

                if (v1.IsBoundaryEdge(v3) == true)
                {
                    if (!onlyUpper || IsUpperEdge(v1.Position, v3.Position, v2.Position, viewAxisRight, viewAxisUp))
                        result.Add(new LineSegment(v1.Position, v3.Position));
                }

                if (v2.IsBoundaryEdge(v3) == true)
                {
                    if (!onlyUpper || IsUpperEdge(v2.Position, v3.Position, v1.Position, viewAxisRight, viewAxisUp))
                        result.Add(new LineSegment(v2.Position, v3.Position));
                }
            }

            return result;
        }

        // Summary:
        //     Projects a point along the right view axis onto a given line segment
        //
        // Parameters:
        //   point:
        //     Position of a vertex
        //
        //   segment:
        //     Line Segment
        //
        //   projectsOnSegment:
        //     true if the point falls within the extent of the segment along the right view axis
        //
        // Returns:
        //     The projected point on the segment.
        private Vec3 ProjectPointOnSegment(Vec3 point, LineSegment segment, Vec3 viewAxisRight, out bool projectsOnSegment)
        {
            // Works in scalar coordinates along the right axis. The interpolation factor is
            // (p−A)/(B−A); for example, A=0, B=4, p=1 gives 0.25, a quarter of the way from Start
            // to End. A point outside the range is extrapolated and the flag is set to false.
            var projectedPoint = viewAxisRight.Dot(point);

            var A = viewAxisRight.Dot(segment.Start);
            var B = viewAxisRight.Dot(segment.End);
            var dB_minus_dA = B - A;

            // The segment is perpendicular to the right axis. It counts only when p equals A
            // exactly, and then the nearer endpoint is returned; otherwise the result is
            // Vec3.Zero.
            if (dB_minus_dA == 0.0)
            {
                projectsOnSegment = projectedPoint == A;

                return projectsOnSegment ? (point.distanceTo(segment.Start) < point.distanceTo(segment.End) ? segment.Start : segment.End) : Vec3.Zero;
            }

            var value = (projectedPoint - A) / dB_minus_dA;

            projectsOnSegment = (projectedPoint >= A && projectedPoint <= B) || (projectedPoint >= B && projectedPoint <= A);

            return Vec3.Lerp(segment.Start, segment.End, value);
        }

        private void ApplyShadowToMesh(double opacity, Vec3 viewAxisRight, Vec3 viewAxisUp)
        {
            const double sigma = 3.0;

            // Resets every vertex to fully transparent first, so only the shadow pass below adds
            // alpha.
            SetVertexColors(Color.FromArgb(0, Color.Blue), false);

            var boundary = GetBoundary(true, viewAxisRight, viewAxisUp);

            for (int i = 0; i < VertexCount; i++)
            {
                var vertex = GetVertexAt(i);
                foreach (var segment in boundary)
                {
                    var projectedPoint = ProjectPointOnSegment(vertex.Position, segment, viewAxisRight, out var projectsOnSegment);
                    if (projectsOnSegment)
                    {
                        var diffVec3 = (projectedPoint - vertex.Position);
                        var distance = diffVec3.Length;

                        // Quadratic falloff, scaled to 0.3, that reaches zero at sigma. Example:
                        // distance 1.5 gives 1−0.5=0.5, then 0.3·0.25=0.075, then alpha
                        // int(255·0.075)=19. With opacity 1 the maximum, at distance 0, is 76.
                        var value = 1.0 - (distance / sigma).Clamp(0.0, 1.0);

                        value = 0.30 * value * value; //shadow a bit more transparent than mouth

                        var alpha = (int)(255 * value * opacity);

                        var hasShadow = alpha > 0;

                        // Shades only vertices on or below the edge, measured along the up axis.
                        if (hasShadow && viewAxisUp.Dot(projectedPoint - vertex.Position) >= 0.0)
                        {
                            // When several segments reach a vertex, the darkest alpha is kept.
                            if (GetVertexColor(i).A < alpha)
                            {
                                SetVertexColor(i, Color.FromArgb(alpha, Color.Black), true);
                            }
                        }
                    }
                }
            }

            RefreshColors();
        }
        #endregion

        #region [OnDeserialized] void OnImage2DPartDeserialized(StreamingContext context)
        //Lost MouthParts that Jaw has just created
        //Don't copy anything from ParentImage/Clipping Image2DPart (since may be seriliazed in different order), just set some references:
        [OnDeserialized]
        protected void OnImage2DPartDeserialized(StreamingContext context)
        {
            //Is Disposed?
            if (Scene != null)
            {
                //Re-add Status part Referenced
                if (Jaw == null &&
                    ParentImage != null &&
                    ParentImage.Jaw != null)
                {
                    // Queues the part with the parent's jaw when the part has no jaw of its own
                    // yet.
                    ParentImage.Jaw.OnDeserializedSceneFileEnqueueLostToothPart(this);
                }
            }
            else
            {
                try { RemovePart(); } catch { }
                try { Dispose(); } catch { }
            }
        }
        #endregion

        #region public override void SetColorAndOpacityByType(ToothPartType PartType)
        /// <summary>
        /// Ignores PartType: opacity is always locked for users and the render effect is always
        /// "Default".
        /// </summary>
        public override void SetColorAndOpacityByType(ToothPartType PartType)
        {
            OpacityIsFixedForUsers = true;

            SetRenderEffect("Default");
        }
        #endregion

        /// <summary>
        /// Any requested effect name is replaced with "Default".
        /// </summary>
        public override RetVal SetRenderEffect(string? name)
        {
            name = "Default";

            return base.SetRenderEffect(name);
        }

        #region bool CastShadow
        /// <summary>
        /// The getter returns true for any nonzero stored value. The setter stores 1 for true and
        /// removes the entry for false, and it resyncs visibility only while parent syncing is on.
        /// </summary>
        public bool CastShadow
        {
            get
            {
                var data = GetMeshData_Int("SmileDesign.CastShadow");
                return data is not null && data != 0;
            }
            set
            {
                _castShadow = value;

                if (_syncParentVisibility)
                {
                    SyncVisibility();
                }

                int? newData = null;

                if (value is true)
                {
                    newData = 1;
                }

                SetMeshData_Int("SmileDesign.CastShadow", newData);
            }
        }

        #endregion

        #region protected override void Dispose(bool disposing)
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                OnOpacityChanged -= MouthPart_OnOpacityChanged;
                OnVisibilityChanged -= MouthPart_OnVisibilityChanged;

                try
                {
                    if (Teeth is not null &&
                        Teeth.Count > 0)
                    {
                        foreach (var tooth in Teeth)
                        {
                            tooth.RemovePart(this);
                        }
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    // Must run before ParentImage is set to null, because the setter can
                    // unsubscribe from the parent's event only while ParentImage is non-null.
                    SyncParentVisible = false;

                    ChildObjectRemoveFromParent();

                    ParentImage = null;

                    _clipping = null!;
                }
                catch (Exception)
                {
                }
            }

            base.Dispose(disposing);
        }
        #endregion

        #region MouthPart: Sync Parent Visibility

        /// <summary>
        /// The handler is always removed first, so setting true repeatedly never adds duplicate
        /// subscriptions. Setting false keeps the current visibility.
        /// </summary>
        public bool SyncParentVisible
        {
            get => _syncParentVisibility;
            set
            {
                _syncParentVisibility = value;

                if (ParentImage is null)
                {
                    return;
                }

                ParentImage.OnVisibilityChanged -= SetVisibleSameAsViewerObject;

                if (value)
                {
                    ParentImage.OnVisibilityChanged += SetVisibleSameAsViewerObject;

                    SyncVisibility();
                }
            }
        }

        private void SyncVisibility()
        {
            if (ParentImage is null)
            {
                return;
            }

            // Example: if the parent is visible but _castShadow is false, the part is hidden.
            var newVisible = _castShadow && ParentImage.Visible;

            if (newVisible != Visible)
            {
                Visible = newVisible;
            }
        }

        void SetVisibleSameAsViewerObject(ViewerObject? vo)
        {
            SyncVisibility();
        }

        #endregion

        #region Private Methods

        private void SetOpacity(double opacity)
        {
            Opacity = Math.Min(opacity, 0.99);
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Any opacity at or above 1 is reset to 0.99. If that assignment raises the event again,
        /// 0.99 &lt; 1 ends the loop.
        /// </summary>
        private void MouthPart_OnOpacityChanged(ViewerObject obj)
        {
            if (Opacity < 1f)
            {
                return;
            }
            SetOpacity(Opacity);
        }

        /// <summary>
        /// Visibility changes on this part are checked again against the rule, so a direct toggle
        /// cannot override it while syncing is on.
        /// </summary>
        private void MouthPart_OnVisibilityChanged(ViewerObject obj)
        {
            if (_syncParentVisibility)
            {
                SyncVisibility();
            }
        }
        #endregion

        #region public override bool IgnoreWhenEstimatingScanOrReconstructionSceneSize
        public override bool IgnoreWhenEstimatingScanOrReconstructionSceneSize => true;
        #endregion
    }
}
