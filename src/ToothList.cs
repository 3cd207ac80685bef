using System;
using System.Collections.Generic;
using System.Linq;
using DentalBase;
using DentalConfig;
using Newtonsoft.Json;

namespace EvreNor {
    /// <summary>
    /// A collection of teeth with several specialized methods
    /// </summary>
    public class ToothList : List<Tooth> {

        /// <summary>
        /// construct an empty list
        /// </summary>
        public ToothList() {
        }

        /// <summary>
        /// copy-construct a new Tooth-list from an existing list
        /// </summary>
        /// <param name="list">the list with teeth to copy</param>
        public ToothList(IReadOnlyList<Tooth> list) : base(list) {
        }

        /// <summary>
        /// copy-construct a new Tooth-list from an existing enumeration
        /// </summary>
        /// <param name="list">the enumeration of teeth with teeth to copy</param>
        public ToothList(IEnumerable<Tooth> list) : base(list) {
        }

        /// <summary>
        /// construct a list with teeth found in a tooth part
        /// </summary>
        /// <param name="tp">the tooth part to use</param>
        public ToothList(ToothPart tp): base(tp.Teeth) {
        }

        /// <summary>
        /// construct a list with teeth found in a list of tooth parts
        /// </summary>
        /// <param name="teethInParts">the list of tooth parts to use (all their teeth are used)</param>
        public ToothList(IEnumerable<ToothPart> teethInParts) {
            // Duplicates across parts are dropped, keeping first-seen order; Contains makes this
            // quadratic in the number of teeth.
            foreach (ToothPart t in teethInParts) {
                foreach (Tooth tooth in t.Teeth) {
                    if (!this.Contains(tooth)) {
                        this.Add(tooth);
                    }
                }
            }
        }
        
        /// <summary>
        /// construct a list with preset teeth
        /// </summary>
        /// <param name="t">the tooth to use</param>
        public ToothList(Tooth t) {
            this.Add(t);
        }

        /// <summary>
        /// construct a list with preset teeth
        /// </summary>
        /// <param name="ts">the teeth to use</param>
        public ToothList(params Tooth[] ts) {
            // A null params array yields an empty list; ToothList((Tooth)null) binds to the
            // single-tooth constructor instead and adds a null entry.
            if (ts != null) this.AddRange(ts);
        }


        #region presenter

