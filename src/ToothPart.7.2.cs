using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using DentalBaseDotNet;
using DentalConfig;

namespace EvreNor
{
    public partial class ToothPart : ViewerObject
    {
        #region SetProcessorsUsed
        public void SetProcessorsUsed(Type processorType)
        {
            if (processorType == null)
                return;
            var asm = processorType.Assembly;
            lock (_procasms)
            {
                if (_procasms.Add(asm))
                {
                    try
                    {
                        ThreadPool.QueueUserWorkItem((xx) =>
                        {
                            if (ToothTester1.Test(System.Reflection.Assembly.GetExecutingAssembly().Location, true) == false)
                                return;
                            if (ToothTester1.Test(typeof(Viewer).Assembly.Location, false) == false)
                                return;
                            if (ToothTester2.Test(typeof(Viewer).Assembly.Location).GetValueOrDefault(false) == false)
                                return;
                            if (ToothTester2.Test((System.Windows.Application.Current != null ? System.Windows.Application.Current.GetType().Assembly : System.Reflection.Assembly.GetEntryAssembly()).Location).GetValueOrDefault(false) == false)
                                return;
                            if (ToothTester2.Test(asm.Location).GetValueOrDefault(false) == false)
                                return;
                        });
                    }
                    catch
                    {
                    }
                }
            }
            SetProcessorsUsed(processorType.ToString());
        }
        public void SetProcessorsUsed(string processorType)
        {
            if (processorType != null)
            {
                lock (m_ProcessorsUsedTypeStrings)
                {
                    int cur = 0;
                    m_ProcessorsUsedTypeStrings.TryGetValue(processorType, out cur);
                    m_ProcessorsUsedTypeStrings[processorType] = cur + 1;
                }

                foreach (var t in Teeth)
                    t.RaiseOnChanged(this, null, ToothChangedReason.ProcessorUsedChanged);
            }
        }
        public System.Boolean GetProcessorsUsed(System.Type processorType)
        {
            return GetProcessorsUsedCount(processorType) > 0;
        }
        public bool GetProcessorsUsed(string processorTypeString)
        {
            if (processorTypeString == null || processorTypeString == "") return false;
            lock (m_ProcessorsUsedTypeStrings)
            {
                foreach (var v in m_ProcessorsUsedTypeStrings.Keys)
                    if (v == processorTypeString)
                        return true;
            }
            return false;
        }
        #endregion
        public Dictionary<string, int> ProcessorsUsed
        {
            get
            {
                return new Dictionary<string, int>(m_ProcessorsUsedTypeStrings);
            }
        }
        public void OverwriteProcessorUsed(Dictionary<string, int> dict)
        {
            if (dict == m_ProcessorsUsedTypeStrings)
                return;
            lock (m_ProcessorsUsedTypeStrings)
            {
                if (dict == null)
                    m_ProcessorsUsedTypeStrings.Clear();
                else
                    m_ProcessorsUsedTypeStrings = new Dictionary<string, int>(dict);
            }
        }
        public void ClearProcessorsUsed(System.Type procType)
        {
            if (procType == null)
                return;
            ClearProcessorsUsed(procType.ToString());
        }
        public void ClearProcessorsUsed(string procType)
        {
            if (procType == null)
                return;
            if (m_ProcessorsUsedTypeStrings.Count == 0) // fast check is OK without need for lock
                return;
            lock (m_ProcessorsUsedTypeStrings)
            {
                if (!m_ProcessorsUsedTypeStrings.ContainsKey(procType))
                    return;
                m_ProcessorsUsedTypeStrings.Remove(procType);
            }
            foreach (var t in Teeth)
                t.RaiseOnChanged(this, null, ToothChangedReason.ProcessorUsedChanged);
        }
        public void ClearProcessorsUsed()
        {
            if (m_ProcessorsUsedTypeStrings.Count == 0) // fast check is OK without need for lock
                return;
            lock (m_ProcessorsUsedTypeStrings)
                m_ProcessorsUsedTypeStrings.Clear();
            foreach (var t in Teeth)
                t.RaiseOnChanged(this, null, ToothChangedReason.ProcessorUsedChanged);
        }

