using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DentalBaseDotNet;
using Config = DentalConfig.Config;

namespace EvreNor
{
    public partial class Tooth
    {
        /// <summary>
        /// parts that only have this as tooth and not other teeth
        /// </summary>
        public List<ToothPart> PartsSingleTooth
        {
            get
            {
                // A part whose Teeth count is 1 is not shared with any other tooth.
                return Parts.Where(tp => tp.Teeth.Count == 1).ToList();
            }
        }

        /// <summary>
        /// returns all parts that are shared between both teeth
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public List<ToothPart> PartsSharedWith(Tooth t)
        {
            // A null tooth gives an empty list. Passing this tooth returns all of its parts.
            List<ToothPart> result = new List<ToothPart>();
            if (t == null)
                return result;

            foreach (var tp in Parts)
            {
                if (t.IsPart(tp))
                    result.Add(tp);
            }

            return result;
        }

        /// <summary>
        /// returns all parts that are shared between all given teeth and this tooth
        /// </summary>
        /// <param name="allTheseTeeth"></param>
        /// <returns></returns>
        public List<ToothPart> PartsSharedWith(List<Tooth> allTheseTeeth)
        {
            List<ToothPart> result = new List<ToothPart>();
            // An empty list returns nothing, not all parts as All() over no teeth would allow.
            if (allTheseTeeth == null || allTheseTeeth.Count == 0)
                return result;

            foreach (var tp in Parts)
            {
                if (allTheseTeeth.All(t => t.IsPart(tp)))
                    result.Add(tp);
            }

            return result;
        }

        /// <summary>
        /// returns all Parts of this tooth that are of the ToothPartTypes in the given list of ToothPartTypes.
        /// The list is ordered by ToothPartType specified in col!
        /// </summary>
        /// <param name="col"></param>
        /// <returns></returns>
        public List<ToothPart> GetPartsOfTypes(ToothPartTypeCollection col)
        {
            return GetAllPartsByTypeOrderedByTypeList(col);
        }

        public int GetPartsOfTypesCount(ToothPartTypeCollection col)
        {
            // An empty collection counts as zero parts without filtering.
            if (col.Count == 0)
                return 0;

            return GetPartsOfTypesAnyOrder(col).Count;
        }

        public List<ToothPart> GetPartsOfTypesOrdered(ToothPartTypeCollection col)
        {
            return GetAllPartsByTypeOrderedByTypeList(col);
        }

        public List<ToothPart> GetPartsOfTypesAnyOrder(ToothPartTypeCollection col)
        {
            return GetAllPartsByTypeUnorderd(col);
        }

        /// <summary>
        /// Check if this toothpart belongs to two bridges.
        /// </summary>
        private bool IsToothPartOfMultipleBridges
        {
            // This returns true as soon as any bridge found for this tooth holds more than one
            // entry.
            get
            {
                List<Tooth> t = new List<Tooth>();
                t.Add(this);
                // find all bridges that may include this tooth
                var bridgeList = ToothSorter.FindBridges(t, false);
                foreach (var bridge in bridgeList)
                {
                    if (bridge.Count > 1)
                        return true;
                }
                return false;
            }
        }

        #region parts

        public bool IsPart(ToothPart part)
        {
            if (part == null)
                return false;

            lock (m_Parts)
            {
                return m_Parts.Contains(part);
            }
        }

        public void AddPart(ToothPart part)
        {
            if (part == null)
                throw new ToothException(this, "Tooth.AddPart(null)");

            // The duplicate check and the add share one lock, so two threads cannot both add the
            // same part.
            lock (m_Parts)
            {
                if (m_Parts.Contains(part))
                    throw new ToothException(this, "Tooth.AddPart was called on existing ToothPart!");

                m_Parts.Add(part);
            }

            // The part is set up and the event raised outside the lock, so handlers that read this
            // tooth's parts do not run under it.
            part.IsAddedToViewer = true;
            part.IsSelected = this.Selected;
            part.AddTooth(this);

            if (this.AxisVisualization != AxisVisualizationType.NONE)
            {
                if (Config.ApplicationSettings.ShowAxisAutoHideByToothPartVisibility || Config.ApplicationSettings.ShowAxisAutoRemoveToothNumberByToothPartVisibility)
                {
                    // Axis updates are skipped for marker parts and while the ignore counter is
                    // above zero. The update is queued at Input priority instead of running
                    // inline.
                    if (_TriggerAxisVisualizationAndToothNumberUpdate_ignoreUpdateEvent <= 0 && !ToothPartTypeCollection.Marker.Contains(part.PartType))
                    {
                        UpdateAxisVisualizationDeferred(System.Windows.Threading.DispatcherPriority.Input);
                    }
                }
            }

            RaiseOnChanged(part, true, ToothChangedReason.PartAdded);
        }

        /// <summary>
        /// A null part returns null, not an empty list. The result lists only the teeth that did
        /// not already hold the part. A tooth is listed before AddPart runs on it.
        /// </summary>
        public static List<Tooth> AddPartToTeethIfNotAddedYet(ToothPart tp, IEnumerable<Tooth> teeth)
        {
            List<Tooth> teethAdded = new();

            if (tp == null)
                return null;

            if (teeth == null)
                return teethAdded;

            foreach (var tooth in teeth)
            {
                if (tooth.IsPart(tp))
                    continue;

                teethAdded.Add(tooth);
                tooth.AddPart(tp);
            }

            return teethAdded;
        }

