/*
 * Tracks a left-button drag on a scene, draws it as a four-point polyline and then picks tooth
 * parts from it. The constructor subscribes to the scene's mouse events and builds the polyline.
 * MouseDown starts a drag after the optional CanDraw check, and MouseMove and MouseUp move the end
 * corner and call Update, which maps the screen corners into scene space and fires Updated.
 * MouseUp stores the scene's mouse ray and fires Finished, after which Select works from start,
 * end and that ray. Pressing any other button during a drag cancels it and blocks new drags until
 * every button is released.
 */
using DentalBaseDotNet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace EvreNor.SmileDesign.Helpers
{
    public class MouseRect : IDisposable
    {
        Scene _scene;
        /// <summary>
        /// Holds four corners, set by Update in the order start/start, end/start, end/end,
        /// start/end.
        /// </summary>
        PolyLine _rect;
        /// <summary>
        /// start and end are screen pixel positions with z = 0; they are equal right after a press.
        /// </summary>
        Vec3 start;
        Vec3 end;
        /// <summary>
        /// Captured only on a completed left release; Select reads it for single clicks.
        /// </summary>
        Ray endRay;

        bool _down;
        /// <summary>
        /// Set by any press that is not an accepted left press, and cleared in MouseUp only once no
        /// button at all is held.
        /// </summary>
        bool _waitForAllButtonsReleased;

        public bool IsMouseDown
        {
            get
            {
                return _down;
            }
        }


        CanDraw _canDraw;
        Finished _finished;
        Updated _updated;
        Action _beginRect;

        static int[] cornerMap = { 0, 1, 3, 2 };

        /// <summary>
        /// beginRect is invoked without a null check on every accepted press, so it must be
        /// supplied.
        /// </summary>
        public MouseRect(Scene scene,Action beginRect,Finished finished = null, CanDraw canDraw = null, Updated updated = null)
        {
            this._scene = scene;
            this._beginRect = beginRect;
            this._finished = finished;
            this._canDraw = canDraw;
            this._updated = updated;

            this._scene.MouseDown += MouseDown;
            this._scene.MouseUp += MouseUp;
            this._scene.MouseMove += MouseMove;

            start = end = Vec3.Zero;
            scene.OnViewerDrawingViewChanged += OnViewChanged;

            Init();
        }


        /// <summary>
        /// Collapses all four corners to zero and clears drag state, without redrawing through
        /// Update or firing callbacks.
        /// </summary>
        public void Reset()
        {
            _down = false;
            start = end = Vec3.Zero;
            for (int i = 0; i < 4; ++i) _rect.SetPoint(i, Vec3.Zero);

            _waitForAllButtonsReleased = false;
        }

        /// <summary>
        /// Must run before Update, because Update only moves the four points added here.
        /// </summary>
        void Init()
        {
            _rect = new PolyLine(_scene, Config.ColorParams.GetColorDefinition("SmileDesign.Selection.Line").TypeColor, 2, true);
            for (int i = 0; i < 4; ++i) _rect.AddPoint(Vec3.Zero);
            Update();
        }

        void MouseDown(object sender, MouseEventArgs e)
        {
            if(e.Button == MouseButtons.Left && !_waitForAllButtonsReleased)
            {
                // A false result ignores the press completely, so no drag starts and no callback
                // fires.
                if (this._canDraw != null && !this._canDraw(this))
                    return;

                _down = true;
                start = new Vec3(e.X, e.Y, 0);
                end = start;

                _beginRect();
            }
            else
            {
                // Cancels a running drag; Finished is still called, with start and end both at
                // zero.
                if (_down)
                {
                    Reset();
                    Update();
                    if (this._finished != null)
                        this._finished(this);
                }
                     
                _waitForAllButtonsReleased = true;
            }
        }

        void MouseUp(object sender, MouseEventArgs e)
        {
            // Checked before the button filter, so releasing the last held button of any kind lets
            // new drags start.
            if (Control.MouseButtons == MouseButtons.None) 
                _waitForAllButtonsReleased = false;


            if (!_down || e.Button != MouseButtons.Left)
                return;

            end = new Vec3(e.X, e.Y, 0);
            Update();
            _down = false;

            // Read after the end corner is stored, so the ray matches the release point.
            endRay = _scene.MouseRay;

            if (this._finished != null)
                this._finished(this);
        }

        void MouseMove(object sender, MouseEventArgs e)
        {
            if (_waitForAllButtonsReleased)
                return;

            if (!_down)
                return;
            // A multi-finger touch drops the drag without calling Finished.
            if (_scene.TouchScreenFingersOnScreenCountRightNow > 1)
            {
                Reset();
                return;
            }
              

            end = new Vec3(e.X, e.Y, 0);
            Update();
        }

        public void Update()
        {
            Matrix4 unscale = _scene.ScreenMatrix / _scene.ScreenMatrix._33;
            Matrix4 unscaleInverse = unscale.Inverse();

            // Every corner gets this same depth, taken from the normalized screen matrix and its
            // inverse.
            double z = unscale._32 - 100 / unscaleInverse.GetRow3(2).Length;

            // With start (10,20) and end (50,60) the corners are (10,20), (50,20), (50,60),
            // (10,60).
            var corners = new[]
            {
                new Vec3(start.x, start.y, z),
                new Vec3(end.x, start.y, z),
                new Vec3(end.x, end.y, z),
                new Vec3(start.x, end.y, z)
            };

            for (int i = 0; i < 4; ++i)
            {
                _rect.SetPoint(i, unscaleInverse * corners[i]);
            }

            if (this._updated != null)
                this._updated(this);
        }

        void OnViewChanged(Viewer viewer)
        {
        }

        /// <summary>
        /// A drag shorter than 10 pixels counts as a click; start (100,100) and end (106,108) give
        /// length 10, which is not below 10, so that one selects by box.
        /// </summary>
        public List<ToothPart> Select(IEnumerable<ToothPart> parts)
        {
            const double singleClickDistance = 10;
            if ((start - end).Length < singleClickDistance)
            {
                Ray ray = endRay;
                ToothPart nearestPart = null;
                double nearestDistance = double.MaxValue;
                // Keeps the part whose ray hit is nearest the ray origin, skipping hits with NaN
                // or infinite locations; the list holds at most one part.
                foreach (ToothPart part in parts)
                {
                    ObjectPartInfo info = part.findRayIntersection(ray);
                    if (info != null)
                        if(!info.LocationGlobal.isNaN_Or_Infinity)
                        if (nearestDistance > info.DistanceToRayOriginIfApplicable)
                        {
                            nearestDistance = info.DistanceToRayOriginIfApplicable;
                            nearestPart = part;
                        }
                }
                List<ToothPart> r = new List<ToothPart>();
                if(nearestPart != null) r.Add(nearestPart);
                return r;
            }
            else
            {
                Tuple<Vec3, Vec3> bb = GetBB();

                return parts.Where(part => Utility.BBintersectsBB(bb, Utility.GetScreenBB(_scene, part))).ToList();

            }
           
        }

        /// <summary>
        /// Min and max make the box independent of drag direction: start (50,60) and end (10,20)
        /// give (10,20,0) to (50,60,0).
        /// </summary>
        public Tuple<Vec3, Vec3> GetBB()
        {
            return new Tuple<Vec3, Vec3>(
                new Vec3(Math.Min(start.x, end.x), Math.Min(start.y, end.y), 0),
                new Vec3(Math.Max(start.x, end.x), Math.Max(start.y, end.y), 0));
        }

        bool _disposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The handlers and polyline are released only on the first disposing call; later calls do
        /// nothing more.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!_disposed)
                {
                    this._scene.OnViewerDrawingViewChanged -= OnViewChanged;
                    this._scene.MouseDown -= MouseDown;
                    this._scene.MouseUp -= MouseUp;
                    this._scene.MouseMove -= MouseMove;

                    _rect.Dispose();
                }
            }
            _disposed = true;
        }

        public delegate bool CanDraw(MouseRect rect);
        public delegate void Finished(MouseRect rect);
        public delegate void Updated(MouseRect rect);
    }
}