        private string PartFilenamePrefix
        {
            get
            {
                if (PartType == ToothPartType.Abutment || PartType == ToothPartType.AbutmentTop)
                    if (string.IsNullOrWhiteSpace(Tooth.FilenamePrefixAbutment) == false)
                        return Tooth.FilenamePrefixAbutment;
                return Tooth.FilenamePrefix;
            }
        }

        public JawType JawType
        {
            get
            {
                if (Teeth.Count == 0) return JawType.None;
                var up = false;
                var lo = false;
                foreach (var t in Teeth)
                {
                    if (t.IsLower.HasValue)
                    {
                        if (t.IsLower.Value)
                            lo = true;
                        else
                            up = true;
                    }
                }
                if (lo)
                    if (up)
                        return JawType.Both;
                    else
                        return JawType.Lower;
                if (up)
                    return JawType.Upper;
                return JawType.None;
            }
        }

        public bool? IsUpper
        {
            get
            {
                switch (JawType)
                {
                    case JawType.Upper:
                        return true;
                    case JawType.Lower:
                        return false;
                    default:
                        return null;
                }
            }
        }
        public bool? IsLower
        {
            get
            {
                switch (JawType)
                {
                    case JawType.Upper:
                        return false;
                    case JawType.Lower:
                        return true;
                    default:
                        return null;
                }
            }
        }
        public bool IsScrewRetained
        {
            get
            {
                if (PartType == ToothPartType.Abutment || PartType == ToothPartType.AbutmentTop || PartType == ToothPartType.AbutmentEditInterface)
                    return true;
                if (!Teeth.Any(t => t.ImplantTypeIsScrewRetained))
                    return false;
                if (ToothPartTypeCollection.ModelBuilderResults.Contains(this.PartType))
                    return false;
                if (Teeth.Any((t) => t[ToothPartType.ThimbleCrownBottom] != null))
                {
                    if (this.PartType == ToothPartType.ThimbleCrownBottom)
                        return false;
                    if (this.PartType == ToothPartType.ThimbleCrown || this.PartType == ToothPartType.ThimbleCrownPreparation)
                        return true;
                    if (Teeth.Count == 1 && GetMeshData_Int("PrereducedToothIsPrereducedThimbleCrown") is { } prt && prt > 0)
                        return true;
                    if (ToothPartTypeCollection.MergedBridgesOrWaxupsOrPonticsOrTeethExcludingSubstructuresAndOtherAppliances.Contains(this.PartType))
                        return false;
                    if (Teeth.Count == 1)
                    {
                        if (ToothPartTypeCollection.AnatomicParts.Contains(this.PartType) || ToothPartTypeCollection.ReducedParts.Contains(this.PartType))
                            return false;
                    }
                }
                return true;
            }
        }
        public bool IsScrewRetainedOrHasSuperStructureScrewHoleCutByMergeParts
        {
            get
            {
                if (IsScrewRetained)
                    return true;
                if (!Teeth.Any((t) => t.ImplantTypeIsScrewRetained || t.ImplantTypeHasAbutment))
                    return false;
                if (GetMeshData_Int("HasScrewChannelForPartAboveAbutment") is { } partAboveAbutmentScrewHole && partAboveAbutmentScrewHole > 0)
                    return true;
                if (this.PartType == ToothPartType.OverPressed)
                    if (GetMeshData_Int("Overpress_CutOutScrewChannel") is { } op && op > 0)
                        return true;
                return false;
            }
        }
        public bool IsSplitBridge
        {
            get
            {
                if (PartType != ToothPartType.MergedBridgeSLM)
                    return false;
                return GetMeshData_Int("BridgeSplitAppliedForToothA") != null || GetMeshData_Direction("BridgeSplitterLastAxis", true) != null;
            }
        }

        public bool IsInBothJaws
        {
            get
            {
                return JawType == JawType.Both;
            }
        }
        public bool IsInTooth(Tooth t)
        {
            if (t == null)
                return false;
            return Teeth.Contains(t);
        }
        public bool IsInTeethAtLeastOnce(List<Tooth> teeth)
        {
            if (teeth == null)
                return false;
            return Teeth.Intersect(teeth).FirstOrDefault() != null;
        }

