/*
 * Builds the output file name of a tooth part from a configured template, chooses the coordinate
 * frame when a user saves a part by hand, and removes the current jaw movement on saves routed
 * through this class. SaveFileName fills template placeholders from the project, the sorted teeth,
 * the part type and confidentiality settings, and for some merged parts borrows the name of a
 * source part by reading that part's own SaveFileName. SaveToFileByUser checks for jaw movement, a
 * scan-data transformation and a DICOM transformation, asks the user which frame to use, then
 * calls either this class's SaveToFile, which folds the inverse jaw movement into the matrix, or
 * base.SaveToFile, which keeps it. Smaller helpers classify points as mesial, distal, buccal or
 * lingual against planes through the part center, map part types to surface types and widen part
 * lists for the shared backup routine.
 */
using DentalBaseDotNet;
using DentalBaseDotNet.ImageProcessing;
using DentalConfig;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using static EvreNor.PritaTrajectImporter;
using static EvreNor.ToothPart;

namespace EvreNor
{
    public partial class ToothPart : ViewerObject
    {
        /// <summary>
        /// Computes the name on every read. It returns null when the part has no teeth, or when the
        /// first sorted tooth or its jaw is missing. Otherwise the result is a path built from the
        /// template, the borrowed name of a merged source part, or an old file name reused for a
        /// partial framework.
        /// </summary>
        public string SaveFileName
        {
            get
            { 
                var teethCopy = Teeth;
                if (teethCopy == null || teethCopy.Count == 0)
                    return null;

                // Sorting before index 0 is taken means the first tooth, and the order of numbers
                // in the %n prefix built later, come from the sorter rather than from the order in
                // which the teeth were added.
                ToothSorter.SortTeethAlongJaw(teethCopy);
                Tooth firstTooth = teethCopy[0];

                ToothPartType pt = PartType;

                if (firstTooth == null || firstTooth.Jaw == null)
                    return null;

                string baseFileName;
                string prefix;
                string teethString;

                string filenameExtension;

                // For a merged tooth, the flag below chooses between the template path (true) and
                // borrowing a source part's name (false). It is true only when the first tooth has
                // an abutment support part, no source part is a crown, inlay or thimble-crown
                // bottom, and either a source part is an abutment bottom or support or the first
                // tooth has no crown bottom. Without an abutment support part the flag stays
                // false.
                if (pt == ToothPartType.MergedTooth)
                {
                    bool processMergedTooth = false;

                    if (firstTooth[ToothPartType.AbutmentSupport] != null)
                    {
                        if (MergedPartSourceToothParts != null && MergedPartSourceToothParts.Any(tp => (tp.PartType == ToothPartType.CrownBottom || tp.PartType == ToothPartType.InlayBottom || tp.PartType == ToothPartType.ThimbleCrownBottom)))
                            processMergedTooth = false;
                        else
                        {
                            if (MergedPartSourceToothParts != null && MergedPartSourceToothParts.Any(tp => (tp.PartType == ToothPartType.AbutmentBottom || tp.PartType == ToothPartType.AbutmentSupport)))
                                processMergedTooth = true;
                            else
                                processMergedTooth = firstTooth[ToothPartType.CrownBottom] == null;
                        }
                    }

                    if (processMergedTooth == false)
                    {
                        // this is a weird mesh called "merged" with only two parts, but it is really a "MergedTooth"
                        // we have to search for a @part which has all orientation stuff to determine the file name

                        var parts = MergedPartSourceToothParts;
                        // With no source parts, or with no usable name from them, control falls
                        // through to the template path below.
                        if (parts != null && parts.Count > 0)
                        {
                            // Removing this part keeps it from being picked as its own source.
                            // Otherwise, reading the chosen part's SaveFileName below would
                            // re-enter this getter on the same merged part.
                            parts.Remove(this);

                            // When the priority lookup finds nothing, the fallback takes the first
                            // source that is not a crown, inlay or thimble-crown bottom and is not
                            // listed among the abutment parts.
                            ToothPart tp = firstTooth.PartPrioritiesGetHighestPart(parts);

                            // try to get the highest part from parts which is no base part, are there is some confusion which is supported
                            if (tp == null)
                            {
                                tp = parts.FirstOrDefault(t =>
                                {
                                    if (t.PartType == ToothPartType.CrownBottom)
                                        return false;

                                    if (t.PartType == ToothPartType.InlayBottom)
                                        return false;

                                    if (t.PartType == ToothPartType.ThimbleCrownBottom)
                                        return false;

                                    if (ToothPartTypeCollection.AbutmentParts.Contains(t.PartType))
                                        return false;

                                    return true;
                                });
                            }

                            if (tp != null)
                            {
                                // This is a recursive read: the source part runs this same getter
                                // with its own type, teeth and settings. Its extension, including
                                // a crypto or disabled-marker extension, therefore carries over to
                                // the merged part.
                                string rvString = tp.SaveFileName;
                                if (!string.IsNullOrEmpty(rvString))
                                {
                                    // The extension is swapped for the default save extension only
                                    // under four conditions. The borrowed name must come from a
                                    // confidential source, this merged part must not be
                                    // confidential, crypto-only output must be off, and the
                                    // sources must include one of the virtual gingiva design base
                                    // types.
                                    if(tp.IsConfidential && !IsConfidential && !SaveMeshToFileAllowCryptoOnly)
                                    {
                                        if(parts.Any(tp => tp.PartType == ToothPartType.VirtualGingivaDesignBase || tp.PartType == ToothPartType.VirtualGingivaDesignBaseForOrthoPlan || tp.PartType == ToothPartType.VirtualGingivaDesignBaseReduced))
                                        {
                                            // open crypto format doesn't support merging, with one not-confidential data point
                                            rvString = Path.ChangeExtension(rvString, Config.ApplicationSettings.DefaultSaveExtension);
                                        }
                                    }
                                    
                                    return rvString;
                                }
                            }
                        }
                    }
                }

                // Placeholders filled below are: %d project directory, %p project name, %n tooth
                // numbers or jaw marker, %t type label, %tc tooth color, and %x part file name
                // prefix. The extension is settled before any placeholder is replaced.
                baseFileName = Config.ApplicationSettings.FilenameTemplate;
                // Parts disabled for production keep the template name but get the disabled-output
                // marker as their extension, skipping every crypto choice.
                if(SaveFileForProductionDisabledForThisPart)
                {
                    baseFileName = Path.ChangeExtension(baseFileName, Config.ApplicationSettings.OutputDisabledFileExtensionMarker);
                }
                else
                {
                    // A confidential part counts as a confidential data point unless its type is
                    // in the Adapted set or it is flagged to be ignored for merging into the open
                    // crypto format.
                    bool ConfidentialDataPoint = IsConfidential && !ToothPartTypeCollection.Adapted.Contains(PartType) && !IsConfidential_IgnoreForMergingDueToOpenCryptoFileFormat;
                    if (SaveMeshToFileAllowCryptoOnly || ConfidentialDataPoint || Viewer.CustomerOutputEncrypted)
                    {
                        string lastCryptoExtension = Config.ApplicationSettings.CryptoMeshSaveExtension;
                        // On the crypto path, the name ends in .lcsdfa or in the disabled marker
                        // in three cases: no crypto extension is configured, the part is a
                        // confidential data point, or the debug crypto-only flag is set. It gets
                        // .lcsdfa when that is allowed for this part and supported by the viewer,
                        // and the disabled marker otherwise. Only a non-confidential part with a
                        // configured crypto extension gets that configured extension, for example
                        // one reaching here because customer output is encrypted.
                        if(string.IsNullOrEmpty(lastCryptoExtension) || ConfidentialDataPoint || DebugSaveMeshToFileAllowConfidentialCryptoOnly)
                        {
                            // we should just save to lcsdfa and return it instead!
                            if(SaveFileForProductionConfidentialAllowSaveToLCSDFA && Viewer.LCSDFASupported)
                            {
                                baseFileName = System.IO.Path.ChangeExtension(baseFileName, ".lcsdfa");
                            }
                            else
                            {
                                baseFileName = Path.ChangeExtension(baseFileName, Config.ApplicationSettings.OutputDisabledFileExtensionMarker);
                            }
                        }
                        else
                            baseFileName = Path.ChangeExtension(baseFileName, lastCryptoExtension);
                    }
                }

                // TrimEnd strips every trailing backslash, so a template such as "%d\name" gets
                // exactly one separator after the directory. The directory comes from this part's
                // Jaw, while the project name used below comes from the first tooth's jaw.
                string projDir = Jaw.ProjectDir;
                if (projDir.EndsWith("\\")) projDir = projDir.TrimEnd('\\');

                baseFileName = baseFileName.Replace("%d", projDir);

                // When this setting is on, a partial framework keeps its previous file name if
                // that name contains the project name, compared case-insensitively. For example,
                // FileName "C:\old\Case12_pf.stl" with project "case12" returns projDir joined
                // with "Case12_pf.stl". Any exception in this check is swallowed and the template
                // path continues.
                if (pt == ToothPartType.PartialFramework && Config.ApplicationSettings.PartialFrameworkResaveWithOldFilenameWhenProjectNameMatches)
                {
                    string strFilename1 = FileName;
                    if (!string.IsNullOrWhiteSpace(strFilename1))
                    {
                        try
                        {
                            strFilename1 = Path.GetFileName(strFilename1);
                            if (!string.IsNullOrWhiteSpace(strFilename1) && !string.IsNullOrWhiteSpace(firstTooth.Jaw.ProjectName))
                            {
                                if (strFilename1.ToLowerInvariant().Contains(firstTooth.Jaw.ProjectName.ToLowerInvariant()))
                                {
                                    return Path.Combine(projDir, strFilename1);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                baseFileName = baseFileName.Replace("%p", firstTooth.Jaw.ProjectName);

                // Ortho archiver results return here, before the tooth-number prefix and the
                // colored-data extension. %n becomes "upperjaw" or "lowerjaw", or stays empty when
                // neither flag is true. %t is "studymodel" for a study base and empty otherwise.
                if(ToothPartTypeCollection.OrthoArchiverResults.Contains(pt))
                {
                    string ortho_type = "";
                    if (IsUpper != null && IsUpper.Value == true)
                        ortho_type = "upperjaw";
                    else if (IsLower != null && IsLower.Value == true)
                        ortho_type = "lowerjaw";

                    baseFileName = baseFileName.Replace("%n", ortho_type);
                    // %tc must be replaced before %t throughout this getter, because "%tc"
                    // contains "%t". The reverse order would turn "%tc" into the type label
                    // followed by a stray "c".
                    baseFileName = baseFileName.Replace("%tc", "");
                    baseFileName = baseFileName.Replace("%x", "");

                    string this_type = "";
                    if (pt == ToothPartType.ModelStudyBase)
                        this_type = "studymodel";

                    baseFileName = baseFileName.Replace("%t", this_type);

                    return baseFileName;
                }

                // Tooth numbers are joined with hyphens in sorted order. Three teeth numbered 11,
                // 12 and 13 give the prefix "11-12-13"; a single tooth gives just its number.
                prefix = firstTooth.ToothNumberOrMultidieID.ToString();
                for (int i = 1; i < teethCopy.Count; i++)
                {
                    prefix += "-";
                    prefix += teethCopy[i].ToothNumberOrMultidieID.ToString();
                }

                baseFileName = baseFileName.Replace("%n", prefix);

                // The colored-data extension override runs after the crypto and disabled-marker
                // choices, so when it is set it replaces those extensions. It also applies to the
                // model results that return right after.
                if(SaveFileForProductionShouldSaveColorData)
                {
                    string forceExt = Config.ApplicationSettings.DefaultSaveExtensionForColoredProductionData;
                    if(!string.IsNullOrWhiteSpace(forceExt))
                    {
                        baseFileName = Path.ChangeExtension(baseFileName, forceExt);
                    }
                }

                // Model builder results return early with a fixed %t label, and a type in that set
                // that matches no case below gets an empty label. The plateless base gets the
                // waxup model label when the jaw's model builder settings mark the model as a
                // waxup model.
                if(ToothPartTypeCollection.ModelBuilderResults.Contains(pt))
                {
                    baseFileName = baseFileName.Replace("%tc", "");
                    baseFileName = baseFileName.Replace("%x", "");

                    string modelType = "";
                    switch(pt)
                    {
                        case ToothPartType.ModelPlateTypeHealthy:
                        case ToothPartType.ModelPlateTypeStump:
                        case ToothPartType.ModelPlateTypeMixed:
                            modelType = "model"; break;
                        case ToothPartType.ModelPlateTypeGingiva:
                        case ToothPartType.ModelPlatelessGingiva:
                            modelType = "modelgingiva"; break;
                        case ToothPartType.ModelPlatelessBase:
                            if (Jaw.ModelBuilderSettings.ModelType.WaxupModel)
                                modelType = "digitalwaxupmodel";
                            else
                                modelType = "modelbase";
                            break;
                        case ToothPartType.ModelPlatelessDie:
                            modelType = "modeldie"; break;
                    }

                    baseFileName = baseFileName.Replace("%t", modelType);

                    return baseFileName;
                }
                // Each digital waxup variant returns with its own fixed %t label and with %tc and
                // %x cleared, so neither tooth color nor the part prefix appears in these names.
                if(pt == ToothPartType.ModelDigitalWaxup)
                {
                    baseFileName = baseFileName.Replace("%tc", "");
                    baseFileName = baseFileName.Replace("%x", "");
                    baseFileName = baseFileName.Replace("%t", "digitalwaxupmodel");

                    return baseFileName;
                }
                if(pt == ToothPartType.ModelDigitalWaxupWithVirtualPreparedTeeth)
                {
                    baseFileName = baseFileName.Replace("%tc", "");
                    baseFileName = baseFileName.Replace("%x", "");
                    baseFileName = baseFileName.Replace("%t", "digitalprepwaxupmodel");

                    return baseFileName;
                }
                if(pt == ToothPartType.ModelDigitalWaxupWithVirtualAdaptedTeeth)
                {
                    baseFileName = baseFileName.Replace("%tc", "");
                    baseFileName = baseFileName.Replace("%x", "");
                    baseFileName = baseFileName.Replace("%t", "digitaladaptedwaxupmodel");

                    return baseFileName;
                }
                if (pt == ToothPartType.ModelDigitalWaxupWithVirtualPreparedTeethForOrthoPlan)
                {
                    baseFileName = baseFileName.Replace("%tc", "");
                    baseFileName = baseFileName.Replace("%x", "");
                    baseFileName = baseFileName.Replace("%t", "digitalprepwaxupmodelalignment");

                    return baseFileName;
                }
                if (pt == ToothPartType.ModelDigitalWaxupWithVirtualAdaptedTeethForOrthoPlan)
                {
                    baseFileName = baseFileName.Replace("%tc", "");
                    baseFileName = baseFileName.Replace("%x", "");
                    baseFileName = baseFileName.Replace("%t", "digitaladaptedwaxupmodelalignment");

                    return baseFileName;
                }

                // add filename suffix

                baseFileName = baseFileName.Replace("%tc", string.IsNullOrEmpty(ToothColor) ? "" : ToothColor);

                // In implant planning mode, merged surgical guides, extracted dual-scan prosthesis
                // bottoms and unsegmented jaws get a composed %t label with an optional jaw
                // marker. When a branch below leaves %t in place, the generic translated label
                // later fills it.
                if (Config.ApplicationSettings.ImplantPlanningMode)
                {
                    if (pt == ToothPartType.MergedSurgicalGuide ||
                        pt == ToothPartType.DualScanExtractedProsthesisBottom || // the entire guide is one mesh, so it has to be named like a surgical guide mesh
                        pt == ToothPartType.UnsegmentedJaw
                    )
                    {
                        string jawFileMarker = string.Empty;

                        // if there is no prosthesis, we have to find out the jaw type by looking at our base surgical guide

                        if (Jaw != null && Jaw.ImplantPlanningData != null)
                        {
                            // An explicit user choice of upper or lower jaw decides the marker.
                            // Otherwise a marker is added only when both jaws are selected for
                            // planning, and it is taken from the first tooth; an unknown IsUpper
                            // counts as lower.
                            if(Jaw.ImplantPlanningData.UserDecidedToPlanOnUpperJaw != null)
                            {
                                // readd finds also Jaw.ImplantPlanningData.SelectedJawForPlanning
                                //    readd while SelectedJawForPlanning could unify this info, there is confusion about what ImplantPlanningData.SelectedJawForPlanning sould mean if 
                                //      clamping devices should be planned only under the lower jaw, but the upper can be planned in the surgical guide design only.

                                jawFileMarker = (Jaw.ImplantPlanningData.UserDecidedToPlanOnUpperJaw.Value) ? "-upperjaw" : "-lowerjaw";
                            }
                            else
                            {
                                if(Jaw.ImplantPlanningData.SelectedJawForPlanning == EvreNor.JawType.Both)
                                {
                                    jawFileMarker = (firstTooth.IsUpper.GetValueOrDefault(false)) ? "-upperjaw" : "-lowerjaw";
                                }
                                else
                                {
                                    // either upper or lower or none which are both used on this function
                                    // so we do not have to add stuff to the filename

                                    jawFileMarker = string.Empty;
                                }
                            }
                        }

                        if (pt == ToothPartType.MergedSurgicalGuide)
                        {
                            // The layer name is cleaned with a regex character class built from
                            // the escaped invalid file name characters, then prefixed with "_".
                            // For example, a layer named "Guide/A" with an upper-jaw marker gives
                            // %t "merged_GuideA-upperjaw_surgicalguide", and an empty layer name
                            // gives "merged-upperjaw_surgicalguide".
                            string designName = GetMeshData_String(SurgicalGuideData.SurgicalGuideLayerInformation.MeshMetaData_SurgicalGuideLayerName);
                            if (!string.IsNullOrEmpty(designName))
                            {
                                char[] asciiInvalidChars = Path.GetInvalidFileNameChars();
                                string asciiInvalidCharactersFormatted = Regex.Escape(new string(asciiInvalidChars));
                                designName = Regex.Replace(designName, "[" + asciiInvalidCharactersFormatted + "]", string.Empty);
                                designName = designName.Insert(0, "_"); // Underscore between [merged] and [cleanedName] in [mergedNameWithoutProhibitedChars]
                            }
                            else
                            {
                                designName = string.Empty;
                            }

                            baseFileName = baseFileName.Replace("%t", "merged" + designName + jawFileMarker + "_surgicalguide");
                        }
                        else if (pt == ToothPartType.MergedFixationGuide)
                            baseFileName = baseFileName.Replace("%t", "merged" + jawFileMarker + "_fixationguide");
                        else if (pt == ToothPartType.DualScanExtractedProsthesisBottom)
                            baseFileName = baseFileName.Replace("%t", "dualScanExtractedProsthesisBottom" + jawFileMarker + "_surgicalguide");
                        else if (pt == ToothPartType.UnsegmentedJaw)
                        {
                            // The unsegmented jaw gets the modified-base-mesh label only when both
                            // the global setting and the design information for this jaw type ask
                            // to save the modified base mesh. In every other case %t stays and the
                            // generic translated label fills it.
                            if (EvreNor.ImplantPlanning.ApplicationSettingsProviderImplantPlanning.Instance.SurgicalGuideOutputManagerSaveModifiedBaseMeshIfNoProsthesis)
                            {
                                if (Jaw?.SurgicalGuideData?.SurgicalGuideDesignInformation.GetForJaw(JawType) != null &&
                                    Jaw.SurgicalGuideData.SurgicalGuideDesignInformation.GetForJaw(JawType).SaveModifiedSurgicalGuideBaseMeshDuringOutputGeneration)
                                {
                                    baseFileName = baseFileName.Replace("%t", "modifiedBaseMesh" + jawFileMarker + "_surgicalguide");
                                }
                            }
                        }
                        else
                        {
                            if (Debugger.IsAttached == true)
                                throw new Exception("Dear developer: Why is this PartType (" + pt.ToString() + ") not handled?");
                        }
                    }
                }

                // For the generic label, the enum name plus "Filename" is looked up in the
                // translation table; ProstheticMonoblock, for example, uses the key
                // "ProstheticMonoblockFilename". A monoblock is relabeled as base-with-teeth only
                // when four things hold: merging to that type is not allowed, the separate-name
                // setting is on, the part is in base-with-teeth monoblock configuration, and, if
                // the material setting requires it, some tooth has a base-with-teeth material. If
                // an earlier branch already replaced %t, this lookup changes nothing.
                filenameExtension = pt.ToString();

                // set exceptions for less specific PartType
                if (pt == ToothPartType.ProstheticBaseWithTeeth ||
                    (!Config.ApplicationSettings.TotalProsthesisAllowMergeToMonoblockAllowProstheticBaseWithTeethPartType &&
                        pt == ToothPartType.ProstheticMonoblock &&
                        Config.ApplicationSettings.TotalProsthesisAllowMergeToMonoblockFileNameSeparateForProstheticBaseWithTeeth &&
                        ProstheticToothSet.IsProstheticBaseWithTeethProtheticMonoblockConfigurationMode(this) == true &&
                        (!Config.ApplicationSettings.TotalProsthesisAllowMergeToMonoblockFileNameSeparateForProstheticBaseWithTeethOnlyIfMaterialIsPresent || teethCopy.Any(t => !string.IsNullOrWhiteSpace(t.MaterialProstheticBaseWithTeeth)))
                    )
                )
                {
                    filenameExtension = "ProstheticBaseWithTeeth";
                }

                baseFileName = baseFileName.Replace("%t", ConfigBase.Translation[filenameExtension + "Filename"]);
                // %x receives PartFilenamePrefix only on this generic path; every early-return
                // branch above clears it instead.
                baseFileName = baseFileName.Replace("%x", PartFilenamePrefix);
                return baseFileName;

            }
        }

        /// <summary>
        /// Returns FileName with the extension configured for decrypted output. It returns null
        /// when there is no file name, no such extension is configured, the extension would not
        /// change (compared case-insensitively, since both saves would hit one file), or changing
        /// the extension throws.
        /// </summary>
        public string FileNameAfterDecryptionOrNull
        {
            get {

                string fn = FileName;

                if (!string.IsNullOrEmpty(fn) && !string.IsNullOrEmpty(Config.ApplicationSettings.DefaultSaveExtensionAfterDecryption))
                {
                    try
                    {
                        string fn2 = System.IO.Path.ChangeExtension(fn, Config.ApplicationSettings.DefaultSaveExtensionAfterDecryption);
                        if (string.Equals(fn2, fn, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // no duplicate save with same file name possible
                            return null;
                        }

                        return fn2;
                    }
                    catch (Exception)
                    {

                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Tests the sign of the point's distance to a plane through the part center. The plane's
        /// normal is the mesial axis of the owning tooth, or of the part itself when there is no
        /// tooth. Points on the plane count as mesial.
        /// </summary>
        public ToothDir IsMesialOrDistal(Vec3 queryPoint, bool queryPointIsInLocalCoordinateSystem)
        {
            // all directions are general directions, so they have to be transformed to local coordinates

            if (queryPointIsInLocalCoordinateSystem == true)
                queryPoint = FromLocalCoordinateSystem(queryPoint);

            Vec3 _mesialAxis;
            if (Tooth != null)
                _mesialAxis = Tooth.AxisMesial;
            else
                _mesialAxis = AxisMesial;

            CPlane cpMesial = new CPlane(_mesialAxis, this.GetCenter());
            if (cpMesial.GetDistance(queryPoint) >= 0)
                return ToothDir.Mesial;

            return ToothDir.Distal;
        }

        /// <summary>
        /// Same plane test with the buccal axis, the part's own axis when it has no tooth. Points
        /// on the plane count as buccal.
        /// </summary>
        public ToothDir IsBuccalOrLingual(Vec3 queryPoint, bool queryPointIsInLocalCoordinateSystem)
        {
            // all directions are general directions, so they have to be transformed to local coordinates

            if (queryPointIsInLocalCoordinateSystem == true)
                queryPoint = FromLocalCoordinateSystem(queryPoint);

            CPlane cpBuccal = new CPlane(Tooth != null ? Tooth.AxisBuccal : AxisBuccal, this.GetCenter());
            if (cpBuccal.GetDistance(queryPoint) >= 0)
                return ToothDir.Buccal;

            return ToothDir.Lingual;
        }
        /// <summary>
        /// Picks the axis along which the point lies farther from its plane through the center,
        /// then reports the side. For example, distances of 1 to the buccal plane and -3 to the
        /// mesial plane select the mesial test, and the negative sign gives Distal. Equal distances
        /// go to the buccal/lingual test. Unlike the single-axis tests, the axes always come from
        /// Teeth[0], so the part needs at least one tooth.
        /// </summary>
        public ToothDir IsMesialBuccalDistalLingual(Vec3 queryPoint, bool queryPointIsInLocalCoordinateSystem)
        {
            Vec3 center = GetCenter();

            // all directions are general directions, so they have to be transformed to local coordinates

            if (queryPointIsInLocalCoordinateSystem == true)
                queryPoint = FromLocalCoordinateSystem(queryPoint);

            Vec3 buccalAxis = Teeth[0].AxisBuccal;
            Vec3 mesialAxis = Teeth[0].AxisMesial;

            CPlane cpBuccal = new CPlane(buccalAxis, center);
            CPlane cpMesial = new CPlane(mesialAxis, center);

            if (Math.Abs(cpBuccal.GetDistance(queryPoint)) < Math.Abs(cpMesial.GetDistance(queryPoint)))
            {
                // Mesial or Distal
                if (cpMesial.GetDistance(queryPoint) >= 0)
                    return ToothDir.Mesial;

                return ToothDir.Distal;
            }

            // Buccal or Lingual
            if (cpBuccal.GetDistance(queryPoint) >= 0)
                return ToothDir.Buccal;

            return ToothDir.Lingual;
        }

        /// <summary>
        /// Lets the user pick the coordinate frame for a manual save. Calls to this class's
        /// SaveToFile remove the current jaw movement, while direct calls to base.SaveToFile keep
        /// the scene pose including it. Each chosen option logs its own usage statistic. The save
        /// event fires first with 0, then in the finally block with 1 or -1.
        /// </summary>
        public override RetVal SaveToFileByUser(MeshFileFormat fmt, string fileName)
        {
            RetVal rv = RetVal.UNDEFINED_ERROR;

            try
            {
                if (OnSaveToFileByUserEvent != null)
                    OnSaveToFileByUserEvent(this, this, fileName, 0);

                // No dialog appears when customer output writing is disabled or the setting that
                // asks for a matrix type is off; both cases save in scene coordinates without jaw
                // movement.
                if (Viewer.CustomerDisableOutputWriting == true)
                    return rv = SaveToFile(fmt, fileName, Matrix4.Identity);

                if (Config.ApplicationSettings.SaveByUserAsksForMatrixType == false)
                    return rv = SaveToFile(fmt, fileName, Matrix4.Identity);

                // Model builder parts get their own option list. The jaw-movement option is
                // dropped when the jaw transformation is zero, identity or not finite, which
                // shifts the indices of the options shown. Any index outside the list falls back
                // to the base coordinate system.
                if (ToothPartTypeCollection.ModelBuilderResults.Contains(PartType))
                {
                    List<string> modelSaveOptions = new List<string>()
                    {
                            "SaveModelFileByUserInBaseCoordinateSystem",
                            "SaveModelFileByUserMatrixTypeInOriginalScanData",
                            "SaveModelFileByUserMatrixTypeDefault",
                            "SaveModelFileByUserMatrixTypeDefaultWithJawMovement"
                    };
                    if(CurrentJawTransformation.isZero || CurrentJawTransformation == Matrix4.Identity || CurrentJawTransformation.isNaN_Or_Infinity)
                    {
                        modelSaveOptions.Remove("SaveModelFileByUserMatrixTypeDefaultWithJawMovement");
                    }

                    int selectedOption = MultiMessageBox.Show("SaveFileByUserMatrixTypeQuestion", modelSaveOptions);
                    string type = "SaveModelFileByUserInBaseCoordinateSystem";
                    if (selectedOption >= 0 && selectedOption < modelSaveOptions.Count)
                        type = modelSaveOptions[selectedOption];

                    if (type == "SaveModelFileByUserInBaseCoordinateSystem")
                    {
                        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveModelFileByUserInBaseCoordinateSystem");
                        return rv = base.SaveToFile(fmt, fileName, ModelBuilderEvreNorHelper.CalculateMatrixToProductionCoordinateSystem(this, ModelBuilderEvreNorHelper.ToProductionCoordinateSystemType.RelativeToBase));
                    }
                    else
                    if (type == "SaveModelFileByUserMatrixTypeInOriginalScanData")
                    {
                        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveModelFileByUserMatrixTypeInOriginalScanData");
                        return rv = base.SaveToFile(fmt, fileName, ModelBuilderEvreNorHelper.CalculateMatrixToProductionCoordinateSystem(this, ModelBuilderEvreNorHelper.ToProductionCoordinateSystemType.RelatveToOriginalScans));
                    }
                    else
                    if (type == "SaveModelFileByUserMatrixTypeDefault")
                    {
                        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveModelFileByUserMatrixTypeDefault");
                        // The default option goes through this class's SaveToFile and so drops jaw
                        // movement. The jaw-movement option below passes the same matrix straight
                        // to base.SaveToFile and keeps it.
                        return rv = SaveToFile(fmt, fileName, ModelBuilderEvreNorHelper.CalculateMatrixToProductionCoordinateSystem(this, ModelBuilderEvreNorHelper.ToProductionCoordinateSystemType.InSceneCoordinates));
                    }
                    else
                    if (type == "SaveModelFileByUserMatrixTypeDefaultWithJawMovement")
                    {
                        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveModelFileByUserMatrixTypeDefaultWithJawMovement");
                        return rv = base.SaveToFile(fmt, fileName, ModelBuilderEvreNorHelper.CalculateMatrixToProductionCoordinateSystem(this, ModelBuilderEvreNorHelper.ToProductionCoordinateSystemType.InSceneCoordinates));
                    }
                }

                // Three checks decide which dialog appears. Jaw movement needs a non-zero,
                // non-identity, finite jaw transformation; the scan-data matrix must pass the same
                // tests; and the first DICOM head scan's world matrix must pass them too.
                bool hasJawMovement = false;
                if (CurrentJawTransformation.isZero == false && CurrentJawTransformation != Matrix4.Identity)
                {
                    if (CurrentJawTransformation.isNaN_Or_Infinity == false)
                        hasJawMovement = true;
                }

                bool hasScanTransformation = false;
                Matrix4 matrixFromScanData = this.CalculateMatrixFromScanDataToScene(out hasScanTransformation);

                bool hasScanTransformation1 = false;
                if (matrixFromScanData.isNaN_Or_Infinity == false && matrixFromScanData.isZero == false && matrixFromScanData != Matrix4.Identity)
                    hasScanTransformation1 = true;

                bool hasDICOMTransformation = false;
                if (Jaw != null)
                {
                    if (Jaw.DicomHeadScans != null && Jaw.DicomHeadScans.Count > 0)
                    {
                        if (Jaw.DicomHeadScans[0] != null)
                        {
                            if (Jaw.DicomHeadScans[0].MatrixToWorld.isNaN_Or_Infinity == false && Jaw.DicomHeadScans[0].MatrixToWorld.isZero == false && Jaw.DicomHeadScans[0].MatrixToWorld != Matrix4.Identity)
                                hasDICOMTransformation = true;
                        }
                    }
                }

                // With none of the three transformations present, the part is saved in scene
                // coordinates without a prompt.
                if (!hasJawMovement && !hasScanTransformation1 && !hasDICOMTransformation)
                    return rv = SaveToFile(fmt, fileName, Matrix4.Identity);

                // In each dialog, option indices map to the cases below. Original scan data uses
                // the inverse scan matrix, and original DICOM data uses the inverse of the first
                // head scan's world matrix. An unexpected index throws here and in the other
                // jaw-movement dialogs, leaving rv unchanged so the event reports -1.
                if (hasJawMovement && hasScanTransformation1 && hasDICOMTransformation)
                {
                    int res = MultiMessageBox.Show("SaveFileByUserMatrixTypeQuestion",
                            "SaveFileByUserMatrixTypeInOriginalScanData",
                            "SaveFileByUserInOriginalDICOMData",
                            "SaveFileByUserMatrixTypeJawMovementInOriginalScanData",
                            "SaveFileByUserMatrixTypeJawMovement",
                            "SaveFileByUserMatrixTypeWithoutJawMovement");

                    switch (res)
                    {
                        case 0:
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveFileByUserMatrixTypeInOriginalScanData");
                            return rv = SaveToFile(fmt, fileName, matrixFromScanData.Inverse());
                        case 1:
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveFileByUserInOriginalDICOMData");
                            return rv = base.SaveToFile(fmt, fileName, Jaw.DicomHeadScans[0].MatrixToWorld.Inverse());
                        case 2:
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveFileByUserMatrixTypeJawMovementInOriginalScanData");
                            return rv = base.SaveToFile(fmt, fileName, matrixFromScanData.Inverse());
                        case 3:
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveFileByUserMatrixTypeJawMovement");
                            return rv = base.SaveToFile(fmt, fileName, Matrix4.Identity);
                        case 4:
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveFileByUserMatrixTypeWithoutJawMovement");
                            return rv = SaveToFile(fmt, fileName, Matrix4.Identity);
                        default:
                            throw new NotImplementedException("Dear developer: This option is not implemented yet");
                    }
                }
                
                // With jaw movement and scan data but no DICOM, option 1 converts back to scan
                // coordinates and keeps jaw movement through base.SaveToFile, while option 0 does
                // the same conversion without it.
                if (hasJawMovement && hasScanTransformation1)
                {
                    int res = MultiMessageBox.Show("SaveFileByUserMatrixTypeQuestion",
                            "SaveFileByUserMatrixTypeInOriginalScanData",
                            "SaveFileByUserMatrixTypeJawMovementInOriginalScanData",
                            "SaveFileByUserMatrixTypeJawMovement",
                            "SaveFileByUserMatrixTypeWithoutJawMovement");

                    switch (res)
                    {
                        case 0:
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveFileByUserMatrixTypeInOriginalScanData");
                            return rv = SaveToFile(fmt, fileName, matrixFromScanData.Inverse());
                        case 1:
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveFileByUserMatrixTypeJawMovementInOriginalScanData");
                            return rv = base.SaveToFile(fmt, fileName, matrixFromScanData.Inverse());
                        case 2:
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveFileByUserMatrixTypeJawMovement");
                            return rv = base.SaveToFile(fmt, fileName, Matrix4.Identity);
                        case 3:
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveFileByUserMatrixTypeWithoutJawMovement");
                            return rv = SaveToFile(fmt, fileName, Matrix4.Identity);
                        default:
                            throw new NotImplementedException("Dear developer: This option is not implemented yet");
                    }
                }
                
                // With jaw movement and DICOM but no scan transformation, option 2 keeps jaw
                // movement in scene coordinates, and option 0 removes it.
                if (hasJawMovement && hasDICOMTransformation)
                {
                    int res = MultiMessageBox.Show("SaveFileByUserMatrixTypeQuestion",
                            "SaveFileByUserTypeDefaultWithoutJawMovement",
                            "SaveFileByUserInOriginalDICOMData",
                            "SaveFileByUserJawMovementInOriginalScanData");

                    switch (res)
                    {
                        case 0:
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveFileByUserTypeDefaultWithoutJawMovement");
                            return rv = SaveToFile(fmt, fileName, Matrix4.Identity);
                        case 1:
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveFileByUserInOriginalDICOMData");
                            return rv = base.SaveToFile(fmt, fileName, Jaw.DicomHeadScans[0].MatrixToWorld.Inverse());
                        case 2:
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveFileByUserJawMovementInOriginalScanData");
                            return rv = base.SaveToFile(fmt, fileName, Matrix4.Identity);
                        default:
                            throw new NotImplementedException("Dear developer: This option is not implemented yet");
                    }
                }
                
                // Without jaw movement, results outside the listed options save in scene
                // coordinates instead of throwing.
                if (hasScanTransformation1 && hasDICOMTransformation)
                {
                    int res = MultiMessageBox.Show("SaveFileByUserMatrixTypeQuestion",
                            "SaveFileByUserMatrixTypeInOriginalScanData",
                            "SaveFileByUserInOriginalDICOMData",
                            "SaveFileByUserMatrixTypeDefault");

                    switch (res)
                    {
                        case 0:
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveFileByUserMatrixTypeInOriginalScanData");
                            return rv = SaveToFile(fmt, fileName, matrixFromScanData.Inverse());
                        case 1:
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveFileByUserInOriginalDICOMData");
                            return rv = base.SaveToFile(fmt, fileName, Jaw.DicomHeadScans[0].MatrixToWorld.Inverse());
                        case 2:
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveFileByUserMatrixTypeDefault");
                            return rv = SaveToFile(fmt, fileName, Matrix4.Identity);
                        default:
                            return rv = SaveToFile(fmt, fileName, Matrix4.Identity);
                    }
                }
                
                // With only a scan transformation, the user chooses between original scan
                // coordinates and scene coordinates.
                if (hasScanTransformation1)
                {
                    int res = MultiMessageBox.Show("SaveFileByUserMatrixTypeQuestion",
                            "SaveFileByUserMatrixTypeInOriginalScanData",
                            "SaveFileByUserMatrixTypeDefault");

                    switch (res)
                    {
                        case 0:
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveFileByUserMatrixTypeInOriginalScanData");
                            return rv = SaveToFile(fmt, fileName, matrixFromScanData.Inverse());
                        case 1:
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveFileByUserMatrixTypeDefault");
                            return rv = SaveToFile(fmt, fileName, Matrix4.Identity);
                        default:
                            return rv = SaveToFile(fmt, fileName, Matrix4.Identity);
                    }
                }
                
                // With jaw movement only, option 0 keeps it and option 1 removes it; both stay in
                // scene coordinates.
                if (hasJawMovement)
                {
                    int res = MultiMessageBox.Show("SaveFileByUserMatrixTypeQuestion",
                            "SaveFileByUserJawMovementInOriginalScanData",
                            "SaveFileByUserTypeDefaultWithoutJawMovement");

                    switch (res)
                    {
                        case 0:
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveFileByUserJawMovementInOriginalScanData");
                            return rv = base.SaveToFile(fmt, fileName, Matrix4.Identity);
                        case 1:
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveFileByUserTypeDefaultWithoutJawMovement");
                            return rv = SaveToFile(fmt, fileName, Matrix4.Identity);
                        default:
                            throw new NotImplementedException("Dear developer: This option is not implemented yet");
                    }
                }
                
                // This switch has no default, so any other result continues to the identity save
                // after the block.
                if (hasDICOMTransformation)
                {
                    int res = MultiMessageBox.Show("SaveFileByUserMatrixTypeQuestion",
                             "SaveFileByUserInOriginalDICOMData",
                             "SaveFileByUserInScanCoordinates");

                    switch (res)
                    {
                        case 0:
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveFileByUserInOriginalDICOMData");
                            return rv = base.SaveToFile(fmt, fileName, Jaw.DicomHeadScans[0].MatrixToWorld.Inverse());
                        case 1:
                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_MatrixType_SaveFileByUserInScanCoordinates");
                            return rv = SaveToFile(fmt, fileName, Matrix4.Identity);
                    }
                }
                return rv = SaveToFile(fmt, fileName, Matrix4.Identity);
            }
            finally
            {
                // Usage statistics are logged only for a successful save. They record a total, one
                // entry per part type, one per file extension (which may be empty), and one per
                // type and extension when the extension is not blank.
                if (rv == RetVal.OK)
                {
                    welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser");
                    welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_PartType_" + PartType.ToString());
                    string ext = welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsageForEvreNor_GetValidEnding(PritaTrajectImporter.GetMeshFileExtensionFromMeshPath(fileName));
                    // here we can get an empty string and a constant file extension to ensure that we have an information about how many users are not working with CAD-Tooth objects
                    welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_FileExt_" + ext);
                    if (!string.IsNullOrWhiteSpace(ext))
                    {
                        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SavePartToFileByUser_PartTypeAndFileExt_" + PartType.ToString() + "_" + ext);
                    }
                }

                // The completion event fires even when an exception escapes. In that case rv is
                // still UNDEFINED_ERROR, so the event reports -1.
                if (OnSaveToFileByUserEvent != null)
                    OnSaveToFileByUserEvent(this, this, fileName, rv == RetVal.OK ? 1 : -1);
            }

        }
        
        /// <summary>
        /// A part loaded from the surgical guide library that is not confidential is skipped when
        /// the library design is not supported, returning PARTIAL_SUCCESS_DID_NOTHING. Otherwise,
        /// for a non-zero, non-identity, finite jaw transformation, the inverse jaw transformation
        /// is wrapped between the part's world matrices and composed with the caller's matrix,
        /// removing jaw movement in the part's own frame. In all other cases only the caller's
        /// matrix is applied.
        /// </summary>
        public override RetVal SaveToFile(MeshFileFormat fmt, string fileName, Matrix4 transformationMatrix)
        {
            if (IsConfidential == false && WasLoadedFromSurgicalGuideLibrary == true && !SurgicalGuide.LibraryDataForDentalScene<SurgicalGuide.Sleeve>.SurgicalGuideDesignIsSupported)
                return RetVal.PARTIAL_SUCCESS_DID_NOTHING;

            Matrix4 mtx = Matrix4.Identity;

            if (CurrentJawTransformation.isZero == false && CurrentJawTransformation != Matrix4.Identity)
            {
                if (CurrentJawTransformation.isNaN_Or_Infinity == false)
                    mtx = (MatrixFromWorld) * CurrentJawTransformation.Inverse() * MatrixToWorld;
            }
                
            RetVal rv = base.SaveToFile(fmt, fileName, mtx * transformationMatrix);
            return rv;
        }

        /// <summary>
        /// Maps only the listed part types. The thimble crown shares the reduced pontic surface,
        /// the coping maps to framework, and every other type gives UNKNOWN.
        /// </summary>
        public static SurfaceType ToothPartTypeToSurfaceType(ToothPartType tp)
        {
            switch (tp)
            {
                case ToothPartType.AnatomicCrown: return SurfaceType.AnatomicCrown;
                case ToothPartType.AnatomicPontic: return SurfaceType.AnatomicPontic;
                case ToothPartType.ReducedPontic: return SurfaceType.ReducedPontic;
                case ToothPartType.ThimbleCrown: return SurfaceType.ReducedPontic;
                case ToothPartType.Coping: return SurfaceType.Framework;
                case ToothPartType.AnatomicInlay: return SurfaceType.AnatomicInlay;
                case ToothPartType.InlaySupport: return SurfaceType.InlaySupport;
                case ToothPartType.PrimaryTelescope: return SurfaceType.PrimaryTelescope;
                default: return SurfaceType.UNKNOWN;
            }
        }

        public SurfaceType PartTypeToSurfaceType()
        {
            return ToothPartTypeToSurfaceType(this.PartType);
        }

        /// <summary>
        /// Forwards with 0 as the minimum time value.
        /// </summary>
        public static ulong Backup_StoreData_And_Synchronize(List<ToothPart> parts)
        {
            return Backup_StoreData_And_Synchronize(parts, 0);
        }

        public static ulong Backup_StoreData_And_Synchronize(List<ToothPart> parts, ulong forceToUseThisOrLargerTimeValue)
        {
            // A null or empty list returns 0 without calling the base routine. The parts are
            // copied into a List<ViewerObject> because List<T> is invariant, so a List<ToothPart>
            // cannot be passed where a list of the base type is expected.
            if (parts == null || parts.Count == 0)
                return 0;

            List<ViewerObject> mashedList = new List<ViewerObject>();
            foreach (ToothPart tp in parts)
            {
                mashedList.Add(tp);
            }

            return ViewerObject.Backup_StoreData_And_Synchronize(mashedList, forceToUseThisOrLargerTimeValue);
        }

        public static ulong Backup_StoreData_And_Synchronize_With_New_Backup_For_All_If_Required(List<ToothPart> parts)
        {
            // Uses the same null-or-empty rule and widening copy as above, for the variant that
            // may create new backups for every part.
            if (parts == null || parts.Count == 0)
                return 0;

            List<ViewerObject> mashedList = new List<ViewerObject>();
            foreach (ToothPart tp in parts)
            {
                mashedList.Add(tp);
            }

            return ViewerObject.Backup_StoreData_And_Synchronize_With_New_Backup_For_All_If_Required(mashedList);
        }
    }
}
