/*
 * Builds a shading overlay for a clipped 2D image. The part copies the clipping's mesh, attaches
 * itself to the parent image and scene, then subdivides the mesh and darkens vertices lying just
 * below its upper boundary edges, as seen along the given view axes. Shadow alpha is stored in
 * vertex colors, so GetBoundary, ProjectPointOnSegment and ApplyShadowToMesh all work on the mesh
 * with its world transform baked in. Visibility follows the parent image and the cast-shadow flag
 * through event handlers subscribed in Initialize and removed in Dispose. After a scene loads,
 * OnDeserializedSceneFile discards parts with no live scene or parent, reattaches teeth and reruns
 * Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.MathUtils;

namespace EvreNor
{
    [Serializable()]
    public class MouthPart : ToothPart
    {
        /// <summary>
        /// ParentImage must be assigned before ChildObjectAdd and Initialize, because both the
        /// parent registration and the visibility sync read it; Initialize runs last so the shadow
        /// is computed on the copied mesh.
        /// </summary>
        public MouthPart(Image2DPart clipping, Vec3 viewAxisRight, Vec3 viewAxisUp)
            : base(clipping.Scene)
        {
            FinishToothPartConstructor(ToothPartType.Marker_CutOutMouthPart, false);

            ParentImage = clipping.ParentImage;

            _clipping = clipping;

            NameShort = "SmileDesignView.Mouth";
            // all 2d parts should have same type as image
            CopyMeshFrom(clipping);

            ParentImage.ChildObjectAdd(this, true);
            Scene.AddObject(this);

            Initialize(viewAxisRight, viewAxisUp);
        }

        private void UpdateMouthPartName()
        {
            NameShort = "SmileDesignView.Mouth";
        }

        public override void OnDeserializedSceneFile()
        {
            base.OnDeserializedSceneFile();

            // A part whose scene or parent image is gone cannot be shown, so it is removed and
            // disposed, each step guarded separately so a failed removal still lets disposal run.
            if (this.Scene == null || this.IsDisposedViewerObject || ParentImage == null || ParentImage.IsDisposedViewerObject)
            {
                try
                {
                    RemovePart();
                }
                catch
                {
                }
                try
                {
                    Dispose();
                }
                catch
                {
                }
                return;
            }

            PartType = ToothPartType.Marker_CutOutMouthPart;

            // the teeth are deserialized in the same loop
            // they are deserialized seperately and the PartTeeth property is not serialized
            if (ParentImage.Teeth.Count > 0 && Teeth != null && Teeth.Count == 0)
            {
                foreach (Tooth tooth in ParentImage.Teeth)
                {
                    // Skips teeth that already hold this part, so no tooth gets it twice.
                    if (this.IsInTooth(tooth))
                        continue;

                    tooth.AddPart(this);
                }
            }

            //old data, reset the mesh info
            SetMeshData_Int("SmileDesign.CastShadow", null);

            //to make sure that the shadow is applied correctly
            Initialize(Scene.ViewAxisRight, Scene.ViewAxisUp);
        }

        /// <summary>
        /// Sets the rendering flags, then bakes the world matrix into the mesh so vertex positions
        /// share a space with the view axes, subdivides, shades, and applies the saved matrix
        /// relatively afterwards; the shadow step needs this order because its projections use the
        /// baked positions.
        /// </summary>
        private void Initialize(Vec3 viewAxisRight, Vec3 viewAxisUp)
        {
            UseVertexAlphaForRendering = true;
            UseVertexColoring = true;
            SyncParentVisible = true;
            // Same 0.99 cap that SetOpacity enforces when opacity reaches 1.0 or more.
            Opacity = 0.99;
            IsMouseCollider = MouseColliderState.No;

            SetColorAndOpacityByType();
            UpdateMouthPartName();

            MatrixToWorldBeforeApplyToMesh = this.MatrixToWorld;
            this.ApplyTransformationToMesh();
            IncreaseMeshResolution();
            ApplyShadowToMesh(1, viewAxisRight, viewAxisUp);
            this.ApplyTransformationToMeshRelative(MatrixToWorldBeforeApplyToMesh);
            SyncVisibility();

            OnOpacityChanged += new OnOpacityChangedEventHandler(MouthPart_OnOpacityChanged);
            OnVisibilityChanged += new OnVisibilityChangedEvent(MouthPart_OnVisibilityChanged);
        }

        private void IncreaseMeshResolution()
        {
            MeshFactoryDotNet.MidPointSubdivisionConsistent(this, 0.6f);
        }

        /// <summary>
        /// Finds the point on edge e0–e1 whose right-axis coordinate equals that of the third
        /// vertex v; the edge counts as upper when that point lies above v along the up axis, so
        /// the triangle hangs below the edge.
        /// </summary>
        private bool IsUpperEdge(Vec3 e0, Vec3 e1, Vec3 v, Vec3 viewAxisRight, Vec3 viewAxisUp)
        {
            bool tmp;
            Vec3 projection = ProjectPointOnSegment(v, new LineSegment(e0, e1), viewAxisRight, out tmp);
            return (viewAxisUp.Dot(projection - v) > 0);
        }

        private List<LineSegment> GetBoundary(bool onlyUpper, Vec3 viewAxisRight, Vec3 viewAxisUp)
        {
            List<LineSegment> boundary = new List<LineSegment>();
            for (int i = 0; i < TriangleCount; ++i)
            {
                Triangle t = this.GetTriangleAt(i);
                Vertex v0 = t.GetVertex(0);
                Vertex v1 = t.GetVertex(1);
                Vertex v2 = t.GetVertex(2);
                // Each of the three edges is tested separately; an edge is listed once for every
                // triangle that reports it as a boundary, and that triangle's remaining vertex
                // decides whether it is an upper edge.
                if (v0.IsBoundaryEdge(v1))
                    if (!onlyUpper || IsUpperEdge(v0.Position, v1.Position, v2.Position, viewAxisRight, viewAxisUp))
                        boundary.Add(new LineSegment(v0.Position, v1.Position));
                if (v0.IsBoundaryEdge(v2))
                    if (!onlyUpper || IsUpperEdge(v0.Position, v2.Position, v1.Position, viewAxisRight, viewAxisUp))
                        boundary.Add(new LineSegment(v0.Position, v2.Position));
                if (v1.IsBoundaryEdge(v2))
                    if (!onlyUpper || IsUpperEdge(v1.Position, v2.Position, v0.Position, viewAxisRight, viewAxisUp))
                        boundary.Add(new LineSegment(v1.Position, v2.Position));
            }
            return boundary;
        }

        /// <summary>
        /// Interpolates along the segment by right-axis coordinate only, not by perpendicular
        /// distance. Example: with right-axis values p = 2 for Start, q = 6 for End and t = 3 for
        /// the point, lambda is 0.25 and the point is on the segment; with t = 8, lambda is 1.5 and
        /// projectsOnSegment is false, though the extrapolated point is still returned.
        /// </summary>
        private Vec3 ProjectPointOnSegment(Vec3 point, LineSegment segment, Vec3 viewAxisRight, out bool projectsOnSegment)
        {
            double t = viewAxisRight.Dot(point);
            double p = viewAxisRight.Dot(segment.Start);
            double q = viewAxisRight.Dot(segment.End);
            double diff = q - p;
            // A segment perpendicular to the right axis has no unique interpolation, so a point
            // with the same right coordinate snaps to the nearer endpoint and any other point gets
            // Vec3.Zero with the flag false.
            if (diff == 0)
            {
                projectsOnSegment = (t == p);
                if(projectsOnSegment)
                {
                    if (point.distanceTo(segment.Start) < point.distanceTo(segment.End))
                        return segment.Start;
                    else
                        return segment.End;
                }
                else
                {
                    return Vec3.Zero;
                }
            }
            double lambda = (t - p) / diff;
            projectsOnSegment = ((t >= p && t <= q) || (t >= q && t <= p));
            return Vec3.Lerp(segment.Start, segment.End, lambda);
        }

        /// <summary>
        /// Alpha falls off quadratically from 0.3 of full at the edge to zero at maxDist. Example
        /// with opacity 1: distance 0 gives 255 × 0.3 = 76, distance 1.5 gives 255 × 0.3 × 0.25 =
        /// 19, and distance 3 or more gives 0.
        /// </summary>
        private void ApplyShadowToMesh(double opacity, Vec3 viewAxisRight, Vec3 viewAxisUp)
        {
            const double maxDist = 3.0;

            // Every vertex starts fully transparent, so vertices far from an upper edge stay
            // unshaded; rendering is refreshed once at the end by RefreshColors.
            SetVertexColors(Color.FromArgb(0, Color.Blue), false /* don't update rendering */); //just initialize the colors
            List<LineSegment> boundary = GetBoundary(true, viewAxisRight, viewAxisUp);

            for (int j = 0; j < VertexCount; ++j)
            {
                var v = GetVertexAt(j);
                foreach (var segment in boundary)
                {
                    bool projectsOnSegment;
                    Vec3 p = ProjectPointOnSegment(v.Position, segment, viewAxisRight, out projectsOnSegment);
                    if (!projectsOnSegment)
                        continue;
                    double dist = (p - v.Position).Length;
                    double tmp = 1.0 - dist.Clamp(0, maxDist) / maxDist;
                    tmp = 0.3 * tmp * tmp;
                    int alpha = (int)(255 * tmp * opacity);
                    // Only vertices at or below the projected edge point are shaded, and a vertex
                    // keeps the largest alpha any segment gives it.
                    if ((alpha > 0) && (viewAxisUp.Dot(p - v.Position) >= 0))
                    {
                        if (GetVertexColor(j).A < alpha)
                        { //at some boundaries two segments are overlapping, avoid double shadow
                            SetVertexColor(j, Color.FromArgb(alpha, Color.Black), true /* use alpha in blending */);
                        }
                    }
                }
            }

            RefreshColors();
        }

        /// <summary>
        /// Runs as a serializer callback after this object is read; a part that lost its jaw link
        /// is queued on the parent's jaw for reattachment, and one without a scene is removed and
        /// disposed.
        /// </summary>
        [OnDeserialized]
        protected void OnImage2DPartDeserialized(StreamingContext context)
        {
            if (Scene != null)
            {
                if (this.Jaw == null && ParentImage != null && ParentImage.Jaw != null)
                {
                    ParentImage.Jaw.OnDeserializedSceneFileEnqueueLostToothPart(this);
                }
            }
            else
            {
                try
                {
                    RemovePart();
                }
                catch
                {
                }
                try
                {
                    Dispose();
                }
                catch
                {
                }
            }
        }

        // SetColorAndOpacityByType of ToothPart was overridden by the MouthPart class 
        // is comes into conflict with SmileDesign_ClippingImage
        public override void SetColorAndOpacityByType(ToothPartType PartType) 
        {
            OpacityIsFixedForUsers = true;
            
            SetRenderEffect("Default");
        }

        /// <summary>
        /// Any requested effect name is replaced, so this part always renders with the default
        /// effect.
        /// </summary>
        public override RetVal SetRenderEffect(string name)
        {
            name = "Default";

            return base.SetRenderEffect(name);
        }

        /// <summary>
        /// The getter reads the flag stored in mesh data, treating a missing or zero value as
        /// false; the setter updates the field SyncVisibility uses, then stores 1 or clears the
        /// entry.
        /// </summary>
        public bool CastShadow
        {
            get
            {
                int? val = GetMeshData_Int("SmileDesign.CastShadow");
                return val.HasValue && val != 0;
            }
            set
            {
                _castShadow = value;
                SyncVisibility();

                int? data = null;
                if (value)
                    data = 1;
                SetMeshData_Int("SmileDesign.CastShadow", data);
            }
        }

        private bool _castShadow;

        public Image2DPart ParentImage
        {
            get
            {
                return _parentImage;
            }
            set
            {
                _parentImage = value;
            }
        }
        private Image2DPart _parentImage;

        /// <summary>
        /// SyncParentVisible is set to false before ParentImage is cleared because its setter
        /// returns early on a null ParentImage and would then leave the handler attached to the
        /// parent image.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.OnOpacityChanged -= new OnOpacityChangedEventHandler(MouthPart_OnOpacityChanged);
                this.OnVisibilityChanged -= new OnVisibilityChangedEvent(MouthPart_OnVisibilityChanged);
                try
                {
                    if (Teeth != null && Teeth.Count > 0)
                    {
                        foreach (Tooth tooth in Teeth)
                        {
                            tooth.RemovePart(this);
                        }
                    }
                }
                catch (Exception) { }

                try
                {
                    SyncParentVisible = false;
                    this.ChildObjectRemoveFromParent();
                    this.ParentImage = null;
                    _clipping = null;
                }
                catch (Exception) { }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The handler is removed first each time, so setting true repeatedly leaves a single
        /// subscription on the parent image and setting false leaves none.
        /// </summary>
        public bool SyncParentVisible
        {
            set
            {
                if (ParentImage == null)
                {
                    return;
                }

                ParentImage.OnVisibilityChanged -= new OnVisibilityChangedEvent(SetVisibleSameAsViewerObject);

                if (value)
                {
                    ParentImage.OnVisibilityChanged += new OnVisibilityChangedEvent(SetVisibleSameAsViewerObject);
                    this.SyncVisibility();
                }
            }
        }

        /// <summary>
        /// Shown only when the shadow flag is set and the parent image is visible;
        /// MouthPart_OnVisibilityChanged calls back into this method whenever this part's
        /// visibility event fires.
        /// </summary>
        private void SyncVisibility()
        {
            if (ParentImage == null)
                return;

            bool vis = _castShadow && ParentImage.Visible;
            if (vis != this.Visible)
                this.Visible = vis;
        }

        private void SetVisibleSameAsViewerObject(ViewerObject obj)
        {
            SyncVisibility();
        }

        private void SetOpacity(double opacity)
        {
            Opacity = Math.Min(opacity, 0.99);
        }

        /// <summary>
        /// Values below 1.0 are left alone; anything at 1.0 or above is pulled back to 0.99 through
        /// SetOpacity, and a later call with the capped value returns at the first check.
        /// </summary>
        private void MouthPart_OnOpacityChanged(ViewerObject obj)
        {
            if (Opacity < 1.0)
                return;
            SetOpacity(Opacity);
        }

        private void MouthPart_OnVisibilityChanged(ViewerObject obj)
        {
            SyncVisibility();
        }

        Image2DPart _clipping = null;
        public Image2DPart Clipping
        {
            get { return _clipping; }
            set { _clipping = value; }
        }

        public string DisplayName => ConfigBase.Translation["SmileDesignView.Mouth"];

        public override bool IgnoreWhenEstimatingScanOrReconstructionSceneSize => true;

        /// <summary>
        /// Holds the world matrix captured in Initialize before it is baked into the mesh.
        /// </summary>
        private Matrix4 MatrixToWorldBeforeApplyToMesh { get; set; }
    }
}
