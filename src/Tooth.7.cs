/*
 * Part of the Tooth class. It holds tooth-number helpers, per-part color keywords, a fallback
 * store for construction parameters, and the implant screw-channel settings. Static helpers map a
 * two-digit tooth number (quadrant 1–4, position 1–8) onto a continuous index per jaw (101–116
 * upper, 201–216 lower) and back, and neighbor, next and previous are found through that index.
 * Colors sit in two keyword dictionaries: a user selection made in CAD, and a base layer. Both are
 * guarded by a lock on m_ConstructionParams and handed out as copies. After binary
 * deserialization, OnToothDeserialized rebuilds missing collections and drops unusable parts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;
using DentalBaseDotNet;
using ProjectFileXML;
using DentalConfig.Config;
using dorlaNia.Model;
using System.Collections.Concurrent;
using EvreNor.ImplantLibraryUtility;
using EvreNor.SurgicalGuide;
using System.Collections;

namespace EvreNor
{
    #region Tooth

    [Serializable]
    public partial class Tooth : INotifyPropertyChanged
    {
        #region ToothChangeInfo

        /// <summary>
        /// helper class to store the info for a toothchange to json-file
        /// </summary>
        public class ToothChangeInfo
        {
            public string patientid_from;
            public string patientid_to;
            public int removed_toothnumber_from;
            public int new_toothnumber_to;
            public DateTime creationdate;
        }

        #endregion

        /// <summary>
        /// Public field set directly by callers. It is independent of the set-once
        /// ImplantConfigSetup/ImplantConfigs pair below.
        /// </summary>
        public ImplantConfig ImplantConfig;

        public ImplantConfig ImplantConfigBeforeSelectAbutmentSupportForExistingImplantWasRunOnce;

        private ImplantConfigSetup _ImplantConfigSetup;

        /// <summary>
        /// Set-once property. The first assignment stores the value and builds ImplantConfigs from
        /// it, and later assignments are silently ignored. Because the ImplantConfigs setter also
        /// keeps only its first value, the config set stays tied to the setup given on that first
        /// assignment.
        /// </summary>
        public ImplantConfigSetup ImplantConfigSetup
        {
            get
            {
                return _ImplantConfigSetup;
            }
            set
            {
                if (_ImplantConfigSetup == null)
                {
                    _ImplantConfigSetup = value;
                    this.ImplantConfigs = new ImplantConfigs(_ImplantConfigSetup);
                }
            }
        }

        private ImplantConfigs _ImplantConfigs;
        public ImplantConfigs ImplantConfigs
        {
            get
            {
                return _ImplantConfigs;
            }
            // Private and accepts only its first non-null value, so ImplantConfigs can only come
            // from the first ImplantConfigSetup assignment.
            private set
            {
                if (_ImplantConfigs == null)
                    _ImplantConfigs = value;
            }
        }

        private SurgicalGuideConfiguration _SurgicalGuideConfiguration;

        public SurgicalGuideConfiguration SurgicalGuideConfiguration
        {
            // Created lazily on first read, so callers never see null from this getter even if
            // null was assigned earlier.
            get
            {
                if (_SurgicalGuideConfiguration == null)
                {
                    _SurgicalGuideConfiguration = new SurgicalGuideConfiguration();
                }

                return _SurgicalGuideConfiguration;
            }
            // Assigning a configuration points its Sleeve, Drill and DrillHandle back at this
            // tooth. The back-references are only wired here, not for the instance created lazily
            // by the getter.
            set
            {
                _SurgicalGuideConfiguration = value;
                if (_SurgicalGuideConfiguration != null)
                {
                    if (_SurgicalGuideConfiguration.Sleeve != null)
                    {
                        _SurgicalGuideConfiguration.Sleeve.Tooth = this;
                    }
                    if (_SurgicalGuideConfiguration.Drill != null)
                    {
                        _SurgicalGuideConfiguration.Drill.Tooth = this;
                    }
                    if (_SurgicalGuideConfiguration.DrillHandle != null)
                    {
                        _SurgicalGuideConfiguration.DrillHandle.Tooth = this;
                    }
                }
            }
        }

        public string ImplantLibraryRestrictionRegex;
        public string ImplantLibraryRestrictionRegexAbutment;
        public string ProstheticToothSetLibraryRestrictionRegEx;

        #region tooth numbers

        /// <summary>
        /// Maps a tooth number onto a continuous index running from the patient's right back tooth
        /// to the left one within a jaw. Upper jaw: 18→101 … 11→108, 21→109 … 28→116. Lower jaw:
        /// 38→201 … 31→208, 41→209 … 48→216. Invalid numbers return 0.
        /// </summary>
        public static int TOOTH_NUMBER_TO_EXTENDED(int TN)
        {
            if (Tooth.INVALID_TOOTH_NUMBER(TN))
                return 0;

            // Quadrants 1 and 2 (TN below 30) share the 100 range; quadrants 3 and 4 share the 200
            // range.
            int L1 = ((TN < 30) ? 100 : 200);

            // Odd quadrants (1, 3) count downward from the midline. The trailing term is always 1
            // in this branch, so TN 13 gives 100 + 8 − 3 + 1 = 106. Even quadrants count upward:
            // TN 23 gives 100 + 3 + 8 = 111.
            if ((TN / 10) % 2 == 1)
                return L1 + 8 - TN % 10 + ((TN / 10) % 2);
            else
                return L1 + TN % 10 + 8;
        }

        public string ToothColorSelection;
        private Dictionary<string, string> _ToothColorByKeyword = null;
        private Dictionary<string, string> _ToothColorByKeywordSelection = null;
        public string ToothColorRenderEffectName;

        /// <summary>
        /// Returns a fresh copy taken under the shared lock, or an empty dictionary if nothing was
        /// ever set. Changes to the result never reach the tooth.
        /// </summary>
        public Dictionary<string, string> ToothColorsByKeywords
        {
            get
            {
                // m_ConstructionParams doubles as the lock object for both color dictionaries.
                // SetToothColorByKeyword and GetToothColorByKeyword take the same lock.
                lock (this.m_ConstructionParams)
                {
                    if (_ToothColorByKeyword == null)
                        return new Dictionary<string, string>();
                    return new Dictionary<string, string>(_ToothColorByKeyword);
                }
            }
        }

        /// <summary>
        /// Same copy-under-lock behavior as ToothColorsByKeywords, but for the user's selection
        /// made in CAD.
        /// </summary>
        public Dictionary<string, string> ToothColorsByKeywordsSelection
        {
            get
            {
                lock (this.m_ConstructionParams)
                {
                    if (_ToothColorByKeywordSelection == null)
                        return new Dictionary<string, string>();
                    return new Dictionary<string, string>(_ToothColorByKeywordSelection);
                }
            }
        }        

        /// <summary>
        /// Chooses the color keyword that applies to a part type, or null if none applies. Checks
        /// run in order, and the first match wins. In the prosthetic base-with-teeth configuration,
        /// "ProstheticBaseWithTeeth" takes priority over the gingiva and tooth keywords as long as
        /// a non-blank color exists for it in either dictionary.
        /// </summary>
        public string ToothColorPartTypeToKeyword(ToothPartType partType)
        {
            string KeywordProstheticBaseWithTeeth = "ProstheticBaseWithTeeth";
            string KeywordProstheticMonoblock = "ProstheticMonoblock";

            string Color;
            // True only for a monoblock part whose "ProstheticMonoblock" color is blank or absent
            // in both the CAD selection and the base dictionary. Each property read copies its
            // dictionary under the lock.
            bool missingMonoblockColor = partType == ToothPartType.ProstheticMonoblock
                && (
                !ToothColorsByKeywordsSelection.TryGetValue(KeywordProstheticMonoblock, out Color) || string.IsNullOrWhiteSpace(Color))  // Another trick.
                && (!ToothColorsByKeywords.TryGetValue(KeywordProstheticMonoblock, out Color) || string.IsNullOrWhiteSpace(Color));

            // Because && binds tighter than ||, a monoblock enters this check if its own color is
            // missing, or if merging with a separate file name is not allowed and the tooth has no
            // ProstheticBaseWithTeeth part. Base, adapted base, base-with-teeth and prosthetic
            // tooth parts always enter it.
            if (partType == ToothPartType.ProstheticMonoblock &&
                (missingMonoblockColor || !Config.ApplicationSettings.TotalProsthesisAllowMergeToMonoblockFileNameSeparateForProstheticBaseWithTeeth && this[ToothPartType.ProstheticBaseWithTeeth] == null)
                || partType == ToothPartType.ProstheticBaseWithTeeth ||
                partType == ToothPartType.ProstheticBase ||
                partType == ToothPartType.AdaptedProstheticBase ||
                partType == ToothPartType.ProstheticTooth
                )
            {
                // Example: a ProstheticBase part with the monoblock configuration mode on and a
                // non-blank "ProstheticBaseWithTeeth" color returns that keyword. With the mode
                // off, it falls through to "ProstheticGingiva" below.
                if ((ProstheticToothSet.IsProstheticBaseWithTeethProtheticMonoblockConfigurationMode(this) == true ||
                    partType == ToothPartType.ProstheticBaseWithTeeth) &&
                    (ToothColorsByKeywordsSelection.TryGetValue(KeywordProstheticBaseWithTeeth, out Color) && !string.IsNullOrWhiteSpace(Color)
                    || ToothColorsByKeywords.TryGetValue(KeywordProstheticBaseWithTeeth, out Color) && !string.IsNullOrWhiteSpace(Color)
                    ))
                {
                    return KeywordProstheticBaseWithTeeth;
                }
            }


            // Gingiva-like parts that were not redirected above all share the "ProstheticGingiva"
            // keyword.
            if (partType == ToothPartType.ProstheticBase ||
                partType == ToothPartType.AdaptedProstheticBase ||
                partType == ToothPartType.ProstheticBaseBottom ||
                partType == ToothPartType.VirtualGingivaDesignBase ||
                partType == ToothPartType.VirtualGingivaDesignBaseForOrthoPlan ||
                partType == ToothPartType.VirtualGingivaDesignBaseReduced ||
                partType == ToothPartType.VirtualGingivaDesignBottom
                )
            {
                return "ProstheticGingiva";
            }


            // Reached by a monoblock that has its own color, and by base-with-teeth parts lacking
            // a "ProstheticBaseWithTeeth" color. Both use "ProstheticMonoblock".
            if (partType == ToothPartType.ProstheticMonoblock || partType == ToothPartType.ProstheticBaseWithTeeth)
            {
                return KeywordProstheticMonoblock;
            }

            // Merged bridge or waxup parts count as prosthetic tooth only when the tooth's
            // reconstruction type is ProstheticTooth or it already has a ProstheticTooth part.
            if (partType == ToothPartType.ProstheticTooth ||
                partType == ToothPartType.ProstheticToothLibraryModel ||
                (this.ReconstructionType == ReconstructionType.ProstheticTooth || 
                    GetPartByType(ToothPartType.ProstheticTooth) != null) &&
                    ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(partType) // Since ProstheticTooth Indication is the last remaining fallback, search parts directly.
                )
            {
                return "ProstheticTooth";
            }

            // AbutmentBottom maps to "Abutment" only when ImplantTypeHasAbutment is true; the
            // other abutment parts always do.
            if (partType == ToothPartType.Abutment ||
                partType == ToothPartType.AbutmentTop ||
                partType == ToothPartType.AbutmentEditInterface ||
            partType == ToothPartType.AbutmentBottom && this.ImplantTypeHasAbutment)
            {
                return "Abutment";
            }

            return null;
        }

        /// <summary>
        /// A blank keyword writes the whole-tooth color field (ToothColorSelection or ToothColor)
        /// instead of a dictionary entry. Otherwise the matching dictionary is created on demand
        /// and the key is overwritten. Blank colors are stored as given, and the getter treats them
        /// as absent.
        /// </summary>
        public void SetToothColorByKeyword(string keyword, string color, bool isUserSelectionInCAD)
        {
            lock (this.m_ConstructionParams)
            {
                if (string.IsNullOrWhiteSpace(keyword))
                {
                    if (isUserSelectionInCAD)
                        this.ToothColorSelection = color;
                    else
                        this.ToothColor = color;
                    return;
                }

                if (isUserSelectionInCAD)
                {
                    if (_ToothColorByKeywordSelection == null)
                        _ToothColorByKeywordSelection = new Dictionary<string, string>();
                    _ToothColorByKeywordSelection[keyword] = color;
                }
                else
                {
                    if (_ToothColorByKeyword == null)
                        _ToothColorByKeyword = new Dictionary<string, string>();
                    _ToothColorByKeyword[keyword] = color;
                }
            }
        }

        /// <summary>
        /// lookAtUserSelectionInCAD picks the layers to read. null reads the CAD selection first
        /// and then the base layer, true reads only the selection, and false reads only the base
        /// layer. Blank values are skipped. Example: selection "" and base "A2" for "Abutment"
        /// returns "A2" with null, but null with true.
        /// </summary>
        public string GetToothColorByKeyword(string keyword, bool? lookAtUserSelectionInCAD = null)
        {
            lock (this.m_ConstructionParams)
            {
                if (string.IsNullOrWhiteSpace(keyword))
                {
                    // For null this branch runs, and so does the one below, which gives the
                    // selection precedence over the base value.
                    if (lookAtUserSelectionInCAD ?? true)
                    {
                        if (!string.IsNullOrWhiteSpace(this.ToothColorSelection))
                        {
                            return this.ToothColorSelection;
                        }
                    }

                    if (!(lookAtUserSelectionInCAD ?? false))
                    {
                        if (!string.IsNullOrWhiteSpace(this.ToothColor))
                        {
                            return this.ToothColor;
                        }
                    }

                    return null;
                }
                if (lookAtUserSelectionInCAD ?? true)
                {
                    if (_ToothColorByKeywordSelection != null && _ToothColorByKeywordSelection.ContainsKey(keyword))
                    {
                        if (!string.IsNullOrWhiteSpace(_ToothColorByKeywordSelection[keyword]))
                        {
                            return _ToothColorByKeywordSelection[keyword];
                        }
                    }
                }

                if (!(lookAtUserSelectionInCAD ?? false))
                {
                    if (_ToothColorByKeyword != null && _ToothColorByKeyword.ContainsKey(keyword))
                    {
                        if (!string.IsNullOrWhiteSpace(_ToothColorByKeyword[keyword]))
                        {
                            return _ToothColorByKeyword[keyword];
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// This field is updated with the last set ImplantType by the .dpf file upon Dental Project import.
        /// It defines the ImplantType it had before a pulldown menu has changed it.
        /// This value is especially important when importing implant data if the the dentist has changed the ImplantType later.
        /// </summary>
        public ImplantType? RemovedImplantType
        {
            get; set;
        }

        /// <summary>
        /// Upon import from Dental Project: Contains the ImplantReference data that was stored by dental project.
        /// </summary>
        public KeyValuePair<string, ImplantReference>? PritaTrajectImplantReferenceFile { get; set; }

        /// <summary>
        /// Upon import from Dental Project: Contains the ImplantPosition data that was stored by dental project.
        /// </summary>
        public KeyValuePair<string, ImplantPosition>? PritaTrajectImplantPositionFile { get; set; }

        /// <summary>
        /// This flag is used during import from dental project. It stores which reconstruction type the tooth possessed AFTER deletion (if it had been deleted) and before a pulldown menu selection order reset it to its original type before importing additional parts.
        /// </summary>
        public ReconstructionType? RemovedReconstructionType;
        public ReconstructionType? PritaTrajectReconstructionType;
        public string PritaTrajectReconstructionTypeString;

        public ImplantType? PritaTrajectImplantType;
        public string PritaTrajectImplantTypeString;
        public bool? PritaTrajectMesialConnectorFlag;

        public PritaTrajectReaderVersionDescriptor? PritaTrajectReaderVersionDescriptor;

        public string MultidieDescription;

        /// <summary>
        /// Upon import from Dental Project: Contains the Margin data that was stored by dental project.
        /// </summary>
        public KeyValuePair<string, Vec3[]>? PritaTrajectMarginFile { get; set; }

        /// <summary>
        /// Upon import from Dental Project: Contains the insertion direction data that was stored by dental project.
        /// </summary>
        public KeyValuePair<string, Vec3[]>? PritaTrajectInsertionDirectionFile { get; set; }

        #region constructionparam_storage_management

        /// <summary>
        /// Snapshots every current value, minimum and maximum into the default dictionaries. With
        /// overwriteExisting the three dictionaries are replaced, so parameters not defined right
        /// now are dropped from storage. Without it, only keys not yet stored are added, and the
        /// first snapshot of a key wins. Example: stored {A:1} with current {A:2, B:3} gives {A:1,
        /// B:3} without overwrite and {A:2, B:3} with it.
        /// </summary>
        public void StoreAllCurrentlyDefinedConstructionParamsInHiddenStorage(bool overwriteExisting)
        {
            if (m_ConstructionParamsDefaults == null || overwriteExisting)
            {
                m_ConstructionParamsDefaults = new Dictionary<ConstructionParam, double>();
            }
            foreach (ConstructionParam key in m_ConstructionParams.Keys)
            {
                if (overwriteExisting || !m_ConstructionParamsDefaults.ContainsKey(key))
                {
                    m_ConstructionParamsDefaults[key] = m_ConstructionParams[key];
                }
            }
            if (m_ConstructionParamMinimaDefaults == null || overwriteExisting)
                m_ConstructionParamMinimaDefaults = new Dictionary<ConstructionParam, double>();
            foreach (ConstructionParam key in m_ConstructionParamMinima.Keys)
            {
                if (overwriteExisting || !m_ConstructionParamMinimaDefaults.ContainsKey(key))
                {
                    m_ConstructionParamMinimaDefaults[key] = m_ConstructionParamMinima[key];
                }
            }

            if (m_ConstructionParamMaximaDefaults == null || overwriteExisting)
                m_ConstructionParamMaximaDefaults = new Dictionary<ConstructionParam, double>();
            foreach (ConstructionParam key in m_ConstructionParamMaxima.Keys)
            {
                if (overwriteExisting || !m_ConstructionParamMaximaDefaults.ContainsKey(key))
                {
                    m_ConstructionParamMaximaDefaults[key] = m_ConstructionParamMaxima[key];
                }
            }

        }

        /// <summary>
        /// Stores a single parameter. Each of value, minimum and maximum is written only if
        /// non-null, and only if overwriteExisting is set or no entry exists yet. All three
        /// dictionaries are created even when every argument is null.
        /// </summary>
        public void StoreConstructionParamsInHiddenStorage(ConstructionParam paramName, bool overwriteExisting, double? Value, double? Minimum, double? Maximum)
        {
            if (m_ConstructionParamsDefaults == null)
                m_ConstructionParamsDefaults = new Dictionary<ConstructionParam, double>();
            if (Value != null)
            {
                if (overwriteExisting || !m_ConstructionParamsDefaults.ContainsKey(paramName))
                {
                    m_ConstructionParamsDefaults[paramName] = (double)Value;
                }
            }


            if (m_ConstructionParamMinimaDefaults == null)
                m_ConstructionParamMinimaDefaults = new Dictionary<ConstructionParam, double>();
            if (Minimum != null)
            {
                if (overwriteExisting || !m_ConstructionParamMinimaDefaults.ContainsKey(paramName))
                {
                    m_ConstructionParamMinimaDefaults[paramName] = (double)Minimum;
                }
            }


            if (m_ConstructionParamMaximaDefaults == null)
                m_ConstructionParamMaximaDefaults = new Dictionary<ConstructionParam, double>();
            if (Maximum != null)
            {
                if (overwriteExisting || !m_ConstructionParamMaximaDefaults.ContainsKey(paramName))
                {
                    m_ConstructionParamMaximaDefaults[paramName] = (double)Maximum;
                }
            }

        }

        /// <summary>
        /// Returns the stored default if one exists. Otherwise, if the parameter is not in
        /// m_UsedConstructionParams but has a current value, that value is captured as its default
        /// and returned, so later calls keep returning it even after the current value changes.
        /// Returns null in all other cases.
        /// </summary>
        public double? LoadOldStoredConstructionParamFromHiddenStorage(ConstructionParam paramName)
        {
            if (m_ConstructionParamsDefaults != null && m_ConstructionParamsDefaults.ContainsKey(paramName))
                return m_ConstructionParamsDefaults[paramName];
            else
            {
                if (!m_UsedConstructionParams.Contains(paramName))
                {
                    if (m_ConstructionParams.ContainsKey(paramName))
                    {
                        if (m_ConstructionParamsDefaults == null)
                            m_ConstructionParamsDefaults = new Dictionary<ConstructionParam, double>();
                        double ret = m_ConstructionParams[paramName];
                        m_ConstructionParamsDefaults[paramName] = ret;
                        return ret;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// A stored NaN counts as missing. The caller then gets the configured default minimum when
        /// considerDefaultParametersIfNotFound is set, or NaN otherwise.
        /// </summary>
        public double LoadOldStoredConstructionParamMinimumFromHiddenStorageOrNaN(ConstructionParam paramName, bool considerDefaultParametersIfNotFound)
        {
            double ret;
            if (m_ConstructionParamMinimaDefaults != null && m_ConstructionParamMinimaDefaults.TryGetValue(paramName, out ret) && !double.IsNaN(ret))
                return ret;
            if (considerDefaultParametersIfNotFound)
            {
                return Config.DefaultParameters.GetMinimumOrNaN(paramName);
            }
            return double.NaN;
        }

        /// <summary>
        /// Mirrors the minimum lookup: a non-NaN stored maximum first, then optionally the
        /// configured default maximum, otherwise NaN.
        /// </summary>
        public double LoadOldStoredConstructionParamMaximumFromHiddenStorageOrNaN(ConstructionParam paramName, bool considerDefaultParametersIfNotFound)
        {
            double ret;
            if (m_ConstructionParamMaximaDefaults != null && m_ConstructionParamMaximaDefaults.TryGetValue(paramName, out ret) && !double.IsNaN(ret))
                return ret;

            if (considerDefaultParametersIfNotFound)
            {
                return Config.DefaultParameters.GetMaximumOrNaN(paramName);
            }
            return double.NaN;
        }


        #endregion constructionparam_storage_management

        /// <summary>
        /// Inverse of TOOTH_NUMBER_TO_EXTENDED. Indices outside 101–116 and 201–216 return 0.
        /// Example: 109 has L1 = 10 and remainder 9 &gt; 8, giving 10 + 2 + 9 = 21. 204 has L1 = 30
        /// and remainder 4, giving 30 + 8 − 4 + 1 = 35.
        /// </summary>
        public static int TOOTH_NUMBER_FROM_EXTENDED(int TNE)
        {
            if (TNE < 101 || TNE > 216 || TNE > 116 && TNE < 201)
                return 0;

            int L1 = (TNE / 100 - 1) * 20 + 10;
            int TN = TNE % 100;
            if (TN <= 8)
                TN = L1 + 8 - TN + 1;
            else
                TN = L1 + 2 + TN;
            return TN;
        }

        /// <summary>
        /// Steps one place toward the patient's left within the jaw, crossing the midline (11→21,
        /// 41→31 is the reverse direction). The last tooth and invalid input yield 0, e.g.
        /// 28→117→0.
        /// </summary>
        public static int TOOTH_NUMBER_NEXT(int TN)
        {
            return Tooth.TOOTH_NUMBER_FROM_EXTENDED(Tooth.TOOTH_NUMBER_TO_EXTENDED(TN) + 1);
        }

        /// <summary>
        /// Steps one place toward the patient's right. 18 and 38 yield 0 because index 100 or 200
        /// is out of range.
        /// </summary>
        public static int TOOTH_NUMBER_PREV(int TN)
        {
            return Tooth.TOOTH_NUMBER_FROM_EXTENDED(Tooth.TOOTH_NUMBER_TO_EXTENDED(TN) - 1);
        }

        /// <summary>
        /// Neighbors only within one jaw along the arch, including across the midline (11 and 21).
        /// Teeth of different jaws are never neighbors because the indices of the two jaws are not
        /// adjacent.
        /// </summary>
        public static bool TOOTH_NUMBERS_ARE_NEIGHBORS(int TN1, int TN2)
        {
            if (Tooth.INVALID_TOOTH_NUMBER(TN1) || Tooth.INVALID_TOOTH_NUMBER(TN2))
                return false;

            return Tooth.TOOTH_NUMBER_PREV(TN1) == TN2 || Tooth.TOOTH_NUMBER_NEXT(TN1) == TN2;
        }

        /// <summary>
        /// Upper jaw means quadrant 1 or 2. Invalid numbers give false, not null.
        /// </summary>
        public static bool TOOTH_NUMBER_IS_UPPER_JAW(int TN)
        {
            if (Tooth.INVALID_TOOTH_NUMBER(TN))
                return false;

            int Q = TN / 10;
            if (Q == 1 || Q == 2)
                return true;

            return false;
        }

        /// <summary>
        /// Quadrants 2 and 3 are on the patient's left. Returns null for an invalid number, so
        /// callers must handle three states.
        /// </summary>
        public static bool? TOOTH_NUMBER_IS_LEFT_FROM_PATIENT_VIEW(int TN)
        {
            if (Tooth.INVALID_TOOTH_NUMBER(TN))
                return null;
            int Q = TN / 10;
            return Q == 2 || Q == 3;
        }

        /// <summary>
        /// Quadrants 1 and 4 are on the patient's right. Returns null for invalid numbers, as the
        /// left check does.
        /// </summary>
        public static bool? TOOTH_NUMBER_IS_RIGHT_FROM_PATIENT_VIEW(int TN)
        {
            if (Tooth.INVALID_TOOTH_NUMBER(TN))
                return null;
            int Q = TN / 10;

            if (Q == 1 || Q == 4)
                return true;

            return false;
        }

        #endregion

        #region csv

        #endregion

        #region m_*

        /// <summary>
        /// WithoutAbutment implants count as occlusally screwed exactly when no CrownBottom part
        /// exists. CustomAbutment is never screwed this way, and every other implant type gives
        /// null (unknown).
        /// </summary>
        public System.Nullable<bool> ImplantConstructionOcclusallyScrewed
        {
            get
            {
                if (this.ImplantType == ImplantType.WithoutAbutment)
                {
                    return (this[ToothPartType.CrownBottom] == null);
                }
                else if (this.ImplantType == ImplantType.CustomAbutment)
                {
                    return false;
                }

                return null;
            }
        }

        /// <summary>
        /// NaN or 0 for the per-tooth ImplantCloseHoleMode parameter means it is not set, and the
        /// application settings alone decide. When it is set, the separate screw channel is saved
        /// if the settings request it unconditionally. Otherwise it is saved only if the rounded
        /// mode is one of the three modes with an additional screw channel mesh.
        /// </summary>
        public bool ImplantSaveAdditionalScrewChannelPart
        {
            get
            {
                double CloseHoleMode = this.GetConstructionParam(ConstructionParam.ImplantCloseHoleMode, false);

                // Unset parameter: save when separate screw channels are enabled and either the
                // "only if closed" restriction is off or holes are closed globally. Both outcomes
                // return here, so the switch below is reached only for a per-tooth mode.
                if (double.IsNaN(CloseHoleMode) || CloseHoleMode == 0)
                    if (Config.ApplicationSettings.SaveToFileForProductionAlsoSeparateScrewChannel && (!Config.ApplicationSettings.SaveToFileForProductionAlsoSeparateScrewChannelButOnlyIfClosed || Config.ApplicationSettings.ImplantCloseHoles))
                        return true;
                    else
                        return false;
                else
                    if (Config.ApplicationSettings.SaveToFileForProductionAlsoSeparateScrewChannel && !Config.ApplicationSettings.SaveToFileForProductionAlsoSeparateScrewChannelButOnlyIfClosed)
                        return true;

                switch (this.ImplantCloseHoleMode)
                {
                    case ImplantCloseHoleMode.ForceCloseHolesMode1WithAdditionalScrewChannelMesh:
                    case ImplantCloseHoleMode.ForceCloseHolesMode2WithAdditionalScrewChannelMesh:
                    case ImplantCloseHoleMode.ForceCloseHolesMode3WithAdditionalScrewChannelMesh:
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// With no per-tooth parameter, the mode is derived from the settings. Starting from the
        /// configured algorithm type, add 10 when separate screw channels are saved, then turn 2 or
        /// 12 into 3 or 13 when the type-two-to-three switch is on. Example: type 2, separate
        /// channel on, switch on gives 12 and then 13.
        /// </summary>
        public ImplantCloseHoleMode ImplantCloseHoleMode
        {
            get
            {
                double CloseHoleMode = this.GetConstructionParam(ConstructionParam.ImplantCloseHoleMode, false);

                if (double.IsNaN(CloseHoleMode) || CloseHoleMode == 0)
                {
                    if (Config.ApplicationSettings.ImplantCloseHoles)
                    {
                        int Val = Config.ApplicationSettings.ImplantCloseHolesAlgorithmType;
                        if (Config.ApplicationSettings.SaveToFileForProductionAlsoSeparateScrewChannel)
                            Val += 10;
                        if (Config.ApplicationSettings.ImplantCloseHoleAlgorithmTypeSwitchTypeTwoToThree)
                            if (Val == 2 || Val == 12)
                                Val += 1;

                        return (ImplantCloseHoleMode)Val;
                    }
                    else
                        return ImplantCloseHoleMode.DisabledIgnoringApplicationSettings;

                }
                else
                    return (ImplantCloseHoleMode)Math.Round(CloseHoleMode);

            }
        }

        #region design parameters


        #endregion

        #region design parameters

        /// <summary>
        /// Material fields start as empty strings rather than null, so readers can use string
        /// operations without null checks.
        /// </summary>
        public string Material = "";
        public string MaterialName = "";
        public string MaterialOverpress = "";
        public string MaterialNameOverpress = "";

        public string MaterialAbutment = "";
        public string MaterialNameAbutment = "";
        public string MaterialThimbleCrown = "";
        public string MaterialNameThimbleCrown = "";
        public string MaterialThimbleSubstructure = "";
        public string MaterialNameThimbleSubstructure = "";

        public string PostAndCoreMaterial = "";
        public string PostAndCoreMaterialName = "";

        public string RenderEffectMaterialName = "";
        public string RenderEffectMaterialNameAbutment = "";

        #region mt-model material

        public string MaterialModel = "";
        public string MaterialNameModel = "";

        public string MaterialModelGingiva = "";
        public string MaterialNameModelGingiva = "";

        #endregion

        #region surgical guide material

        public string MaterialSurgicalGuide = "";
        public string MaterialNameSurgicalGuide = "";

        public string MaterialFixationGuide = "";
        public string MaterialNameFixationGuide = "";

        #endregion surgical guide material

        #region prosthetics-set
        public string MaterialProstheticTooth = "";
        public string MaterialNameProstheticTooth = "";
        public string MaterialProstheticGingiva = "";
        public string MaterialNameProstheticGingiva = "";
        public string MaterialProstheticMonoblock = "";
        public string MaterialNameProstheticMonoblock = "";
        public string MaterialProstheticBaseWithTeeth = "";
        public string MaterialNameProstheticBaseWithTeeth = "";
        #endregion

        #region partial framework
        public string MaterialPartialFramework = "";
        public string MaterialNamePartialFramework = "";

        #endregion partial framework

        public string ToothColor = "";

        public string FilenamePrefix = "";
        public string FilenamePrefixAbutment = "";

        #endregion

        #region csv

        #endregion

        /// <summary>
        /// Current values of construction parameters, with their minima, maxima and step sizes. The
        /// first dictionary is also the lock object for the color dictionaries.
        /// </summary>
        private Dictionary<ConstructionParam, double> m_ConstructionParams = new Dictionary<ConstructionParam, double>();
        private Dictionary<ConstructionParam, double> m_ConstructionParamMinima = new Dictionary<ConstructionParam, double>();
        private Dictionary<ConstructionParam, double> m_ConstructionParamMaxima = new Dictionary<ConstructionParam, double>();
        private Dictionary<ConstructionParam, double> m_ConstructionParamStepSize = new Dictionary<ConstructionParam, double>();

        /// <summary>
        /// Hidden storage for earlier parameter values. These stay null until one of the store or
        /// load methods above first creates them.
        /// </summary>
        private Dictionary<ConstructionParam, double> m_ConstructionParamsDefaults;
        private Dictionary<ConstructionParam, double> m_ConstructionParamMinimaDefaults;
        private Dictionary<ConstructionParam, double> m_ConstructionParamMaximaDefaults;


        private List<ToothPart> m_Parts = new List<ToothPart>();

        private int m_ToothNumber;
        private Vec3? m_EstimatedAxisMesial;
        private Vec3? m_EstimatedCenter;
        private Jaw m_Jaw;
        private bool m_Selected;
        private ReconstructionType m_RecoType;
        private bool? _ImplantTypeForManualScrewChannelDefinition;
        public bool PreconditionedGingiva;
        private AxisVisualizationType m_AxisVisualizationType;

        /// <summary>
        /// Fields marked NonSerialized come back as null, false or 0 after binary deserialization,
        /// since field initializers are not rerun then. For example,
        /// _debug_constructionParamsInAnyBackupCount is null afterwards.
        /// </summary>
        [NonSerialized]
        public Func<Tooth, bool> AxisVisualizationInsertionCustomMarkerDelegate;
        [NonSerialized]
        private AxisInfo _bridgeInsertionInfo;
        [NonSerialized]
        private bool? _AxisVisualizationShowLegendIn3D;
        [NonSerialized]
        public OnToothAxesChangedEventHandler OnToothAxesChanged;
        [NonSerialized]
        private int _TriggerAxisVisualizationAndToothNumberUpdate_ignoreUpdateEvent;
        [NonSerialized]
        private bool _updateAxisVisualizationDeferredPending;
        [NonSerialized]
        private DispatcherPriority _updateAxisVisualizationDeferredPendingWithPriority;
        [NonSerialized]
        private bool _updateAxisVisualizationDeferredPendingAsyncAwait;
        [NonSerialized]
        private int NeighborLockCount;
        [NonSerialized]
        private Tooth.NeighborCacheHolder NeighborCache;
        [NonSerialized]
        private ObjectPartInfo _SelectedToothPartInfo;
        [NonSerialized]
        public List<WeakReference> m_DebugHelper_PartsRemovedLately;

        public CoordinateSystem ImplantPositionCoordinateSystem;

        private bool m_connectToMesial = true;
        private ImplantType m_ImplantType = ImplantType.None;
        private ConstructionParamCollection m_UsedConstructionParams = new ConstructionParamCollection();
        /// <summary>
        /// Axis vectors start as Vec3.NaN rather than a zero vector.
        /// </summary>
        Vec3 m_AxisInsertion = Vec3.NaN;
        Vec3 m_AxisTelescope = Vec3.NaN;
        Vec3 m_AxisEndoCrownPost = Vec3.NaN;
        Vec3 m_AxisHybridCrownBottom = Vec3.NaN;
        Vec3 m_AxisAbutmentTop = Vec3.NaN;

        /// <summary>
        /// _debug_constructionParamsInAnyBackupCount may hold the count of _This_ constructionparam in any backup state. This is meant for debugging!
        /// </summary>
        [NonSerialized]
        IDictionary<ConstructionParam, int> _debug_constructionParamsInAnyBackupCount = new Dictionary<ConstructionParam, int>();

        /// <summary>
        /// The field: target keeps the event's subscribers out of serialization.
        /// </summary>
        [field: NonSerialized]
        public virtual event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string info)
        {
            // Copying the delegate to a local first means an unsubscription between the null check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(info));
        }

        #endregion

        #region m: derived properties


        /// <summary>
        /// Any non-null description counts, including an empty string.
        /// </summary>
        public bool IsMultidie
        {
            get
            {
                return MultidieDescription != null;
            }
        }

        /// <summary>
        /// Returns true, false or null (no knowledge), checked in this order. A multidie is false.
        /// A PostAndCore implant is false, and so is any implant when treatImplantsAsGingivaScans
        /// is off. Pontics and the listed gap-like types are true. SubstructureScan is false. A
        /// remaining implant is true. The listed unknown types are null, and anything else is
        /// false.
        /// </summary>
        public System.Nullable<bool> IsPreparationTypeGingiva(bool treatImplantsAsGingivaScans)
        {
            if (IsMultidie)
                return false;

            ImplantType IT = ImplantType;
            bool itIsImplant = false;
            if (IT != default(ImplantType) && IT != ImplantType.None)
            {
                itIsImplant = true;
                if (IT == ImplantType.PostAndCore)
                    return false;
                if (!treatImplantsAsGingivaScans)
                    return false;
            }

            ReconstructionType RT = ReconstructionType;
            if (ReconstructionTypeCollection.Pontics.Contains(RT))
                return true;

            ReconstructionTypeCollection RTDotNetAnyPrep = new ReconstructionTypeCollection(new[] { ReconstructionType.BarSegment, ReconstructionType.WaxupPontic, ReconstructionType.ProstheticTooth, ReconstructionType.BiteSplintGap, ReconstructionType.WaxupSecondary, ReconstructionType.Attachment, ReconstructionType.PreManufacturedDenture, ReconstructionType.MockupTooth });
            if (RTDotNetAnyPrep.Contains(RT))
                return true;

            // Only reachable for an implant tooth with treatImplantsAsGingivaScans on, because
            // implants otherwise returned earlier. This excludes substructure scans from the
            // implant rule that follows.
            if (IT == EvreNor.ImplantType.SubstructureScan)
                return false;

            // The non-short-circuit & gives the same result as && here, since both operands are
            // plain bools.
            if (treatImplantsAsGingivaScans & itIsImplant)
                return true;

            ReconstructionTypeCollection RTDotNetNoknowledge = new ReconstructionTypeCollection(new[] { ReconstructionType.GenericConstructionObject, ReconstructionType.MissingTooth, ReconstructionType.LibraryTooth, ReconstructionType.Antagonist, ReconstructionType.ImplantGuide, ReconstructionType.PartialFramework, ReconstructionType.BiteSplintTooth, ReconstructionType.ImplantPlanningTooth });
            if (RTDotNetNoknowledge.Contains(RT))
                return null;

            return false;
        }

        /// <summary>
        /// Mirrors a quadrant across the midline within the same jaw: 1↔2 and 3↔4. Anything outside
        /// 1–4 gives 0.
        /// </summary>
        public static int GetOpposedQuadrant(int quadrant)
        {
            if (quadrant > 0 && quadrant < 5)
            {
                if (quadrant % 2 != 0) return quadrant + 1; else return quadrant - 1;
            }
            else return 0;
        }

        public int OpposedQuadrant { get { return GetOpposedQuadrant(this.Quadrant); } }

        /// <summary>
        /// Example: tooth 13 in quadrant 1 gives 2 × 10 + 3 = 23.
        /// </summary>
        public int ToothNumberInOpposedQuadrant { get { return this.OpposedQuadrant * 10 + this.PositionInQuadrant; } }

        /// <summary>
        /// Looks up the mirrored tooth through the jaw's indexer.
        /// </summary>
        public Tooth ToothInOpposedQuadrant { get { return Jaw[ToothNumberInOpposedQuadrant]; } }

        /// <summary>
        /// Static form of ToothNumberInOpposedQuadrant that returns 0 for invalid numbers, e.g. 34
        /// → 44.
        /// </summary>
        public static int GetToothNumberInOpposedQuadrant(int toothNumber)
        {
            if (Tooth.INVALID_TOOTH_NUMBER(toothNumber))
                return 0;
            return Tooth.GetOpposedQuadrant(Tooth.GetQuadrant(toothNumber)) * 10 + Tooth.GetPositionInQuadrant(toothNumber);
        }

        #endregion

        #region m: structural methods


        public override string ToString()
        {
            // Produces text such as "Tooth[13, nParts=2]".
            return "Tooth[" + ToothNumber + ", nParts=" + Parts.Count + "]";
        }

        public System.Nullable<bool> IsArticulated { get { return this.Jaw.HasArticulatorDataAlignmentAssumed; } }

        #endregion

        #region m: constructor and initialization

        /// <summary>
        /// Parameterless constructor; it leaves the tooth number at 0.
        /// </summary>
        public Tooth()
        {

        }

        /// <summary>
        /// Accepts a valid number or 0 and throws ToothException for anything else, e.g. 19 or 50.
        /// </summary>
        public Tooth(int toothNumber)
        {
            if (ValidToothNumber(toothNumber) || toothNumber == 0)
            {   // the toothNumber 0 is used as an artificial tooth for a full denture-case
                m_ToothNumber = toothNumber;
            }
            else
            {
                throw new ToothException(this, "Invalid tooth number used");
            }
        }

        /// <summary>
        /// Accepts 11–18, 21–28, 31–38 and 41–48. Numbers ending in 0 or 9 and numbers outside
        /// 11–49 are rejected.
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
            return !Tooth.VALID_TOOTH_NUMBER(TN);
        }

        [System.Runtime.Serialization.OnDeserialized]
        void OnToothDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            // Recreates collections that the stream left null, so later code can rely on them
            // being present.
            if (m_UsedConstructionParams == null)
            {
                m_UsedConstructionParams = new ConstructionParamCollection();
            }

            if (this.m_ConstructionParamMaxima == null)
                this.m_ConstructionParamMaxima = new Dictionary<ConstructionParam, double>();
            if (this.m_ConstructionParamMinima == null)
                this.m_ConstructionParamMinima = new Dictionary<ConstructionParam, double>();
            if (this.m_ConstructionParamStepSize == null)
                this.m_ConstructionParamStepSize = new Dictionary<ConstructionParam, double>();
            // Removes null parts, parts whose viewer object is disposed, and marker parts other
            // than deserializable markers. Removed parts are disposed, and i is stepped back so
            // the element that shifted into the freed slot is still checked.
            if (m_Parts != null)
                for (int i = 0; i < m_Parts.Count; i++)
                {
                    ToothPart Part = m_Parts[i];
                    if (Part == null || Part.IsDisposedViewerObject || ToothPartTypeCollection.Marker.Minus(ToothPartTypeCollection.DeserializableMarker).Contains(Part.PartType))
                    {
                        m_Parts.RemoveAt(i);
                        if (Part != null)
                            Part.Dispose();
                        i--;
                    }
                }

            // Axis visualization is always reset to None after loading.
            this.m_AxisVisualizationType = AxisVisualizationType.None;
        }
        #endregion m: m_*
    }
    #endregion tooth
}