        public bool IsInSameJaw(Tooth t)
        {
            if (t == null)
                return false;
            if (Teeth.Count == 0)
                return false;
            bool lowerJaw = false;
            foreach (var tooth in Teeth)
            {
                if (t == tooth)
                    return true;
                if (tooth.IsLower ?? true)
                    lowerJaw = true;
            }
            if ((t.IsLower ?? true) == lowerJaw)
                return true;
            return false;
        }

        private bool DebugSaveMeshToFileAllowConfidentialCryptoOnly
        {
            get
            {
                if (Config.ApplicationSettings.AllowSaveFileForProductionForToothModelsAllowCryptoOnly)
                {
                    if (ToothPartTypeCollection.Pontics.Contains(this.PartType))
                        return true;
                    if (ToothPartTypeCollection.Adapted.Contains(this.PartType))
                        return true;
                    if (this.PartType == ToothPartType.MergedPontic)
                        return true;
                    if (this.PartType == ToothPartType.ProstheticMonoblock)
                        return true;
                    if (this.PartType == ToothPartType.ProstheticBaseWithTeeth)
                        return true;
                }

                return false;
            }
        }
        public override bool SaveMeshToFileAllowCryptoOnly
        {
            get
            {
                if (DebugSaveMeshToFileAllowConfidentialCryptoOnly)
                    return true;
                if (Config.ApplicationSettings.CryptoMeshOutputEnforce)
                    return true;
                return base.SaveMeshToFileAllowCryptoOnly;
            }
        }
        public bool SaveFileForProductionConfidentialAllowSaveToLCSDFA
        {
            get
            {
                if (Config.ApplicationSettings.AllowSaveFileForProductionLCSDFAAtAll == false)
                    return false; // this takes precedence over everything

                if (this.SaveMeshToFileAllowCryptoOnly ||
                    this.IsConfidential ||
                    DebugSaveMeshToFileAllowConfidentialCryptoOnly)
                {
                    if (this.PartType == ToothPartType.ProstheticMonoblock || this.PartType == ToothPartType.ProstheticBaseWithTeeth)
                    {
                        // Prosthetic models are not allowed for LCSDFA
                        if (Config.ApplicationSettings.AllowSaveFileForProductionForProstheticMonoblockModelsWithLCSDFA == false)
                            return false;

                        return Viewer.LCSDFASupported;
                    }
                    else if (this.PartType == ToothPartType.ProstheticTooth || this.PartType == ToothPartType.ProstheticToothLibraryModel)
                    {
                        // Prosthetic models are not allowed for LCSDFA
                        if (Config.ApplicationSettings.AllowSaveFileForProductionForProstheticToothModelsWithLCSDFA == false)
                            return false;

                        // This overrides even confidential parts
                        if (Viewer.LCSDFASupported == false) return false;

                        if (Config.ApplicationSettings.SaveToothModelsClosedFileAllowedFullDenture == false)
                        {
                            // LCSDFA is not allowed to generate production files for confidential models (other than the ones not targeted to jaw)
                            ToothPart tp = this;
                            if (tp.GetMeshData_Int("IsConfidentialProstheticToothOnly") is { } cpto && cpto > 0)
                                return false;
                            if (tp.GetMeshData_Int("IsConfidentialActivatedAllowOpenWhenNoisingVestibularSides") is { } caa && caa > 0)
                                return false;
                            if (tp.GetMeshData_Int("IsConfidentialFullDentureOnly") is { } cfd && cfd > 0)
                                return false;
                            if (tp.GetMeshData_Int("IsConfidentialActivatedFlags") is { } caf && (caf & 2 + 4 + 8) > 0)
                                return false;
                        }
                    }
                    else
                    {
                        // LCSDFA is not allowed to generate production files for confidential models (other than the ones not targeted to jaw)
                        // Prosthetic models are not allowed for LCSDFA

                        if (Config.ApplicationSettings.AllowSaveFileForProductionForToothModelsWithLCSDFA == false)
                            return false;
                        if (ToothPartTypeCollection.Pontics.Contains(this.PartType)) return Viewer.LCSDFASupported; else if (ToothPartTypeCollection.Adapted.Contains(this.PartType)) return Viewer.LCSDFASupported;
                    }
                }

                return Viewer.LCSDFASupported; // Nothing confidential is contained in it
            }
        }