        /// <summary>
        /// Get all tooth numbers in this tooth list as string (typically for presenting in UI)
        /// E.g., in quadrant 2, #2 3 4 5, they are recurring as 2-5; for #2 4 they are separtated by ','.
        /// Numbers for missing teeth are not recurring even if they are in between.
        /// </summary>
        /// <param name="sortedAlongJaw">Indicator if the tooth should be sorted along jaw while generating display string</param>
        /// <returns>The string representing for all tooth numbers in this tooth list in a displaying way.</returns>
        public string ToothNumbersForDisplay(bool sortedAlongJaw) {
            return ToothNumbersForDisplay(this, sortedAlongJaw);
        }
        /// <summary>
        /// The wrap text comes from application settings, so the result depends on configuration at
        /// call time.
        /// </summary>
        public static string ToothNumbersForDisplay(IEnumerable<Tooth> teeth, bool sortedAlongJaw) {

            return ToothNumbersForDisplay(teeth, sortedAlongJaw, Config.ApplicationSettings.ToothNumberWrapText);

        }
        /// <summary>
        /// Get all tooth numbers in the teeth arrays as string for display. (E.g., for arbitrate string for notes.)
        /// </summary>
        /// <param name="teeth">The list of teeth to get corresponding tooth numbers for display</param>
        /// <param name="sortedAlongJaw">Indicator indicating if the tooth should be sorted along jaw before generating display string</param>
        /// <param name="wrapText">if to break numbers along the jaw when there are consecutive teeth. For example, user may want to break 
        /// it at '┇', then the function will print '7,1,2,3┇4,5,6,7,8' if given teeth are 7,1,2,3,4,5,6,7,8.</param>
        /// <returns>the string of tooth numbers for display</returns>
        public static string ToothNumbersForDisplay(IEnumerable<Tooth> teeth, bool sortedAlongJaw, string wrapText) {

            // Works on a copy so sorting never reorders the caller's collection.
            List<Tooth> sortedTeeth = new List<Tooth>();
            sortedTeeth.AddRange(teeth);
            if (sortedAlongJaw) ToothSorter.SortTeethAlongJaw(sortedTeeth);

            string toothNumbers = "";
            bool hasWrapped = false;
            for (int i = 0; i < sortedTeeth.Count; i++) {

                Tooth tooth = sortedTeeth[i];
                Tooth toothBefore = i > 0 ? sortedTeeth[i - 1] : null;
                Tooth toothAfter = i < sortedTeeth.Count - 1 ? sortedTeeth[i + 1] : null;
                string toothNumberForThis = tooth.ToothNumberForDisplay;

                // Consecutive teeth are joined by '-', multidie entries by '/', and a change of
                // jaw by ','.
                string separator = "-";
                string separatorForJump = ",";
                if (tooth.IsMultidie) {
                    separator = "/";
                }

                // With a wrap text, every tooth that has valid neighbours on both sides is
                // collapsed into one wrap marker. For example, with wrap text '┇', teeth 1,2,3,4,5
                // give "1-┇-5".
                if (!string.IsNullOrEmpty(wrapText)) {
                    if (tooth.HasValidToothNumber && !tooth.IsMultidie && toothBefore != null && toothBefore.IsNeighbor(tooth, true) && toothAfter != null && toothAfter.IsNeighbor(tooth, true)) {
                        // Further inner teeth of the same run add nothing once the marker is
                        // written.
                        if (hasWrapped || toothNumbers.EndsWith(wrapText)) {
                            continue;
                        } else {
                            hasWrapped = true;
                            toothNumbers += wrapText;
                            continue;
                        }
                    } else if (hasWrapped && toothNumbers.EndsWith(wrapText)) {
                        hasWrapped = false;
                        toothNumbers += separator;
                        toothNumbers += toothNumberForThis;
                    } else {
                        toothNumbers += toothNumberForThis;
                    }
                } else {
                    toothNumbers += toothNumberForThis;
                }

                // The separator chosen for this tooth goes after it; it becomes ',' when this
                // tooth and the next lie in different jaws. A tooth with unknown jaw counts as
                // upper.
                if (i < sortedTeeth.Count - 1) {
                    // A multidie keeps '/' even across a jaw change.
                    if (!tooth.IsMultidie && toothAfter != null) {
                        if (tooth.IsLower.GetValueOrDefault(false) != toothAfter.IsLower.GetValueOrDefault(false)) {
                            separator = separatorForJump;
                        }
                    }
                    toothNumbers += separator;
                }

            }

            return toothNumbers;
        }
        public static string ToothNumbersForDisplay(IEnumerable<int> toothNumbers, bool sortedAlongJaw) {
            return ToothNumbersForDisplay(toothNumbers, sortedAlongJaw, Config.ApplicationSettings.ToothNumberWrapText);
        }
        /// <summary>
        /// Integer counterpart of the Tooth overload. Zero stands for "no neighbour", so a tooth
        /// number 0 in the input is never collapsed into a run.
        /// </summary>
        public static string ToothNumbersForDisplay(IEnumerable<int> toothNumbers, bool sortedAlongJaw, string wrapText)
        {
            string result = "";
            if (toothNumbers == null)
                return result;

            List<int> sortedTeeth = new List<int>();
            sortedTeeth.AddRange(toothNumbers);
            if (sortedAlongJaw) ToothSorter.SortTeethAlongJaw(sortedTeeth);

            bool hasWrapped = false;
            for (int i = 0; i < sortedTeeth.Count; i++) {

                int toothNumber = sortedTeeth[i];
                int toothNumberBefore = i > 0 ? sortedTeeth[i - 1] : 0;
                int toothNumberAfter = i < sortedTeeth.Count - 1 ? sortedTeeth[i + 1] : 0;
                string toothNumberForThis = ToothNumberForDisplay(toothNumber);

                string separator = "-";
                string separatorForJump = ",";
                // Numbers that are not valid tooth numbers are treated as multidie entries and
                // joined with '/'.
                if (!Tooth.ValidToothNumber(toothNumber)) {
                    separator = "/";
                }

                if (!string.IsNullOrEmpty(wrapText)) {
                    if (Tooth.ValidToothNumber(toothNumber) && toothNumberBefore != 0 && Tooth.TOOTH_NUMBERS_ARE_NEIGHBORS(toothNumberBefore, toothNumber) && toothNumberAfter != 0 && Tooth.TOOTH_NUMBERS_ARE_NEIGHBORS(toothNumberAfter, toothNumber)) {
                        if (hasWrapped || result.EndsWith(wrapText)) {
                            continue;
                        } else {
                            hasWrapped = true;
                            result += wrapText;
                            continue;
                        }
                    } else if (hasWrapped && result.EndsWith(wrapText)) {
                        hasWrapped = false;
                        result += separator;
                        result += toothNumberForThis;
                    } else {
                        result += toothNumberForThis;
                    }
                } else {
                    result += toothNumberForThis;
                }

                if (i < sortedTeeth.Count - 1) {
                    // Unlike the Tooth overload, an invalid number followed by a number from the
                    // other jaw switches to ','.
                    if (!Tooth.ValidToothNumber(toothNumber) && toothNumberAfter != 0) {
                        // One multidie, proably an double crown, tells us that we jump from lower to upper or revers.
                        // Then we need a comma still:
                        bool? upperB = Tooth.IsUpperNumber(toothNumber);
                        bool? upperA = Tooth.IsUpperNumber(toothNumberAfter);
                        if (upperB != upperA) {
                            separator = separatorForJump;
                        }
                    }
                    result += separator;
                }

            }

            return result;

        }