        public bool TryEnterCriticalSectionOnParts(int millisecondsTimeout = int.MaxValue)
        {
             // This locks the same object that lock(m_Parts) uses, so holding it blocks IsPart,
             // AddPart and RemovePart on other threads. It must be paired with
             // ExitCriticalSectionOnParts on the same thread. The default int.MaxValue ms is about
             // 24.8 days, not an infinite wait.
             return Monitor.TryEnter(m_Parts, millisecondsTimeout);
        }

        public void ExitCriticalSectionOnParts()
        {
            Monitor.Exit(m_Parts);
        }

        /// <summary>
        /// This returns true whenever part is non-null and the list was non-empty, even if part was
        /// not in this tooth's list. The changed event is raised in that case too, so true does not
        /// prove a removal.
        /// </summary>
        public bool RemovePart(ToothPart part)
        {
            if (part == null)
                return false;

            // This count check runs before the lock is taken.
            if (m_Parts == null || m_Parts.Count == 0)
                return false;

            lock (m_Parts)
            {
                if (m_Parts.Remove(part) && Config.ApplicationSettings.UseDebugHelper_PartsRemovedLately)
                {
                    if (m_DebugHelper_PartsRemovedLately == null)
                        m_DebugHelper_PartsRemovedLately = new List<WeakReference>();

                    // The second argument (trackResurrection = true) keeps the weak reference
                    // tracking the part through finalization.
                    m_DebugHelper_PartsRemovedLately.Add(new WeakReference(part, true));
                }
            }

            /*
             * this call may return false if the part was assigned to another tooth in a main thread queue item that was worked on
             * before tooth access for removal can be queued.
             */
            if (part.RemoveTooth(this) == true)
            {
                // The viewer flag is cleared only when this was the part's last tooth according to
                // RemoveTooth. A part still held by another tooth stays in the viewer.
                part.IsAddedToViewer = false;

                // The ToothPart disposes itself when it is removed from the last tooth it is added to if this value is set.
                if (part.DisposeToothPartAfterRemoveFromJaw)
                    part.Dispose();
            }

            if (this.AxisVisualization != AxisVisualizationType.NONE)
            {
                if (Config.ApplicationSettings.ShowAxisAutoHideByToothPartVisibility || Config.ApplicationSettings.ShowAxisAutoRemoveToothNumberByToothPartVisibility)
                {
                    // The visibility handler is only detached while the axis is shown and
                    // auto-hide is enabled.
                    if (Config.ApplicationSettings.ShowAxisAutoHideByToothPartVisibility)
                        part.OnVisibilityChanged -= this.TriggerAxisVisualizationFromVisibility;

                    if (_TriggerAxisVisualizationAndToothNumberUpdate_ignoreUpdateEvent <= 0 && !ToothPartTypeCollection.Marker.Contains(part.PartType))
                    {
                        UpdateAxisVisualizationDeferred(System.Windows.Threading.DispatcherPriority.Input);
                    }
                }
            }

            RaiseOnChanged(part, false, ToothChangedReason.PartRemoved);

            return true;
        }

        public int RemovePartByType(ToothPartTypeCollection partTypes)
        {
            if (partTypes == null || partTypes.Count == 0)
                return 0;

            // The full type list is handed to RemoveAllParts instead of being filtered type by
            // type.
            if (partTypes.Count == ToothPartTypeCollection.AllCount && partTypes.SequenceEqual(ToothPartTypeCollection.All))
            {
                return this.RemoveAllParts();
            }

            int removedCount = 0;

            foreach (ToothPart tp in GetAllPartsByType(partTypes))
            {
                if (RemovePart(tp))
                    removedCount++;
            }

            return removedCount;
        }

        public int RemoveAllParts()
        {
            int removedCount = 0;
            // This iterates over a snapshot because RemovePart changes the list being walked.
            foreach (var tp in Parts.ToList())
            {
                if (RemovePart(tp))
                    removedCount++;
            }

            return removedCount;
        }

        /// <summary>
        /// removes all toothparts of the given types from this tooth.
        /// </summary>
        public List<ToothPart> RemoveParts(ToothPartTypeCollection ofType)
        {
            List<ToothPart> toRemove = new();

            if (ofType == null)
                return toRemove;

            // Matches are collected under the lock and removed afterwards. RemovePart takes the
            // lock itself and raises events, and removing while enumerating m_Parts would throw.
            // The result lists every match, whether or not each removal succeeded.
            lock (m_Parts)
            {
                foreach (var tp in m_Parts)
                {
                    if (ofType.Contains(tp.PartType))
                    {
                        toRemove.Add(tp);
                    }
                }
            }

            foreach (var tp in toRemove)
            {
                this.RemovePart(tp);
            }

            return toRemove;
        }