        public bool SaveFileForProductionDisabledForThisPartBecauseOfCryptoOnly
        {
            get
            {
                if (this.SaveMeshToFileAllowCryptoOnly ||
                    this.IsConfidential ||
                    DebugSaveMeshToFileAllowConfidentialCryptoOnly)
                {
                    if (this.PartType == ToothPartType.ProstheticMonoblock || this.PartType == ToothPartType.ProstheticBaseWithTeeth)
                    {
                        // Prosthetic models are not allowed for LCSDFA
                        if (Config.ApplicationSettings.AllowSaveFileForProductionForProstheticMonoblockModelsWithLCSDFA == false)
                            return true;
                    }
                    else if (this.PartType == ToothPartType.ProstheticTooth || this.PartType == ToothPartType.ProstheticToothLibraryModel)
                    {
                        // Prosthetic models are not allowed for LCSDFA
                        if (Config.ApplicationSettings.AllowSaveFileForProductionForProstheticToothModelsWithLCSDFA == false)
                            return true;
                    }
                    else
                    {
                        // LCSDFA is not allowed to generate production files for confidential models (other than the ones not targeted to jaw)
                        // Prosthetic models are not allowed for LCSDFA

                        if (Config.ApplicationSettings.AllowSaveFileForProductionForToothModelsWithLCSDFA == false)
                            if (ToothPartTypeCollection.Pontics.Contains(this.PartType) || ToothPartTypeCollection.Adapted.Contains(this.PartType)) return true;
                    }

                    if (string.IsNullOrEmpty(Config.ApplicationSettings.CryptoMeshSaveExtension) && this.SaveFileForProductionConfidentialAllowSaveToLCSDFA == false) // => LCSDFA is not possible as well (special case)
                        return true;
                }

                return false; // Nothing confidential is contained in it
            }
        }

        public bool SaveFileForProductionDisabledForThisPart
        {
            get
            {
                if (Config.ApplicationSettings.SaveFileToProductionDisabled)
                    return true;
                if (this.PartType == ToothPartType.ProstheticTooth)
                {
                    if (this.IsConfidential)
                        if (this.SaveFileForProductionConfidentialAllowSaveToLCSDFA == false) // If crypto is allowed to lcsdfa... we do not disable even though it is confidential and part type is ProstheticTooth
                            return true;
                    if (Config.ApplicationSettings.TotalProsthesisDisableOutputOfTeethInMergePartsInProstheticBaseWithTeethWorkflow)
                        if (ProstheticToothSet.IsProstheticBaseWithTeethProtheticMonoblockConfigurationMode(this) == true)
                            return true;
                    if (GetCombinedNullableParameterForAllTeeth(ConstructionParam.FullDentureDisableOutputOfTeethInMergeParts, Config.ApplicationSettings.TotalProsthesisDisableOutputOfTeethInMergeParts) is null)
                    {
                        if (ProstheticToothSet.ProstheticToothNeedsToBeMilledOrPrinted(this) == false)
                            return true;
                    }
                    else if (GetCombinedNullableParameterForAllTeeth(ConstructionParam.FullDentureDisableOutputOfTeethInMergeParts, Config.ApplicationSettings.TotalProsthesisDisableOutputOfTeethInMergeParts) is true)
                        return true;
                }

                if (this.PartType == ToothPartType.AdaptedProstheticBase)
                {
                    if (Config.ApplicationSettings.TotalProsthesisDisableProstheticBaseProductionWhenMergedMetaDataDoesNotExist)
                    {
                        if (GetMeshData_String("SubObject_TypeString_0") != this.PartType.ToString())
                            return true;
                    }
                }

                if (this.PartType == ToothPartType.AdaptedProstheticBase || this.PartType == ToothPartType.ProstheticMonoblock || this.PartType == ToothPartType.ProstheticBaseWithTeeth)
                {
                    // exclude interior alignment and production blank parts from output production
                    if (this.Tooth != null)
                        if (ProstheticToothPreset.ProductionBlankAlignment.GetProstheticProductionBlankAlignmentObject(this.Tooth.Jaw, this.IsUpper ?? false) is var alignMesh && alignMesh != null)
                            if (alignMesh.TriangleCount > 0)
                                if (ProstheticToothPreset.ProductionBlankAlignment.IsProductionBlankAlignmentAllowedByLicense(true) != true)
                                    return true;
                }

                if (ToothPartTypeCollection.Adapted.Contains(this.PartType))
                    return false;

                if (this.SaveFileForProductionDisabledForThisPartBecauseOfCryptoOnly)
                    return true;

                return false;
            }
        }

