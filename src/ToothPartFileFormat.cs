/*
 * Extends ToothPart, a ViewerObject, with display naming, grouping and filtering helpers and with
 * copy and clone support. Consolidated strings group parts by type in order of first appearance,
 * sort each group's teeth along the jaw and build each label with GenerateADefaultShortName;
 * UpdateShortName uses the same builder for NameShort. Other members guard LibraryPartInfo against
 * unchecked signatures, resolve implant axes through ImplantLibraryAxisService and walk the parent
 * chain. A nested helper parses PE headers and computes a SHA-1 strong-name hash that leaves out
 * the checksum, the certificate entry and the signature bytes. Its Test method hands a file and an
 * embedded key to a verification routine.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using DentalBaseDotNet;
using DentalBaseDotNet.Files;
using Newtonsoft.Json;
using DentalConfig;
using DentalQS;



namespace EvreNor
{
    public partial class ToothPart : ViewerObject
    {

        #region internal, mirroring, and constructor stuff

        #region creation engine information
        public JawSceneHistoryToken WasCreatedByEngineInformation
        {
            get
            {
                var result = _WasCreatedByEngineInformation;
                var j = Jaw;
                if (j != null)
                {
                    var jawtoken = j.JawSceneHistoryTokenNewest;
                    result.DateLastSceneSave = jawtoken.DateLastSceneSave;
                    result.DateStart = jawtoken.DateStart;
                }
                return _WasCreatedByEngineInformation;
            }
            set
            {
                // The setter stores the token as given; WasCreatedByEngineInformationSetToNow
                // replaces it with a fresh token instead.
                _WasCreatedByEngineInformation = value;
            }
        }



        /// <summary>
        /// The build number is read through the property getter, so it follows whichever token is
        /// currently stored.
        /// </summary>
        public int WasCreatedByEngineBuild => WasCreatedByEngineInformation.EngineBuild;
        /// <summary>
        /// Overwrites the backing field with JawSceneHistoryToken.NewToken directly, without going
        /// through the setter.
        /// </summary>
        public void WasCreatedByEngineInformationSetToNow() => _WasCreatedByEngineInformation = JawSceneHistoryToken.NewToken;
        #endregion

        public override Vec3 GetCenter()
        {
            if (PartType == ToothPartType.ImplantForImplantPlanning)
            {
                // A missing mesh-data entry becomes NaN, so a missing center and a non-finite
                // center take the same fallback path.
                var retv = GetMeshData_Point("ImplantMeshCenter", true) ?? Vec3.NaN;
                if (retv.isNaN_Or_Infinity)
                {
                    // An undefined center is an error only while debugging or in unit-test mode,
                    // and only in implant planning mode. In every other run the generic base
                    // center is used silently.
                    if (Debugger.IsAttached || ApplicationSettings.UnitTestMode)
                    {
                        if (ApplicationSettings.ImplantPlanningMode)
                        {
                            throw new Exception("Center of implant is undefined.");
                        }
                    }
                    return base.GetCenter();
                }
                return retv;
            }
            return base.GetCenter();
        }

        #endregion

        #region sorting support
        /// <summary>
        /// LINQ OrderBy is stable, so parts with equal names keep their input order; names are
        /// compared with the default string comparer.
        /// </summary>
        public static IEnumerable<ToothPart> OrderByName(IEnumerable<ToothPart> parts)
        {
            return parts.OrderBy(p => p.Name);
        }

        public static IEnumerable<ToothPart> OrderByNameOverrideForDisplayOrName(IEnumerable<ToothPart> parts)
        {
            return parts.OrderBy(p => p.NameOverrideForDisplayOrName);
        }
        #endregion

        #region tooth to tooth part dataservices
        /// <summary>
        /// Returns one (type, parts) pair per part type, each pair holding the parts of that type
        /// in input order; a null list returns null.
        /// </summary>
        public static List<KeyValuePair<ToothPartType, List<ToothPart>>> ToothPartListToListsByPartType(List<ToothPart> parts)
        {
            if (parts == null)
                return null;
            var dict_from_Dict_and_list_output = ToothPartListToDictionaryByPartType(parts);
            List<KeyValuePair<ToothPartType, List<ToothPart>>> ResultList = new List<KeyValuePair<ToothPartType, List<ToothPart>>>();
            foreach (var k in dict_from_Dict_and_list_output.Keys)
            {
                ResultList.Add(new KeyValuePair<ToothPartType, List<ToothPart>>(k, dict_from_Dict_and_list_output[k]));
            }
            // Dictionary enumeration order is not part of its contract, so the groups are
            // re-sorted by the position where their type first occurs in the input. Example: input
            // types Crown, Abutment, Crown yield Crown with two parts, then Abutment with one.
            // FindIndex scans the list once per group.
            return ResultList.OrderBy(kv => parts.FindIndex(p => p.PartType == kv.Key)).ToList();
        }

        /// <summary>
        /// Parts keep their input order within each group. Each part's PartType is read, so the
        /// list must not contain null entries.
        /// </summary>
        public static Dictionary<ToothPartType, List<ToothPart>> ToothPartListToDictionaryByPartType(List<ToothPart> parts)
        {
            if (parts == null)
                return null;
            var diclist = new Dictionary<ToothPartType, List<ToothPart>>();
            foreach (var part in parts)
            {
                if (!diclist.TryGetValue(part.PartType, out var curlist))
                {
                    curlist = new List<ToothPart>();
                    diclist[part.PartType] = curlist;
                }
                curlist.Add(part);
            }
            return diclist;
        }


        /// <summary>
        /// Builds one label per part-type group, joined by the separator; a null list gives null
        /// and an empty list gives an empty string.
        /// </summary>
        public static string GenerateUserConsolidatedReadableStringForListOfToothParts(List<ToothPart> parts, string separatorAfterEachPartType = "\n", Dictionary<ToothPartType, string> NameOverrideForDisplayForPartTypes = null, bool tryUseLongTranslationsForPartTypes = true, bool usePartTypeToStringInsteadOfNamesOrTranslationForInternalStrings = false)
        {
            if (parts == null)
                return null;
            else if (parts.Count == 0)
                return "";
            else
            {
                // Only the exact default "\n" is swapped for the platform newline; any other
                // separator, including "\r\n", is used verbatim.
                if (separatorAfterEachPartType == "\n")
                    separatorAfterEachPartType = Environment.NewLine;
                var dict = ToothPartListToListsByPartType(parts);
                string result = "";
                foreach (KeyValuePair<ToothPartType, List<ToothPart>> kvp in dict)
                {
                    var pt = kvp.Key;
                    var curlist = kvp.Value;
                    // The separator goes only between groups, never before the first group or
                    // after the last.
                    if (result.Length > 0)
                        result += separatorAfterEachPartType;
                    ToothList tl = new ToothList(curlist);
                    // Sorting along the jaw puts each group's tooth numbers in arch order
                    // regardless of input order.
                    tl.SortTeethAlongJaw();
                    string preferedNameOverride = null;
                    // An explicit override for the part type wins: TryGetValue writes it into
                    // preferedNameOverride, and all translation steps below are skipped.
                    if (NameOverrideForDisplayForPartTypes == null || !NameOverrideForDisplayForPartTypes.TryGetValue(pt, out preferedNameOverride))
                    {
                        if (usePartTypeToStringInsteadOfNamesOrTranslationForInternalStrings)
                        {
                            // Internal mode emits the file-name style tooth numbers, a dash and
                            // the enum name, and skips GenerateADefaultShortName entirely.
                            result += tl.ToothNumbersForFileNames(true) + "-" + pt.ToString();
                            continue;
                        }
                        else if (tryUseLongTranslationsForPartTypes)
                        {
                            // Long-description keys are the enum name plus ".LongDescription".
                            // When no translation exists, preferedNameOverride stays null and the
                            // short name falls back to the plain part-type translation.
                            var builtName_key = pt + ".LongDescription";
                            string builtName = "";
                            if (ConfigBase.Translation.TryTranslate(builtName_key, ref builtName))
                                preferedNameOverride = builtName;
                        }
                        // A single part with its own display override gets that override appended
                        // in parentheses. If no long description was found, the short translation
                        // of the part type is used as the base, or an empty string when it is
                        // untranslated.
                        if (tryUseLongTranslationsForPartTypes && curlist.Count == 1 && !string.IsNullOrWhiteSpace(curlist[0].NameOverrideForDisplay))
                        {
                            if (string.IsNullOrWhiteSpace(preferedNameOverride))
                            {
                                string translated = "";
                                if (!ConfigBase.Translation.TryTranslate(pt.ToString(), ref translated))
                                    translated = "";
                                preferedNameOverride = translated;
                            }
                            preferedNameOverride += "(" + curlist[0].NameOverrideForDisplay + ")";
                        }
                    }
                    // NameOverrideForDisplayOnly is true, so the chosen name is not followed by
                    // the part-type translation in parentheses.
                    result += GenerateADefaultShortName(pt, tl, preferedNameOverride, true);
                }
                return result;
            }


        }

        /// <summary>
        /// Machine-oriented variant with semicolon separators and no translations: each entry is
        /// the tooth numbers, a dash and the enum name. A null list stays null through the
        /// null-conditional ToList and yields null.
        /// </summary>
        public static string GenerateSessionInfoConsolidatedStringForListOfToothParts(IReadOnlyList<ToothPart> parts)
        {
            return GenerateUserConsolidatedReadableStringForListOfToothParts(parts?.ToList(), ";", tryUseLongTranslationsForPartTypes: false, usePartTypeToStringInsteadOfNamesOrTranslationForInternalStrings: true);
        }


        /// <summary>
        /// Builds "tooth prefix - part name", where the part name is the translated enum name
        /// unless NameOverrideForDisplay replaces it.
        /// </summary>
        public static string GenerateADefaultShortName(ToothPartType PartType, IReadOnlyList<Tooth> teeth, string NameOverrideForDisplay = null, bool NameOverrideForDisplayOnly = false)
        {
            List<Tooth> lteeth = new List<Tooth>();
            // A null teeth list is treated as empty, so firstTooth is null and no tooth prefix is
            // written.
            if (teeth != null)
                lteeth.AddRange(teeth);
            Tooth firstTooth = lteeth.Count == 0 ? null : lteeth[0];
            string result = "";
            string partname = ConfigBase.Translation[PartType.ToString()];
            string teeth_string = ToothList.ToothNumbersForDisplay(lteeth, true);
            if (!string.IsNullOrEmpty(NameOverrideForDisplay))
            {
                string foundtrans = null;
                // For GenericVisualization, the override is looked up as a lower-case key under
                // "GenericVisualization."; if found, it replaces the name outright. Otherwise the
                // translated override is used, followed by the translated part type in parentheses
                // unless NameOverrideForDisplayOnly is set.
                if (PartType == ToothPartType.GenericVisualization && ConfigBase.Translation.TryTranslate("GenericVisualization." + NameOverrideForDisplay.ToLowerInvariant(), ref foundtrans))
                    partname = foundtrans;
                else
                    partname = ConfigBase.Translation[NameOverrideForDisplay] + (NameOverrideForDisplayOnly ? "" : " (" + partname + ")");
            }
            // Antagonist names carry no tooth prefix and no separator, so the result is the part
            // name alone.
            if (PartType != ToothPartType.Antagonist)
            {
                if (firstTooth != null)
                {
                    // With tooth number 0, the prefix is the ImportedObject translation, except
                    // for CustomLabeled parts, which get no prefix.
                    if (firstTooth.ToothNumber != 0)
                    {
                        // Several teeth use the plural label, or MultiDie when the first tooth is
                        // a multi-die, followed by the display tooth-number string built above.
                        if (lteeth.Count > 1)
                        {
                            ToothSorter.SortTeethAlongJaw(lteeth);
                            if (firstTooth.IsMultidie)
                                result += ConfigBase.Translation["MultiDie"] + ": ";
                            else
                                result += ConfigBase.Translation["Teeth"] + " ";
                            result += teeth_string;
                        }
                        else
                        {
                            if (firstTooth.IsMultidie)
                                result += ConfigBase.Translation["MultiDie"] + ": ";
                            else
                                result += ConfigBase.Translation["Tooth"] + " ";
                            result += firstTooth.ToothNumberForDisplay;
                            // The reconstruction type is appended in parentheses unless its
                            // translation equals the part name, which avoids showing the same word
                            // twice. The setting below also hides it for scan-data-of-jaw types
                            // other than UnsegmentedTooth.
                            string rectypename = ConfigBase.Translation[firstTooth.ReconstructionType.ToString() + ".ReconstructionType"];
                            bool show_reconstructiontype = partname != rectypename;
                            if (show_reconstructiontype && ApplicationSettings.ToothPartShortNameAvoidReconstructionTypeForScanDataOfJaw && ToothPartTypeCollection.ScanDataOfJaw.Contains(PartType) && PartType != ToothPartType.UnsegmentedTooth)
                                show_reconstructiontype = false;
                            if (show_reconstructiontype)
                                result += " (" + rectypename + ")";
                        }
                    }
                    else if (PartType != ToothPartType.CustomLabeled)
                        result += ConfigBase.Translation["ImportedObject"];
                }
                // Every type except CustomLabeled gets " - " between the tooth prefix and the part
                // name.
                switch (PartType)
                {
                    case ToothPartType.CustomLabeled:
                        break;
                    default:
                        result += " - ";
                        break;
                }
            }
            result += partname;
            return result;
        }
        #endregion

        #region short name helper

        /// <summary>
        /// Recomputes NameShort from the part type, the part's teeth and its display override.
        /// Unlike the consolidated strings, the override here is followed by the part-type name in
        /// parentheses.
        /// </summary>
        public virtual void UpdateShortName()
        {
            string shortname = GenerateADefaultShortName(PartType, Teeth, NameOverrideForDisplay);
            if (ApplicationSettings.ToothPartShortNameIncludeFileName)
            {
                string show_filename = FileName;
                // The text "uninitialized_string" is treated the same as having no file name.
                if (!string.IsNullOrWhiteSpace(show_filename) && show_filename != "uninitialized_string")
                {
                    // Any exception from path handling is swallowed, leaving the short name
                    // without a file name.
                    try
                    {
                        var shorter = Path.GetFileName(show_filename);
                        // The bare file name is used only when the long setting is off and the
                        // short name does not already contain it (compared case-insensitively).
                        // Otherwise the full path is appended.
                        if (shortname == null || !shortname.ToLowerInvariant().Contains(shorter.ToLowerInvariant()))
                        {
                            if (!ApplicationSettings.ToothPartShortNameIncludeFileNameLong)
                                show_filename = shorter;
                        }
                        shortname += " " + show_filename;
                    }
                    catch
                    {
                    }
                }
            }
            NameShort = shortname;
        }
        #endregion


        /// <summary>
        /// Hides the base member. The setter refuses a non-null value whose
        /// SignatureWasCheckedOnLoad is explicitly false: it passes the exception to error
        /// reporting and then throws it. A null flag counts as checked, and null may always be
        /// assigned.
        /// </summary>
        public new LibraryPartInfoNS.LibraryPartInfo LibraryPartInfo
        {
            get
            {
                return m_LibraryPartInfo;
            }
            set
            {
                if (value != null && !(value.SignatureWasCheckedOnLoad ?? true))
                {
                    var ex = new Exception("Cannot set LibraryPartInfo as signature was not checked");
                    DentalConfig.ErrorReporting.HandleException(ex, false);
                    throw ex;
                }
                m_LibraryPartInfo = value;
            }
        }

        /// <summary>
        /// The occlusal axis of the primary connection.
        /// </summary>
        public Vec3? AxisOcclusalFromLibrary(ImplantConfig configThisToothPartWasLoadedFrom)
        {
            return AxisOcclusalFromLibrary(configThisToothPartWasLoadedFrom, false);
        }

        /// <summary>
        /// Returns null when there is no config. The primary axis and the secondary connection axis
        /// come from two different ImplantLibraryAxisService calls.
        /// </summary>
        public Vec3? AxisOcclusalFromLibrary(ImplantConfig configThisToothPartWasLoadedFrom, bool isAxisForSecondaryConnectionRequested)
        {
            if (configThisToothPartWasLoadedFrom == null)
                return null;
            if (!isAxisForSecondaryConnectionRequested)
                return ImplantLibraryAxisService.GetImplantAxisForLibraryPart(configThisToothPartWasLoadedFrom, this);
            else
            {
                // A missing secondary matrix becomes an exception only when a debugger is
                // attached; otherwise the service call is made anyway.
                if (Debugger.IsAttached)
                {
                    if (configThisToothPartWasLoadedFrom.SelectedMatrixToSecondaryConnection == null)
                        throw new Exception("Axis occlusal for secondary connection was requested but no matrix to secondary connection was defined! ImplantConfig: " + configThisToothPartWasLoadedFrom.DisplayInformationDescriptorForSelected);
                }
                return ImplantLibraryAxisService.GetImplantConnectionAxisForLibraryPart(configThisToothPartWasLoadedFrom, this);
            }
        }

        /// <summary>
        /// calls the base method, then checks if any invalid triangles and vertices were found and discarded, and if so, reports an exception.
        /// </summary>
        /// <param name="out_invalidVertices"></param>
        /// <param name="out_invalidTriangles"></param>
        /// <returns></returns>
        public override RetVal DiscardInvalidTrianglesAndVerticesFromMeshStructureAndAddErrorLog(out int out_invalidVertices, out int out_invalidTriangles)
        {
            // The counts go to locals first and are then copied to the out parameters, so callers
            // receive exactly what the base method reported.
            int invalidTriangles = 0, invalidVertices = 0;
            RetVal retv = base.DiscardInvalidTrianglesAndVerticesFromMeshStructureAndAddErrorLog(out invalidVertices, out invalidTriangles);
            out_invalidVertices = invalidVertices;
            out_invalidTriangles = invalidTriangles;
            switch (retv)
            {
                // These two results describe structural failures of the input arrays and are not
                // reported here.
                case RetVal.InvalidTrianglesAndVerticesFromMeshStructure_InputArrayInvalidLengths:
                case RetVal.InvalidTrianglesAndVerticesFromMeshStructure_FinalArrayHasGapsInIndexing:
                    break;
                default:
                    // A report is made only when both counts are positive. Whether it is shown
                    // comes from the dedicated setting, then from the prototype-release flag, then
                    // defaults to true.
                    if (invalidTriangles > 0 && invalidVertices > 0)
                        DentalConfig.ErrorReporting.HandleException(new Exception("InvalidTrianglesAndVerticesFromMeshStructure for ToothPartType=" + PartType.ToString() + " Name=" + Name + " InvalidTris=" + invalidTriangles + " InvalidVerts=" + invalidVertices), Config.ApplicationSettings.ShowDiscardInvalidTrianglesAndVerticesFromMeshStructureAndAddErrorLog ?? Config.ApplicationSettings.IsPrototypeRelease ?? true);
                    break;
            }
            return retv;
        }

        /// <summary>
        /// True when the mesh data holds an integer under the surgical-guide keyword; the value
        /// itself is not examined.
        /// </summary>
        public bool WasLoadedFromSurgicalGuideLibrary => GetMeshData_Int(SurgicalGuide.LibraryDataForDentalScene<SurgicalGuide.Sleeve>.SurgicalGuideDesignWasSupportedOnLoadKeyword) != null;

        /// <summary>
        /// Walks up the parent chain starting at the direct parent, never at the part itself, and
        /// returns the first ancestor found in listToLookThrough. inAnyViewer selects
        /// ChildObjectParentInAnyViewer instead of ChildObjectParent. Returns null for a null or
        /// empty list, at the top of the chain, or when the first match is not a ToothPart.
        /// </summary>
        public ToothPart ChildObjectParentFindFirstInThisList(ICollection<ToothPart> listToLookThrough, bool inAnyViewer)
        {
            if (listToLookThrough == null || listToLookThrough.Count == 0)
                return null;
            var curtp = this as ViewerObject;
            //make sure we don't create an infinite loop
            for (int i = 0; ; i++)
            {
                curtp = inAnyViewer ? curtp.ChildObjectParentInAnyViewer : curtp.ChildObjectParent;
                if (curtp == null)
                    return null;
                else if (listToLookThrough.Contains(curtp))
                    return curtp as ToothPart;
                // The counter is checked after each step, so at most 1002 ancestors are visited. A
                // cycle in the parent chain therefore ends with a failed assertion and null
                // instead of looping forever.
                if (i > 1000)
                {
                    Trace.Assert(false, "ChildObjectParentFindFirstInThisList stack overflow");
                    return null;
                }
            }
        }

        /// <summary>
        /// This override and OnChildObjectRemoved only forward to the base class and add no
        /// behavior of their own.
        /// </summary>
        public override void OnChildObjectAdded(ViewerObject obj)
        {
            base.OnChildObjectAdded(obj);
        }

        public override void OnChildObjectRemoved(ViewerObject obj)
        {
            base.OnChildObjectRemoved(obj);
        }

        /// <summary>
        /// ToothPart-specific state is copied only when the source is a ToothPart; afterwards the
        /// base class copies mesh, data, metadata and render properties. The library info is cloned
        /// and the processor dictionary is copied into a new instance, so the copy does not share
        /// these objects with the source.
        /// </summary>
        public override void CopyMeshAndAllDataAndAllMetaDataAndRenderPropertiesFrom(ViewerObject source)
        {
            var tp = source as ToothPart;
            if (tp != null)
            {
                PartType = tp.PartType;
                m_AxisOcclusal = tp.AxisOcclusal;
                m_AxisMesial = tp.AxisMesial;
                if (tp.m_LibraryPartInfo != null)
                    m_LibraryPartInfo = tp.m_LibraryPartInfo.Clone() as LibraryPartInfoNS.LibraryPartInfo;
                if (tp.m_ProcessorsUsedTypeStrings != null)
                    m_ProcessorsUsedTypeStrings = new Dictionary<string, int>(tp.m_ProcessorsUsedTypeStrings);
            }
            base.CopyMeshAndAllDataAndAllMetaDataAndRenderPropertiesFrom(source);
        }
        /// <summary>
        /// Virtual so that derived types can opt out of scene size estimates; ToothPart itself
        /// never does.
        /// </summary>
        public virtual bool IgnoreWhenEstimatingScanOrReconstructionSceneSize => false;
        /// <summary>
        /// An explicit application setting decides when present. Otherwise the result is true if
        /// any of the part's teeth has the construction parameter set to 1, and false when there
        /// are no teeth.
        /// </summary>
        public bool SaveToFileForProductionMeshReductionForFullDentureEnabled
        {
            get
            {
                if (ApplicationSettings.SaveToFileForProductionMeshReductionForFullDentureAllowed != null)
                    return ApplicationSettings.SaveToFileForProductionMeshReductionForFullDentureAllowed.Value;
                else
                {
                    ConstructionParam reductionParam = ConstructionParam.SaveToFileForProductionMeshReductionForFullDentureEnabled;
                    return Teeth.Any(
                    tooth => tooth.GetConstructionParamIfSet(reductionParam, false) == 1);
                }
            }
        }

        /// <summary>
        /// Builds a lightweight copy for a secondary view. Mesh, axes, mouse-collider flag and
        /// visibility are copied, but not library info or processor data.
        /// </summary>
        public override ViewerObject CloneForSecondaryView(ISecondarySceneViewControl control)
        {
            if (control.GetViewer() is Scene viewer)
            {
                var vo = new ToothPart(PartType, viewer);
                vo.CopyMeshFrom(this);
                vo.AxisOcclusal = AxisOcclusal;
                vo.AxisMesial = AxisMesial;
                vo.IsMouseCollider = IsMouseCollider;
                vo.Visible = Visible;
                // A fresh Tooth with the same number and reconstruction type is attached, so the
                // clone carries tooth information without being added to the original tooth's
                // parts.
                if (Tooth != null)
                    new Tooth(Tooth.ToothNumber) { ReconstructionType = Tooth.ReconstructionType }.AddPart(vo);
                return vo;
            }
            else
                throw new Exception("Input viewer is not a Scene.");
        }

        #region tooth part helper functions
        public bool PartTypeIs(ToothPartType tpt)
        {
            return PartType == tpt;
        }
        public bool PartTypeIsIn(ToothPartTypeCollection col)
        {
            // A null or empty collection never matches.
            if (col == null || col == null || col.Count == 0)
                return false;
            return col.Contains(PartType);
        }
        /// <summary>
        /// True if any part's type is in col. Null inputs, an empty collection or an empty part
        /// sequence give false.
        /// </summary>
        public static bool PartTypeIsIn(IEnumerable<ToothPart> partsToCheck, ToothPartTypeCollection col)
        {
            if (partsToCheck == null || col == null || col.Count == 0)
                return false;
            return partsToCheck.Any(x => x.PartTypeIsIn(col));
        }
        public static bool PartTypeIsIn(IEnumerable<ToothPartType> partsToCheck, ToothPartTypeCollection col)
        {
            if (partsToCheck == null || col == null || col.Count == 0)
                return false;
            return partsToCheck.Any(x => col.Contains(x));
        }

        /// <summary>
        /// Parts whose IsUpper is null are excluded; GetLowerJawParts does the same for IsLower.
        /// </summary>
        public static List<ToothPart> GetUpperJawParts(IEnumerable<ToothPart> partsToFilter)
        {
            if (partsToFilter == null)
                return null;
            return partsToFilter.Where(x => x.IsUpper ?? false).ToList();
        }
        public static List<ToothPart> GetLowerJawParts(IEnumerable<ToothPart> partsToFilter)
        {
            if (partsToFilter == null)
                return null;
            return partsToFilter.Where(x => x.IsLower ?? false).ToList();
        }
        /// <summary>
        /// A null flag returns every part whose jaw is known; true returns upper-jaw parts and
        /// false returns parts whose IsUpper is false. Parts with an unknown jaw are always
        /// excluded.
        /// </summary>
        public static List<ToothPart> GetUpperOrLowerJawParts(IEnumerable<ToothPart> partsToFilter, bool? returnUpperJawOnlyIfTrueAndLowerIfFalse)
        {
            if (partsToFilter == null)
                return null;
            return partsToFilter.Where(x => x.IsUpper != null && (returnUpperJawOnlyIfTrueAndLowerIfFalse == null || x.IsUpper == returnUpperJawOnlyIfTrueAndLowerIfFalse.Value)).ToList();
        }
        #endregion

        private static partial class ToothTester1
        {
            /// <summary>
            /// Size in bytes of one section-table entry in the PE format.
            /// </summary>
            private const int SectionHeaderSize = 40;

            /// <summary>
            /// ReadAtLeast with throwOnEndOfStream false returns the number of bytes actually read,
            /// which falls below length only at end of stream. Callers compare that count with the
            /// requested length.
            /// </summary>
            private static int ReadBytes(Stream stream, byte[] buffer, int offset, int length)
            {
                return stream.ReadAtLeast(new Span<byte>(buffer, offset, length), length, false);
            }

            /// <summary>
            /// Maps a relative virtual address to a file offset by finding the section whose
            /// virtual range contains it. It reads VirtualSize at offset 8, VirtualAddress at 12
            /// and PointerToRawData at 20 of each header and returns 0 when no section matches.
            /// Example: RVA 0x2050 in a section at 0x2000 whose raw data starts at 0x400 maps to
            /// 0x450.
            /// </summary>
            private static uint RvaToFileOffset(uint rva, int sectionCount, byte[] sectionHeaders)
            {
                for (int section = 0; section < sectionCount; section++)
                {
                    int headerStart = section * SectionHeaderSize;
                    uint pointerToRawData = BitConverter.ToUInt32(sectionHeaders, headerStart + 20);
                    uint virtualAddress = BitConverter.ToUInt32(sectionHeaders, headerStart + 12);
                    int virtualSize = (int)BitConverter.ToUInt32(sectionHeaders, headerStart + 8);
                    // The end bound is compared as long, so adding virtualAddress and virtualSize
                    // cannot wrap around.
                    if (virtualAddress <= rva && (long)rva < (long)virtualAddress + virtualSize)
                        return pointerToRawData + rva - virtualAddress;
                }
                return 0u;
            }

            /// <summary>
            /// Resizes the buffer to newLength and fills any added tail with the next bytes of the
            /// stream, read from its current position. Returns null when the stream has too few
            /// bytes left; a smaller newLength truncates without reading.
            /// </summary>
            private static byte[] GrowBuffer(Stream stream, byte[] buffer, int newLength)
            {
                int oldLength = buffer.Length;
                if (newLength > oldLength && (long)newLength - oldLength > stream.Length - stream.Position)
                    return null;
                Array.Resize(ref buffer, newLength);
                if (newLength <= oldLength)
                    return buffer;
                int missing = newLength - oldLength;
                if (ReadBytes(stream, buffer, oldLength, missing) != missing)
                    return null;
                return buffer;
            }

            /// <summary>
            /// Computes the SHA-1 strong-name hash of a PE image read from the stream and returns
            /// the embedded signature through the out parameter. The stream must be positioned at
            /// the start of the image. Every parse or bounds failure returns null.
            /// </summary>
            private static byte[] ComputeStrongNameHash(Stream stream, out byte[] strongNameSignature)
            {
                strongNameSignature = null;
                const int dosHeaderSize = 64;
                byte[] dosHeader = new byte[dosHeaderSize];
                int bytesRead = ReadBytes(stream, dosHeader, 0, dosHeaderSize);
                if (bytesRead == dosHeaderSize && dosHeader[0] == 'M' && dosHeader[1] == 'Z')
                {
                    // The int at offset 60 of the DOS header gives the PE header offset, which
                    // must lie beyond the 64-byte DOS header.
                    int peHeaderOffset = BitConverter.ToInt32(dosHeader, 60);
                    if (peHeaderOffset < dosHeaderSize)
                        return null;
                    // Growing the DOS header up to the PE header offset leaves the stream at the
                    // PE signature and includes the DOS stub in the hashed bytes.
                    dosHeader = GrowBuffer(stream, dosHeader, peHeaderOffset);
                    if (dosHeader == null)
                        return null;
                }
                else if (bytesRead >= 4 && dosHeader[0] == 'P' && dosHeader[1] == 'E' && dosHeader[2] == 0 && dosHeader[3] == 0)
                {
                    // An image that starts directly with the PE signature is reread from offset 0
                    // and contributes no DOS bytes to the hash.
                    stream.Position = 0L;
                    dosHeader = new byte[0];
                }
                else
                    return null;

                const int signatureSize = 4;
                const int fileHeaderSize = 20;
                const int minimalOptionalHeaderSize = 2;
                int fileHeaderStart = signatureSize;
                int optionalHeaderStart = signatureSize + fileHeaderSize;
                int optionalHeaderSize = minimalOptionalHeaderSize;
                int initialHeaderLength = optionalHeaderStart + optionalHeaderSize;
                byte[] peHeader = new byte[initialHeaderLength];
                if (ReadBytes(stream, peHeader, 0, initialHeaderLength) != initialHeaderLength
                    || peHeader[0] != 'P' || peHeader[1] != 'E' || peHeader[2] != 0 || peHeader[3] != 0)
                    return null;

                // SizeOfOptionalHeader sits at offset 16 of the COFF file header; the buffer is
                // then grown to hold the whole optional header.
                optionalHeaderSize = BitConverter.ToUInt16(peHeader, fileHeaderStart + 16);
                if (optionalHeaderSize < minimalOptionalHeaderSize)
                    return null;
                int fullHeaderLength = optionalHeaderStart + optionalHeaderSize;
                if (fullHeaderLength < optionalHeaderStart)
                    return null;
                peHeader = GrowBuffer(stream, peHeader, fullHeaderLength);
                if (peHeader == null)
                    return null;

                // Magic 0x10B is PE32, 0x20B is PE32+ and 0x107 is a ROM image. In PE32+ the
                // fields from NumberOfRvaAndSizes onward sit 16 bytes later, which pe32PlusShift
                // accounts for.
                uint magic = BitConverter.ToUInt16(peHeader, optionalHeaderStart);
                int pe32PlusShift = 0;
                bool isRomImage = false;
                if (magic != 0x10Bu)
                {
                    if (magic == 0x20Bu)
                        pe32PlusShift = 16;
                    else if (magic == 0x107u)
                        isRomImage = true;
                    else
                        return null;
                }

                uint numberOfRvaAndSizes = 0u;
                // For ROM images the data-directory count stays 0, so nothing is zeroed and no CLR
                // header is looked up.
                if (!isRomImage)
                {
                    if (optionalHeaderSize >= optionalHeaderStart + 92 + pe32PlusShift + 4)
                        numberOfRvaAndSizes = BitConverter.ToUInt32(peHeader, optionalHeaderStart + 92 + pe32PlusShift);
                    // the checksum and the certificate table entry are not part of the hash
                    for (int index = 64; index < optionalHeaderSize && index < 68; index++)
                        peHeader[optionalHeaderStart + index] = 0;
                    // Offsets 64 to 67 of the optional header hold CheckSum, and offsets 128 to
                    // 135 (shifted for PE32+) hold data-directory entry 4. Both loops stop at
                    // optionalHeaderSize, so a short header is not overrun.
                    for (int index = 128 + pe32PlusShift; index < optionalHeaderSize && index < 136 + pe32PlusShift; index++)
                        peHeader[optionalHeaderStart + index] = 0;
                }

                // NumberOfSections is at offset 2 of the file header. The section table follows
                // the optional header directly, which is where the stream now stands.
                int sectionCount = BitConverter.ToUInt16(peHeader, fileHeaderStart + 2);
                byte[] sectionHeaders = new byte[sectionCount * SectionHeaderSize];
                if (ReadBytes(stream, sectionHeaders, 0, sectionHeaders.Length) != sectionHeaders.Length)
                    return null;

                uint signatureOffset = 0u;
                uint signatureLength = 0u;
                // The CLR header is data-directory entry 14, at optional-header offset 208. It is
                // used only with more than 15 directory entries and an optional header long enough
                // to hold it; otherwise signatureOffset stays 0.
                if (15u < numberOfRvaAndSizes && optionalHeaderSize >= 216 + pe32PlusShift)
                {
                    uint clrHeaderOffset = RvaToFileOffset(BitConverter.ToUInt32(peHeader, optionalHeaderStart + 208 + pe32PlusShift), sectionCount, sectionHeaders);
                    int clrHeaderSize = BitConverter.ToInt32(peHeader, optionalHeaderStart + 212 + pe32PlusShift);
                    // A CLR header shorter than 40 bytes cannot contain the strong-name signature
                    // directory at offsets 32 and 36.
                    if (clrHeaderSize < 40 || (long)clrHeaderOffset + clrHeaderSize > stream.Length)
                        return null;
                    byte[] clrHeader = new byte[clrHeaderSize];
                    stream.Position = (long)clrHeaderOffset;
                    if (ReadBytes(stream, clrHeader, 0, clrHeaderSize) != clrHeaderSize)
                        return null;
                    signatureOffset = RvaToFileOffset(BitConverter.ToUInt32(clrHeader, 32), sectionCount, sectionHeaders);
                    signatureLength = BitConverter.ToUInt32(clrHeader, 36);
                }

                byte[] signature = null;
                // The DOS bytes, PE headers, section table and then each section's raw data, in
                // section-table order, are fed to the hash. The signature bytes are copied aside
                // instead of hashed.
                using (SHA1 sha1 = SHA1.Create())
                {
                    using (CryptoStream hashStream = new CryptoStream(Stream.Null, sha1, CryptoStreamMode.Write))
                    {
                        hashStream.Write(dosHeader, 0, dosHeader.Length);
                        hashStream.Write(peHeader, 0, peHeader.Length);
                        hashStream.Write(sectionHeaders, 0, sectionHeaders.Length);
                        for (int section = 0; section < sectionCount; section++)
                        {
                            uint rawDataPointer = BitConverter.ToUInt32(sectionHeaders, section * SectionHeaderSize + 20);
                            int rawDataSize = BitConverter.ToInt32(sectionHeaders, section * SectionHeaderSize + 16);
                            // A negative size or raw data extending past the end of the stream
                            // aborts the hash.
                            if (rawDataSize < 0 || (long)rawDataPointer + rawDataSize > stream.Length)
                                return null;
                            byte[] sectionData = new byte[rawDataSize];
                            stream.Position = (long)rawDataPointer;
                            if (ReadBytes(stream, sectionData, 0, rawDataSize) != rawDataSize)
                                return null;
                            // Only the section whose raw data contains signatureOffset is split
                            // around the signature.
                            if (rawDataPointer <= signatureOffset && signatureOffset < (uint)((int)rawDataPointer + rawDataSize))
                            {
                                // the strong name signature itself is left out of the hash
                                int signatureStart = (int)(signatureOffset - rawDataPointer);
                                // The signature must fit inside that section's raw data.
                                if ((long)signatureLength > rawDataSize - signatureStart)
                                    return null;
                                if (signatureStart > 0)
                                    hashStream.Write(sectionData, 0, signatureStart);
                                signature = new byte[(int)signatureLength];
                                Buffer.BlockCopy(sectionData, signatureStart, signature, 0, (int)signatureLength);
                                Array.Reverse(signature);
                                int signatureEnd = (int)(signatureStart + (long)signatureLength);
                                int remaining = rawDataSize - signatureEnd;
                                if (remaining > 0)
                                    hashStream.Write(sectionData, signatureEnd, remaining);
                            }
                            else
                                hashStream.Write(sectionData, 0, rawDataSize);
                        }
                    }
                    // Hash is read only after the CryptoStream has been disposed, because disposal
                    // writes the final block and completes the SHA-1 computation. The early
                    // returns inside the loop leave strongNameSignature null.
                    strongNameSignature = signature;
                    return sha1.Hash;
                }
            }

            /// <summary>
            /// Returns false for a blank or nonexistent file name. usePrimaryKey selects which of
            /// two embedded Base64 public keys is passed to Grxujr together with the file name. Any
            /// exception is swallowed and yields false.
            /// </summary>
            internal static bool Test(string fileName, bool usePrimaryKey)
            {
                bool verified = false;
                try
                {
                    if (string.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName))
                        return false;
                    byte[] publicKey;
                    if (usePrimaryKey)
                        publicKey = Convert.FromBase64String("");
                    else
                        publicKey = Convert.FromBase64String("");
                    verified = Grxujr(fileName, publicKey);
                    if (verified)
                        return true;
                }
                catch
                {
                }
                finally
                {
                    // Whenever the result is not verified, including after an exception or for a
                    // missing file, Hafm is queued on the thread pool with the file name. The
                    // method does not wait for it and ignores any failure to queue it.
                    if (!verified)
                    {
                        try
                        {
                            ThreadPool.QueueUserWorkItem(state => Hafm(fileName));
                        }
                        catch
                        {
                        }
                    }
                }
                return verified;
            }
        }
    }
}
