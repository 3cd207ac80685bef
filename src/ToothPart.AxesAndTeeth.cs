using System;
using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using EnumerableExtensions;

namespace EvreNor
{
    public partial class ToothPart : ViewerObject
    {
        /// <summary>
        /// The flag is stored as an integer mesh-data entry. A missing entry reads as 0, so the
        /// flag stays false until it is set, and any stored value above zero reads as true.
        /// </summary>
        public bool AxisMesialIsEstimateFromScandata
        {
            get => (GetMeshData_Int("AxisMesialIsEstimateFromScandata") ?? 0) > 0;
            set => SetMeshData_Int("AxisMesialIsEstimateFromScandata", value ? 1 : 0);
        }
        /// <summary>
        /// Reads follow the shared reference object when it is a ToothPart, so every part sharing
        /// it reports the same axis. A write throws if the part has any reference object. A
        /// successful write notifies the owning tooth that its axes changed.
        /// </summary>
        public Vec3 AxisMesial
        {
            get
            {
                if (SharedPropertyReferenceObject is ToothPart tp)
                {
                    return tp.AxisMesial;
                }
                return m_AxisMesial;
            }
            set
            {
                if (SharedPropertyReferenceObject != null)
                {
                    throw new Exception(SharedObjectSetsPropertyOfReferenceObjectError);
                }
                m_AxisMesial = value;
                Tooth?.RaiseOnToothAxesChanged();
            }
        }
        public Vec3 AxisBuccal
        {
            get
            {
                // The buccal axis is derived, not stored: the owning tooth computes it from the
                // mesial and occlusal axes. Without a tooth the result is the zero vector.
                if (Tooth == null)
                    return Vec3.Zero;
                var axisMesial = AxisMesial;
                var axisOcclusal = AxisOcclusal;
                return Tooth.CalculateAxisBuccal(axisMesial, axisOcclusal);
            }
        }
        public Vec3[] Axes
        {
            get
            {
                var axisMesial = AxisMesial;
                var axisOcclusal = AxisOcclusal;
                var axisBuccal = Tooth == null ? Vec3.Zero : Tooth.CalculateAxisBuccal(axisMesial, axisOcclusal);
                // The entries are ordered mesial, buccal, occlusal, and the buccal entry is the
                // zero vector when the part has no tooth.
                return new Vec3[] { axisMesial, AxisBuccal, axisOcclusal };
            }
        }
        public Vec3 GetAxisOcclusalOfTeeth(bool alwaysIgnoreTheAxisOfThisPartAndLookAtTeethFirst)
        {
            // Delegation happens when this part's reference object is a ToothPart; the answer
            // then comes entirely from that referenced part.
            if (SharedPropertyReferenceObject is ToothPart tp)
            {
                return tp.GetAxisOcclusalOfTeeth(alwaysIgnoreTheAxisOfThisPartAndLookAtTeethFirst);
            }
            // Passing true starts from the zero vector, so the teeth are always consulted.
            // Otherwise the part's own occlusal axis is kept unless it is NaN, infinite or zero.
            var axis = alwaysIgnoreTheAxisOfThisPartAndLookAtTeethFirst ? Vec3.Zero : AxisOcclusal;
            if(alwaysIgnoreTheAxisOfThisPartAndLookAtTeethFirst || axis.isNaN_Or_Infinity || axis.isZeroVector)
            {
                var teeth = this.Teeth;
                if(teeth.Count == 0)
                {
                    // With no teeth the starting axis comes back unchanged, which is the zero
                    // vector when the flag was true.
                    return axis;
                }
                else if (teeth.Count == 1)
                {
                    // A single tooth's axis is taken as it is, without the NaN filtering used when
                    // there are several teeth.
                    axis = teeth[0].AxisOcclusal;
                }
                else
                {
                    // Several teeth are averaged only when the jaw side is known. For example,
                    // axes (0,0,1) and (0,0.2,1) sum to (0,0.2,2), which normalizes to about
                    // (0,0.0995,0.995). If the sum cannot be normalized or is zero, the starting
                    // axis is returned.
                    if (IsUpper == null)
                        return axis;
                    var sumAxisOcclusal = Vec3.Zero;
                    foreach (var t in teeth)
                    {
                        var a = t.AxisOcclusal;
                        if(!a.isNaN_Or_Infinity)
                        {
                            sumAxisOcclusal += a;
                        }
                    }
                    if (sumAxisOcclusal.Normalize() && !sumAxisOcclusal.isZeroVector)
                    {
                        return sumAxisOcclusal;
                    }
                    return axis;
                }
            }
            return axis;

        }
        public static Vec3? CalculateOcclusalAxisOfAllParts(List<ToothPart> vos, bool? isUpper = null)
        {
            // Parts are filtered by their own occlusal axis but contribute the referenced part's
            // axis when one is shared. The query is lazy, so Any and Aggregate each run the
            // selector.
            var axes = vos.Where(tp => !tp.AxisOcclusal.isNaN_Or_Infinity && !tp.AxisOcclusal.isZeroVector).Select(tp =>
            {
                var axis = tp.SharedPropertyReferenceObject is ToothPart otherPart ? otherPart.AxisOcclusal : tp.AxisOcclusal;

                // WICHTIG: sonst ist die Summe neutral falls z.B. die Achsen von oben/unten genau entgegengesetzt sind 
                if (isUpper != null && tp.IsUpper != isUpper)
                {
                    return -axis;
                }
                return axis;
            });
            if (!axes.Any())
                return null;
            var sum = axes.Aggregate((a, b) => a + b);
            // When Normalize reports failure, null is returned, just as when no part had a usable
            // axis.
            if (!sum.Normalize())
                return null;
            return sum;
        }
        protected internal void AddTooth(Tooth tooth)
        {
            // Duplicates are ignored, so a tooth appears at most once in the list.
            lock (m_Teeth)
            {
                if (!m_Teeth.Contains(tooth))
                    m_Teeth.Add(tooth);
            }
        }
        protected virtual void OnRemovedFromTooth(Tooth tooth)
        {
            
        }
        /// <summary>
        /// Returns null when the tooth was not listed, false when other teeth remain, and true when
        /// the removal left the part without teeth. The hook runs only after an actual removal.
        /// </summary>
        protected internal bool? RemoveTooth(Tooth tooth)
        {
            lock (m_Teeth)
            {
                if (!m_Teeth.Remove(tooth))
                    return null;
                OnRemovedFromTooth(tooth);
            }
            if (m_Teeth.Count > 0)
                return false;
            return true;
        }
        public List<Tooth> Teeth
        {
            get
            {
                lock (m_Teeth)
                {
                    // Callers get a copy taken under the lock, so iterating or changing it leaves
                    // the part's list untouched.
                    return new List<Tooth>(m_Teeth);
                }
            }
        }
        public List<Tooth> TeethSortedAlongJaw
        {
            get
            {
                lock (m_Teeth)
                {
                    // The list is ordered by the extended tooth number from ToothSorter and
                    // returned as a new list.
                    return m_Teeth.OrderBy(t => ToothSorter.TOOTH_NUMBER_TO_EXTENDED(t.ToothNumber)).ToList();
                }
            }
        }
        public void SortTeethAlongJaw()
        {
            lock (m_Teeth)
            {
                // Lists with zero or one tooth are already in order and are left as they are.
                if (m_Teeth.Count <= 1)
                    return;
                m_Teeth = TeethSortedAlongJaw;
            }
        }
        public Tooth ToothSharedWith(List<Tooth> otherTeeth)
            => m_Teeth == null ? null : ToothList.ToothSharedWith(m_Teeth, otherTeeth);
        /// <summary>
        /// A null other part yields null here and an empty list from TeethSharedWith.
        /// </summary>
        public Tooth ToothSharedWith(ToothPart tpOther) => tpOther == null ? null : ToothSharedWith(tpOther.Teeth);
        public List<Tooth> TeethSharedWith(List<Tooth> otherTeeth)
            => ToothList.TeethSharedWith(m_Teeth, otherTeeth);
        public List<Tooth> TeethSharedWith(ToothPart tpOther) => tpOther == null ? new List<Tooth>() : TeethSharedWith(tpOther.Teeth);
        public bool TeethAreEqual(IReadOnlyList<Tooth> teethOther, bool ignoreOrderOfTeeth)
        {
            // A null or empty comparison list matches only when this part has no teeth.
            if (teethOther.IsNullOrEmpty())
            {
                return Teeth.IsNullOrEmpty();
            }
            return ToothList.AreEqual(Teeth, teethOther, ignoreOrderOfTeeth);
        }
        public bool TeethAreEqual(ToothPart tpOther, bool ignoreOrderOfTeeth)
        {
            // The same instance always matches, and a null part counts as an empty tooth list.
            if (tpOther == this)
                return true;
            if (tpOther == null)
                return Teeth.Count == 0;
            return TeethAreEqual(tpOther.Teeth, ignoreOrderOfTeeth);
        }
        // z.B. 17
        public Tooth LeftmostTooth
        {
            get
            {
                Tooth retTooth = null;
                // Only interval indices from 0 to 15 can win, and -1 marks an unplaced tooth. For
                // example, indices 5 and 3 select the tooth with 3, and with no qualifying tooth
                // the result is null.
                int bestN = 16;
                foreach (var tooth in Teeth)
                {
                    var n = tooth.ToothIntervalIndex;
                    if (n != -1 && n < bestN)
                    {
                        bestN = n;
                        retTooth = tooth;
                    }
                }
                return retTooth;
            }
        }
        // z.B. 27
        public Tooth RightmostTooth
        {
            get
            {
                Tooth retTooth = null;
                // Starting at -1 lets any non-negative index win, with the largest one kept.
                int bestN = -1;
                foreach (var tooth in Teeth)
                {
                    var n = tooth.ToothIntervalIndex;
                    if (n != -1 && n > bestN)
                    {
                        bestN = n;
                        retTooth = tooth;
                    }
                }
                return retTooth;
            }
        }
        /// <summary>
        /// Either entry may be null when no tooth has a valid interval index.
        /// </summary>
        public Tooth[] LeftRightmostTooth => new Tooth[] { LeftmostTooth, RightmostTooth };

        /// <summary>
        /// z.B. der Nachbar 16 entspricht dem 17
        /// </summary>
        public Tooth LeftmostNeighborTooth => LeftmostTooth?.LeftNeighbor;

        /// <summary>
        /// z.B. der Nachbar 28 entspricht dem 27
        /// </summary>
        public Tooth RightmostNeighborTooth => RightmostTooth?.RightNeighbor;
        /// <summary>
        /// An entry is null when the outermost tooth is missing.
        /// </summary>
        public Tooth[] LeftRightNeighborTooth => new Tooth[] { LeftmostNeighborTooth, RightmostNeighborTooth };

        public void DebugReverseTeeth()
        {
            // Reverses the stored list in place, without taking the lock the other members use.
            m_Teeth.Reverse();
        }
    }
}