        /// <summary>
        /// Removes all LegendToothparts.
        /// </summary>
        /// <param name="ofType"></param>
        /// <returns></returns>
        public List<LegendToothPart> RemoveMarkerLegendParts(ToothPartTypeCollection ofType)
        {
            // Legend parts are matched by their AssociatedType, not their own PartType. While
            // ShowAxisAllowLegendIn3D is off, nothing is removed.
            List<LegendToothPart> toRemove = new();

            if (ofType == null)
                return toRemove;

            if (!Config.ApplicationSettings.ShowAxisAllowLegendIn3D)
                return toRemove;

            lock (m_Parts)
            {
                foreach (var tp in m_Parts)
                {
                    if (tp is LegendToothPart ltp)
                    {
                        if (ofType.Contains(ltp.AssociatedType))
                        {
                            toRemove.Add(ltp);
                        }
                    }
                }
            }

            foreach (var tp in toRemove)
            {
                this.RemovePart(tp);
            }

            return toRemove;
        }

        public List<ToothPart> RemoveMarkerParts(ToothPartTypeCollection ofType)
        {
            var part1 = RemoveParts(ofType);
            var part2 = RemoveMarkerLegendParts(ofType);

            // When no plain parts matched, the legend list is returned on its own. Otherwise it is
            // appended to the plain list.
            if (part2 != null && part2.Count > 0)
            {
                if (part1 == null || part1.Count == 0)
                    return part2.ToList<ToothPart>();

                part1.AddRange(part2);
            }

            return part1;
        }

        /// <summary>
        /// returns the toothpart corresponding to the 
        /// given ToothPartType. if none is found, null is returned
        /// </summary>
        public ToothPart GetPartByType(ToothPartType type)
        {
            foreach (ToothPart part in Parts)
            {
                if (part.PartType == type)
                    return part;
            }
            return null;
        }

        /// <summary>
        /// returns any toothpart corresponding to any of the ToothPartTypes in the collection. 
        /// if none is found, null is returned
        /// </summary>
        public ToothPart GetPartByType(ToothPartTypeCollection types)
        {
            // The first type in the collection's order that has a part wins, not the first
            // matching part in Parts.
            if (types.Count == 0)
                return null;

            foreach (var type in types)
            {
                ToothPart result = GetPartByType(type);
                if (result != null)
                    return result;
            }

            return null;
        }

        public ToothPart GetUnsegmentedJawPartThatIsNearestToThisTooth()
        {
            // A tooth with IsUpper unknown is searched in the lower jaw. Distinct makes a part
            // shared by several teeth count once.
            var partsList = (IsUpper.GetValueOrDefault(false) ? this.Jaw.UpperTeeth : this.Jaw.LowerTeeth)
                .Select(t => t[ToothPartType.UnsegmentedJaw])
                .Where(tp => tp != null)
                .Distinct()
                .ToList();

            if (partsList.Count() == 0)
                return null;

            if (partsList.Count() == 1)
                return partsList.First();

            ToothPart result = null;
            ToothPart ambiguousResult = null;
            int lowestTeethCount = 99;

            foreach (var tp in partsList)
            {
                List<Tooth> teethList = tp.Teeth.ToList();
                if (teethList.Count() < 0)
                    continue;

                {
                    // Each part's distance is the absolute sort comparison between this tooth and
                    // the nearest of that part's teeth. The start value 99 assumes every distance
                    // is below it.
                    ToothSorter.SortTeethByDistanceToGivenToothNumberAlongJaw(teethList, this.ToothNumber);

                    int c = Math.Abs(ToothSorter.SortTeethAlongJawCompare(this, teethList.First()));

                    // On a tie, the first part found is kept, and the later one is only noted for
                    // the trace.
                    if (c < lowestTeethCount)
                    {
                        lowestTeethCount = c;
                        result = tp;
                        ambiguousResult = null;
                    }
                    else if (c == lowestTeethCount)
                        ambiguousResult = tp;
                }
            }

            if (ambiguousResult != null)
                System.Diagnostics.Trace.WriteLine("GetUnsegmentedJawPartThatIsNearestToThisToothNumber found multiple unsegmentedjaw parts with same tooth distance. Result is arbitrary");

            return result;
        }

        #endregion parts

        public Vec3? Center
        {
            get
            {
                // For waxup types, an estimated centre from scan data takes precedence over the
                // part location.
                if (ReconstructionTypeCollection.Waxups.Contains(this.ReconstructionType))
                {
                    var est = EstimatedCenterFromScanData;
                    if (est.HasValue)
                        return EstimatedCenterFromScanData;
                }

                // Otherwise the centre is the location of the highest-level part that belongs to
                // this tooth alone. Without such a part it is null.
                var p = PartOfHighestLevelSingleTooth(true);
                if (p == null)
                    return (Vec3?)null;

                return p.Location;
            }
        }

        public Vec3? EstimatedCenterFromScanData
        {
            get
            { 
                return m_EstimatedCenter;
            }
            set
            {
                m_EstimatedCenter = value;
            }
        }

        /// <summary>
        /// finds the nearest vertex of the representative toothpart of this tooth
        /// regarding the given global 3d location.
        /// the maxDistance parameter limits the region of search.
        /// </summary>
        public ObjectPartInfo findNearestPoint(Vec3 locationGlobal, double maxDistance)
        {
            var ps = Parts;
            if (ps == null || ps.Count == 0)
                return null;

            var representive = this.PartOfHighestLevel;

            // With no highest-level part, the first part in the list is searched instead.
            if (representive == null)
                representive = ps[0];

            return representive.findNearestPoint(locationGlobal, maxDistance);
        }

