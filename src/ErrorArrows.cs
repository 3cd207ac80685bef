/*
 * Marks problem spots on a viewer object by attaching child objects whose short names carry a
 * marker: arrow markers near points, one shared canvas holding dots and lines, and orange boundary
 * curves. Each public method locks the parent object and then calls a NoLock helper, so one call
 * can combine several helpers under a single lock. Later lookup, redraw and clearing find these
 * children again by substring match on NameShort. A new arrow is not added within one unit of an
 * existing one; that arrow may be turned red instead.
 */
using DentalBaseDotNet;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvreNor
{
    public class ErrorArrows
    {
        /// <summary>
        /// The markers are matched with Contains, not equality, so any child whose short name
        /// includes one of them counts as an error visual.
        /// </summary>
        public static readonly string NameForVisualizerObjects = "ErrorVisualizer";
        public static readonly string NameForVisualizerCanvas = "ErrorCanvasVisualizer";
        public static readonly string NameForVisualizerCurves = "ErrorCurveVisualizer";

        /// <summary>
        /// The result is a new list built under the lock, so the caller can go through it while the
        /// live child list changes. Null, disposed and unnamed children are left out.
        /// </summary>
        public static List<ViewerObject> GetAllErrorObjects(ViewerObject vobj)
        {
            lock (vobj)
            {
                return new List<ViewerObject>(vobj.ChildObjects.Where(vo => vo != null && !vo.IsDisposedViewerObject && !string.IsNullOrEmpty(vo.NameShort) &&
                    (vo.NameShort.Contains(NameForVisualizerObjects) || vo.NameShort.Contains(NameForVisualizerCurves) || vo.NameShort.Contains(NameForVisualizerCanvas))));
            }
        }

        /// <summary>
        /// The caller must already hold the lock on vobj. Dots and lines share one canvas: the
        /// first live child with the canvas marker is reused. Only when none exists is a new canvas
        /// created, drawn on top of the z order and attached.
        /// </summary>
        private static CanvasObject GetOrCreateErrorCanvasObjectNoLock(ViewerObject vobj)
        {
            // Because of the type check, a child that has the canvas name but is not a
            // CanvasObject is passed over, and a new canvas is created beside it.
            ViewerObject found = vobj.ChildObjects.FirstOrDefault(o => o != null && !o.IsDisposedViewerObject && !string.IsNullOrEmpty(o.NameShort) && o.NameShort.Contains(NameForVisualizerCanvas) && o is CanvasObject);
            if (found != null)
            {
                return found as CanvasObject;
            }

            CanvasObject c = new CanvasObject(vobj.Viewer);
            c.NameShort = NameForVisualizerCanvas;
            c.IsAddedToViewer = true;
            c.SetDrawZTop(true);
            vobj.ChildObjectAdd(c, false);
            return c;
        }

        public static CanvasObject GetOrCreateErrorCanvasObject(ViewerObject vobj)
        {
            lock (vobj)
            {
                return GetOrCreateErrorCanvasObjectNoLock(vobj);
            }
        }

        public static void AddErrorLocation(ViewerObject vobj, Vec3 loc, bool justWarning)
        {
            AddErrorLocation(vobj, loc, true, justWarning);
        }

        private static void AddErrorLocation(ViewerObject vobj, Vec3 loc, bool drawDot, bool justWarning)
        {
            lock (vobj)
            {
                AddErrorLocationNoLock(vobj, loc, drawDot, justWarning);
            }
        }

        /// <summary>
        /// The arrow points at loc from outside, along the direction from the object's center. With
        /// center (0,0,0) and loc (5,0,0), dir is (1,0,0) and the arrow runs from (6,0,0) to
        /// (5.1,0,0).
        /// </summary>
        private static void AddErrorLocationNoLock(ViewerObject vobj, Vec3 loc, bool drawDot, bool justWarning)
        {
            Vec3 dir = loc - vobj.GetCenter();
            dir.Normalize();
            double smalledAtAll = double.MaxValue;
            ViewerObject close = null;
            // Finds the arrow whose center is nearest to loc. If no arrow exists yet, smalledAtAll
            // stays at double.MaxValue, so the first error always gets its own arrow.
            foreach (ViewerObject vo in vobj.ChildObjects)
            {
                if (vo != null && !vo.IsDisposedViewerObject && !string.IsNullOrEmpty(vo.NameShort) && vo.NameShort.Contains(NameForVisualizerObjects))
                {
                    double distance = loc.distanceTo(vo.GetCenter());
                    if (distance < smalledAtAll)
                    {
                        close = vo;
                        smalledAtAll = distance;
                    }
                }
            }

            // Points within one unit of an existing arrow share it. For an error, the nearest
            // arrow turns red, so a yellow warning arrow is raised to red. A warning leaves a red
            // arrow red.
            if (smalledAtAll > 1)
            {
                ArrowObject oarr = vobj.Viewer.AddArrowMarker(loc + dir, loc + dir * 0.1, justWarning ? System.Drawing.Color.Yellow : System.Drawing.Color.Red, true);
                oarr.NameShort = NameForVisualizerObjects;
                vobj.ChildObjectAdd(oarr, false);
            }
            else if (!justWarning && close != null)
            {
                close.ColorDiffuse = System.Drawing.Color.Red;
            }

            // The dot is drawn whether or not a new arrow was added.
            if (drawDot)
            {
                CanvasObject c = GetOrCreateErrorCanvasObjectNoLock(vobj);
                if (c != null)
                {
                    c.AddBall(loc, 0.01f, justWarning ? System.Drawing.Color.Yellow : System.Drawing.Color.Red);
                }
            }
        }

        /// <summary>
        /// The arrow is placed at the edge midpoint with no dot. The whole edge is then drawn as a
        /// thick line on the shared canvas, all under one lock.
        /// </summary>
        public static void AddErrorEdge(ViewerObject vobj, Vec3 start, Vec3 end, bool justWarning)
        {
            lock (vobj)
            {
                Vec3 center = (start + end) * 0.5;
                AddErrorLocationNoLock(vobj, center, false, justWarning);
                CanvasObject c = GetOrCreateErrorCanvasObjectNoLock(vobj);
                if (c != null)
                {
                    c.AddLine(start, end, justWarning ? System.Drawing.Color.Yellow : System.Drawing.Color.Red, 3f);
                }
            }
        }

        /// <summary>
        /// The arrow goes at the triangle's center. Three lines join vertex i to vertex (i + 1) %
        /// 3, so the last line closes the loop from vertex 2 back to vertex 0.
        /// </summary>
        public static void AddErrorTriangle(ViewerObject vobj, Triangle tri, bool justWarning)
        {
            lock (vobj)
            {
                AddErrorLocationNoLock(vobj, tri.Center, false, justWarning);
                CanvasObject c = GetOrCreateErrorCanvasObjectNoLock(vobj);
                if (c != null)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        Vertex v1 = tri.GetVertex(i);
                        Vertex v2 = tri.GetVertex((i + 1) % 3);
                        c.AddLine(v1.Position, v2.Position, justWarning ? System.Drawing.Color.Yellow : System.Drawing.Color.Red, 3f);
                    }
                }
            }
        }

        public static void DrawCurve(ViewerObject vobj, MeshWay way)
        {
            lock (vobj)
            {
                DrawCurveNoLock(vobj, way);
            }
        }

        /// <summary>
        /// The caller must hold the lock. The curve is added to the viewer and also attached as a
        /// child with the curve marker, which is how ReDrawBoundaries and Clear find it later.
        /// </summary>
        private static void DrawCurveNoLock(ViewerObject vobj, MeshWay way)
        {
            MeshCurveObjectDotNet oc = new MeshCurveObjectDotNet(vobj, way);
            oc.NameShort = NameForVisualizerCurves;
            oc.LineThickness = 3;
            oc.ColorDiffuse = System.Drawing.Color.Orange;
            oc.Lighting = false;
            vobj.Viewer.AddObject(oc);
            vobj.ChildObjectAdd(oc, false);
        }

        /// <summary>
        /// Disposes every existing boundary curve first, so curves do not pile up. It then draws
        /// one curve for each way returned by MeshWay.GetAllBoundaries.
        /// </summary>
        public static void ReDrawBoundaries(ViewerObject vobj)
        {
            lock (vobj)
            {
                foreach (ViewerObject vo in vobj.ChildObjects)
                {
                    if (vo != null && !vo.IsDisposedViewerObject && !string.IsNullOrEmpty(vo.NameShort) && vo.NameShort.Contains(NameForVisualizerCurves))
                    {
                        vo.IsAddedToViewer = false;
                        vo.Dispose();
                    }
                }

                var ways = MeshWay.GetAllBoundaries(vobj, false);
                foreach (MeshWay way in ways)
                {
                    DrawCurveNoLock(vobj, way);
                }
            }
        }

        /// <summary>
        /// ignoreThese leaves the listed children alone. onlyThese limits the work to the listed
        /// children, and null for either means no limit. Arrows and curves are disposed. By default
        /// the canvas is only emptied, so GetOrCreateErrorCanvasObject can reuse it. With
        /// disposeCanvasInsteadOfClearingIt set, the canvas is disposed and the next dot or line
        /// creates a new one.
        /// </summary>
        public static void Clear(ViewerObject vobj, bool disposeCanvasInsteadOfClearingIt = false, List<ViewerObject> ignoreThese = null, List<ViewerObject> onlyThese = null)
        {
            lock (vobj)
            {
                foreach (ViewerObject vo in vobj.ChildObjects)
                {
                    if (vo != null && !vo.IsDisposedViewerObject && !string.IsNullOrEmpty(vo.NameShort) &&
                        (ignoreThese == null || !ignoreThese.Contains(vo)) && (onlyThese == null || onlyThese.Contains(vo)))
                    {
                        if (vo.NameShort.Contains(NameForVisualizerObjects) || vo.NameShort.Contains(NameForVisualizerCurves))
                        {
                            vo.IsAddedToViewer = false;
                            vo.Dispose();
                        }
                        else if (vo.NameShort.Contains(NameForVisualizerCanvas))
                        {
                            CanvasObject c = vo as CanvasObject;
                            if (c != null)
                            {
                                if (disposeCanvasInsteadOfClearingIt)
                                {
                                    vo.IsAddedToViewer = false;
                                    c.Dispose();
                                }
                                else
                                {
                                    c.Clear();
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
