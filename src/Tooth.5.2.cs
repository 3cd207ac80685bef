/*
 * Extends the Tooth class with its center point, its list of parts, its neighbours and its
 * per-tooth directions. Parts are looked up, filtered, ordered and removed by part type. The
 * removal methods gather their matches while holding a lock on m_Parts and call RemovePart only
 * after the lock is released. Neighbour lookup works on two-digit tooth numbers (quadrant times
 * ten plus position) resolved through Jaw. Left and right are mapped onto mesial and distal by
 * quadrant. Connection flags, connector parts, a deferred axis-visualization update, an axis
 * snapshot token and a counter-based lock that suppresses updates complete the file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using GalaSoft.MvvmLight.Messaging;
using DentalBaseDotNet;
using System.Threading;
using DentalConfig;
using System.Text.Json.Serialization;
using System.Windows.Threading;
using System.Reflection.Metadata;

namespace EvreNor
{
	[Serializable]
	public partial class Tooth
    { 
        /// <summary>
        /// For waxup reconstruction types the scan-data estimate is used when it has been set.
        /// Otherwise the location of the highest-level single-tooth part is returned, or null when
        /// no such part exists.
        /// </summary>
        public Vec3? Center
        {
            get 
            {
                if (ReconstructionTypeCollection.Waxups.Contains(ReconstructionType))
                {
                    Vec3? c = this.EstimatedCenterFromScanData;//subclasses should set this value
                    if (c.HasValue) return c;
                }

                var pp = PartOfHighestLevelSingleTooth(true);
                return (pp == null) ? null : (Vec3?)pp.Location;
            }
        }

        /// <summary>
        /// Backed by m_EstimatedCenter and passed through unchanged. Null means no estimate, and
        /// Center then falls back to the part location.
        /// </summary>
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
		/// Only one part is searched: the highest-level part, or the first part when there is none.
		/// Other parts are never asked for a nearer point. An empty or null part list gives null.
		/// </summary>
		public ObjectPartInfo findNearestPoint(Vec3 locationGlobal, double maxDistance)
        {
			List<ToothPart> items=Parts;
			if(items == null || items.Count == 0)
				return null;
			ToothPart tpHighest = PartOfHighestLevel;
			// With no highest-level part the first part is used. An empty part list has already
			// returned null above.
			if (tpHighest == null)
				tpHighest = items[0];
			return tpHighest.findNearestPoint(locationGlobal,maxDistance);
        }

        /// <summary>
        /// set this to null to remove the part to this tooth
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ToothPart this[ToothPartType index]
        {
            // Returns the first part in Parts order whose type matches. Any later parts of the
            // same type are not reachable through the indexer.
            get
            {
                foreach (var part in this.Parts)
                    if (part.PartType == index) return part;

                // no ToothPart with partType 'index' found
                return null;
            }
            // Every part of the given type is removed before the new value is added, so assignment
            // replaces existing parts rather than adding a duplicate. Assigning null only removes.
            set
            {
                this.RemoveParts((ToothPartTypeCollection)index);
                if (value != null)
                    this.AddPart(value);
            }
        }

        public bool ContainsPartType(ToothPartType partType)
        {
            return this.Parts.Any(p => p.PartType == partType);
        }

        /// <summary>
        /// True when at least one part's type is in the collection. An empty collection therefore
        /// gives false.
        /// </summary>
        public bool ContainsPartTypes(ToothPartTypeCollection partTypes)
        {
            return this.Parts.Any(p => partTypes.Contains(p.PartType));
        }

        /// <summary>
        /// Returns the number of parts actually removed. A null or empty collection removes nothing
        /// and returns 0.
        /// </summary>
        public int RemovePartByType(ToothPartTypeCollection partTypes)
        {
            if (partTypes == null || partTypes.Count == 0)
                return 0;

            // A collection equal to All in the same order is handed to RemoveAllParts, which skips
            // per-type filtering.
            if (partTypes.Count == ToothPartTypeCollection.AllCount
                && partTypes.SequenceEqual(ToothPartTypeCollection.All))
                return RemoveAllParts();

            int removed = 0;
            // GetAllPartsByType builds a new list here, because the All-in-order case was handled
            // above. RemovePart therefore does not change the sequence being enumerated. Only
            // parts for which RemovePart reports success are counted.
            foreach (var tp in GetAllPartsByType(partTypes))
            {
                if (RemovePart(tp))
                    removed++;
            }

            return removed;
        }

        /// <summary>
        /// Counts only the parts for which RemovePart returns true, so the result can be lower than
        /// the number of parts.
        /// </summary>
        public int RemoveAllParts()
        {
            int removed = 0;
            foreach (ToothPart part in Parts)
            {
                if (RemovePart(part))
                    removed++;
            } 
            return removed;
        }

        /// <summary>
        /// Returns every matched part, whether or not RemovePart succeeded for it. A null type
        /// collection returns an empty list and leaves the tooth unchanged.
        /// </summary>
        public List<ToothPart> RemoveParts(ToothPartTypeCollection ofType)
        {
            var removedParts = new List<ToothPart>();

            if (ofType == null)
                return removedParts;
            
            // Matches are only collected while the lock is held. The removal itself happens in the
            // loop below, after the lock is released.
            lock (m_Parts)
            {
                foreach (ToothPart part in m_Parts)
                    if (ofType.Contains(part.PartType))
                        removedParts.Add(part);
            }
            foreach (ToothPart part in removedParts)
                RemovePart(part);

            return removedParts;
        }
        
        /// <summary>
        /// Selects LegendToothPart instances by their AssociatedType, not their own PartType. When
        /// the ShowAxisAllowLegendIn3D setting is off, nothing is removed and the list stays empty.
        /// </summary>
        public List<LegendToothPart> RemoveMarkerLegendParts(ToothPartTypeCollection ofType)
        {
            var removedParts = new List<LegendToothPart>();

            if (ofType == null)
                return removedParts;

            if (!Config.ApplicationSettings.ShowAxisAllowLegendIn3D)
                return removedParts;

            lock (m_Parts)
            {
                foreach (ToothPart part in m_Parts)
                    if (part is LegendToothPart legend && ofType.Contains(legend.AssociatedType))
                        removedParts.Add(legend);
            }
            foreach (LegendToothPart part in removedParts)
                RemovePart(part);

            return removedParts;
        }

        /// <summary>
        /// Removes parts of the given types together with the legend parts tied to those types, and
        /// returns both in one list.
        /// </summary>
        public List<ToothPart> RemoveMarkerParts(ToothPartTypeCollection ofType)
        {
            var removed = RemoveParts(ofType);
            var markers = RemoveMarkerLegendParts(ofType);
            if (markers != null && markers.Count > 0)
            {
                // When no regular part was removed, a new list of the legend parts, typed as
                // ToothPart, is returned instead of the empty one.
                if (removed == null || removed.Count == 0)
                    return markers.ToList<ToothPart>();

                removed.AddRange(markers);
            }
            return removed;
        }

        /// <summary>
        /// This Method returns the ToothPart with the given type
        /// if no part with this type is found then null is returned
        /// </summary>
        /// <param name="type">Type of the ToothPart</param>
        /// <returns></returns>
        public ToothPart GetPartByType(ToothPartType type)
        {
            foreach (var part in Parts)
                if (part.PartType == type) return part;

            // no ToothPart with partType 'type' found
            return null;
        }

        /// <summary>
        /// Types are tried in the order of the collection, so earlier types take priority. For
        /// example, with types [A, B] and a tooth holding parts of both, the A part is returned. An
        /// empty collection returns null.
        /// </summary>
        public ToothPart GetPartByType(ToothPartTypeCollection types)
        {
            if (types.Count == 0)
                return null;
            foreach (ToothPartType type in types)
            {
                var part = GetPartByType(type);
                if (part != null)
                    return part;
            }
            return null;
        }
        
        /// <summary>
        /// Considers only teeth of this tooth's jaw; a null IsUpper is treated as lower here. It
        /// collects the distinct unsegmented-jaw parts of those teeth. With none the result is
        /// null, and with exactly one that part is returned.
        /// </summary>
        public ToothPart GetUnsegmentedJawPartThatIsNearestToThisTooth()
        {
            var firstTeeths = (IsUpper ?? false) ? this.Jaw.UpperTeeth : this.Jaw.LowerTeeth;

            var distinctUnsegmentedJawParts = firstTeeths.Select((t) => t[ToothPartType.UnsegmentedJaw]).Where((tp) => tp != null).Distinct().ToList();
            if (distinctUnsegmentedJawParts.Count() == 0)
                return null;
            if (distinctUnsegmentedJawParts.Count() == 1)
                return distinctUnsegmentedJawParts.First();
            else // more than 1
            {
                ToothPart tpFirst = null;
                ToothPart tpSecond = null;
                // Starting at 99, a part is only chosen when its distance is below 99.
                int tpDistance = 99;

                foreach (var tpTeeth in distinctUnsegmentedJawParts)
                {
                    List<Tooth> tpTeethlist = tpTeeth.Teeth.ToList();

                    if (tpTeethlist.Count < 0)
                        continue;
                    
                    // After this sort, the first entry of each part's tooth list is its tooth
                    // closest to this tooth number along the jaw. That entry's absolute compare
                    // value is the part's distance.
                    ToothSorter.SortTeethByDistanceToGivenToothNumberAlongJaw(tpTeethlist, this.ToothNumber);

                    int distance = Math.Abs(ToothSorter.SortTeethAlongJawCompare(this, tpTeethlist.First()));
                    // A strictly smaller distance replaces the best candidate and clears any tie.
                    // An equal distance keeps the earlier part and only records the tie. The trace
                    // below therefore fires only when the final minimum is shared.
                    if (distance < tpDistance)
                    {
                        tpDistance = distance;
                        tpFirst = tpTeeth;
                        tpSecond = null;
                    }
                    else if (distance == tpDistance)
                    {
                        tpSecond = tpTeeth;
                    }
                }
                if (tpSecond != null)
                    Trace.WriteLine("GetUnsegmentedJawPartThatIsNearestToThisToothNumber found multiple unsegmentedjaw parts with same tooth distance. Result is arbitrary");

                return tpFirst;
            }
        }

        /// <summary>
        /// Gets the direction associated with this Tooth. This direction always goes "across" the dentin arch.
        /// To describe that in more detail:
        /// Teeth must be part of a dentin arch.
        /// The X-axis of every tooth must be orthogonal to the arch direction.
        /// If the quadrant is 1 or 3 the direction is AxisMesial*1
        /// If the quadrant is 2 or 4 the direction is AxisMesial*(-1)
        /// </summary>
        public Vec3 RightDirection
		{
			// In quadrants 1 and 3 the mesial axis points to the right. In quadrants 2 and 4 it
			// points left, so it is negated. Any other quadrant gives NaN.
			get
			{
                if (Quadrant == 1 || Quadrant == 3)
                    return AxisMesial;
                else if (Quadrant == 2 || Quadrant == 4)
                    return -AxisMesial;
                else
                    return Vec3.NaN;
			}
		}
        public Vec3 LeftDirection { get { return -RightDirection; } }

        //Left=true, false/null=right. This seems wrong, but use it as it was used before.
        public ToothDir GetLeftOrRightToothDir(bool left_otherwise_right) // here "Left" is interpreted left from patien, i.e. for tooth x-axis (mesial axis)
        {
            // In quadrants 1 and 3 the left side is distal, and in quadrants 2 and 4 it is mesial.
            // Any other quadrant gives ToothDir.Unknown.
            if (Quadrant == 1 || Quadrant == 3)
            {
                return left_otherwise_right ? ToothDir.Distal : ToothDir.Mesial;
            }
            else if (Quadrant == 2 || Quadrant == 4)
            {
                return left_otherwise_right ? ToothDir.Mesial : ToothDir.Distal;
            }

            return ToothDir.Unknown;
        }
        /// <summary>
        /// Distal and lingual are the negated mesial and buccal axes. Any other value,
        /// ToothDir.Unknown included, throws ArgumentException.
        /// </summary>
        public Vec3 GetToothDir(ToothDir toothDir)
        {
            switch (toothDir)
            {
                case ToothDir.Mesial: return AxisMesial;
                case ToothDir.Distal: return -AxisMesial;
                case ToothDir.Buccal: return AxisBuccal;
                case ToothDir.Lingual: return -AxisBuccal;

                default:
                throw new ArgumentException("InvalidToothDir:" + toothDir.ToString());
            }
        }


        /// <summary>
        /// This function always interpretes the direction on the jaw model from the customer's view, like he's the one wearing it.
        /// </summary>
        /// <param name="left_otherwise_right"></param>
        /// <returns></returns>
        public Vec3 GetLeftRightDirection(bool left_otherwise_right) // here "Left" is interpreted left from patien, i.e. for tooth x-axis (mesial axis)
        {
            return left_otherwise_right ? LeftDirection : RightDirection;
        }


        /// <summary>
        /// Uses the same quadrant mapping as RightDirection, but applied to
        /// AxisMesialIncludingJawMovement.
        /// </summary>
        public Vec3 RightDirectionIncludingJawMovement
        {
            get
            {
                if (Quadrant == 1 || Quadrant == 3)
                    return AxisMesialIncludingJawMovement;
                else if (Quadrant == 2 || Quadrant == 4)
                    return -AxisMesialIncludingJawMovement;
                else
                    return Vec3.NaN;
            }
        }
        public Vec3 LeftDirectionIncludingJawMovement { get { return -RightDirectionIncludingJawMovement; } }

        public Vec3 GetLeftRightDirectionIncludingJawMovement(bool left_otherwise_right)
        {
            return left_otherwise_right ? LeftDirectionIncludingJawMovement : RightDirectionIncludingJawMovement;
        }

        public Tooth GetNeighbor(bool left_otherwise_right) // here "Left" is interpreted left from patien, i.e. for tooth x-axis (mesial axis)
        {
            return left_otherwise_right ? LeftNeighbor : RightNeighbor;
        }

        /// <summary>
        /// Steps repeatedly in the chosen direction. Teeth whose ReconstructionType is in the
        /// ignore set are skipped, and the first tooth not in the set is returned. Null comes back
        /// when the chain ends. Each step already skips missing-tooth placeholders through
        /// MesialNeighbor and DistalNeighbor.
        /// </summary>
        public Tooth GetNeighbor(bool left_otherwise_right, ReconstructionTypeCollection ignoreTheseTeethTypes)
        {
            if (ignoreTheseTeethTypes == null || ignoreTheseTeethTypes.Count == 0)
                return GetNeighbor(left_otherwise_right);

            Tooth nextTthTooth = this;
            while (nextTthTooth != null)
            {
                var nextTooth = nextTthTooth.GetNeighbor(left_otherwise_right);
                if(nextTooth == null)
                    return null;
                if (!ignoreTheseTeethTypes.Contains(nextTooth.ReconstructionType))
                    return nextTooth;
                
                nextTthTooth = nextTooth;
            }
            return null;
        }

        public Tooth GetNextInLeftDirection() { return  GetNeighbor(true); }
        public Tooth GetNextInLeftDirection(ReconstructionTypeCollection ignoreTheseTypes) { return  GetNeighbor(true, ignoreTheseTypes); }
        public Tooth GetNextInRightDirection() { return  GetNeighbor(false); }
        public Tooth GetNextInRightDirection(ReconstructionTypeCollection ignoreTheseTypes) { return  GetNeighbor(false, ignoreTheseTypes); }

        /// <summary>
        /// Picks the side whose direction has a non-negative projection on inDirection. A positive
        /// left projection gives LeftNeighbor, and a positive right projection gives RightNeighbor.
        /// With an unknown quadrant both directions are NaN, every comparison fails, and null is
        /// returned.
        /// </summary>
        public Tooth GetNeighbor(Vec3 inDirection)
        {
            double leftDot = LeftDirection.Dot(inDirection);
            double rightDot = RightDirection.Dot(inDirection);

            if(leftDot >= 0){
                if (rightDot > leftDot)
                    return RightNeighbor;
                return LeftNeighbor;
            }
            if (rightDot >= 0)
                return RightNeighbor;
            return null;
        }

        /// <summary>
        /// Multi-die teeth report no neighbours. In quadrants 1 and 3 the left neighbour is distal,
        /// and in quadrants 2 and 4 it is mesial. Both neighbour lookups skip missing-tooth
        /// placeholders.
        /// </summary>
        public Tooth LeftNeighbor
        {
            get
            {
                if (IsMultidie)
                    return null;
                if (Quadrant == 1 || Quadrant == 3)
                    return DistalNeighbor;
                else if (Quadrant == 2 || Quadrant == 4)
                    return MesialNeighbor;
                else
                    return null;
            }
        }

        /// <summary>
        /// Mirror of LeftNeighbor: in quadrants 1 and 3 the right neighbour is mesial, and in
        /// quadrants 2 and 4 it is distal.
        /// </summary>
        public Tooth RightNeighbor
        {
            get
            {
                if (IsMultidie)
                    return null;
                if (Quadrant == 1 || Quadrant == 3)
                    return MesialNeighbor;
                else if (Quadrant == 2 || Quadrant == 4)
                    return DistalNeighbor;
                else
                    return null;
            }
        }

        /// <summary>
        /// Always two entries, left then right. Either entry can be null.
        /// </summary>
        public Tooth[] LeftRightNeighbor { get {  return new []{LeftNeighbor, RightNeighbor}; } }

        /// <summary>
        /// The empty ignore collection makes the lookup return the tooth at the next number even
        /// when it is a missing-tooth placeholder. An empty tooth number still stops the search
        /// with null, because Undefined is not in the set.
        /// </summary>
        public Tooth LeftNeighborAlsoReturnMissingTooth
        {
            get
            {
                if (IsMultidie)
                    return null;
                if (Quadrant == 1 || Quadrant == 3)
                    return GetNextInDistalDir(new ReconstructionTypeCollection());
                else if (Quadrant == 2 || Quadrant == 4)
                    return GetNextInMesialDir(new ReconstructionTypeCollection());
                else
                    return null;
            }
        }

        public Tooth RightNeighborAlsoReturnMissingTooth
        {
            get
            {
                if (IsMultidie)
                    return null;
                if (Quadrant == 1 || Quadrant == 3)
                    return GetNextInMesialDir(new ReconstructionTypeCollection());
                else if (Quadrant == 2 || Quadrant == 4)
                    return GetNextInDistalDir(new ReconstructionTypeCollection());
                else
                    return null;
            }
        }

        public Tooth[] LeftRightNeighborAlsoReturnMissingTooth { get { return new[] { LeftNeighborAlsoReturnMissingTooth, RightNeighborAlsoReturnMissingTooth }; } }

        /// <summary>
        /// Bridges are searched from a list holding only this tooth. Anything other than exactly
        /// one bridge, including none, throws ToothException.
        /// </summary>
        public ToothList GetBridge(bool onlyConnectedBridge)
        {
            var bridges = ToothSorter.FindBridges(new ToothList {this}, onlyConnectedBridge);
            if (bridges.Count == 1)
                return bridges[0];

            throw new ToothException(this, "A tooth can only be part of a single bridge!");
        }

        /// <summary>
        /// Determine if the given tooth is either the left or right neighbor. This considers the missing teeth.
        /// </summary>
        /// <param name="t2">Other tooth</param>
        /// <returns>True if t2 is considered neighbor</returns>
        public bool IsNeighbor(Tooth t2, bool allowIgnoreMissingTeeth)
        {
            // A null tooth is treated as a neighbour.
            if (t2 == null)
                return true;

            // Neighbours across missing teeth, on either side, count only when
            // allowIgnoreMissingTeeth is set.
            if (allowIgnoreMissingTeeth && (t2 == MesialNeighbor || t2 == DistalNeighbor))
                return true;

            // Compares against the teeth at the directly adjacent numbers. Missing-tooth
            // placeholders are included, and nothing past an empty number is reached.
            return GetNextInMesialDir(new ReconstructionTypeCollection()) == t2 || GetNextInDistalDir(new ReconstructionTypeCollection()) == t2;
        }

        /// <summary>
        /// Skips missing-tooth placeholders. A tooth number with no tooth at all still stops the
        /// search with null.
        /// </summary>
        public Tooth MesialNeighbor { get { return GetNextInMesialDir(new ReconstructionTypeCollection(ReconstructionType.MissingTooth)); } }
        /// <summary>
        /// The flag lives on each tooth and describes the link toward its mesial side.
        /// </summary>
        public bool ConnectToMesialNeighbor
        {
            get
            {
                return m_connectToMesial;
            }
            set
            {
                if(m_connectToMesial != value)
                {
                    m_connectToMesial = value;
                    Tooth mesiaNeighbor2 = null;
                    // For central incisors (11, 21, 31, 41) the mesial neighbour is the other
                    // central incisor across the midline. For example, from 11 the walk crosses to
                    // 21. Each of the two regards the other as mesial, so the flag is written on
                    // both. The field is written directly rather than through the partner's
                    // setter.
                    switch (ToothNumber)
                    {
                        case 11:
                        case 31:
                        case 21:
                        case 41: mesiaNeighbor2 = GetNextInMesialDir(null); break;
                    }
                    if (mesiaNeighbor2 != null)
                        mesiaNeighbor2.m_connectToMesial = value;
                }
            }
        }
        
        /// <summary>
        /// True only when the flag is set and the mesial neighbour exists and has a reconstruction
        /// type listed in TeethWithReconstructions.
        /// </summary>
        public bool ConnectToMesialNeighborWhichIsReconstruction
        {
            get
            {
                return
                    ConnectToMesialNeighbor &&
                    MesialNeighbor != null &&
                    ReconstructionTypeCollection.TeethWithReconstructions.Contains(MesialNeighbor.ReconstructionType);
            }
        }

        /// <summary>
        /// There is no distal field: the link is stored on the distal neighbour as its mesial flag.
        /// Reading with no distal neighbour gives false, and setting it is then ignored.
        /// </summary>
        public bool ConnectToDistalNeighbor
        {
            get
            {
                if (DistalNeighbor == null) return false;
                return DistalNeighbor.ConnectToMesialNeighbor;
            }
            set
            {
                if (DistalNeighbor == null) return;
                DistalNeighbor.ConnectToMesialNeighbor = value;
            }
        }

        /// <summary>
        /// The getter above returns false when DistalNeighbor is null. The short-circuit therefore
        /// prevents reading the type of a missing neighbour.
        /// </summary>
        public bool ConnectToDistalNeighborWhichIsReconstruction
        {
            get
            {
                return
                    ConnectToDistalNeighbor &&
                    ReconstructionTypeCollection.TeethWithReconstructions.Contains(DistalNeighbor.ReconstructionType);
            }
        }

        public bool ConnectToNeighborWhichIsReconstruction
        {
            get
            {
                return
                    ConnectToDistalNeighborWhichIsReconstruction || ConnectToMesialNeighborWhichIsReconstruction;
            }
        }

        /// <summary>
        /// Returns the first connecting part of this tooth whose Teeth include the mesial
        /// neighbour. It returns null when there is no mesial neighbour or no such part.
        /// </summary>
        public ToothPart ConnectedToMesialNeighborByExistingConstruction
        {
            get
            {
                var t = MesialNeighbor;
                if (t == null)
                    return null;
                foreach (var part in GetAllPartsByType(ToothPartTypeCollection.ConnectingParts))
                {
                    if (part.Teeth.Contains(t))
                        return part;
                }
                return null;
            }
        }

        /// <summary>
        /// Delegates to the distal neighbour's mesial-side search, so the answer comes from that
        /// tooth's connecting parts.
        /// </summary>
        public ToothPart ConnectedToDistalNeighborByExistingConstruction
        {
            get
            {
                var t = DistalNeighbor;
                if (t == null)
                    return null;

                return t.ConnectedToMesialNeighborByExistingConstruction;
            }
        }

        /// <summary>
        /// This function returns the next tooth in the mesial direction according to the tooth number!
        /// Do not use this if you are looking for real neighbors!
        /// </summary>
        /// <param name="ignoreThese">Here you can specify ReconstructionType of tooth placeholders that will be jump over the return a tooth that is not in this list</param>
        /// <returns>Next toothtype in the mesial direction. If no tooth has been found return null.
        /// If ignoreThese contains ReconstructionType.Undefined, tooth numbers without a tooth are jumped over.</returns>
        public Tooth GetNextInMesialDir(ReconstructionTypeCollection ignoreThese) { int v = -1; return GetNextInMesialDirOrItsPossibleNumber(ignoreThese, out v); }
        /// <summary>
        /// Walks tooth numbers toward the midline. The position decreases to 1, then the number
        /// crosses to the paired quadrant (1↔2, 3↔4) keeping position 1, and from there the
        /// position increases. For example, 13 yields candidates 12, 11, 21, 22 and so on.
        /// </summary>
        public Tooth GetNextInMesialDirOrItsPossibleNumber(ReconstructionTypeCollection ignoreThese, out int toothNumberOfPossibleNeighborEvenIfNoToothIsFound)
        {
            toothNumberOfPossibleNeighborEvenIfNoToothIsFound = -1;

            int posInQuaArr = this.PositionInQuadrant;
            int quadrant = this.Quadrant;
            if (Quadrant == 0)
                return null;

            if (IsMultidie)
                return null;

            // Once set, every further step moves outward in the new quadrant instead of toward
            // position 1.
            bool crossedMiddle = false;
            while (posInQuaArr <= 8)
            {
                if(posInQuaArr > 1 && !crossedMiddle)
                    posInQuaArr--;
                else if(posInQuaArr == 1 && !crossedMiddle)
                {
                    switch(quadrant)
                    {
                        case 1:
                            quadrant = 2;
                            break;
                        case 2:
                            quadrant = 1;
                            break;
                        case 3:
                            quadrant = 4;
                            break;
                        case 4:
                            quadrant = 3;
                            break;
                    }
                    crossedMiddle = true;
                }
                else
                    posInQuaArr++;

                int numberFixed = quadrant * 10 + posInQuaArr;
                // An invalid number ends the search and resets the out value to -1.
                if (ToothSorter.INVALID_TOOTH_NUMBER(numberFixed))
                {
                    toothNumberOfPossibleNeighborEvenIfNoToothIsFound = -1;
                    return null;
                }

                // Each candidate is reported before it is checked. The caller therefore learns the
                // number of the possible neighbour even when Jaw holds no tooth for it.
                toothNumberOfPossibleNeighborEvenIfNoToothIsFound = numberFixed;
                Tooth t = this.Jaw[numberFixed]; //not found --> null
                // An empty number stops the walk unless Undefined is in the ignore set. With a
                // null ignore set, the tooth at the next number is returned whatever its type.
                if (t == null)
                {
                    if (ignoreThese == null || !ignoreThese.Contains(ReconstructionType.Undefined))
                        return null;
                }
                else if (ignoreThese == null || !ignoreThese.Contains(t.ReconstructionType))
                    return t;
            }

            return null; // this will only happen with teeth number like 00. 
        }

        /// <summary>
        /// This function returns the next tooth in the distal direction with the tooth number!
        /// Do not use this if you are looking for real neighbors!
        /// In most cases this will be ReconstructionType.MissingTooth
        /// </summary>
        public Tooth DistalNeighbor { get { return GetNextInDistalDir(new ReconstructionTypeCollection(ReconstructionType.MissingTooth)); } }

        /// <summary>
        /// This function returns the next tooth in the distal direction with the tooth number!
        /// Do not use this if you are looking for real neighbors!
        /// </summary>
        /// <param name="ignoreThese">Tooth placeholder types to jump over</param>
        /// <returns>The next tooth in the distal direction or null if no tooth has been found.
        ///     If ignoreThese contains ReconstructionType.Undefined, tooth numbers without a tooth are jumped over.</returns>
        public Tooth GetNextInDistalDir(ReconstructionTypeCollection ignoreThese) { int v = -1; return GetNextInDistalDirOrItsPossibleNumber(ignoreThese, out v); }
        /// <summary>
        /// Unlike the mesial walk, this one only increases the position within the same quadrant
        /// and never crosses the midline. For example, 16 yields candidates 17 and then 18. The
        /// loop stops once the position passes 8.
        /// </summary>
        public Tooth GetNextInDistalDirOrItsPossibleNumber(ReconstructionTypeCollection ignoreThese, out int toothNumberOfPossibleNeighborEvenIfNoToothIsFound)
        {
            toothNumberOfPossibleNeighborEvenIfNoToothIsFound = -1;

            if (Quadrant == 0)
                return null;

            int posInQuaArr = this.PositionInQuadrant;
            while (posInQuaArr <= 8)
            {
                posInQuaArr++;
                int numberFixed = Quadrant * 10 + posInQuaArr;
                if (ToothSorter.INVALID_TOOTH_NUMBER(numberFixed))
                {
                    toothNumberOfPossibleNeighborEvenIfNoToothIsFound = -1;
                    return null;
                }

                toothNumberOfPossibleNeighborEvenIfNoToothIsFound = numberFixed;
                Tooth t = this.Jaw[numberFixed];
                if (t == null)
                {
                    if (ignoreThese == null || !ignoreThese.Contains(ReconstructionType.Undefined))
                        return null;
                }
                else if (ignoreThese == null || !ignoreThese.Contains(t.ReconstructionType))
                    return t;
            }

            return null; // this will only happen with teeth number like 08. 
        }

        #region Connector
        /// <summary>
        /// Each removal is wrapped in its own try, so a failure is reported through ErrorReporting
        /// and the remaining connectors are still removed. The loop runs over a separate list
        /// rather than the tooth's part list.
        /// </summary>
        public void RemoveConnectors()
        {
            foreach (var part in new List<ToothPart>(GetAllPartsByType(ToothPartType.Connector)))
                try
                {
                    part.RemovePart();
                }
                catch(Exception ex)
                { 
                    ErrorReporting.HandleException(ex, true); 
                }
        }

        /// <summary>
        /// Get the ToothPart of the connector to the mesial neighbor
        /// </summary>
        public ToothPart MesialConnector
        {
            // Returns a connector part that appears both in this tooth's parts and in the mesial
            // neighbour's parts. Matches are found by comparing every pair with ==.
            get
            {
                if (MesialNeighbor == null)
                    return null;

                foreach (var part in this.GetAllPartsByType(ToothPartType.Connector))
                {
                    foreach (var part2 in this.MesialNeighbor.GetAllPartsByType(ToothPartType.Connector))
                    {
                        if (part2 == part)
                        {
                            return part2;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Get the ToothPart of the connector to the distal neighbor
        /// </summary>
        public ToothPart DistalConnector
        {
            // Same pairwise search as MesialConnector, run against the distal neighbour's
            // connectors.
            get
            {
                if (DistalNeighbor == null)
                    return null;

                foreach (var part in this.GetAllPartsByType(ToothPartType.Connector))
                {
                    foreach (var part2 in this.DistalNeighbor.GetAllPartsByType(ToothPartType.Connector))
                    {
                        if (part2 == part)
                        {
                            return part2;
                        }
                    }
                }

                return null;
            }
        }

        #endregion

        /// <summary>
        /// Builds a new list in Parts order.
        /// </summary>
        public List<ToothPart> GetAllPartsByType(ToothPartType type)
		{
			List<ToothPart> ret = new List<ToothPart>();
			
			foreach (var part in Parts)
				if (part.PartType == type)
					ret.Add(part);

			return ret;
		}
		/// <summary>
		/// An empty collection gives an empty list, and a single type delegates to the single-type
		/// overload.
		/// </summary>
		public List<ToothPart> GetAllPartsByType(ToothPartTypeCollection type)
		{
            List<ToothPart> ret = new List<ToothPart>();

            if (type.Count == 0)
                return ret;
            if (type.Count == 1)
                return GetAllPartsByType(type[0]);

            var parts = Parts;
            if (parts.Count == 0)
                return ret;

            // A collection equal to All in the same order returns the Parts result itself instead
            // of a filtered copy.
            if (type.Count == ToothPartTypeCollection.AllCount && type.SequenceEqual(ToothPartTypeCollection.All))
                return parts;

            foreach (var part in parts)
                if (type.Contains(part.PartType))
                    ret.Add(part);

            return ret;
		}

        /// <summary>
        /// Lists are sorted in the same order as the ReConstructionTypeList. If you are in need of unsorted
        /// results have a look at GetAllPartsByTypeUnorderd
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public List<ToothPart> GetAllPartsByTypeOrderedByTypeList(ToothPartTypeCollection type)
        {
            // Unlike the other overloads, a null collection returns null here.
            if (type == null)
                return null;
            if (type.Count == 0)
                return new List<ToothPart>();
            if (type.Count == 1)
                return GetAllPartsByType(type[0]);

            var parts = Parts;
            if (parts.Count == 0)
                return new List<ToothPart>();

            // Each part's type is mapped to its index in the collection. With All in order, a
            // prepared index dictionary is used. With more than 20 types, or more than 100
            // type-times-part combinations, a cache is filled as lookups happen. Otherwise IndexOf
            // is called for each part.
            Dictionary<ToothPartType, int> indexDic = null;
            if (type.Count == ToothPartTypeCollection.AllCount && type.SequenceEqual(ToothPartTypeCollection.All))
                indexDic = ToothPartTypeCollection.AllOrderIndexDictonary;
            else if (type.Count > 20 || type.Count * parts.Count > 100)
                indexDic = new Dictionary<ToothPartType, int>();

            List<KeyValuePair<int, ToothPart>> temp = new List<KeyValuePair<int, ToothPart>>();
            foreach (var part in parts)
            {
                int index = -1;
                if(indexDic == null || !indexDic.TryGetValue(part.PartType, out index))
                {
                    index = type.IndexOf(part.PartType);
                    if (indexDic != null)
                        indexDic[part.PartType] = index;
                }

                // Parts whose type is absent from the collection get index -1 and are dropped.
                if (index >= 0)
                    temp.Add(new KeyValuePair<int, ToothPart>(index, part));
            }

            if (temp.Count == 0)
                return new List<ToothPart>();

            if (temp.Count == 1)
                return new List<ToothPart>() { temp[0].Value };

            // OrderBy is stable, so parts of the same type keep their Parts order. For example,
            // types [A, B] with parts [B1, A1, C1] give [A1, B1].
            return temp.OrderBy((t) => t.Key).Select((t) => t.Value).ToList();
        }

        /// <summary>
        /// Plain delegation, so the result follows Parts order.
        /// </summary>
        public List<ToothPart> GetAllPartsByTypeUnorderd(ToothPartTypeCollection type)
        {
            return GetAllPartsByType(type);
        }


        /// <summary>
        /// Set membership decides inclusion, and the result keeps Parts order.
        /// </summary>
        public List<ToothPart> GetAllPartsByType(HashSet<ToothPartType> type)
        {
            List<ToothPart> ret = new List<ToothPart>();

            foreach (var part in Parts)
                if (type.Contains(part.PartType))
                    ret.Add(part);

            return ret;
        }

        /// <summary>
        /// The last digit is the position in the quadrant. Positions 4 to 8 count, so 14 gives true
        /// and 13 gives false.
        /// </summary>
        public bool ToothNumberIsMolarOrPremolar { get { return ToothNumber % 10 > 3; } }

        public static bool IsMolarOrPremolar(int toothNumber) { return toothNumber % 10 > 3; }

        public ToothTerminology ToothTermilogy
		{
			get
			{
				// Positions 1–2 are incisal, 3 canine, 4–5 premolar and 6–8 molar. Any other
				// position, such as 0 or 9, is UNKNOWN.
				switch (PositionInQuadrant)
				{
					case 1:
					case 2:
						return ToothTerminology.INCISAL;
					case 3:
						return ToothTerminology.CANINE;
					case 4:
					case 5:
						return ToothTerminology.PREMOLAR;
					case 6:
					case 7:
					case 8:
						return ToothTerminology.MOLAR;
					default:
						return ToothTerminology.UNKNOWN;
				}
			}
		}
        
        public Matrix4 CurrentJawTransformation
        {
            get
            {
                // A null IsUpper selects the upper-jaw transformation here, whereas
                // GetUnsegmentedJawPartThatIsNearestToThisTooth treats null as lower.
                return (IsUpper ?? true) ? CurrentJawTransformationUpperJaw : CurrentJawTransformationLowerJaw;
            }
        }

        Matrix4 CurrentJawTransformationUpperJaw
        {
            get
            {
                return this.Jaw.CurrentJawTransformationUpperJaw;
            }
        }


        Matrix4 CurrentJawTransformationLowerJaw
        {
            get
            {
                return this.Jaw.CurrentJawTransformationLowerJaw;
            }
        }

        private static Dictionary<ToothPartType, int> _PartPrioritiesIndexDictionary = null;

        /// <summary>
        /// Matches text containing RenderEffect followed later by Name, text containing Material or
        /// ToothColor, or text starting with m_ that contains ConstructionParam. The pattern is
        /// compiled and culture-invariant.
        /// </summary>
        public static readonly Regex CopyConstructionInformationFromToothRegExp = new Regex(@".*RenderEffect.*Name|.*Material.*|.*ToothColor.*|m_.*ConstructionParam.*", RegexOptions.Compiled | RegexOptions.CultureInvariant);



        /// <summary>
        /// The state argument is ignored. Only OnToothNumberChanged is raised, with this tooth as
        /// sender and empty event arguments.
        /// </summary>
        private void updateToothNumber(object state)
        {
            if (OnToothNumberChanged != null)
                OnToothNumberChanged(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// Does nothing unless an update is pending, and stops early once a hard shutdown has
        /// begun.
        /// </summary>
        private void UpdateAxisVisualizationDeferredInvoke()
        {
            try
            {
                if (_updateAxisVisualizationDeferredPending)
                {
                    if (ConfigBase.HasHardShutdownStarted) { return; }
                    // While other async tasks run, the update is postponed. The AsyncTasksFinished
                    // handler is subscribed only once, guarded by the AsyncAwait flag, so repeated
                    // calls do not stack subscriptions.
                    if (DentalConfig.AsyncAwaitHelperBase.TotalAsyncTasksRunning > 0) // some other task is updateing jaw positions. 
                    //wait till they are finished otherwise the updated Vecs will be refreshed till eternity (since we continue updating while they update).
                    {
                        //wait for async finished
                        if (!_updateAxisVisualizationDeferredPendingAsyncAwait)
                        {
                            _updateAxisVisualizationDeferredPendingAsyncAwait = true;
                            DentalConfig.AsyncAwaitHelperBase.AsyncTasksFinished += UpdateAxisVisualizationDeferred_AsyncAwaitHelperBase_AsyncTasksFinished;
                        }
                        return;//finally see below 
                    }
                    UpdateAxisVisualization();
                }
            }
            catch (Exception ex)
            {
                // The second argument is true only when IsPrototypeRelease is explicitly false. A
                // null setting is treated as a prototype release.
                ErrorReporting.HandleException(new Exception("UpdateAxisVisualizationDeferredInvoke crash", ex), !(Config.ApplicationSettings.IsPrototypeRelease ?? true));
            }
            finally
            {
                // Runs on every path, including the early returns, so the stored priority is
                // always reset to 0 after an attempt.
                _updateAxisVisualizationDeferredPendingWithPriority = (DispatcherPriority)0;
            }
        }
        
        /// <summary>
        /// Snapshot of the tooth's axis vectors and its estimated mesial axis and center. Two
        /// snapshots can be compared to detect a change.
        /// </summary>
        [Serializable]
        public struct ToothAxisBackupToken
        {
            internal Vec3 AxisInsertion;
            internal Vec3 AxisTelescope;
            internal Vec3 AxisHybridCrownBottom;
            internal Vec3 AxisEndoCrownPost;
            internal Vec3 AxisAbutmentTop;
            internal Vec3? EstimatedAxisMesial;
            internal Vec3? EstimatedCenter;

            /// <summary>
            /// Returns true at the first field that differs, comparing the axis vectors with
            /// Equal_Or_Both_NaN_Or_Infinity. For the nullable estimates, one set and one null
            /// counts as different, while both null counts as equal.
            /// </summary>
            public bool IsSomethingDifferent(ToothAxisBackupToken b2)
            {
                if (!AxisInsertion.Equal_Or_Both_NaN_Or_Infinity(b2.AxisInsertion))
                    return true;
                if (!AxisTelescope.Equal_Or_Both_NaN_Or_Infinity(b2.AxisTelescope))
                    return true;
                if (!AxisHybridCrownBottom.Equal_Or_Both_NaN_Or_Infinity(b2.AxisHybridCrownBottom))
                    return true;
                if (!AxisEndoCrownPost.Equal_Or_Both_NaN_Or_Infinity(b2.AxisEndoCrownPost))
                    return true;
                if (!AxisAbutmentTop.Equal_Or_Both_NaN_Or_Infinity(b2.AxisAbutmentTop))
                    return true;
                if (EstimatedAxisMesial.HasValue != b2.EstimatedAxisMesial.HasValue ||
                    (EstimatedAxisMesial.HasValue && !EstimatedAxisMesial.Value.Equal_Or_Both_NaN_Or_Infinity(b2.EstimatedAxisMesial.Value)))
                    return true;
                if (EstimatedCenter.HasValue != b2.EstimatedCenter.HasValue ||
                     (EstimatedCenter.HasValue && !EstimatedCenter.Value.Equal_Or_Both_NaN_Or_Infinity(b2.EstimatedCenter.Value)))
                    return true;
                return false;
            }
        }

        [Serializable]
        public partial class UpdateAxisVisualizationDisabledLock : IDisposable
        {
            private Tooth _t = null;
            public bool RefreshOnDispose = true;

            /// <summary>
            /// Increments the tooth's update-ignore counter with Interlocked, so nested locks on
            /// one tooth each add their own count. A null tooth leaves every counter untouched.
            /// RefreshOnDispose keeps the constructor argument, which defaults to true.
            /// </summary>
            public UpdateAxisVisualizationDisabledLock(Tooth t, bool refreshOnDispose = true)
            {
                RefreshOnDispose = refreshOnDispose;

                _t = t;
                if (_t != null)
                    Interlocked.Increment(ref _t._TriggerAxisVisualizationAndToothNumberUpdate_ignoreUpdateEvent);
            }
        }
	}
}