        /// <summary>
        /// returns the toothpart corresponding to the given index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ToothPart this[ToothPartType index]
        {

            get
            {
                foreach (ToothPart part in Parts)
                {
                    if (part.PartType == index)
                        return part;
                }
                return null;
            }
            // Assigning removes every part of that type, then adds the new value. Assigning null
            // only clears. The getter returns the first match only.
            set
            {
                RemoveParts(index);
                if (value != null)
                    AddPart(value);
            }
        }

        public bool ContainsPartType(ToothPartType partType)
        {
            return Parts.Any((p) => p.PartType == partType);
        }

        public bool ContainsPartTypes(ToothPartTypeCollection partTypes)
        {
            return Parts.Any((p) => partTypes.Contains(p.PartType));
        }

        /// <summary>
        /// returns a normalized vector pointing to the right of this tooth.
        /// if this tooth is in quadrant 1 or 3, axisMesial will be returned,
        /// if this tooth is in quadrant 2 or 4, (-1 * axisMesial) is returned.
        /// no difference if H-Convention is used
        /// </summary>
        public Vec3 RightDirection
        {
            get
            {
                // Quadrants 1 and 3 count mesial as right, and 2 and 4 count it as left. Any other
                // quadrant yields NaN, which callers receive instead of an exception.
                return (this.Quadrant == 1 || this.Quadrant == 3 ? AxisMesial :
                    (this.Quadrant == 2 || this.Quadrant == 4) ? -AxisMesial : Vec3.NaN);
            }
        }

        /// <summary>
        /// returns a normalized vector pointing to the left of this tooth,
        /// which is the opposite of RightDirection.
        /// </summary>
        public Vec3 LeftDirection
        {
            get
            {
                return -RightDirection;
            }
        }

        public ToothDir GetLeftOrRightToothDir(bool left_otherwise_right)
        {
            // In quadrants 1 and 3, left is distal, and in 2 and 4, left is mesial. Other
            // quadrants yield Unknown.
            if (this.Quadrant == 1 || this.Quadrant == 3)
                return left_otherwise_right ? ToothDir.Distal : ToothDir.Mesial;
            else if (this.Quadrant == 2 || this.Quadrant == 4)
                return left_otherwise_right ? ToothDir.Mesial : ToothDir.Distal;
            else
                return ToothDir.Unknown;
        }

        public Vec3 GetToothDir(ToothDir toothDir)
        {
            switch (toothDir)
            {
                // Unknown and any undefined value share the default branch and throw.
                default:
                case ToothDir.Unknown: throw new ArgumentException("InvalidToothDir:" + toothDir);
                case ToothDir.Mesial: return AxisMesial;
                case ToothDir.Distal: return -AxisMesial;
                case ToothDir.Buccal: return AxisBuccal;
                case ToothDir.Lingual: return -AxisBuccal;
            }
        }

        // Note: no special handling of H-convention here, if someone uses GetLeftRightDirection, it's because
        //       she wants a position without H-convention!
        public Vec3 GetLeftRightDirection(bool left_otherwise_right)
        {
            return left_otherwise_right ? LeftDirection : RightDirection;
        }


        public Vec3 RightDirectionIncludingJawMovement
        {
            get
            {
                return (this.Quadrant == 1 || this.Quadrant == 3 ? AxisMesialIncludingJawMovement : 
                    (this.Quadrant == 2 || this.Quadrant == 4) ? -AxisMesialIncludingJawMovement : Vec3.NaN);
            }
        }

        public Vec3 LeftDirectionIncludingJawMovement
        {
            get
            {
                return -RightDirectionIncludingJawMovement;
            }
        }

        // Note: no special handling of H-convention here, if someone uses GetLeftRightDirection, it's because
        //       she wants a position without H-convention!
        public Vec3 GetLeftRightDirectionIncludingJawMovement(bool left_otherwise_right)
        {
            return left_otherwise_right ? LeftDirectionIncludingJawMovement : RightDirectionIncludingJawMovement;
        }

        public Tooth GetNeighbor(bool left_otherwise_right)
        {
            return left_otherwise_right ? this.LeftNeighbor : this.RightNeighbor;
        }

        /// <summary>
        /// Each step goes through LeftNeighbor or RightNeighbor, which already skip missing teeth.
        /// The walk ends at the first tooth whose type is not ignored, or returns null at the end
        /// of the row.
        /// </summary>
        public Tooth GetNeighbor(bool left_otherwise_right, ReconstructionTypeCollection ignoreTheseTeethTypes)
        {
            if (ignoreTheseTeethTypes == null || ignoreTheseTeethTypes.Count == 0)
                return this.GetNeighbor(left_otherwise_right);

            Tooth n = this;

            while (n != null)
            {
                n = n.GetNeighbor(left_otherwise_right);
                if (n == null)
                    return null;

                if (!ignoreTheseTeethTypes.Contains(n.ReconstructionType))
                    return n;
            }

            return null;
        }