        public static string ToothNumbersForDisplay(ToothPart toothPart, bool sortedAlongJaw) {
            return ToothNumbersForDisplay(toothPart.Teeth, sortedAlongJaw);
        }

        /// <summary>
        /// Teeth shared by several parts are shown once, in first-seen order.
        /// </summary>
        public static string ToothNumbersForDisplay(IEnumerable<ToothPart> toothPartsForTheirTeeth, bool sortedAlongJaw) {
            List<Tooth> teeth = new List<Tooth>();
            foreach (ToothPart tp in toothPartsForTheirTeeth) {
                foreach (Tooth tooth in tp.Teeth) {
                    if (!teeth.Contains(tooth)) teeth.Add(tooth);
                }
            }
            return ToothNumbersForDisplay(teeth, sortedAlongJaw);
        }

        /// <summary>
        /// Only valid numbers go through the localized numbering; anything else is printed raw.
        /// </summary>
        public static string ToothNumberForDisplay(int ToothNumber) {
            if (Tooth.ValidToothNumber(ToothNumber)) {
                return DentalConfig.DentalConfig.I18nProvider.GetToothNumberForDisplay(ToothNumber).ToString();
            } else {
                return ToothNumber.ToString();
            }
        }
        /// <summary>
        /// Plain comma list in input order, with no sorting or run collapsing; null gives an empty
        /// string.
        /// </summary>
        public static string ToothNumbersForDisplay(IEnumerable<int> teeth) {
            string result = "";
            if (teeth == null) return result;
            foreach(int t in teeth) {
                if (result.Length > 0) result += ",";
                result += ToothNumberForDisplay(t);
            }
            return result;
        }
        #endregion

        #region I/O

