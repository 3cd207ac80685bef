/*
 * Marks problem spots on a viewer object by attaching child objects to it: arrow markers, one
 * shared canvas holding dots and lines, and orange curves for mesh boundaries. Each public method
 * locks the parent object and then calls a NoLock helper, so those helpers must only be reached
 * while that lock is held. Every visual is found again later purely by a substring match of its
 * NameShort against the three tags. That match is how lookup, clearing and redrawing recognise
 * them, so no tag may contain another.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace EvreNor
{
    public class ErrorArrows
    {
        public static readonly string NameForVisualizerObjects = "ErrorVisualizer";
        public static readonly string NameForVisualizerCanvas = "ErrorCanvasVisualizer";
        public static readonly string NameForVisualizerCurves = "ErrorCurveVisualizer";

        /// <summary>
        /// The result is a new list built under the lock, so the caller can walk it after the lock
        /// is released without tracking later changes to ChildObjects. Nulls, disposed children and
        /// children whose name matches none of the three tags are left out.
        /// </summary>
        public static List<DentalBaseDotNet.ViewerObject> GetAllErrorObjects(DentalBaseDotNet.ViewerObject vobj)
        {
            lock (vobj)
            {
                return new List<DentalBaseDotNet.ViewerObject>(vobj.ChildObjects.Where(vo => vo != null && !vo.IsDisposedViewerObject && ((vo.NameShort.Contains(NameForVisualizerObjects)) || (vo.NameShort.Contains(NameForVisualizerCurves)) || (vo.NameShort.Contains(NameForVisualizerCanvas)))));
            }
        }

        /// <summary>
        /// The caller must hold the lock on vobj. It reuses the first live child that carries the
        /// canvas tag and is a CanvasObject. Otherwise it creates one drawn above other geometry
        /// and attaches it, so repeated calls share one canvas per parent.
        /// </summary>
        static DentalBaseDotNet.CanvasObject GetOrCreateErrorCanvasObjectNoLock(DentalBaseDotNet.ViewerObject vobj)
        {
            var cObj = vobj.ChildObjects.FirstOrDefault(o => o != null && !o.IsDisposedViewerObject && o.NameShort.Contains(NameForVisualizerCanvas) && o is DentalBaseDotNet.CanvasObject);
            if (cObj != null) return cObj as DentalBaseDotNet.CanvasObject;            
            var cObj2 = new DentalBaseDotNet.CanvasObject(vobj.Viewer);
            cObj2.NameShort = NameForVisualizerCanvas;
            cObj2.IsAddedToViewer = true;
            cObj2.SetDrawZTop(true);
            vobj.ChildObjectAdd(cObj2, false);            
            return cObj2;
        }


        public static DentalBaseDotNet.CanvasObject GetOrCreateErrorCanvasObject(DentalBaseDotNet.ViewerObject vobj)
        {
            lock (vobj)
            {
                return GetOrCreateErrorCanvasObjectNoLock(vobj);
            }
        }



        public static void AddErrorLocation(DentalBaseDotNet.ViewerObject vobj, DentalBaseDotNet.Vec3 loc, bool justWarning)
        {
            AddErrorLocation(vobj, loc, true, justWarning);
        }
        static void AddErrorLocation(DentalBaseDotNet.ViewerObject vobj, DentalBaseDotNet.Vec3 loc, bool drawDot, bool justWarning)
        {
            lock (vobj)
            {
                AddErrorLocationNoLock(vobj, loc, drawDot, justWarning);
            }
        }
        static void AddErrorLocationNoLock(DentalBaseDotNet.ViewerObject vobj, DentalBaseDotNet.Vec3 loc, bool drawDot, bool justWarning)
        {
            // Direction from the object's center out through the error point. The arrow is offset
            // along it, away from the center. Example: center (0,0,0) and loc (5,0,0) give dir
            // (1,0,0), so the arrow runs from (6,0,0) to (5.1,0,0).
            DentalBaseDotNet.Vec3 dir = loc - vobj.GetCenter();
            dir.Normalize();


            //better render the error in the place that is closest to the hole
            double bestDist = double.MaxValue;
            DentalBaseDotNet.ViewerObject ofInterfest = null;
            // Finds the existing arrow marker nearest to the new point, so that errors close
            // together share one arrow.
            foreach (var o2 in vobj.ChildObjects)
            {
                if (o2 != null && !o2.IsDisposedViewerObject && o2.NameShort.Contains(NameForVisualizerObjects))
                {
                    var d = loc.distanceTo(o2.GetCenter());
                    if(d < bestDist)
                    {
                        ofInterfest = o2;
                        bestDist = d;
                    }
                }
            }

            // A new arrow is added when no marker lies within one unit. That includes the case
            // where none exists and bestDist stays at MaxValue. Otherwise no arrow is added, and a
            // real error recolours the nearest marker red. Example: a yellow warning arrow 0.5
            // away turns red when an error lands there.
            if (bestDist > 1)
            {
                var arrow = vobj.Viewer.AddArrowMarker(loc + dir, loc + dir * 0.1, justWarning ? Color.Yellow : Color.Red, true);
                arrow.NameShort = NameForVisualizerObjects;

                // since this can happen on morph, ignore doChecks for now
                // usually this failes only because of errors in morph - we deal with these errors already in morph - and we can't do anything here anymore
                // so do not check for errors to avoid exceptions
                vobj.ChildObjectAdd(arrow, false);
            }
            else if(!justWarning && ofInterfest != null)
            {
                ofInterfest.ColorDiffuse = Color.Red;
            }
            // Edge and triangle callers pass false here because they draw their own outline on the
            // canvas instead of a dot.
            if(drawDot)
            {
                var cObj = GetOrCreateErrorCanvasObjectNoLock(vobj);
                if(cObj != null)
                {
                    cObj.AddBall(loc, 0.01f, justWarning ? Color.Yellow : Color.Red);
                }
            }
        }
        public static void AddErrorEdge(DentalBaseDotNet.ViewerObject vobj, DentalBaseDotNet.Vec3 start, DentalBaseDotNet.Vec3 end, bool justWarning)
        {
            lock (vobj)
            {
                // The edge's midpoint stands in as the single location used for placing or reusing
                // an arrow.
                DentalBaseDotNet.Vec3 errLocation = (start + end) * 0.5;
                AddErrorLocationNoLock(vobj, errLocation, false, justWarning);

                var o = GetOrCreateErrorCanvasObjectNoLock(vobj);
                if(o != null)
                {
                    o.AddLine(start, end, justWarning ? Color.Yellow : Color.Red, 3);
                }
            }
        }
        public static void AddErrorTriangle(DentalBaseDotNet.ViewerObject vobj, DentalBaseDotNet.Triangle tri, bool justWarning)
        {
            lock (vobj)
            {
                // The arrow is placed or reused at the triangle's center, and the three sides are
                // outlined on the canvas.
                AddErrorLocationNoLock(vobj, tri.Center, false, justWarning);

                var o = GetOrCreateErrorCanvasObjectNoLock(vobj);
                if(o != null)
                {
                    for(int i=0;i<3;++i)
                    {
                        DentalBaseDotNet.Vertex from = tri.GetVertex(i);
                        // The modulo closes the outline: at i = 2 the side runs from vertex 2 back
                        // to vertex 0.
                        DentalBaseDotNet.Vertex to = tri.GetVertex((i+1)%3);
                        o.AddLine(from.Position, to.Position, justWarning ? Color.Yellow : Color.Red, 3);                        
                    }
                }
            }
        }

        public static void DrawCurve(DentalBaseDotNet.ViewerObject vobj, DentalBaseDotNet.MeshWay way)
        {
            lock(vobj)
            {
                DrawCurveNoLock(vobj, way);
            }
        }
        /// <summary>
        /// The caller must hold the lock. The curve is registered with the viewer and also attached
        /// as a child, which is what lets Clear and ReDrawBoundaries find it by its tag.
        /// </summary>
        static void DrawCurveNoLock(DentalBaseDotNet.ViewerObject vobj, DentalBaseDotNet.MeshWay way)
        {
            var mobj = new DentalBaseDotNet.MeshCurveObjectDotNet(vobj, way);
            mobj.NameShort = NameForVisualizerCurves;
            mobj.LineThickness = 3;
            mobj.ColorDiffuse = System.Drawing.Color.Orange;
            mobj.Lighting = false;
            vobj.Viewer.AddObject(mobj);
            vobj.ChildObjectAdd(mobj, false);
        }
        public static void ReDrawBoundaries(DentalBaseDotNet.ViewerObject vobj)
        {
            lock (vobj)
            {
                // Existing boundary curves are hidden and disposed first, so the redraw does not
                // stack a second set on top of them.
                foreach (var vo in vobj.ChildObjects)
                {
                    if (vo != null && !vo.IsDisposedViewerObject && vo.NameShort.Contains(NameForVisualizerCurves))
                    {
                        //Delete all boundaries
                        vo.IsAddedToViewer = false;
                        vo.Dispose();
                    }
                }

                foreach (var b in DentalBaseDotNet.MeshWay.GetAllBoundaries(vobj, false))
                {
                    DrawCurveNoLock(vobj, b);
                }
            }
        }

        /// <summary>
        /// A null filter list means no filtering. ignoreThese excludes children, and onlyThese
        /// limits the pass to the children it lists; a child in both is skipped. By default the
        /// canvas is emptied but kept. When the flag is set it is disposed instead, and the next
        /// GetOrCreate call builds a fresh one.
        /// </summary>
        public static void Clear(DentalBaseDotNet.ViewerObject vobj, bool disposeCanvasInsteadOfClearingIt = false, List<DentalBaseDotNet.ViewerObject> ignoreThese = null, List<DentalBaseDotNet.ViewerObject> onlyThese = null)
        {
            lock (vobj)
            {
                foreach (var o in vobj.ChildObjects)
                {
                    if (o != null && !o.IsDisposedViewerObject && (ignoreThese == null || !ignoreThese.Contains(o)) && (onlyThese == null || onlyThese.Contains(o)))
                    {
                        // Arrows and curves are checked before the canvas tag, and since the tags
                        // do not overlap, each child takes exactly one branch.
                        if (o.NameShort.Contains(NameForVisualizerObjects) || o.NameShort.Contains(NameForVisualizerCurves))
                        {
                            o.IsAddedToViewer = false;
                            o.Dispose();
                        }
                        else if(o.NameShort.Contains(NameForVisualizerCanvas))
                        {
                            var cObj = o as DentalBaseDotNet.CanvasObject;
                            if(cObj != null)
                            {
                                if (disposeCanvasInsteadOfClearingIt)
                                {
                                    o.IsAddedToViewer = false;
                                    cObj.Dispose();
                                }
                                else
                                {
                                    cObj.Clear();
                                }
                            }
                        }
                    }
                }
            }
        }
    }


}