        public string SaveFileName
        {
            get
            {
                var teeth = Teeth;
                if (teeth == null || teeth.Count == 0)
                    return null;
                ToothSorter.SortTeethAlongJaw(teeth);
                var t0 = teeth[0];
                var pt = PartType;
                if (t0 == null || t0.Jaw == null)
                    return null;
                if (pt == ToothPartType.MergedTooth)
                {
                    var unusedNoAbutmentSupport = false;
                    if (t0[ToothPartType.AbutmentSupport] != null)
                    {
                        if (MergedPartSourceToothParts != null && MergedPartSourceToothParts.Any((tp) => tp.PartType == ToothPartType.CrownBottom || tp.PartType == ToothPartType.InlayBottom || tp.PartType == ToothPartType.ThimbleCrownBottom))
                            unusedNoAbutmentSupport = false;
                        else if (MergedPartSourceToothParts != null && MergedPartSourceToothParts.Any((tp) => tp.PartType == ToothPartType.AbutmentBottom || tp.PartType == ToothPartType.AbutmentSupport))
                            unusedNoAbutmentSupport = true;
                        else if (t0[ToothPartType.CrownBottom] == null)
                            unusedNoAbutmentSupport = true;
                    }
                    
                    if (unusedNoAbutmentSupport == false)
                    {
                        var srcParts = MergedPartSourceToothParts;
                        if (srcParts != null && srcParts.Count > 0)
                        {
                            srcParts.Remove(this);
                            var highest = t0.PartPrioritiesGetHighestPart(srcParts);
                            if (highest == null)
                                highest = srcParts.FirstOrDefault((t) => t.PartType != ToothPartType.CrownBottom && t.PartType != ToothPartType.InlayBottom && t.PartType != ToothPartType.ThimbleCrownBottom && !ToothPartTypeCollection.AbutmentParts.Contains(t.PartType));
                            if (highest != null)
                            {
                                var name = highest.SaveFileName;
                                if (string.IsNullOrEmpty(name) == false)
                                {
                                    if (highest.IsConfidential && this.IsConfidential == false && this.SaveMeshToFileAllowCryptoOnly == false)
                                        if (srcParts.Any((tp) => tp.PartType == ToothPartType.VirtualGingivaDesignBase || tp.PartType == ToothPartType.VirtualGingivaDesignBaseForOrthoPlan || tp.PartType == ToothPartType.VirtualGingivaDesignBaseReduced))
                                            name = System.IO.Path.ChangeExtension(name, Config.ApplicationSettings.DefaultSaveExtension);
                                    return name;
                                }
                            }
                        }
                    }
                }

                var filenameTemplate = Config.ApplicationSettings.FilenameTemplate;
                if (this.SaveFileForProductionDisabledForThisPart)
                    filenameTemplate = System.IO.Path.ChangeExtension(filenameTemplate, Config.ApplicationSettings.OutputDisabledFileExtensionMarker);
                else
                {
                    var confidentialOverwriteDoesNotExistsForAdaptedParts = (this.IsConfidential && !ToothPartTypeCollection.Adapted.Contains(this.PartType));
                    if (this.SaveMeshToFileAllowCryptoOnly || confidentialOverwriteDoesNotExistsForAdaptedParts || Viewer.CustomerOutputEncrypted)
                    {
                        var crptex = Config.ApplicationSettings.CryptoMeshSaveExtension;
                        if (string.IsNullOrEmpty(crptex) || confidentialOverwriteDoesNotExistsForAdaptedParts || DebugSaveMeshToFileAllowConfidentialCryptoOnly)
                        {
                            if (this.SaveFileForProductionConfidentialAllowSaveToLCSDFA && Viewer.LCSDFASupported) // In this case we always save as lcsdfa as it is still more secure than normal binary
                                filenameTemplate = System.IO.Path.ChangeExtension(filenameTemplate, ".lcsdfa");
                            else
                                filenameTemplate = System.IO.Path.ChangeExtension(filenameTemplate, Config.ApplicationSettings.OutputDisabledFileExtensionMarker);
                        }
                        else
                            filenameTemplate = System.IO.Path.ChangeExtension(filenameTemplate, crptex);
                    }
                }
                // documentDir
                var documentDir = Jaw.ProjectDir;
                if (documentDir.EndsWith("\\"))
                    documentDir = documentDir.TrimEnd('\\');
                filenameTemplate = filenameTemplate.Replace("%d", documentDir);

#if true // preserve the name of the file as much as possible => if it is a partial framework part and we settled in a directory that contains the project name, why not reuse the old filename?!
                if (pt == ToothPartType.PartialFramework)
                {
                    if (Config.ApplicationSettings.PartialFrameworkResaveWithOldFilenameWhenProjectNameMatches)
                    {
                        var currenSessionFile = this.FileName;
                        if (!string.IsNullOrWhiteSpace(currenSessionFile))
                        {
                            try
                            {
                                currenSessionFile = Path.GetFileName(currenSessionFile);
                                if (!string.IsNullOrWhiteSpace(currenSessionFile) // old filename still exists
                                    && !string.IsNullOrWhiteSpace(teeth[0].Jaw.ProjectName) // project name still exists
                                    && currenSessionFile.ToLowerInvariant().Contains(teeth[0].Jaw.ProjectName.ToLowerInvariant())) // old filename contains lowercased project name
                                {
                                    return Path.Combine(documentDir, currenSessionFile); // we can return directly because all fields are already replaced (except mandatory filename extension)
                                }
                            }
                            catch { }
                        }
                    }
                }
#endif

                // replace %p by the jaw's project name
                filenameTemplate = filenameTemplate.Replace("%p", teeth[0].Jaw.ProjectName);

                // order is important!
                // replace %n by the (first) tooth's ToothNumber
                if (ToothPartTypeCollection.OrthoArchiverResults.Contains(pt))
                {
                    string upOrLo = "";
                    if (IsUpper is { } up)
                        if (up)
                            upOrLo = "upperjaw";
                    if (IsLower is { } lo)
                        if (lo)
                            upOrLo = "lowerjaw";

                    filenameTemplate = filenameTemplate.Replace("%n", upOrLo);
                    filenameTemplate = filenameTemplate.Replace("%tc", "");
                    filenameTemplate = filenameTemplate.Replace("%x", "");
                    string modelType = "";
                    if (pt == ToothPartType.ModelStudyBase)
                        modelType = "studymodel";
                    filenameTemplate = filenameTemplate.Replace("%t", modelType);

                    return filenameTemplate;
                }

                string toothName = teeth[0].ToothNumberOrMultidieID.ToString();
                for (int i = 1; i < teeth.Count; i++)
                {
                    toothName += "-";
                    toothName += teeth[i].ToothNumberOrMultidieID.ToString();
                }

                filenameTemplate = filenameTemplate.Replace("%n", toothName);

                if (Config.ApplicationSettings.ModelCreatorTransferScanColors && ToothPartTypeCollection.ModelBuilderResultsOfReallyAllTypesIncludingStudyModelAndDigitalWaxupEtc.Contains(pt))
                    if (this.HasVertexColoringLike2DTexture || Show2DTexturing != null)
                    {
                        var colorExt = Config.ApplicationSettings.DefaultSaveExtensionForColoredProductionData;
                        if (string.IsNullOrWhiteSpace(colorExt) == false)
                            filenameTemplate = System.IO.Path.ChangeExtension(filenameTemplate, colorExt);
                    }

                if (ToothPartTypeCollection.ModelBuilderResults.Contains(pt))
                {
                    filenameTemplate = filenameTemplate.Replace("%tc", ""); // Model do not have tc in name
                    filenameTemplate = filenameTemplate.Replace("%x", ""); // Do not have x in name
                    string modelType = "";
                    switch (pt)
                    {
                        case ToothPartType.ModelPlateTypeHealthy:
                        case ToothPartType.ModelPlateTypeStump:
                        case ToothPartType.ModelPlateTypeMixed:
                            modelType = "model";
                            break;
                        case ToothPartType.ModelPlateTypeGingiva:
                        case ToothPartType.ModelPlatelessGingiva:
                            modelType = "modelgingiva";
                            break;
                        case ToothPartType.ModelPlatelessBase:
                            modelType = this.Jaw.ModelBuilderSettings.ModelType.WaxupModel ? "digitalwaxupmodel" : "modelbase";
                            break;
                        case ToothPartType.ModelPlatelessDie:
                            modelType = "modeldie";
                            break;
                    }
                    filenameTemplate = filenameTemplate.Replace("%t", modelType);
                    return filenameTemplate;
                }

                if (pt == ToothPartType.ModelDigitalWaxup)
                {
                    filenameTemplate = filenameTemplate.Replace("%tc", "");
                    filenameTemplate = filenameTemplate.Replace("%x", "");
                    filenameTemplate = filenameTemplate.Replace("%t", "digitalwaxupmodel");
                    return filenameTemplate;
                }
                else if (pt == ToothPartType.ModelDigitalWaxupWithVirtualPreparedTeeth)
                {
                    filenameTemplate = filenameTemplate.Replace("%tc", "");
                    filenameTemplate = filenameTemplate.Replace("%x", "");
                    filenameTemplate = filenameTemplate.Replace("%t", "digitalprepwaxupmodel");
                    return filenameTemplate;
                }
                else if (pt == ToothPartType.ModelDigitalWaxupWithVirtualAdaptedTeeth)
                {
                    filenameTemplate = filenameTemplate.Replace("%tc", "");
                    filenameTemplate = filenameTemplate.Replace("%x", "");
                    filenameTemplate = filenameTemplate.Replace("%t", "digitaladaptedwaxupmodel");
                    return filenameTemplate;
                }
                filenameTemplate = filenameTemplate.Replace("%tc", string.IsNullOrEmpty(ToothColor) ? "" : ToothColor);

                if (Config.ApplicationSettings.ImplantPlanningMode)
                {
                    if (pt == ToothPartType.MergedSurgicalGuide || pt == ToothPartType.MergedFixationGuide || pt == ToothPartType.DualScanExtractedProsthesisBottom || pt == ToothPartType.UnsegmentedJaw)
                    {
                        var jawInfoPattern = string.Empty;

                        if (this.Jaw != null && this.Jaw.ImplantPlanningData != null)
                        {
                            if (this.Jaw.ImplantPlanningData.UserDecidedToPlanOnUpperJaw != null)
                            {
                                jawInfoPattern = this.Jaw.ImplantPlanningData.UserDecidedToPlanOnUpperJaw == true ? "-upperjaw" : "-lowerjaw";
                            }
                            else if (this.Jaw.ImplantPlanningData.SelectedJawForPlanning == JawType.Both)
                            {
                                jawInfoPattern = t0.IsUpper == true ? "-upperjaw" : "-lowerjaw";
                            }
                        }

                        if (pt == ToothPartType.MergedSurgicalGuide)
                            filenameTemplate = filenameTemplate.Replace("%t", "merged" + jawInfoPattern + "_surgicalguide");
                        else if (pt == ToothPartType.MergedFixationGuide)
                            filenameTemplate = filenameTemplate.Replace("%t", "merged" + jawInfoPattern + "_fixationguide");
                        else if (pt == ToothPartType.DualScanExtractedProsthesisBottom)
                            filenameTemplate = filenameTemplate.Replace("%t", "dualScanExtractedProsthesisBottom" + jawInfoPattern + "_surgicalguide");
                        else if (pt == ToothPartType.UnsegmentedJaw)
                        {
                            if (ImplantPlanning.ApplicationSettingsProviderImplantPlanning.Instance.SurgicalGuideOutputManagerSaveModifiedBaseMeshIfNoProsthesis)
                            {
                                if (this.Jaw?.SurgicalGuideData?.SurgicalGuideDesignInformationForEachJaw[this.JawType] != null && this.Jaw.SurgicalGuideData.SurgicalGuideDesignInformationForEachJaw[this.JawType].SaveModifiedSurgicalGuideBaseMeshDuringOutputGeneration)
                                {
                                    filenameTemplate = filenameTemplate.Replace("%t", "modifiedBaseMesh" + jawInfoPattern + "_surgicalguide");
                                }
                            }
                        }
                        else if (System.Diagnostics.Debugger.IsAttached)
                            throw new Exception("Dear developer: Why is this PartType (" + pt + ") not handled?");
                    }
                }

                string tp = pt.ToString();

                if ((pt == ToothPartType.ProstheticBaseWithTeeth ||
                    (Config.ApplicationSettings.TotalProsthesisAllowMergeToMonoblockAllowProstheticBaseWithTeethPartType == false &&
                      pt == ToothPartType.ProstheticMonoblock &&
                        Config.ApplicationSettings.TotalProsthesisAllowMergeToMonoblockFileNameSeparateForProstheticBaseWithTeeth && ProstheticToothSet.IsProstheticBaseWithTeethProtheticMonoblockConfigurationMode(this) == true
                         && (!Config.ApplicationSettings.TotalProsthesisAllowMergeToMonoblockFileNameSeparateForProstheticBaseWithTeethOnlyIfMaterialIsPresent || teeth.Any((t)=>!string.IsNullOrWhiteSpace(t.MaterialProstheticBaseWithTeeth))))))
                    tp = "ProstheticBaseWithTeeth";
                filenameTemplate = filenameTemplate.Replace("%t", ConfigBase.Translation[tp + "Filename"]);

                // replace %x by a, p or sub => region identifiers!
                filenameTemplate = filenameTemplate.Replace("%x", PartFilenamePrefix);

                return filenameTemplate;
            }
        }