        /// <summary>
        /// Get all tooth numbers in this tooth list as string (typically for file names), always sorted along jaw. 
        /// E.g., there are recurring as '4-5-6-7-8-9-10' if this tooth list consists of teeth 4,5,6,7,8,9,10.
        /// </summary>
        /// <param name="sortedAlongJaw">Indicator indicating if the tooth should be sorted along jaw before generating display string</param>
        /// <returns>The string representing for all tooth numbers in this tooth list for file names.</returns>
        public string ToothNumbersForFileNames(bool sortedAlongJaw) {
            return ToothNumbersForFileNames(this, sortedAlongJaw);
        }
        /// <summary>
        /// Get all tooth numbers in a tooth collection as string (typically for file names), always sorted along jaw. 
        /// E.g., there are recurring as '4-5-6-7-8-9-10' if given teeth are 4,5,6,7,8,9,10.
        /// </summary>
        /// <param name="teeth">The list of teeth to get corresponding tooth numbers for file name</param>
        /// <param name="sortedAlongJaw">Indicator indicating if the tooth should be sorted along jaw before generating file name string</param>
        /// <returns>The string representing for all tooth numbers in the given tooth collection for file names.</returns>
        public static string ToothNumbersForFileNames(IEnumerable<Tooth> teeth, bool sortedAlongJaw) {

            List<Tooth> sortedTeeth = new List<Tooth>();
            sortedTeeth.AddRange(teeth);
            // The list is sorted again just below whatever sortedAlongJaw says, so file names are
            // always in jaw order and this flag has no effect on the output.
            if (sortedAlongJaw) ToothSorter.SortTeethAlongJaw(sortedTeeth);

            // Counted teeth array is not sorted along jaw. Sort it here first.
            string toothNumbers = "";
            if (sortedTeeth != null) {

                ToothSorter.SortTeethAlongJaw(sortedTeeth);

                for (int i = 0; i < sortedTeeth.Count; i++) {
                    // Uses the raw ToothNumber rather than the display number, so file names stay
                    // independent of the local numbering scheme.
                    toothNumbers += sortedTeeth[i].ToothNumber.ToString();
                    if (i < sortedTeeth.Count - 1) {
                        toothNumbers += "-";
                    }
                }
            }
            return toothNumbers;
            
        }

        /// <summary>
        /// parse a string with tooth numbers in file names. E.g. "18-19-9" or "16.15.17.12" is accepted as input
        /// </summary>
        /// <param name="toothNumbersInFileNameFDI">the file name to analyze</param>
        /// <param name="expectDotsAsSeparator">true if you expect '.' being used as separator instead of '-'; not implemented yet! If true, an exception is thrown</param>
        /// <returns>list of tooth numbers (FDI world dental federation); may be empty list; null if the input is null</returns>
        public static List<int> ParseToothNumbersForFileNames(string toothNumbersInFileNameFDI, bool expectDotsAsSeparator) {
            // Null input gives null, while blank input gives an empty list; callers can tell them
            // apart.
            if (toothNumbersInFileNameFDI == null) return null;
            List<int> toothNumbers = new List<int>();
            if (string.IsNullOrWhiteSpace(toothNumbersInFileNameFDI)) return toothNumbers;
            if (expectDotsAsSeparator) throw new NotImplementedException("expectDotsAsSeparator is not implemented yet");
            // '-', ',' and '.' are all accepted as separators regardless of expectDotsAsSeparator.
            string[] parts = toothNumbersInFileNameFDI.Trim().Split(new char[] { '-', ',', '.' });
            // Parts are read from last to first, so the result is reversed. For example, "18-19-9"
            // gives [9,19,18]. Invalid numbers and duplicates are skipped silently.
            for (int i = parts.Length - 1; i >= 0; i--) {
                string p = parts[i];
                if (!string.IsNullOrWhiteSpace(p)) {
                    int n = -1;
                    if (Int32.TryParse(p, out n)) {
                        if (Tooth.VALID_TOOTH_NUMBER(n)) {
                            if (!toothNumbers.Contains(n)) {
                                toothNumbers.Add(n);
                            }
                        }
                    }
                }
            }
            return toothNumbers;
        }