        /// <summary>
        /// returns the Tooth that is located in the left direction relative to this tooth, may 
        /// return null if no neighbor found in that direction
        /// </summary>
        public Tooth GetNextInLeftDirection()
        {
            return GetNeighbor(true);
        }

        public Tooth GetNextInLeftDirection(ReconstructionTypeCollection ignoreTheseTypes)
        {
            return GetNeighbor(true, ignoreTheseTypes);
        }

        /// <summary>
        /// returns the Tooth that is located in the right direction from this tooth,
        /// may return null if no neighbor is found
        /// </summary>
        public Tooth GetNextInRightDirection()
        {
            return GetNeighbor(false);
        }

        public Tooth GetNextInRightDirection(ReconstructionTypeCollection ignoreTheseTypes)
        {
            return GetNeighbor(false, ignoreTheseTypes);
        }



        /// <summary>
        /// return the Tooth among this.leftNeighbor and this.rightNeighbor, which looks most in the direction inDirection.
        /// if neither this.leftNeighbor nor this.rightNeighbor look into the specified direction (i.e. inDirection.cosAngle() < 0
        /// for both of them), null is returned.
        /// </summary>
        public Tooth GetNeighbor(Vec3 inDirection)
        {
            // LeftDirection is the negation of RightDirection, so left equals -right. For example,
            // right 0.6 gives left -0.6 and returns RightNeighbor. A perpendicular direction (both
            // 0) returns LeftNeighbor. NaN directions fail every comparison and return null.
            double left = this.LeftDirection.Dot(inDirection);
            double right = this.RightDirection.Dot(inDirection);

            if (left >= 0)
            {
                if (right > left)
                    return this.RightNeighbor;
                else
                    return this.LeftNeighbor;
            }
            else if (right >= 0)
                return this.RightNeighbor;
            else
                return null;
        }

        public Tooth LeftNeighbor
        {
            // Multidie teeth have no left or right neighbour. In quadrants 1 and 3, left is
            // distal, and in 2 and 4, left is mesial.
            get
            {
                if (this.IsMultidie)
                    return null;
                else if (this.Quadrant == 1 || this.Quadrant == 3)
                    return DistalNeighbor;
                else if (this.Quadrant == 2 || this.Quadrant == 4)
                    return MesialNeighbor;
                else
                    return null;
            }
        }

        public Tooth RightNeighbor
        {
            get
            {
                if (this.IsMultidie)
                    return null;
                else if (this.Quadrant == 1 || this.Quadrant == 3)
                    return MesialNeighbor;
                else if (this.Quadrant == 2 || this.Quadrant == 4)
                    return DistalNeighbor;
                else
                    return null;
            }
        }

        public Tooth[] LeftRightNeighbor
        {
            get
            {
                return new Tooth[] { this.LeftNeighbor, this.RightNeighbor };
            }
        }

        public Tooth LeftNeighborAlsoReturnMissingTooth
        {
            get
            {
                // An empty collection skips nothing, so missing-tooth entries are returned as
                // neighbours too.
                if (this.IsMultidie)
                    return null;
                else if (this.Quadrant == 1 || this.Quadrant == 3)
                    return GetNextInDistalDir(new ReconstructionTypeCollection());
                else if (this.Quadrant == 2 || this.Quadrant == 4)
                    return GetNextInMesialDir(new ReconstructionTypeCollection());
                else
                    return null;
            }
        }

        public Tooth RightNeighborAlsoReturnMissingTooth
        {
            get
            {
                if (this.IsMultidie)
                    return null;
                else if (this.Quadrant == 1 || this.Quadrant == 3)
                    return GetNextInMesialDir(new ReconstructionTypeCollection());
                else if (this.Quadrant == 2 || this.Quadrant == 4)
                    return GetNextInDistalDir(new ReconstructionTypeCollection());
                else
                    return null;
            }
        }

        public Tooth[] LeftRightNeighborAlsoReturnMissingTooth
        {
            get
            {
                return new Tooth[] { this.LeftNeighborAlsoReturnMissingTooth, this.RightNeighborAlsoReturnMissingTooth };
            }
        }

        /// <summary>
        /// try to guess to which bridge this tooth belongs. 
        /// </summary>
        /// <returns>the list of teeth of the found bridge.</returns>
        public ToothList GetBridge(bool onlyConnectedBridge)
        {
            // Zero bridges and several bridges both throw. Only exactly one bridge is returned.
            var bridges = ToothSorter.FindBridges(new ToothList() { this }, onlyConnectedBridge);
            if (bridges.Count == 1)
                return bridges[0];
            else
                throw new ToothException(this, "A tooth can only be part of a single bridge!");
        }

        /// <summary>
        /// A null t2 counts as a neighbour. The first two comparisons skip missing teeth, while the
        /// last two skip nothing.
        /// </summary>
        public bool IsNeighbor(Tooth t2, bool allowIgnoreMissingTeeth)
        {
            if (t2 == null)
                return true;
            return (allowIgnoreMissingTeeth == true && (t2 == this.MesialNeighbor ||
                t2 == this.DistalNeighbor)) || this.GetNextInMesialDir(new ReconstructionTypeCollection()) == t2
                || this.GetNextInDistalDir(new ReconstructionTypeCollection()) == t2;
        }

