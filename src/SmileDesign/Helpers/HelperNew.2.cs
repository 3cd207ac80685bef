/*
 * A lighter base class for helpers that keep their parts as a list of markers and a list of viewer
 * objects. It records the scene view matrix at construction and treats the helper as misaligned
 * whenever the current view differs from it. View changes, the Editable and MissalignLock setters,
 * deserialization and tooth-part transforms all end in the virtual Update, which derived classes
 * fill in.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DentalBaseDotNet;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace EvreNor.SmileDesign.Helpers
{
    [Serializable()]
    public abstract class HelperNew : ToothPart
    {
        protected Scene _scene;
        protected Matrix4 _originalViewMatrix;
        protected Matrix4 _orientationMatrix;
        protected List<Marker> _markers;
        protected List<ViewerObject> _objs;
        private bool _disposed;
        private bool _editable;
        /// <summary>
        /// Defaults to true, so view-change refreshes are on unless turned off.
        /// </summary>
        private bool _missalignLock = true;

        public virtual List<ViewerObject> AllMyHelperViewerObjects
        {
            get
            {
                List<ViewerObject> viewerObjects = new List<ViewerObject>();
                if (_objs != null) { viewerObjects.AddRange(_objs); }
                if (_markers != null) { foreach (Marker marker in _markers) { viewerObjects.AddRange(marker.AllMyHelperViewerObjects); } }
                return viewerObjects;
            }
        }

        public HelperNew(Scene scene, Vec3 location) : base(scene)
        {
            _scene = scene;
            // The view matrix at creation is the reference for Missaligned; nothing here updates
            // it afterwards.
            _originalViewMatrix = _scene.ViewMatrix;
            _orientationMatrix = Matrix4.Identity;
            _markers = new List<Marker>();
            _objs = new List<ViewerObject>();
            _scene.OnViewerDrawingViewChanged += new OnViewerDrawingViewChangedEvent(ViewChanged);
            Initialize();
        }

        /// <summary>
        /// Refreshes only when the helper is editable, the lock is on and the view has moved from
        /// the recorded matrix.
        /// </summary>
        private void ViewChanged(Viewer viewer) { if (Editable && MissalignLock && Missaligned) { Update(); } }

        protected virtual void Initialize() { }

        /// <summary>
        /// Runs Initialize again, then turns editing off, which also calls Update.
        /// </summary>
        [OnDeserialized]
        protected void HelperDeserialized(StreamingContext context)
        {
            Initialize();
            Editable = false;
        }

        /// <summary>
        /// Disposes the objects and markers, then unsubscribes from the scene. The finally block
        /// makes a second call return at once, even after a failure.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed) { return; }
            try
            {
                if (_objs != null)
                { foreach (var x in _objs) { x.Dispose(); } }
                if (_markers != null)
                { foreach (var x in _markers) { x.Dispose(); } }
                if (_scene != null)
                { _scene.OnViewerDrawingViewChanged -= new OnViewerDrawingViewChangedEvent(ViewChanged); }
                base.Dispose(disposing);
            }
            finally { _disposed = true; }
        }

        public virtual ColorHSL Color { get { return new ColorHSL(System.Drawing.Color.White); } }
        /// <summary>
        /// Both setters call Update, even when the value does not change.
        /// </summary>
        public virtual bool Editable { get { return _editable; } set { _editable = value; Update(); } }
        public virtual bool MissalignLock { get { return _missalignLock; } set { _missalignLock = value; Update(); } }
        public bool Missaligned { get { return !_scene.ViewMatrix.isAlmostEqual(_originalViewMatrix); } }

        public virtual void Update() { }

        /// <summary>
        /// Ignores NaN, infinite, zero and identity transforms. Otherwise each marker and object is
        /// moved by composing the transform onto its world matrix before Update.
        /// </summary>
        public override void ApplyTransformationToToothPartAxes(Matrix4 mat)
        {
            if (mat.isNaN_Or_Infinity || mat.isZero || mat.isIdentity) { return; }
            if (_markers != null) { foreach (Marker marker in _markers) { marker.MatrixToWorld *= mat; } }
            if (_objs != null) { foreach (ViewerObject obj in _objs) { obj.MatrixToWorld *= mat; } }
            Update();
        }

        public override bool IgnoreWhenEstimatingScanOrReconstructionSceneSize { get { return true; } }

        public override bool? InvisibleAutoHideObstructionStatus
        {
            get { return base.InvisibleAutoHideObstructionStatus; }
            set { base.InvisibleAutoHideObstructionStatus = value; foreach (ViewerObject obj in AllMyHelperViewerObjects) { obj.InvisibleAutoHideObstructionStatus = value; } }
        }
    }
}