        /// <summary>
        /// Get all tooth numbers in a tooth collection as string (typically for document). 
        /// E.g., there are recurring as '4,5,6,7,8,9,10' if given teeth are 4,5,6,7,8,9,10
        /// and sorting enabled. If sorting not enabled and teeth are 10, 6, 8, 7, 5, 4, 9
        /// string will be '10,6,8,7,5,4,9'
        /// </summary>
        /// <param name="teeth">The list of teeth to get corresponding tooth numbers</param>
        /// <param name="sortedAlongJaw">Indicator indicating if the tooth should be sorted along jaw before generating display string</param>
        /// <returns>The string representing for all tooth numbers in the given tooth collection for docuement. E.g., for 
        /// tooth list consists of teeth 24, 23, 10, 5, 6, 8 the result will be '24,23,10,5,6,8'.</returns>
        public static string ToothNumbersCommaseparated(IEnumerable<Tooth> teeth, bool sortedAlongJaw) {
            return ToothNumbersCommaseparated(teeth, sortedAlongJaw, false);
        }
        /// <param name="useToothNumberForDisplay">Create FDI numbers for direct display. If this is false, (default for backwards compatibility), Dentition numbers are created that need conversion for display to your local tooth numbering.</param>
        public static string ToothNumbersCommaseparated(IEnumerable<Tooth> teeth, bool sortedAlongJaw, bool useToothNumberForDisplay) {
            List<Tooth> sortedTeeth = new List<Tooth>();
            sortedTeeth.AddRange(teeth);
            if (sortedAlongJaw) ToothSorter.SortTeethAlongJaw(sortedTeeth);
            string toothNumbers = "";
            // This check never fails, since the list was just created; a null teeth argument
            // already throws in AddRange.
            if (sortedTeeth != null) {
                for (int i = 0; i < sortedTeeth.Count; i++) {
                    toothNumbers += useToothNumberForDisplay ? sortedTeeth[i].ToothNumberForDisplay : sortedTeeth[i].ToothNumber.ToString();
                    if (i < sortedTeeth.Count - 1) {
                        toothNumbers += ",";
                    }
                }
            }
            return toothNumbers;
        }
        /// <summary>
        /// Get all tooth numbers in a tooth collection as string (typically for document). 
        /// E.g., there are recurring as '4,5,6,7,8,9,10' if given teeth are 4,5,6,7,8,9,10
        /// and sorting enabled. If sorting not enabled and teeth are 10, 6, 8, 7, 5, 4, 9
        /// string will be '10,6,8,7,5,4,9'
        /// </summary>
        /// <param name="teeth">The list of teeth to get corresponding tooth numbers</param>
        /// <param name="sortedAlongJaw">Indicator indicating if the tooth should be sorted along jaw before generating display string</param>
        /// <returns>The string representing for all tooth numbers in the given tooth collection for docuement. E.g., for 
        /// tooth list consists of teeth 24, 23, 10, 5, 6, 8 the result will be '24,23,10,5,6,8'.</returns>
        public static string ToothNumbersCommaseparated(IEnumerable<int> teeth, bool sortedAlongJaw) {
            List<int> sortedTeeth = new List<int>();
            sortedTeeth.AddRange(teeth);
            if (sortedAlongJaw) ToothSorter.SortTeethAlongJaw(sortedTeeth);

            string toothNumbers = "";
            if (sortedTeeth != null) {
                for (int i = 0; i < sortedTeeth.Count; i++) {
                    toothNumbers += sortedTeeth[i].ToString();
                    if (i < sortedTeeth.Count - 1) {
                        toothNumbers += ",";
                    }
                }
            }
            return toothNumbers;
        }

        #endregion

        /// <summary>
        /// Create a proposal for a defacto default tooth list order
        /// </summary>
        /// <returns>the string representing all tooth numbers sorted along jaw</returns>
        public override string ToString() {
            // Always sorted, so two lists with the same teeth print the same text regardless of
            // their order.
            return this.ToothNumbersForDisplay(true);
        }

        #region methods related to Tooth or tooth lists