        /// <summary>
        /// returns the neighboring tooth in the mesial direction
        /// </summary>
        /// <returns>returns the neighboring tooth in the mesial direction, null if this is the/are the last tooth(/ and
        /// there is "no" mesial tooth (e.g. tooth no. 13 in quadrant 1 or 4 or tooth no. 31 in quadrant 2 or 3)</returns>
        public Tooth MesialNeighbor
        {
            // Only MissingTooth entries are skipped. An empty slot is not skipped, so the search
            // stops at the first gap in numbering.
            get
            {
                return this.GetNextInMesialDir(new ReconstructionTypeCollection(ReconstructionType.MissingTooth));
            }
        }

        public bool ConnectToMesialNeighbor
        {
            get
            {
                return m_connectToMesial;
            }
            set
            {
                if (m_connectToMesial != value)
                {
                    m_connectToMesial = value;

                    // Special case: 11-21 and 31-41: Here we have always two switches, one for each of those pairs
                    Tooth otherSidesTooth = null;      // -> switches off 21 and 41 respectively
                    if (this.ToothNumber == 11 || this.ToothNumber == 31 || this.ToothNumber == 21 || this.ToothNumber == 41)
                    {
                        otherSidesTooth = this.GetNextInMesialDir(null);
                    }

                    if (otherSidesTooth != null)
                        otherSidesTooth.m_connectToMesial = value;
                }
            }
        }

        public bool ConnectToMesialNeighborWhichIsReconstruction
        {
            get
            {
                // Because of the && short-circuit, MesialNeighbor is only read when the connect
                // flag is set.
                return ConnectToMesialNeighbor && this.MesialNeighbor != null && ReconstructionTypeCollection.TeethWithReconstructions.Contains(this.MesialNeighbor.ReconstructionType);
            }
        }

        /// <summary>
        /// Only one flag exists per gap: the distal side is stored as the distal neighbour's mesial
        /// flag. With no distal neighbour it reads false and writes are dropped.
        /// </summary>
        public bool ConnectToDistalNeighbor
        {
            get
            {
                if(this.DistalNeighbor == null)
                    return false;

                return this.DistalNeighbor.ConnectToMesialNeighbor;
            }
            set
            {
                if (this.DistalNeighbor == null)
                    return;

                this.DistalNeighbor.ConnectToMesialNeighbor = value;
            }
        }

        public bool ConnectToDistalNeighborWhichIsReconstruction
        {
            get
            {
                return ConnectToDistalNeighbor && ReconstructionTypeCollection.TeethWithReconstructions.Contains(this.DistalNeighbor.ReconstructionType);
            }
        }

        public bool ConnectToNeighborWhichIsReconstruction
        {
            get { return ConnectToDistalNeighborWhichIsReconstruction || ConnectToMesialNeighborWhichIsReconstruction; }
        }