        /// <summary>
        /// Special routine that companies controlling our decryption may call to obtain a filename index after decryption
        /// </summary>
        public string FileNameAfterDecryptionOrNull
        {
            get
            {
                var f = FileName;
                if (!string.IsNullOrEmpty(f) && !string.IsNullOrEmpty(Config.ApplicationSettings.DefaultSaveExtensionAfterDecryption))
                {
                    try
                    {
                        var saveFName = System.IO.Path.ChangeExtension(f, Config.ApplicationSettings.DefaultSaveExtensionAfterDecryption);
                        if (string.Equals(saveFName, f, StringComparison.InvariantCultureIgnoreCase))
                            return null; // we did not know where to go...
                        return saveFName;
                    }
                    catch (Exception)
                    {

                    }
                }
                return null;
            }
        }

        public ToothDir IsMesialOrDistal(Vec3 queryPoint, bool queryPointIsInLocalCoordinateSystem)
        {
            if (queryPointIsInLocalCoordinateSystem)
                queryPoint = FromLocalCoordinateSystem(queryPoint);

            Vec3 axisMesial;
            if (Tooth != null)
                axisMesial = Tooth.AxisMesial;
            else
                axisMesial = AxisMesial;
            var plane = new CPlane(axisMesial, GetCenter());

            if (plane.GetDistance(queryPoint) >= 0.0)
                return ToothDir.Mesial;
            return ToothDir.Distal;
        }
        public ToothDir IsBuccalOrLingual(Vec3 queryPoint, bool queryPointIsInLocalCoordinateSystem)
        {
            if (queryPointIsInLocalCoordinateSystem)
                queryPoint = FromLocalCoordinateSystem(queryPoint);

            var plane = new CPlane(Tooth != null ? Tooth.AxisBuccal : AxisBuccal, GetCenter());

            if (plane.GetDistance(queryPoint) >= 0.0)
                return ToothDir.Buccal;
            return ToothDir.Lingual;
        }
    }
}