        /// <summary>
        /// tests if two tooth lists contain same dentation numbers or not
        /// </summary>
        /// <returns>True if the both tooth lists are both empty or consists the equal teeth (the teeth equal means they have the same dentition number); or false</returns>
        public static bool AreEqual(List<Tooth> a, List<Tooth> b) {
            return ToothList.AreEqual(a, b, true);
        }
        /// <summary>
        /// tests if two tooth lists contain same dentation numbers or not
        /// </summary>
        /// <returns>True if the both tooth lists are both empty or consists the equal teeth (the teeth equal means they have the same dentition number); or false</returns>
        public bool AreEqual(List<Tooth> b) {
            return ToothList.AreEqual(this, b, true);
        }
        /// <summary>
        /// tests if two tooth lists contain same dentation numbers or not
        /// </summary>
        /// <param name="a">first list to check for equality</param>
        /// <param name="b">second list to check for equality</param>
        /// <param name="ignoreOrderOfTeeth">true if you want to test the equality disregarding a different order in the lists</param>
        public static bool AreEqual(List<Tooth> a, List<Tooth> b, bool ignoreOrderOfTeeth) {

            if (a == null) {
                return b == null;
            }
            if (b == null) {
                return false;
            }

            // Same instance: equal without comparing elements.
            if (Object.ReferenceEquals(a, b)) {
                return true;
            }
            if (a.Count != b.Count) {
                return false;
            }
            // ok, now we can sure that both lists are not-null and have the same count
            
            if (!ignoreOrderOfTeeth) {
                return a.SequenceEqual(b);
            } else {
                // The set comparison ignores multiplicity. Lists [A,A,B] and [A,B,B] have the same
                // count and compare equal.
                return a.Except(b).Count() == 0 && b.Except(a).Count() == 0;
            }
        }
        public static bool AreEqual(List<Tooth> a, IReadOnlyList<Tooth> b, bool ignoreOrderOfTeeth) {
            return ToothList.AreEqual(a, b?.ToList(), ignoreOrderOfTeeth);
        }
        public bool AreEqual(List<Tooth> b, bool ignoreOrderOfTeeth) {
            return ToothList.AreEqual(this, b, ignoreOrderOfTeeth);
        }

        /// <summary>
        /// tests if two tooth lists are sharing any tooth or not. This means that if one tooth is found in both lists, the function returns it. The 
        /// function returns null if one of the lists is empty.
        /// E.g., teeth 1, 2, 3 and 4, 5, 6 don't share any teeth; teeth 1, 2, 3 and 3, 4, 5 share tooth 3; teeth 1, 2, 3 and 1, 2, 3 share all teeth.
        /// The function returns null for input (1, 2, 3, null) and input (1, 2, 3, empty array).
        /// </summary>
        /// <returns>the first tooth found in both lists, or null if the lists share no tooth.</returns>
        public static Tooth ToothSharedWith(List<Tooth> a, List<Tooth> b) {

            // Empty or null on either side means nothing is shared, even when both are null.
            if (a == null || b == null || a.Count == 0 || b.Count == 0) {
                return null;
            }

            // Same non-empty instance: its first tooth is shared trivially.
            if (Object.ReferenceEquals(a, b)) return a[0];
            
            foreach (Tooth t in a) {
                if (b.Contains(t)) return t;
            }
            return null;
        }
        public Tooth ToothSharedWith(List<Tooth> b) {
            return ToothList.ToothSharedWith(this, b);
        }

        /// <summary>
        /// get teeth shared between two tooth lists
        /// E.g., teeth 1, 2, 3 and 4, 5, 6 don't share any teeth; teeth 1, 2, 3 and 3, 4, 5 share tooth 3; teeth 1, 2, 3 and 1, 2, 3 share all teeth.
        /// The function returns an empty list for input (1, 2, 3, null) and input (1, 2, 3, empty array).
        /// </summary>
        /// <param name="a">first list</param>
        /// <param name="b">second list</param>
        /// <returns>a list with teeth shared between both lists; may be an empty list, but never null</returns>
        public static List<Tooth> TeethSharedWith(List<Tooth> a, List<Tooth> b) {

            List<Tooth> result = new List<Tooth>();
            if (a == null || b == null || a.Count == 0 || b.Count == 0) {
                return result;
            }

            // Same instance: result is a copy of it, duplicates included.
            if (Object.ReferenceEquals(a, b)) {
                result.AddRange(a);
                return result;
            }

            // Result keeps the order and duplicates of a.
            foreach (Tooth t in a) {
                if (b.Contains(t)) result.Add(t);
            }
            return result;
        }
        public List<Tooth> TeethSharedWith(List<Tooth> b) {
            return ToothList.TeethSharedWith(this, b);
        }


