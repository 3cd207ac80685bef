/*
 * Orders, groups and converts two-digit tooth numbers whose tens digit is the quadrant (1–4) and
 * whose units digit is the position (1–8). Sorting along the jaw uses an "extended" number that
 * runs over each arch from back to back. Subtracting two extended numbers therefore serves as a
 * List.Sort comparer, and overloads apply it to teeth, tooth lists, parts and raw numbers. Bridge
 * grouping takes the input teeth in jaw order and flood-fills from each one through connecting
 * parts and neighbour connector flags. The out-parameter overload then splits those groups into
 * bridges and single teeth. Two lookup tables, built once in the static constructor, supply the
 * position ranks that the molar/incisor comparers subtract.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using DentalConfig;




namespace EvreNor
{
    public class ToothSorter
    {
        /// <summary>
        /// Ranks each valid tooth number with the whole upper jaw before the lower jaw. Within a
        /// jaw, position 1 of both quadrants comes before position 2, and so on: 11→0, 21→1, 12→2,
        /// 28→15, 31→16, 48→31.
        /// </summary>
        private static Dictionary<int, int> _TOOTH_NUMBER_TO_MOLAR_BEFORE_INCISAL_ORDER_BUT_SEPARATE_JAWS;
        /// <summary>
        /// Ranks each valid tooth number across both jaws by position first: 11→32, 21→33, 31→34,
        /// 41→35, 12→36 … 48→63. Values start at 32 because pos is not reset after the first table;
        /// the comparers below use only differences between ranks.
        /// </summary>
        private static Dictionary<int, int> _TOOTH_NUMBER_TO_MOLAR_BEFORE_INCISAL_ORDER_COMBINE_JAWS;


        static ToothSorter()
        {
            _TOOTH_NUMBER_TO_MOLAR_BEFORE_INCISAL_ORDER_BUT_SEPARATE_JAWS = new Dictionary<int, int>();
            int pos = 0;
            // q takes only 1 and 3, and q + 1 covers quadrants 2 and 4. Each outer pass therefore
            // fills one jaw, interleaving its two quadrants by position.
            for (int q = 1; q <= 3; q += 2)
            {
                for (int p = 1; p <= 8; p++)
                {
                    _TOOTH_NUMBER_TO_MOLAR_BEFORE_INCISAL_ORDER_BUT_SEPARATE_JAWS[q * 10 + p] = pos++;
                    _TOOTH_NUMBER_TO_MOLAR_BEFORE_INCISAL_ORDER_BUT_SEPARATE_JAWS[(q + 1) * 10 + p] = pos++;
                }
            }
            _TOOTH_NUMBER_TO_MOLAR_BEFORE_INCISAL_ORDER_COMBINE_JAWS = new Dictionary<int, int>();
            // Position is the outer loop here, so all four quadrants at one position get
            // consecutive ranks before the next position starts.
            for (int p = 1; p <= 8; p++)
            {
                for (int q = 1; q <= 3; q += 2)
                {
                    _TOOTH_NUMBER_TO_MOLAR_BEFORE_INCISAL_ORDER_COMBINE_JAWS[q * 10 + p] = pos++;
                    _TOOTH_NUMBER_TO_MOLAR_BEFORE_INCISAL_ORDER_COMBINE_JAWS[(q + 1) * 10 + p] = pos++;
                }
            }
        }


        /// <summary>
        /// Builds a new list on every get: 32 numbers in the order 11–18, 21–28, 31–38, 41–48. A
        /// caller may change it without affecting later calls.
        /// </summary>
        public static List<int> AllToothNumbers
        {
            get
            {
                List<int> toothNumbers = new List<int>();
                for (int i = 11; i <= 18; i++)
                    toothNumbers.Add(i);
                for (int i = 21; i <= 28; i++)
                    toothNumbers.Add(i);
                for (int i = 31; i <= 38; i++)
                    toothNumbers.Add(i);
                for (int i = 41; i <= 48; i++)
                    toothNumbers.Add(i);

                return toothNumbers;
            }
        }

        /// <summary>
        /// Accepts exactly the 32 numbers with tens digit 1–4 and units digit 1–8. For example, 10,
        /// 19 and 20 fail the second check, and 50 fails the first.
        /// </summary>
        public static bool VALID_TOOTH_NUMBER(int TN)
        {
            if (TN <= 10 || TN >= 50)
                return false;
            if (TN % 10 == 0 || TN % 10 > 8)
                return false;
            return true;
        }


        public static bool INVALID_TOOTH_NUMBER(int TN)
        {

            return !VALID_TOOTH_NUMBER(TN);
        }
        /// <summary>
        /// Converts a tooth number into the "extended" numbering scheme with 16 teeth per arch
        /// </summary>
        public static int TOOTH_NUMBER_TO_EXTENDED(int TN)
        {
            // Invalid numbers map to 0, which no valid tooth produces, so in subtraction comparers
            // built on this method they sort ahead of every real tooth.
            if (INVALID_TOOTH_NUMBER(TN))
                return 0;

            int baseNumber = (TN < 30) ? 100 : 200; //101 to 116, 201 to 216
            // Odd quadrants (1 and 3) count down toward the midline, so their back teeth come
            // first: 18→101, 11→108. Even quadrants continue upward: 21→109, 28→116. The lower
            // arch uses base 200 the same way: 38→201, 31→208, 41→209, 48→216.
            if (((TN / 10) % 2) == 1)
                return baseNumber + (8 - (TN % 10)) + 1;
            else
                return baseNumber + (TN % 10) + 8;
        }


        /// <summary>
        /// Inverse of TOOTH_NUMBER_TO_EXTENDED. Anything outside 101–116 and 201–216, including 117
        /// and 200, gives 0.
        /// </summary>
        public static int TOOTH_NUMBER_FROM_EXTENDED(int TNE)
        {
            if (TNE < 101 || TNE > 216
                || (TNE > 116 && TNE < 201))
                return 0;

            // base10 is 10 for the upper arch and 30 for the lower arch, the tens of the odd
            // quadrant on that arch.
            int base10 = ((TNE / 100) - 1) * 20 + 10;

            int last2 = TNE % 100;
            // Units 1–8 lie in the odd quadrant counted from the back: 101→18, 108→11. Units 9–16
            // lie in the even quadrant: 109 gives 10+2+9 = 21, and 216 gives 30+2+16 = 48.
            if (last2 <= 8)
            {
                last2 = base10 + (8 - last2) + 1;
            }
            else
            {
                last2 = base10 + 2 + last2;
            }
            return last2;
        }

        /// <summary>
        /// Scans once for the smallest Tooth.TOOTH_NUMBER_TO_EXTENDED value. Only a strictly
        /// smaller value replaces the current pick, so on ties the earlier tooth in the list wins.
        /// Null or empty input gives null.
        /// </summary>
        public static Tooth FirstToothAlongJaw(List<Tooth> teeth)
        {
            if (teeth == null || teeth.Count == 0)
                return null;
            Tooth t = teeth[0];
            if (teeth.Count > 1)
            {
                int ToothNumberExtended = Tooth.TOOTH_NUMBER_TO_EXTENDED(t.ToothNumber);
                for (int i = 1; i < teeth.Count; i++)
                {
                    Tooth t2 = teeth[i];
                    int tt2 = Tooth.TOOTH_NUMBER_TO_EXTENDED(t2.ToothNumber);
                    if (tt2 < ToothNumberExtended)
                    {
                        t = t2;
                        ToothNumberExtended = tt2;
                    }

                }
            }
            return t;
        }

        /// <summary>
        /// Mirror of FirstToothAlongJaw, keeping the largest extended value. Ties again keep the
        /// earliest tooth in the list.
        /// </summary>
        public static Tooth LastToothAlongJaw(List<Tooth> teeth)
        {
            if (teeth == null || teeth.Count == 0)
                return null;
            Tooth t = teeth[0];
            if (teeth.Count > 1)
            {
                int ToothNumberExtended = Tooth.TOOTH_NUMBER_TO_EXTENDED(t.ToothNumber);
                for (int i = 1; i < teeth.Count; i++)
                {
                    Tooth t2 = teeth[i];
                    int tt2 = Tooth.TOOTH_NUMBER_TO_EXTENDED(t2.ToothNumber);
                    if (tt2 > ToothNumberExtended)
                    {
                        t = t2;
                        ToothNumberExtended = tt2;
                    }

                }
            }
            return t;
        }

        /// <summary>
        /// Comparer for List.Sort: the sign of the extended-number difference orders teeth along
        /// the jaw. The same reference short-circuits to 0 before any number is read.
        /// </summary>
        public static int SortTeethAlongJawCompare(Tooth t1, Tooth t2)
        {
            if (t1 == t2)
                return 0;


            return Tooth.TOOTH_NUMBER_TO_EXTENDED(t1.ToothNumber) - Tooth.TOOTH_NUMBER_TO_EXTENDED(t2.ToothNumber);
        }


        /// <summary>
        /// Orders tooth groups by each group's first tooth along the jaw that is not shared with
        /// the other group; empty groups sort first. Example: {11,12} against {12,13}. minT1 is 108
        /// for tooth 11 and minT2 is 106 for tooth 13, giving 2, so the second group sorts first.
        /// </summary>
        public static int SortTeethAlongJawCompareForBridges(List<Tooth> t1, List<Tooth> t2)
        {
            if (t1 == t2)
                return 0;
            if (t1.Count == 0)
            {
                if (t2.Count == 0)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }

            }
            else if (t2.Count == 0)
            {
                return 1;
            }
            // Teeth present in both groups map to int.MaxValue so that Min skips them and only the
            // teeth that tell the groups apart decide the order.
            int minT1 = t1.Min(t =>
                 t2.Contains(t) ? int.MaxValue : TOOTH_NUMBER_TO_EXTENDED(t.ToothNumber)
            );
            int minT2 = t2.Min(t =>
                t1.Contains(t) ? int.MaxValue : TOOTH_NUMBER_TO_EXTENDED(t.ToothNumber)
            );

            // When one group lies wholly inside the other, that group's first element (not its
            // minimum) becomes its key. When each lies wholly inside the other, the two compare
            // equal.
            if (minT1 == int.MaxValue)
            {
                if (minT2 == int.MaxValue)
                {
                    return 0;
                }
                else
                {
                    minT1 = TOOTH_NUMBER_TO_EXTENDED(t1[0].ToothNumber);
                }
            }
            else if (minT2 == int.MaxValue)
            {
                minT2 = TOOTH_NUMBER_TO_EXTENDED(t2[0].ToothNumber);
            }



            return minT1 - minT2;
        }


        /// <summary>
        /// Orders parts by the first tooth of each along the jaw. A part whose Teeth is empty or
        /// null uses tooth number 0 in its place.
        /// </summary>
        public static int SortTeethAlongJawCompare(ToothPart part1, ToothPart part2)
        {
            if (part1 == part2)
                return 0;

            List<Tooth> t1 = part1.Teeth;
            List<Tooth> t2 = part2.Teeth;

            Tooth first1 = FirstToothAlongJaw(t1);
            Tooth first2 = FirstToothAlongJaw(t2);

            int cmp = Tooth.TOOTH_NUMBER_TO_EXTENDED(first1?.ToothNumber ?? 0) - Tooth.TOOTH_NUMBER_TO_EXTENDED(first2?.ToothNumber ?? 0);
            if (cmp == 0)
            {
                // On equal first teeth, a part whose type is in
                // ToothPartTypeCollection.ConnectingParts goes after one that is not. A
                // non-connecting part starting at 11 therefore precedes a connecting part starting
                // at 11.
                bool b1 = ToothPartTypeCollection.ConnectingParts.Contains(part1.PartType);
                bool b2 = ToothPartTypeCollection.ConnectingParts.Contains(part2.PartType);
                if (b1 == b2)
                {
                    return 0;
                }

                if (b1)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
            return cmp;



        }

        /// <summary>
        /// returns value < 0 if tooth number t1 is closer to the left back (in north america standard dental chart)
        /// while returning a value > 0 if t2 is further left towards the back
        /// </summary>
        public static int SortTeethAlongJawCompare(int t1, int t2)
        {
            return Tooth.TOOTH_NUMBER_TO_EXTENDED(t1) - Tooth.TOOTH_NUMBER_TO_EXTENDED(t2);
        }

        /// <summary>
        /// List.Sort is not stable, so teeth that compare equal may change their relative order. A
        /// null list is ignored.
        /// </summary>
        public static void SortTeethAlongJaw(List<Tooth> teeth)
        {
            if (teeth == null)
                return;

            teeth.Sort(SortTeethAlongJawCompare);
        }
        /// <summary>
        /// Each inner list counts as one bridge, and only the outer list is reordered; the teeth
        /// inside each inner list keep their order.
        /// </summary>
        public static void SortTeethAlongJaw(List<List<Tooth>> bridgesAndteeth)
        {
            if (bridgesAndteeth == null)
                return;

            bridgesAndteeth.Sort(SortTeethAlongJawCompareForBridges);
        }

        /// <summary>
        /// The List&lt;Tooth&gt; comparer is accepted for ToothList elements because
        /// Comparison&lt;T&gt; is contravariant in T.
        /// </summary>
        public static void SortTeethAlongJaw(List<ToothList> bridgesAndteeth)
        {
            if (bridgesAndteeth == null)
                return;

            bridgesAndteeth.Sort(SortTeethAlongJawCompareForBridges);
        }


        /// <summary>
        /// Parts end up ordered by first tooth along the jaw, with non-connecting parts before
        /// connecting ones at the same first tooth.
        /// </summary>
        public static void SortTeethAlongJaw(List<ToothPart> teeth)
        {
            if (teeth == null)
                return;

            teeth.Sort(SortTeethAlongJawCompare);
        }

        public static void SortTeethAlongJaw(List<int> teeth)
        {
            if (teeth == null)
                return;

            teeth.Sort(SortTeethAlongJawCompare);
        }


        /// <summary>
        /// Sorts a new list of the same teeth, so the caller's list keeps its order. Unlike
        /// SortTeethAlongJaw, null input throws from the List constructor.
        /// </summary>
        public static List<Tooth> GetSortedTeethAlongJaw(IReadOnlyList<Tooth> teethUnmodified)
        {
            List<Tooth> t = new List<Tooth>(teethUnmodified);

            SortTeethAlongJaw(t);

            return t;
        }

        /// <summary>
        /// Only the outer list is new; the inner tooth lists are the same objects as in the input.
        /// </summary>
        public static List<List<Tooth>> GetSortedTeethAlongJaw(IReadOnlyList<List<Tooth>> bridgesAndTeeth)
        {
            List<List<Tooth>> sortedBridgesAndTeeth = new List<List<Tooth>>(bridgesAndTeeth);

            SortTeethAlongJaw(sortedBridgesAndTeeth);

            return sortedBridgesAndTeeth;
        }

        public static List<ToothPart> GetSortedTeethAlongJaw(IReadOnlyList<ToothPart> teethUnmodified)
        {
            List<ToothPart> t = new List<ToothPart>(teethUnmodified);

            SortTeethAlongJaw(t);

            return t;
        }


        // Parts by their foremost tooth: right side (quadrants 1 and 4) before left, upper before lower, then front to back.
        // Parts without a valid tooth number come last; equal keys keep their order.
        public static List<ToothPart> OrderTeethByTheRightSideBeforeLeftSideAndUpperBeforeLowerFrontToBack(IEnumerable<ToothPart> parts)
        {
            // Key puts quadrants 1 and 4 in the 0 band and quadrants 2 and 3 in the 100 band, adds
            // 10 for the lower jaw, then adds the position. So 11→1, 18→8, 41→11, 21→101, 31→111,
            // and a part spanning 22 and 43 takes the smaller key, 13.
            int Key(int tn) => INVALID_TOOTH_NUMBER(tn) ? int.MaxValue : ((tn / 10 == 1 || tn / 10 == 4) ? 0 : 100) + (tn < 30 ? 0 : 10) + tn % 10;
            return (parts ?? Enumerable.Empty<ToothPart>())
                .OrderBy(p => p.Teeth == null || p.Teeth.Count == 0 ? int.MaxValue : p.Teeth.Min(t => Key(t.ToothNumber)))
                .ToList();
        }

        public static List<int> GetSortedTeethAlongJaw(IReadOnlyList<int> teethUnmodified)
        {
            List<int> t = new List<int>(teethUnmodified);

            SortTeethAlongJaw(t);

            return t;
        }


        /// <summary>
        /// Numbers parts from 1 in jaw order. Consecutive parts whose sorted tooth lists match
        /// element by element share a number, and each change of tooth list starts the next number.
        /// Example: A on 11, B on 11, C on 12 gives A→1, B→1, C→2. Same-teeth parts that are not
        /// adjacent after sorting get different numbers. Null or empty input returns null.
        /// </summary>
        public static Dictionary<ToothPart, int> GetElementIndicesInBridge(List<ToothPart> bridgeParts, bool bridgePartsAreAlreadySortedAlongJaw)
        {
            if (bridgeParts == null || bridgeParts.Count == 0)
                return null;

            // Unsorted input is sorted into a new list and handled by the sorted branch, so the
            // caller's list is not reordered.
            if (!bridgePartsAreAlreadySortedAlongJaw)
            {
                return GetElementIndicesInBridge(GetSortedTeethAlongJaw(bridgeParts), true);
            }

            ToothPart last = bridgeParts[0];
            Tooth lastT = FirstToothAlongJaw(last.Teeth);
            int nextIndex = 1;


            Dictionary<ToothPart, int> result = new Dictionary<ToothPart, int>();

            result[last] = nextIndex;

            // lastTeeth holds the tooth list of the current number. Both sides are sorted along
            // the jaw first, so SequenceEqual does not depend on the order inside each part.
            ToothList lastTeeth = new ToothList(GetSortedTeethAlongJaw(last.Teeth));
            for (int i = 1; i < bridgeParts.Count; i++)
            {
                ToothPart bp = bridgeParts[i];

                ToothList currTeeth = new ToothList(GetSortedTeethAlongJaw(bp.Teeth));
                if (!currTeeth.SequenceEqual(lastTeeth))
                {
                    nextIndex++;
                    lastTeeth = currTeeth;
                }
                result[bp] = nextIndex;
            }

            return result;


        }

        /// <summary>
        /// Picks one of the two static tables. TryGetValue writes the default 0 to result when the
        /// number is not a key, so any invalid number yields 0.
        /// </summary>
        public static int TOOTH_NUMBER_TO_MOLAR_BEFORE_INCISAL_ORDER(int tn, bool alsoMixUpperAndLowerJaw)
        {
            int result = tn;
            var dictUsed = alsoMixUpperAndLowerJaw ? _TOOTH_NUMBER_TO_MOLAR_BEFORE_INCISAL_ORDER_COMBINE_JAWS : _TOOTH_NUMBER_TO_MOLAR_BEFORE_INCISAL_ORDER_BUT_SEPARATE_JAWS;
            dictUsed.TryGetValue(tn, out result);
            return result;

        }

        /// <summary>
        /// Descending rank over the mixed table. Position 8 of every quadrant comes first (48, 38,
        /// 28, 18, then 47 …), and central incisors come last.
        /// </summary>
        public static int SortTeethMolarsBeforeIncisialsCompareMixJaws(Tooth t1, Tooth t2)
        {
            if (t1 == t2)
                return 0;

            return TOOTH_NUMBER_TO_MOLAR_BEFORE_INCISAL_ORDER(t2.ToothNumber, true) - TOOTH_NUMBER_TO_MOLAR_BEFORE_INCISAL_ORDER(t1.ToothNumber, true);
        }

        /// <summary>
        /// Ascending rank over the mixed table: 11, 21, 31, 41, 12, 22 and so on.
        /// </summary>
        public static int SortTeethIncisialsBeforMolarsCompareMixJaws(Tooth t1, Tooth t2)
        {
            if (t1 == t2)
                return 0;

            return TOOTH_NUMBER_TO_MOLAR_BEFORE_INCISAL_ORDER(t1.ToothNumber, true) - TOOTH_NUMBER_TO_MOLAR_BEFORE_INCISAL_ORDER(t2.ToothNumber, true);
        }


        /// <summary>
        /// Descending rank over the separate-jaw table, which ranks the lower jaw higher. Lower
        /// teeth therefore come first: 48, 38, 47, 37 … 41, 31, then 28, 18 ….
        /// </summary>
        public static int SortTeethMolarsBeforeIncisialsCompareSeparateJaws(Tooth t1, Tooth t2)
        {
            if (t1 == t2)
                return 0;

            return TOOTH_NUMBER_TO_MOLAR_BEFORE_INCISAL_ORDER(t2.ToothNumber, false) - TOOTH_NUMBER_TO_MOLAR_BEFORE_INCISAL_ORDER(t1.ToothNumber, false);
        }

        /// <summary>
        /// Ascending rank over the separate-jaw table: upper jaw first (11, 21, 12, 22 … 28), then
        /// 31, 41 ….
        /// </summary>
        public static int SortTeethIncisialsBeforMolarsCompareSeparateJaws(Tooth t1, Tooth t2)
        {
            if (t1 == t2)
                return 0;

            return TOOTH_NUMBER_TO_MOLAR_BEFORE_INCISAL_ORDER(t1.ToothNumber, false) - TOOTH_NUMBER_TO_MOLAR_BEFORE_INCISAL_ORDER(t2.ToothNumber, false);
        }


        /// <summary>
        /// Chooses the comparer from the jaw flag. A null list throws, and teeth with equal rank
        /// may end up in either order.
        /// </summary>
        public static void SortTeethMolarsBeforeIncisials(List<Tooth> teeth, bool alsoMixUpperAndLowerJaw)
        {

            teeth.Sort(alsoMixUpperAndLowerJaw ? SortTeethMolarsBeforeIncisialsCompareMixJaws : SortTeethMolarsBeforeIncisialsCompareSeparateJaws);

        }

        public static void SortTeethIncisialsBeforeMolars(List<Tooth> teeth, bool alsoMixUpperAndLowerJaw)
        {

            teeth.Sort(alsoMixUpperAndLowerJaw ? SortTeethIncisialsBeforMolarsCompareMixJaws : SortTeethIncisialsBeforMolarsCompareSeparateJaws);

        }


        /// <summary>
        /// Sorts by the absolute distance of each tooth's extended number from the given tooth's
        /// extended number. A null entry counts as extended number 1000. Teeth at equal distance on
        /// either side may come in either order, because List.Sort is unstable.
        /// </summary>
        public static void SortTeethByDistanceToGivenToothNumberAlongJaw(List<Tooth> teeth, int ToothNumber)
        {
            if (teeth == null)
                return;

            int ToothNumberExtended = Tooth.TOOTH_NUMBER_TO_EXTENDED(ToothNumber);

            teeth.Sort(delegate (Tooth t1, Tooth t2)
            {
                int tn1 = (t1 != null) ? Tooth.TOOTH_NUMBER_TO_EXTENDED(t1.ToothNumber) : 1000;
                int tn2 = (t2 != null) ? Tooth.TOOTH_NUMBER_TO_EXTENDED(t2.ToothNumber) : 1000;

                int d1 = Math.Abs(tn1 - ToothNumberExtended);
                int d2 = Math.Abs(tn2 - ToothNumberExtended);

                return d1 - d2;

            });

            return;
        }

        /// <summary>
        /// Swaps the two references so that t1 is the earlier tooth along the jaw. The returned
        /// value is the comparison from before the swap, so a positive result tells the caller a
        /// swap happened.
        /// </summary>
        public static int SortTeethAlongJaw(ref Tooth t1, ref Tooth t2)
        {
            int result = SortTeethAlongJawCompare(t1, t2);
            if (result > 0)
            {
                Tooth tempTooth = t1;
                t1 = t2;
                t2 = tempTooth;
            }
            return result;
        }
        /// <summary>
        /// Defaults onlyConnectedBridges to true, so only part-based connections are followed and
        /// neighbour connector flags are ignored.
        /// </summary>
        public static List<ToothList> FindBridges(List<Tooth> startWithTheseTeeth)
        {
            return FindBridges(startWithTheseTeeth, true);
        }

        /// <summary>
        /// Returns at most two ToothLists, one per jaw, in the order their first qualifying tooth
        /// appears. A tooth counts as upper whenever IsLower is not true. With a reconstruction
        /// type filter, teeth of other types neither select a jaw nor remain in the returned lists.
        /// </summary>
        public static List<ToothList> GetUpperAndLowerJawIfToothExists(List<Tooth> startWithTheseTeeth, ReconstructionTypeCollection restrictToThisRecoTypes)
        {
            var result = new List<ToothList>();
            if (startWithTheseTeeth == null)
                return result;

            bool addedLower = false;
            bool addedUpper = false;
            foreach (Tooth tooth in startWithTheseTeeth)
            {
                if (restrictToThisRecoTypes != null && !restrictToThisRecoTypes.Contains(tooth.ReconstructionType))
                    continue;

                if (tooth.IsLower == true)
                {
                    if (addedLower)
                        continue;
                    addedLower = true;
                    result.Add(new ToothList(tooth.Jaw.LowerTeeth));
                }
                else
                {
                    if (addedUpper)
                        continue;
                    addedUpper = true;

                    result.Add(new ToothList(tooth.Jaw.UpperTeeth));
                }
                if (restrictToThisRecoTypes != null)
                {
                    // Filters the list just added. The i-- after RemoveAt re-examines the index
                    // that the following tooth has moved into.
                    var t = result[result.Count - 1];
                    for (int i = 0; i < t.Count; i++)
                    {
                        Tooth t2 = t[i];
                        if (restrictToThisRecoTypes.Contains(t2.ReconstructionType))
                            continue;

                        t.RemoveAt(i);

                        i--;
                        continue;
                    }
                }

            }
            return result;
        }
        public static List<ToothList> GetUpperAndLowerJawIfToothExists(List<Tooth> startWithTheseTeeth)
        {
            return GetUpperAndLowerJawIfToothExists(startWithTheseTeeth, null);
        }

        /// <summary>
        /// Returns how many teeth were removed; a null list gives 0.
        /// </summary>
        public static int RemoveAllLowerTeeth(List<Tooth> list)
        {
            if (list == null)
                return 0;
            return list.RemoveAll(x => x.IsLower == true);

        }

        public static int RemoveAllUpperTeeth(List<Tooth> list)
        {
            if (list == null)
                return 0;
            return list.RemoveAll(x => x.IsUpper == true);

        }

        /// <summary>
        /// The filter is deferred, so it reflects the list's contents when it is enumerated. A null
        /// list gives null rather than an empty sequence.
        /// </summary>
        public static IEnumerable<Tooth> AllLowerTeeth(IEnumerable<Tooth> list)
        {
            if (list == null)
                return null;
            return list.Where(x => x.IsLower == true);

        }

        public static IEnumerable<Tooth> AllUpperTeeth(IEnumerable<Tooth> list)
        {
            if (list == null)
                return null;

            return list.Where(x => x.IsUpper == true);

        }


        public static List<ToothList> FindBridges(List<Tooth> startWithTheseTeeth, bool onlyConnectedBridges)
        {
            return FindBridges(startWithTheseTeeth, onlyConnectedBridges, false);


        }

        /// <summary>
        /// Splits the groups from FindBridges into multi-tooth bridges and single teeth. When every
        /// input tooth forms its own one-tooth group, unconnectedTeeth is the input list itself and
        /// bridges stays empty.
        /// </summary>
        public static void FindBridges(List<Tooth> startWithTheseTeeth, bool onlyConnectedBridges, bool onlyIncludeStartTeeth, out List<ToothList> bridges, out List<Tooth> unconnectedTeeth)
        {
            bridges = new List<ToothList>(startWithTheseTeeth.Count);
            List<ToothList> allBridges = FindBridges(startWithTheseTeeth, onlyConnectedBridges);
            // If FindBridges dropped some input teeth by reconstruction type, the counts differ
            // and the loop below runs. Those dropped teeth then end up in neither output.
            if (allBridges.Count == startWithTheseTeeth.Count && allBridges.All(b => b.Count == 1))
            {
                unconnectedTeeth = startWithTheseTeeth;
                return;
            }
            unconnectedTeeth = new List<Tooth>(startWithTheseTeeth.Count);

            foreach (ToothList _bridge in allBridges)
            {
                if (_bridge.Count <= 1)
                    unconnectedTeeth.Add(_bridge[0]);
                else
                {
                    // Trims teeth that were reached through parts or neighbours but were not in
                    // the input. Iterating backwards keeps RemoveAt from shifting items not yet
                    // visited. The trimmed group is added even if one or no teeth remain.
                    if (onlyIncludeStartTeeth)
                    {
                        for (int i = _bridge.Count - 1; i >= 0; i--)
                            if (!startWithTheseTeeth.Contains(_bridge[i]))
                                _bridge.RemoveAt(i);
                    }
                    bridges.Add(_bridge);

                }
            }


            return;


        }

        /// <summary>
        /// The overload chain fills each further option with null, meaning the default connecting
        /// types and no exclusions.
        /// </summary>
        public static List<ToothList> FindBridges(List<Tooth> startWithTheseTeeth, bool onlyConnectedBridges, bool restrictToFinishedConnectedPartsThatAreReallyMergedTogether)
        {
            return FindBridges(startWithTheseTeeth, onlyConnectedBridges, restrictToFinishedConnectedPartsThatAreReallyMergedTogether, null);
        }

        public static List<ToothList> FindBridges(List<Tooth> startWithTheseTeeth, bool onlyConnectedBridges, bool restrictToFinishedConnectedPartsThatAreReallyMergedTogether, ToothPartTypeCollection CustomConnectingPartsOrDefault)
        {
            return FindBridges(startWithTheseTeeth, onlyConnectedBridges, restrictToFinishedConnectedPartsThatAreReallyMergedTogether, CustomConnectingPartsOrDefault, null);
        }

        public static List<ToothList> FindBridges(List<Tooth> startWithTheseTeeth, bool onlyConnectedBridges, bool restrictToFinishedConnectedPartsThatAreReallyMergedTogether, ToothPartTypeCollection CustomConnectingPartsOrDefault, ToothPartTypeCollection NeverConsiderAsConnectorCollection)
        {
            return FindBridges(startWithTheseTeeth, onlyConnectedBridges, restrictToFinishedConnectedPartsThatAreReallyMergedTogether, CustomConnectingPartsOrDefault, NeverConsiderAsConnectorCollection, null);
        }

        /// <summary>
        /// Builds each group from a start tooth plus every tooth reachable from it through
        /// connecting parts and, unless onlyConnectedBridges is set, through neighbour connector
        /// flags. Start teeth are taken in jaw order, and a tooth already placed never starts
        /// another group. Reached teeth need not be in the input. Each group is sorted along the
        /// jaw before it is added.
        /// </summary>
        public static List<ToothList> FindBridges(List<Tooth> startWithTheseTeeth, bool onlyConnectedBridges, bool restrictToFinishedConnectedPartsThatAreReallyMergedTogether, ToothPartTypeCollection CustomConnectingPartsOrDefault, ToothPartTypeCollection NeverConsiderAsConnectorCollection, List<ToothPart> NeverConsiderAsConnectorParts)
        {
            // Restricting to finished merged parts implies part-only connections. This also shuts
            // off the waxup-scan case further down.
            if (restrictToFinishedConnectedPartsThatAreReallyMergedTogether)
            {
                onlyConnectedBridges = true;
            }

            List<ToothList> result = new List<ToothList>();
            if (startWithTheseTeeth == null || startWithTheseTeeth.Count == 0)
                return result;

            // Teeth whose reconstruction type is in TeethWithoutReconstruction never start a
            // group, though a part shared with another tooth can still pull them in.
            List<Tooth> allTeeth = new List<Tooth>(startWithTheseTeeth.Where(t => !ReconstructionTypeCollection.TeethWithoutReconstruction.Contains(t.ReconstructionType)));

            if (allTeeth.Count == 0)
                return result;

            // Sorting here makes the groups appear in the order of their earliest start tooth
            // along the jaw.
            ToothSorter.SortTeethAlongJaw(allTeeth);

            // When BridgeSplitter is excluded as a connector, merged-bridge or waxup parts that
            // report the named split processor become groups exactly as their Teeth list stands.
            // Their teeth are also taken out of the flood fill below.
            if (NeverConsiderAsConnectorCollection != null && NeverConsiderAsConnectorCollection.Contains(ToothPartType.BridgeSplitter))
            {
                if (CustomConnectingPartsOrDefault == null || CustomConnectingPartsOrDefault.Contains(ToothPartType.MergedBridge))
                {

                    List<ToothPart> mergedBridges = new List<ToothPart>();
                    foreach (Tooth t in allTeeth)
                    {
                        foreach (ToothPart part in t.GetAllPartsByType(ToothPartTypeCollection.MergedBridgesOrWaxups))
                        {
                            if (part.GetProcessorsUsed("PritaTracessors.BridgeSplitProcessor") && !mergedBridges.Contains(part))
                                mergedBridges.Add(part);
                        }
                    }
                    if (mergedBridges.Count > 0)
                    {
                        foreach (ToothPart mb in mergedBridges)
                        {
                            ToothList mbTeeth = new ToothList(mb.Teeth);

                            // Removing these teeth keeps them from starting another group. They
                            // can still be reached from other teeth through other connecting
                            // parts.
                            allTeeth.RemoveAll(t => mbTeeth.Contains(t));

                            result.Add(mbTeeth);
                        }
                        if (allTeeth.Count == 0)
                            return result;
                    }

                }
            }

            int numTeethInResultBridges = 0;

            ToothPartTypeCollection ConnectingParts = null;

            if (CustomConnectingPartsOrDefault == null)
            {
                ConnectingParts = ToothPartTypeCollection.ConnectingParts;
            }
            else
            {
                ConnectingParts = new ToothPartTypeCollection();
                ConnectingParts.AddRange(CustomConnectingPartsOrDefault);
            }


            List<Tooth> addedTeeth = new List<Tooth>();
            foreach (Tooth startTooth in allTeeth)
            {
                if (startTooth == null || addedTeeth.Contains(startTooth))
                    continue;

                List<Tooth> todoTeethList = new List<Tooth>();
                todoTeethList.Add(startTooth);
                ToothList currBridge = new ToothList();
                List<Tooth> doneTeeth = new List<Tooth>();
                while (todoTeethList.Count > 0)
                {
                    int l = todoTeethList.Count - 1;

                    Tooth t = todoTeethList[l];
                    todoTeethList.RemoveAt(l);
                    doneTeeth.Add(t);

                    currBridge.Add(t);
                    addedTeeth.Add(t);
                    // Multidie teeth add no part-based links, only the neighbour links further
                    // down.
                    if (!t.IsMultidie)
                    {

                        // A new collection is built per tooth from ConnectingParts, so the waxup
                        // and prosthetic additions and the exclusions below apply to this tooth's
                        // lookup only.
                        ToothPartTypeCollection ctps = new ToothPartTypeCollection(ConnectingParts);
                        if (t[ToothPartType.WaxupScan] != null)
                        {
                            // Because && binds tighter than ||, waxup scans always connect when
                            // neighbour links are allowed. In part-only mode they connect only
                            // when not restricted and the tooth has neither an anatomic nor a
                            // reduced waxup; under the restriction they never connect.
                            if (!onlyConnectedBridges || !restrictToFinishedConnectedPartsThatAreReallyMergedTogether && t[ToothPartType.AnatomicWaxup] == null && t[ToothPartType.ReducedWaxup] == null)
                            {
                                if (!ctps.Contains(ToothPartType.WaxupScan))
                                    ctps.Add(ToothPartType.WaxupScan);
                            }
                        }
                        // Under the restriction, prosthetic teeth also connect through their
                        // adapted and plain prosthetic base parts, unless those types are in the
                        // exclusion collection.
                        if (t.ReconstructionType == ReconstructionType.ProstheticTooth && onlyConnectedBridges && restrictToFinishedConnectedPartsThatAreReallyMergedTogether)
                        {
                            {
                                if (!ctps.Contains(ToothPartType.AdaptedProstheticBase))
                                {
                                    if (NeverConsiderAsConnectorCollection == null || !NeverConsiderAsConnectorCollection.Contains(ToothPartType.AdaptedProstheticBase))
                                        ctps.Add(ToothPartType.AdaptedProstheticBase);
                                }
                                if (!ctps.Contains(ToothPartType.ProstheticBase))
                                {
                                    if (NeverConsiderAsConnectorCollection == null || !NeverConsiderAsConnectorCollection.Contains(ToothPartType.ProstheticBase))
                                        ctps.Add(ToothPartType.ProstheticBase);
                                }
                            }

                        }
                        // Exclusions override everything gathered above, including types from the
                        // default or custom connecting collection.
                        if (NeverConsiderAsConnectorCollection != null)
                        {
                            ctps.RemoveAll(ct => NeverConsiderAsConnectorCollection.Contains(ct));
                        }

                        // Every tooth of each matching part is queued. For example, a part
                        // spanning 13 to 15 found on 13 brings in 14 and 15.
                        List<ToothPart> concessionBridge = t.GetAllPartsByType(ctps);
                        if (concessionBridge != null && concessionBridge.Count > 0)
                        {
                            foreach (ToothPart mergedBridge in concessionBridge)
                            {
                                if (NeverConsiderAsConnectorParts != null && NeverConsiderAsConnectorParts.Contains(mergedBridge))
                                {
                                    continue;
                                }
                                foreach (Tooth u in mergedBridge.Teeth)
                                {
                                    if (!doneTeeth.Contains(u) && !todoTeethList.Contains(u))
                                        todoTeethList.Add(u);
                                }
                            }
                        }


                    }
                    if (!onlyConnectedBridges)
                    {
                        // A neighbour link is marked by the flag on the distal tooth of the pair.
                        // So t joins its mesial neighbour when t's own flag is set, and joins its
                        // distal neighbour when that neighbour's flag is set. In both cases the
                        // neighbour's reconstruction type must be in ConnectorPossible.
                        Tooth mesial = t.MesialNeighbor;
                        if (t.ConnectToMesialNeighbor && mesial != null && ReconstructionTypeCollection.ConnectorPossible.Contains(mesial.ReconstructionType))
                        {
                            if (!doneTeeth.Contains(mesial) && !todoTeethList.Contains(mesial))
                                todoTeethList.Add(mesial);
                        }
                        Tooth distal = t.DistalNeighbor;
                        if (distal != null && distal.ConnectToMesialNeighbor && ReconstructionTypeCollection.ConnectorPossible.Contains(distal.ReconstructionType))
                        {
                            if (!doneTeeth.Contains(distal) && !todoTeethList.Contains(distal))
                                todoTeethList.Add(distal);
                        }
                    }
                }

                if (currBridge.Count > 0)
                {
                    ToothSorter.SortTeethAlongJaw(currBridge);

                    result.Add(currBridge);
                    numTeethInResultBridges += currBridge.Count;
                }
            }
            return result;
        }

        /// <summary>
        /// Defaults to restricting grouping to the input teeth, which selects the run-splitting
        /// branch.
        /// </summary>
        public static List<List<Tooth>> FindPossibleBridgesIgnoringAnyConnectorFlagsOrReconstructionTypes(List<Tooth> startWithTheseTeeth)
        {
            return FindPossibleBridgesIgnoringAnyConnectorFlagsOrReconstructionTypes(startWithTheseTeeth, true);
        }

        public static List<List<Tooth>> FindPossibleBridgesIgnoringAnyConnectorFlagsOrReconstructionTypes(List<Tooth> startWithTheseTeeth, bool restrictEverythingToInputTeeth)
        {
            return FindPossibleBridgesIgnoringAnyConnectorFlagsOrReconstructionTypes(startWithTheseTeeth, restrictEverythingToInputTeeth, null);
        }

        public static List<List<Tooth>> FindPossibleBridgesIgnoringAnyConnectorFlagsOrReconstructionTypes(List<Tooth> startWithTheseTeeth, bool restrictEverythingToInputTeeth, ReconstructionTypeCollection stopOnTheseReconstructionTypeCollection)
        {
            return FindPossibleBridgesIgnoringAnyConnectorFlagsOrReconstructionTypes(startWithTheseTeeth, restrictEverythingToInputTeeth, stopOnTheseReconstructionTypeCollection, null);
        }

        /// <summary>
        /// With restrictEverythingToInputTeeth, the sorted input is cut into runs of adjacent
        /// teeth. Otherwise each tooth is grown through the jaw along MesialNeighbor and
        /// DistalNeighbor. When customConsiderAsConnectionFunction returns true or false, that
        /// answer replaces the default tests; null falls back to them.
        /// </summary>
        public static List<List<Tooth>> FindPossibleBridgesIgnoringAnyConnectorFlagsOrReconstructionTypes(List<Tooth> startWithTheseTeeth, bool restrictEverythingToInputTeeth, ReconstructionTypeCollection stopOnTheseReconstructionTypeCollection, Func<Tooth, Tooth, bool?> customConsiderAsConnectionFunction)
        {
            if (restrictEverythingToInputTeeth)
            {
                // Null input throws here from the List constructor. Empty input returns an empty
                // list, because an empty run is never added.
                List<Tooth> ListT = new List<Tooth>(startWithTheseTeeth);
                SortTeethAlongJaw(ListT);


                List<List<Tooth>> result = new List<List<Tooth>>();
                List<Tooth> currResult = new List<Tooth>();


                Tooth prev = null;


                // True only when a stop collection is given, that collection lacks MissingTooth,
                // and some input tooth is missing; the value is passed on to IsNeighbor.
                bool anyMissingTooth = ListT.Any(t => t.ReconstructionType == ReconstructionType.MissingTooth) && (stopOnTheseReconstructionTypeCollection != null && !stopOnTheseReconstructionTypeCollection.Contains(ReconstructionType.MissingTooth));

                foreach (var currT in ListT)
                {
                    bool hadToCreateNewResultList = false;


                    bool? considerNewAndOldConnectedNeighbors = null;
                    if (prev != null)
                    {
                        considerNewAndOldConnectedNeighbors = customConsiderAsConnectionFunction?.Invoke(prev, currT);
                        if (considerNewAndOldConnectedNeighbors != null)
                        {
                            if (!considerNewAndOldConnectedNeighbors.Value)
                            {
                                hadToCreateNewResultList = true;
                            }
                            else
                            {
                                considerNewAndOldConnectedNeighbors = true;
                            }
                        }
                        else
                        {
                            // A tooth whose type is in the stop collection ends its run. The tooth
                            // after it starts a new run, while the stopping tooth stays in the
                            // earlier one.
                            if (prev != null && stopOnTheseReconstructionTypeCollection != null && stopOnTheseReconstructionTypeCollection.Contains(prev.ReconstructionType))
                                hadToCreateNewResultList = true;
                        }

                    }
                    // A new run also starts when IsNeighbor says prev and currT are not
                    // neighbours, unless the custom function returned true.
                    if (prev != null && (hadToCreateNewResultList || !(considerNewAndOldConnectedNeighbors == true || prev.IsNeighbor(currT, anyMissingTooth))))
                    {
                        result.Add(currResult);
                        currResult = new List<Tooth>();

                    }
                    currResult.Add(currT);

                    prev = currT;
                }
                if (currResult.Count > 0)
                    result.Add(currResult);

                return result;
            }
            else
            {
                // Null or empty input returns an empty list in this branch.
                List<List<Tooth>> result = new List<List<Tooth>>();
                if (startWithTheseTeeth == null || startWithTheseTeeth.Count == 0)
                    return result;

                List<Tooth> allTeeth = new List<Tooth>(startWithTheseTeeth);

                SortTeethAlongJaw(allTeeth);

                int numTeethInResultBridges = 0;


                List<Tooth> addedTeeth = new List<Tooth>();
                foreach (Tooth startTooth in allTeeth)
                {
                    if (startTooth == null || addedTeeth.Contains(startTooth))
                        continue;

                    List<Tooth> todoTeethList = new List<Tooth>();
                    todoTeethList.Add(startTooth);
                    ToothList currBridge = new ToothList();
                    List<Tooth> doneTeeth = new List<Tooth>();
                    // Same depth-first walk as in FindBridges, but only along neighbour
                    // references. Connector flags and reconstruction types are ignored except
                    // through the stop collection.
                    while (todoTeethList.Count > 0)
                    {
                        int l = todoTeethList.Count - 1;

                        Tooth t = todoTeethList[l];
                        todoTeethList.RemoveAt(l);
                        doneTeeth.Add(t);

                        currBridge.Add(t);
                        addedTeeth.Add(t);

                        {
                            Tooth mesial = t.MesialNeighbor;
                            if (mesial != null)
                            {
                                // The custom function receives the neighbour first and the current
                                // tooth second. False cuts this link; true accepts it even when
                                // the neighbour has a stop type.
                                bool? neighborsConsidered = customConsiderAsConnectionFunction?.Invoke(mesial, t);
                                if (neighborsConsidered != null)
                                {
                                    if (!neighborsConsidered.Value)
                                    {
                                        mesial = null;
                                    }
                                }
                                else
                                {
                                    // Unlike the run branch, a neighbour with a stop type is left
                                    // out of the group entirely.
                                    if (mesial != null && stopOnTheseReconstructionTypeCollection != null && stopOnTheseReconstructionTypeCollection.Contains(mesial.ReconstructionType))
                                        mesial = null;
                                }
                            }
                            if (mesial != null)
                            {
                                if (!doneTeeth.Contains(mesial) && !todoTeethList.Contains(mesial))
                                {
                                    // restrictEverythingToInputTeeth is false in this branch, so
                                    // neighbours outside the input are followed too. With no stop
                                    // collection and no custom function, a group takes in every
                                    // tooth linked through neighbours.
                                    if (!restrictEverythingToInputTeeth || startWithTheseTeeth.Contains(mesial))
                                        todoTeethList.Add(mesial);
                                }
                            }
                            Tooth distal = t.DistalNeighbor;

                            if (distal != null)
                            {
                                bool? neighborsConsidered = customConsiderAsConnectionFunction?.Invoke(distal, t);
                                if (neighborsConsidered != null)
                                {
                                    if (!neighborsConsidered.Value)
                                    {
                                        distal = null;
                                    }
                                }
                                else
                                {
                                    if (distal != null && stopOnTheseReconstructionTypeCollection != null && stopOnTheseReconstructionTypeCollection.Contains(distal.ReconstructionType))
                                        distal = null;
                                }
                            }
                            if (distal != null)
                            {
                                if (!doneTeeth.Contains(distal) && !todoTeethList.Contains(distal))
                                {
                                    if (!restrictEverythingToInputTeeth || startWithTheseTeeth.Contains(distal))
                                        todoTeethList.Add(distal);
                                }
                            }
                        }
                    }

                    if (currBridge.Count > 0)
                    {
                        ToothSorter.SortTeethAlongJaw(currBridge);

                        result.Add(currBridge);
                        numTeethInResultBridges += currBridge.Count;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Uses onlyAlreadyConnectedBridges = false, so neighbour connector flags count.
        /// </summary>
        public static List<Tooth> FindBridge(Tooth t)
        {
            return FindBridge(t, false);
        }

        /// <summary>
        /// Returns the group containing t. If t's reconstruction type is in
        /// TeethWithoutReconstruction, FindBridges yields no groups and the result is null.
        /// </summary>
        public static List<Tooth> FindBridge(Tooth t, bool onlyAlreadyConnectedBridges)
        {
            return FindBridges(new List<Tooth> { t }, onlyAlreadyConnectedBridges).FirstOrDefault();
        }

        /// <summary>
        /// After sorting, adds for each tooth except the last the next tooth along the jaw, whether
        /// or not that tooth is already in the list. The additions go at the end, so the list is no
        /// longer in jaw order. Each fill covers only one step: for 13 and 11 it adds 12, but for
        /// 14 and 11 only 13. Fewer than two teeth leave the list untouched.
        /// </summary>
        public static void FillInTeethInBetween(ref List<Tooth> teeth, bool createIfNotInJaw = false)
        {
            {
                if (teeth.Count < 2)
                    return;

                SortTeethAlongJaw(teeth);

                List<Tooth> adding = new List<Tooth>();
                for (int i = 0; i < teeth.Count - 1; i++)
                {
                    Tooth next = teeth[i];

                    // Adding 1 to the extended number crosses the midline correctly: 11 is 108,
                    // and 109 gives 21. Past the last molar, 116 plus 1 gives 0 and the tooth
                    // is skipped.
                    int nextToothNr = ToothSorter.TOOTH_NUMBER_FROM_EXTENDED(TOOTH_NUMBER_TO_EXTENDED(next.ToothNumber) + 1);
                    if (!VALID_TOOTH_NUMBER(nextToothNr))
                    {
                        continue;
                    }

                    // With createIfNotInJaw, GetOrCreateByNumber is used; otherwise whatever the
                    // jaw's indexer returns is added as it is.
                    Tooth nt = (createIfNotInJaw) ? next.Jaw.GetOrCreateByNumber(nextToothNr) : next.Jaw[nextToothNr];



                    adding.Add(nt);
                }
                teeth.AddRange(adding);
            }
        }


        /// <summary>
        /// Returns the list indices of teeth at the given position in their quadrant, in list
        /// order. Null entries and teeth at position 0 are skipped, so asking for position 0
        /// returns an empty list.
        /// </summary>
        public static List<int> GetIndices(List<Tooth> teeth, int positionInQuadrant)
        {
            List<int> result = new List<int>();
            if (teeth == null)
                return result;

            for (int q = 0; q < teeth.Count; q++)
            {
                Tooth t = teeth[q];
                if (t == null)
                    continue;
                if (t.PositionInQuadrant == 0)
                    continue;

                if (t.PositionInQuadrant != positionInQuadrant)
                    continue;


                result.Add(q);
            }


            return result;
        }



    }
}