        /// <summary>
        /// Returns the ToothPart with which this Tooth is connected to the MesialNeighbor. Returns null if not connected.
        /// </summary>
        public ToothPart ConnectedToMesialNeighborByExistingConstruction
        {
            get
            {
                Tooth mesialNeighbor = this.MesialNeighbor;
                if (mesialNeighbor == null)
                    return null;

                // Any part type in ConnectingParts counts, not only connectors. The first one that
                // also lists the mesial neighbour is returned.
                foreach (var tp in this.GetAllPartsByType(ToothPartTypeCollection.ConnectingParts))
                {
                    if (tp.Teeth.Contains(mesialNeighbor))
                        return tp;
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the ToothPart with which this Tooth is connected to the DistalNeighbor. Returns null if not connected.
        /// </summary>
        public ToothPart ConnectedToDistalNeighborByExistingConstruction
        {
            // This delegates to the distal neighbour's mesial lookup, so it returns the same part
            // that the distal tooth reports for this gap.
            get
            {
                var tooth = this.DistalNeighbor;
                if (tooth == null)
                    return null;

                return tooth.ConnectedToMesialNeighborByExistingConstruction;
            }
        }

        /// <summary>
        /// returns the neighboring tooth in the mesial direction,
        /// eventually ignoring ReconstructionTypes 'undefined' and 'missing tooth';
        /// null will be returned, if no neighbor was found.
        /// </summary>
        /// <param name="ignoreThese">the ReconstructionTypes that should be ignored.</param>
        public Tooth GetNextInMesialDir(ReconstructionTypeCollection ignoreThese)
        {
            int dummy = -1;
            return GetNextInMesialDirOrItsPossibleNumber(ignoreThese, out dummy);
        }

        /// <summary>
        /// The mesial neighbour; no reconstruction type is skipped.
        /// </summary>
        public Tooth GetNextInMesialDir() => GetNextInMesialDir(null);

        /// <summary>
        /// Walks mesially by lowering the position until position 1, then crosses the midline once
        /// into the paired quadrant (1↔2, 3↔4) and walks distally there. From 12 with 11 and 21
        /// skipped, the numbers tried are 11, 21, 22. The out value is the last valid number tried,
        /// or -1 when the walk hits an invalid number.
        /// </summary>
        public Tooth GetNextInMesialDirOrItsPossibleNumber(ReconstructionTypeCollection ignoreThese, out int toothNumberOfPossibleNeighborEvenIfNoToothIsFound)
        {
            toothNumberOfPossibleNeighborEvenIfNoToothIsFound = -1;

            int pos = this.PositionInQuadrant;
            int quad = this.Quadrant;
            if (quad == 0)
                return null; // NEGATIVE TOOTH NUMBER
            if (this.IsMultidie)
                return null;

            bool quadrantChanged = false;

            while (pos <= 8)
            {
                // The quadrantChanged flag makes the midline cross happen only once. After it, the
                // branch below only raises the position again.
                if (pos > 1 && !quadrantChanged)
                    pos--; // the next mesial pos is smaller...
                else if (pos == 1 && !quadrantChanged)
                {
                    switch (quad)
                    {
                        case 1: quad = 2; break;
                        case 2: quad = 1; break;
                        case 3: quad = 4; break;
                        case 4: quad = 3; break;
                    }
                    quadrantChanged = true;
                }
                else
                    pos++; // ... now pos could be > 1 again!

                int toothNumberInCurrentQuadrant = quad * 10 + pos;

                if (ToothSorter.INVALID_TOOTH_NUMBER(toothNumberInCurrentQuadrant))
                {
                    toothNumberOfPossibleNeighborEvenIfNoToothIsFound = -1;
                    return null;
                }
                else
                {
                    toothNumberOfPossibleNeighborEvenIfNoToothIsFound = toothNumberInCurrentQuadrant;
                }

                var neighbor = this.Jaw[toothNumberInCurrentQuadrant];

                // An empty slot ends the search unless ignoreThese contains Undefined. A null
                // ignoreThese skips nothing, so the first slot decides.
                if (neighbor == null)
                {
                    if (ignoreThese == null || !ignoreThese.Contains(ReconstructionType.Undefined))
                        return null;
                }
                else
                {
                    if (ignoreThese == null || !ignoreThese.Contains(neighbor.ReconstructionType))
                        return neighbor;
                }
            }
            return null;
        }

        /// <summary>
        /// returns the neighboring tooth in the distal direction, null if this is the/are the last tooth(/ and
        /// there is "no" distal tooth (e.g. tooth no. 18 in quadrant 1 or 4 or tooth no. 41 in quadrant 2 or 3)
        /// </summary>
        public Tooth DistalNeighbor
        {
            get
            {
                return this.GetNextInDistalDir(new ReconstructionTypeCollection(ReconstructionType.MissingTooth));
            }
        }

        /// <summary>
        /// returns the next tooth in the sequence of teeth going away from the
        /// mesial contact close to quadrant1/2. the sequence is quadrant4,3,2,1.
        /// so you may get a tooth that is not mirrored on the axis connecting the mesial contacts!
        /// </summary>
        /// <param name="ignoreThese">the ReconstructionTypes that should be ignored.</param>
        public Tooth GetNextInDistalDir(ReconstructionTypeCollection ignoreThese)
        {
            int dummy = -1;
            return GetNextInDistalDirOrItsPossibleNumber(ignoreThese, out dummy);
        }

        /// <summary>
        /// The distal neighbour; no reconstruction type is skipped.
        /// </summary>
        public Tooth GetNextInDistalDir() => GetNextInDistalDir(null);

        /// <summary>
        /// This walk only raises the position and never leaves this tooth's quadrant, so 11 with 12
        /// to 18 absent returns null.
        /// </summary>
        public Tooth GetNextInDistalDirOrItsPossibleNumber(ReconstructionTypeCollection ignoreThese, out int toothNumberOfPossibleNeighborEvenIfNoToothIsFound)
        {
            toothNumberOfPossibleNeighborEvenIfNoToothIsFound = -1;

            int quad = this.Quadrant;
            if (quad == 0)
                return null; // NEGATIVE TOOTH NUMBER
            int pos = this.PositionInQuadrant;

            while (pos <= 8)
            {
                pos++;
                int toothNumberInCurrentQuadrant = quad * 10 + pos;

                if (ToothSorter.INVALID_TOOTH_NUMBER(toothNumberInCurrentQuadrant))
                {
                    toothNumberOfPossibleNeighborEvenIfNoToothIsFound = -1;
                    return null;
                }
                else
                {
                    toothNumberOfPossibleNeighborEvenIfNoToothIsFound = toothNumberInCurrentQuadrant;
                }

                var neighbor = this.Jaw[toothNumberInCurrentQuadrant];
                if (neighbor == null)
                {
                    if (ignoreThese == null || !ignoreThese.Contains(ReconstructionType.Undefined))
                        return null;
                }
                else
                {
                    if (ignoreThese == null || !ignoreThese.Contains(neighbor.ReconstructionType))
                        return neighbor;
                }
            }
            return null;
        }

        /* ---------- connector Collection */

        /// <summary>
        /// removes all ToothParts of type ToothPartType.Connector from the tooth.
        /// </summary>
        public void RemoveConnectors()
        {
            // The connectors are copied first because removal changes this tooth's parts. A
            // failure on one connector is reported, and the loop goes on with the rest.
            foreach (ToothPart connector in new List<ToothPart>(this.GetAllPartsByType(ToothPartType.Connector)))
            {
                try
                {
                    connector.RemovePart();
                }
                catch (Exception e)
                {
                    DentalConfig.ErrorReporting.HandleException(e, true);
                }
            }
        }

        /// <summary>
        /// returns the connector for this tooth and its mesial neighbor.
        /// if there is no connector or the is no mesial neighbor, null is returned.
        /// </summary>
        public ToothPart MesialConnector
        {
            // The connector is the Connector part held by both this tooth and its mesial
            // neighbour. This compares every pair of connectors from the two lists.
            get
            {
                if (this.MesialNeighbor == null)
                    return null;

                foreach (ToothPart part in GetAllPartsByType(ToothPartType.Connector))
                {
                    foreach (ToothPart partOfMesialNeighbor in MesialNeighbor.GetAllPartsByType(ToothPartType.Connector))
                    {
                        if (partOfMesialNeighbor == part)
                        {
                            // we found the connecting tooth shared both by this and 
                            // its mesial neighbor
                            return partOfMesialNeighbor;
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// returns the connector for this tooth and its distal neighbor.
        /// if there is no connector or the is no distal neighbor, null is returned.
        /// </summary>
        public ToothPart DistalConnector
        {

            get
            {
                if (this.DistalNeighbor == null)
                    return null;

                foreach (ToothPart part in GetAllPartsByType(ToothPartType.Connector))
                {
                    foreach (ToothPart partOfMesialNeighbor in DistalNeighbor.GetAllPartsByType(ToothPartType.Connector))
                    {
                        if (partOfMesialNeighbor == part)
                        {
                            // we found the connecting tooth shared both by this and 
                            // its distal neighbor
                            return partOfMesialNeighbor;
                        }
                    }
                }

                return null;
            }
        }

        public List<ToothPart> GetAllPartsByType(ToothPartType type)
        {
            List<ToothPart> result = new List<ToothPart>();
            foreach (ToothPart part in Parts)
            {
                if (part.PartType == type)
                    result.Add(part);
            }
            return result;
        }

        public List<ToothPart> GetAllPartsByType(ToothPartTypeCollection type)
        {
            List<ToothPart> result = new List<ToothPart>();
            // An empty collection returns an empty list. One type takes the single-type path.
            if (type.Count == 0) return result;

            if (type.Count == 1)
            {
                return GetAllPartsByType(type[0]);
            }

            var allParts = Parts;
            if (allParts.Count == 0)
                return result;

            // The count is compared first as a cheap precheck before SequenceEqual. A full match
            // returns the Parts value itself rather than a new filtered list.
            if (type.Count == ToothPartTypeCollection.AllCount && type.SequenceEqual(ToothPartTypeCollection.All))
            {
                return allParts;
            }

            foreach (ToothPart part in allParts)
            {
                if (type.Contains(part.PartType))
                {
                    result.Add(part);
                }
            }
            return result;
        }

        /// <summary>
        /// returns all toothparts of the given type or types that are added to this tooth 
        /// </summary>
        /// <param name="type">the types of ToothParts to be returned, sorted in the order the ToothParts are returned</param>
        /// <returns>all toothparts of the given type or types that are added to this tooth</returns>
        public List<ToothPart> GetAllPartsByTypeOrderedByTypeList(ToothPartTypeCollection type)
        {
            // A null list returns null, while an empty list returns an empty list.
            if (type == null)
                return null;

            if (type.Count == 0)
                return new List<ToothPart>();

            if (type.Count == 1)
                return GetAllPartsByType(type[0]);

            var allParts = Parts;

            if (allParts.Count == 0)
                return new List<ToothPart>();


            // Order keys are each type's index in the given list. Parts whose type is absent get
            // -1 and are dropped.
            Dictionary<ToothPartType, int> partTypesToOrder = null;

            if (type.Count == ToothPartTypeCollection.AllCount && type.SequenceEqual(ToothPartTypeCollection.All))
            {
                // For the full type list, the prebuilt order dictionary is used. Any part type
                // missing from it gets its IndexOf result stored into that shared dictionary.
                partTypesToOrder = ToothPartTypeCollection.AllOrderIndexDictonary;
            }
            else if (type.Count > 20 || type.Count * allParts.Count > 100)
            {
                partTypesToOrder = new Dictionary<ToothPartType, int>();
            }

            var list = new List<KeyValuePair<int, ToothPart>>();

            foreach(var part in allParts)
            {
                int key = -1;
                if (partTypesToOrder == null || !partTypesToOrder.TryGetValue(part.PartType, out key))
                {
                    key = type.IndexOf(part.PartType);
                    if (partTypesToOrder != null)
                        partTypesToOrder[part.PartType] = key;
                }

                if (key >= 0)
                    list.Add(new KeyValuePair<int, ToothPart>(key, part));
            }

            if (list.Count == 0)
                return new List<ToothPart>();

            if (list.Count == 1)
                return new List<ToothPart>() { list[0].Value };

            // OrderBy is stable, so parts of the same type keep their order from Parts.
            return list.OrderBy(t => t.Key).Select(t => t.Value).ToList();
        }
    }
}