        /// <summary>
        /// Get a teeth list which includes all elements except:
        /// Teeth with Reconstruction Type ReconstructionType.Unknown, ReconstructionType.NotExistent, ReconstructionType.Missing, ReconstructionType.Healthy or ReconstructionType.None.
        /// </summary>
        /// <param name="teeth">The list of teeth to get the list of teeth including the real reconstructions</param>
        /// <returns>The list of teeth including the real reconstructions, or null if the given list is null</returns>
        public static List<Tooth> GetTeethWithRealReconstructionTypes(List<Tooth> teeth) {
            if (teeth == null) return null;
            // Null teeth inside the list would throw on the ReconstructionType access.
            return teeth.Where(t => !ReconstructionTypeCollection.TeethMissingOrWithoutReconstruction.Contains(t.ReconstructionType)).ToList();
        }
        /// <summary>
        /// Get a teeth list which ALL include ONLY:
        /// Teeth with Reconstruction Type ReconstructionType.Unknown, ReconstructionType.NotExistent, ReconstructionType.Missing, ReconstructionType.Healthy or ReconstructionType.None.
        /// </summary>
        /// <param name="teeth">The list of teeth to get the list of teeth excluding the real reconstructions</param>
        /// <returns>The list of teeth (excluding the real reconstructions), or null if the given list is null</returns>
        public static List<Tooth> GetTeethWithoutRealReconstructionTypes(List<Tooth> teeth) {
            if (teeth == null) return null;
            return teeth.Where(t => ReconstructionTypeCollection.TeethMissingOrWithoutReconstruction.Contains(t.ReconstructionType)).ToList();
        }
        #endregion

        #region constructors
        public static ToothList FromTooth(Tooth tooth) {
            ToothList teethInTeethList = new ToothList();
            if (tooth == null) return teethInTeethList;

            // Null input gives an empty list rather than a list holding null.
            return new ToothList() { tooth };
        }
        public static ToothList FromToothAndNeighbors(Tooth tooth) {
            ToothList teethInTeethList = new ToothList();
            if (tooth == null) return teethInTeethList;

            return ToothList.FromTeethAndNeighbors(new List<Tooth>() { tooth });
        }

        /// <summary>
        /// Null entries and duplicates are dropped; the first occurrence wins unless sorted
        /// afterwards.
        /// </summary>
        public static ToothList FromTeeth(List<Tooth> teeth, bool sortAlongJaw = false) {
            ToothList l = new ToothList();
            if (teeth == null) return l;
            foreach (Tooth t in teeth) {
                if (t != null) {
                    if (!l.Contains(t)) {
                        l.Add(t);
                    }
                }
            }
            if (sortAlongJaw) {
                l.SortTeethAlongJaw();
            }
            return l;
        }

        /// <summary>
        /// Create a teeth list with this teeth plus their mesial and distal neigbors
        /// </summary>
        /// <param name="teeth">the teeth to setup teeth list (plus neighbors)</param>
        public static ToothList FromTeethAndNeighbors(List<Tooth> teeth, bool sortAlongJaw = false) {
            ToothList l = new ToothList();
            if (teeth == null) return l;
            foreach (Tooth t in teeth) {
                if (t != null) {
                    // The left neighbour is added before the tooth and the right one after it, so
                    // without sorting each group reads left-to-right. Teeth already present are
                    // skipped.
                    Tooth mn = t.LeftNeighbor;
                    if (mn != null) {
                        if (!l.Contains(mn)) {
                            l.Add(mn);
                        }
                    }
                    if (!l.Contains(t)) {
                        l.Add(t);
                    }
                    Tooth dn = t.RightNeighbor;
                    if (dn != null) {
                        if (!l.Contains(dn)) {
                            l.Add(dn);
                        }
                    }
                }
            }
            if (sortAlongJaw) {
                l.SortTeethAlongJaw();
            }
            return l;
        }

