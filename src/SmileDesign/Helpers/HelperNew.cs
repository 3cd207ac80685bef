/*
 * Serves as a lighter base for smile-design helpers, keeping markers and other viewer objects in
 * two plain lists and recording the scene's view matrix at construction. Moving the part applies
 * the same matrix to every listed object, and changing Editable or MissalignLock calls the virtual
 * Update. On a view change Update runs only while editable, locked and no longer matching the
 * recorded view. Initialize is a hook that runs in the constructor and again after
 * deserialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using DentalBaseDotNet;
using DentalConfig;

namespace EvreNor.SmileDesign.Helpers
{
    [Serializable]
    public abstract class HelperNew : ToothPart
    {
        protected Scene _scene;
        /// <summary>
        /// Captured once in the constructor and never refreshed, so Missaligned compares against
        /// the view at creation time.
        /// </summary>
        protected Matrix4 _originalViewMatrix;
        protected Matrix4 _orientationMatrix;
        protected List<Marker> _markers;
        protected List<ViewerObject> _objs;
        private bool _disposed;
        private bool _editable;

        /// <summary>
        /// On by default, so view changes refresh the helper unless it is turned off.
        /// </summary>
        private bool _missalignLock = true;

        public HelperNew(Scene scene, Vec3 location) : base(scene)
        {
            _scene = scene;
            _originalViewMatrix = _scene.ViewMatrix;
            _orientationMatrix = Matrix4.Identity;
            _markers = new List<Marker>();
            _objs = new List<ViewerObject>();
            _scene.OnViewerDrawingScreenMatrixChanged += ViewChanged;
            Initialize();
        }

        /// <summary>
        /// Requires all three conditions; Missaligned is checked last because it reads the scene's
        /// current view matrix.
        /// </summary>
        private void ViewChanged(Viewer viewer)
        {
            if (Editable && MissalignLock && Missaligned)
            {
                Update();
            }
        }

        public virtual List<ViewerObject> AllMyHelperViewerObjects
        {
            get
            {
                var helperObjs = new List<ViewerObject>();
                if (_objs != null)
                {
                    helperObjs.AddRange(_objs);
                }
                if (_markers != null)
                {
                    foreach (Marker marker in _markers)
                    {
                        helperObjs.AddRange(marker.AllMyHelperViewerObjects);
                    }
                }
                return helperObjs;
            }
        }

        protected virtual void Initialize()
        {
        }

        [OnDeserialized()]
        protected void HelperDeserialized(StreamingContext context)
        {
            // A live helper re-runs Initialize and comes back non-editable, which also triggers
            // Update through the setter.
            if (Scene == null || IsDisposedViewerObjectIgnoreingViewerReference)
            {
                _editable = false;
                return;
            }
            Initialize();
            Editable = false;
        }

        /// <summary>
        /// Releases listed objects and markers, drops the view subscription, then the base; the
        /// finally block sets the flag even if a child throws, making later calls no-ops.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            try
            {
                if (_objs != null)
                {
                    foreach (ViewerObject obj in _objs)
                    {
                        obj.Dispose();
                    }
                }
                if (_markers != null)
                {
                    foreach (Marker marker in _markers)
                    {
                        marker.Dispose();
                    }
                }
                if (_scene != null)
                {
                    _scene.OnViewerDrawingScreenMatrixChanged -= ViewChanged;
                }
                base.Dispose(disposing);
            }
            finally
            {
                _disposed = true;
            }
        }

        public virtual ColorHSL Color => new ColorHSL(System.Drawing.Color.White);
        public virtual bool Editable
        {
            get => _editable;
            set
            {
                _editable = value;
                Update();
            }
        }

        public virtual bool MissalignLock
        {
            get => _missalignLock;
            set
            {
                _missalignLock = value;
                Update();
            }
        }
        /// <summary>
        /// Uses approximate equality, so tiny numeric drift in the view matrix does not count as
        /// misalignment.
        /// </summary>
        public bool Missaligned => !_scene.ViewMatrix.isAlmostEqual(_originalViewMatrix);

        public virtual void Update()
        {
        }

        public override void ApplyTransformationToToothPartAxes(Matrix4 mat)
        {
            // NaN, infinite, zero and identity matrices are ignored.
            if (mat.isNaN_Or_Infinity || mat.isZero || mat.isIdentity)
            {
                return;
            }

            if (_markers != null)
            {
                foreach (Marker marker in _markers)
                {
                    // Each object's world matrix is post-multiplied by the movement, then Update
                    // lets the subclass refresh derived state.
                    marker.MatrixToWorld *= mat;
                }
            }

            if (_objs != null)
            {
                foreach (ViewerObject obj in _objs)
                {
                    obj.MatrixToWorld *= mat;
                }
            }

            Update();
        }

        public override bool IgnoreWhenEstimatingScanOrReconstructionSceneSize => true;


        public override bool? InvisibleAutoHideObstructionStatus
        {
            get => base.InvisibleAutoHideObstructionStatus;
            set { base.InvisibleAutoHideObstructionStatus = value; foreach (ViewerObject o in AllMyHelperViewerObjects) { o.InvisibleAutoHideObstructionStatus = value; } }
        }
    }
}