        /// <summary>
        /// create a tooth list with teeth from tooth parts
        /// </summary>
        /// <param name="partsWithTeeth">parts holding teeth</param>
        /// <returns>tooth list consisting of all the teeth in tooth parts; or empty list if no tooth part was passed</returns>
        public static ToothList FromToothParts(List<ToothPart> partsWithTeeth) {
            ToothList l = new ToothList();
            if (partsWithTeeth == null) return l;
            List<Tooth> teeth = new List<Tooth>();
            foreach (ToothPart tp in partsWithTeeth) {
                // Duplicates collected here are removed by FromTeeth.
                teeth.AddRange(tp.Teeth);
            }
            return ToothList.FromTeeth(teeth);
        }

        /// <summary>
        /// create a tooth list with teeth from tooth parts and their mesial and distal neighbors
        /// </summary>
        /// <param name="partsWithTeeth">parts holding teeth</param>
        /// <returns>tooth list consisting of all the teeth in tooth parts plus mesial and distal neighbors; or empty list if no tooth part was passed</returns>
        public static ToothList FromToothPartsAndNeighbors(List<ToothPart> partsWithTeeth) {
            ToothList l = new ToothList();
            if (partsWithTeeth == null) return l;
            List<Tooth> teeth = new List<Tooth>();
            foreach (ToothPart tp in partsWithTeeth) {
                teeth.AddRange(tp.Teeth);
            }
            return ToothList.FromTeethAndNeighbors(teeth);
        }

        #endregion

        #region Sorting
        /// <summary>
        /// sort teeth along jaw
        /// </summary>
        public void SortTeethAlongJaw() {
            ToothSorter.SortTeethAlongJaw(this);
        }
        /// <summary>
        /// sort teeth along jaw using a copy of the tooth list
        /// </summary>
        /// <returns>the new tooth list with teeth sorted</returns>
        public ToothList GetSortTeethAlongJaw() {
            // The cast selects the copy constructor explicitly; otherwise IReadOnlyList and
            // IEnumerable would be ambiguous for a ToothList.
            ToothList toothList = new ToothList((IReadOnlyList<Tooth>)this);
            ToothSorter.SortTeethAlongJaw(toothList);
            return toothList;
        }
        /// <summary>
        /// sort teeth along jaw using a copy of the tooth list
        /// </summary>
        /// <returns>the new tooth list with teeth sorted</returns>
        public static ToothList GetSortTeethAlongJaw(IReadOnlyList<Tooth> teeth) {
            ToothList toothList = new ToothList(teeth);
            ToothSorter.SortTeethAlongJaw(toothList);
            return toothList;
        }
        #endregion

        #region lower and upper
        /// <summary>
        /// get all lower teeth(including self) from a dental chart
        /// </summary>
        /// <param name="teeth">The list with teeth</param>
        /// <returns>The list with lower teeth (including self)</returns>
        public static ToothList GetLowerTeeth(IEnumerable<Tooth> teeth) {
            ToothList lowerTeeth = new ToothList(teeth);
            // Teeth whose jaw is unknown are removed from both the lower and upper results.
            lowerTeeth.RemoveAll(t => !t.IsLower.GetValueOrDefault(false));
            return lowerTeeth;
        }
        /// <summary>
        /// get all upper teeth(including self) from a dental chart
        /// </summary>
        /// <param name="teeth">The list with teeth</param>
        /// <returns>The list with upper teeth (including self)</returns>
        public static ToothList GetUpperTeeth(IEnumerable<Tooth> teeth) {
            ToothList upperTeeth = new ToothList(teeth);
            upperTeeth.RemoveAll(t => !t.IsUpper.GetValueOrDefault(false));
            return upperTeeth;
        }
        /// <summary>
        /// get all upper or lower teeth (including self) from a dental chart
        /// </summary>
        public static ToothList GetLowerOrUpperTeeth(IEnumerable<Tooth> teeth, bool? UpperOnlyIfTrueOrLowerOnlyIfFalse) {
            if (UpperOnlyIfTrueOrLowerOnlyIfFalse.HasValue) {
                if (!UpperOnlyIfTrueOrLowerOnlyIfFalse.Value) {
                    return GetLowerTeeth(teeth);
                } else {
                    return GetUpperTeeth(teeth);
                }
            } else {
                // Null selector means both jaws; the result is an unfiltered copy.
                return new ToothList(teeth);
            }
        }
        #endregion
    }
}
