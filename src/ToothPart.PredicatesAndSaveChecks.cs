using DentalBaseDotNet;

using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Numerics;
using System.Xml.Serialization;

namespace EvreNor
{
    public partial class ToothPart : ViewerObject
    {
        /// <summary>
        /// A null dictionary clears the set. Any other dictionary replaces the field with a copy,
        /// so later edits to the caller's dictionary do not reach this part. Unlike the Clear
        /// overloads, this raises no change event on the teeth.
        /// </summary>
        public void OverwriteProcessorUsed(Dictionary<string, int> dict)
        {
            // A reference check: when the caller passes this part's own dictionary, there is
            // nothing to copy or clear.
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
        public void ClearProcessorsUsed(Type procType)
        {
            if (procType == null)
                return;

            // Type.ToString gives the namespace-qualified name, which is the form the keys are
            // compared against.
            ClearProcessorsUsed(procType.ToString());
            
        }
        public void ClearProcessorsUsed(string procType)
        {
            if (procType == null)
                return;

            if(m_ProcessorsUsedTypeStrings.Count == 0)
                return;

            // Keys are stored under the "PritaTracessors." form, so a name from the Models
            // namespace is mapped to it before lookup. For example, "PritaTracessors.Models.X"
            // becomes "PritaTracessors.X". The replacement applies anywhere in the string, not
            // only at its start.
            procType = procType.Replace("PritaTracessors.Models.","PritaTracessors.");

            lock (m_ProcessorsUsedTypeStrings)
            {
                // Events are raised only when a key was actually removed. An unknown type name
                // changes nothing and notifies nobody.
                if (!m_ProcessorsUsedTypeStrings.ContainsKey(procType))
                    return;
                m_ProcessorsUsedTypeStrings.Remove(procType);
            }
            
            // The teeth are notified after the lock is released, so handlers never run while it is
            // held.
            foreach (var t in Teeth)
            {
                t.RaiseOnChanged(this, reason: ToothChangedReason.ProcessorUsedChanged);
            }
        }
        public void ClearProcessorsUsed()
        {

            if (m_ProcessorsUsedTypeStrings.Count == 0)
                return;

            lock (m_ProcessorsUsedTypeStrings)
            {
                m_ProcessorsUsedTypeStrings.Clear();
            }

            foreach (var t in Teeth)
            {
                t.RaiseOnChanged(this, reason: ToothChangedReason.ProcessorUsedChanged);
            }
        }
        /// <summary>
        /// Abutment parts use the abutment prefix only when it is non-blank, and otherwise fall
        /// back to the tooth's normal prefix.
        /// </summary>
        private string PartFilenamePrefix
        {
            get
            {
                if (this.PartType == ToothPartType.Abutment || this.PartType == ToothPartType.AbutmentTop)
                {
                    if (!string.IsNullOrWhiteSpace(this.Tooth.FilenamePrefixAbutment))
                        return this.Tooth.FilenamePrefixAbutment; //Abutment model is different then preparation model (prosthetic side)!
                }
                return this.Tooth.FilenamePrefix; //Use normal base names
            }
        }

        

        /// <summary>
        /// Teeth with an unknown IsLower are skipped. If every tooth is unknown, or there are no
        /// teeth, the result is None.
        /// </summary>
        public JawType JawType
        {
            get
            {
                if (Teeth.Count == 0)
                    return JawType.None;

                bool upper = false, lower = false;
                foreach (Tooth t in Teeth)
                {
                    if (t.IsLower == null)
                        continue;
                    if ((bool)t.IsLower)
                        lower = true;
                    else
                        upper = true;
                }

                if (lower)
                {
                    if (upper)
                        return JawType.Both;

                    return JawType.Lower;
                }
                else
                {
                    if (upper)
                        return JawType.Upper;
                    else
                        return JawType.None;
                }
            }
        }

        /// <summary>
        /// Null for parts in both jaws or in no known jaw.
        /// </summary>
        public bool? IsUpper
        {
            get
            {
                JawType jType = JawType;
                if (jType == JawType.Upper)
                    return true;
                else if (jType == JawType.Lower)
                    return false;

                return null;
            }
        }
        /// <summary>
        /// Mirrors IsUpper: null for Both and for None.
        /// </summary>
        public bool? IsLower
        {
            get
            {
                JawType jType = JawType;
                if (jType == JawType.Upper)
                    return false;
                else if (jType == JawType.Lower)
                    return true;

                return null;
            }
        }

        /// <summary>
        /// Order matters. Abutment types are true before any implant check. With no screw-retained
        /// implant the result is false, and model builder results are false. The thimble and bar
        /// rules follow, and everything left over is true.
        /// </summary>
        public bool IsScrewRetained
        {
            get
            {

                //Assume that it is screw retained for abutment part typesm, despite abutments don't have an implanttype (might have a screw hole location)
                if(PartType == ToothPartType.Abutment || PartType == ToothPartType.AbutmentTop || PartType == ToothPartType.AbutmentEditInterface)
                    return true;



                //IMPORTANT: all "if" statements in here must make sure that PartType itself is not present in the outcome date (=model builder dta) -> screw hole metadata was applied and needs to get removed for these....

                //Check if any implant is attached that is screw retained:
                if (!Teeth.Any(t => t.ImplantTypeIsScrewRetained))
                    return false; //Not screw retained block at all

                //Is it an outcome object? then it is either a abutment or already ignored metadata => outputs as "normal" object
                if (ToothPartTypeCollection.ModelBuilderResults.Contains(this.PartType))
                    return false;


                // This branch applies when any tooth of the part has a thimble bottom, not only
                // this part's own tooth.
                if (Teeth.Any(t=>t[ToothPartType.ThimbleCrownBottom] != null))
                {
                    //It is a thimble substructure as bottom part ->
                    if (PartType == ToothPartType.ThimbleCrownBottom)
                        return false;

                    //We assume to be in a situation where all teeth are thimble substructure and not other stuff. (but substructure crossing is detected further below)

                    //First we need to check if we want to cut the screw hole with the merge result for the respective substructure part:

                    if(PartType == ToothPartType.ThimbleCrown || PartType == ToothPartType.ThimbleCrownPreparation || (Teeth.Count == 1 &&  GetMeshData_Int("PrereducedToothIsPrereducedThimbleCrown").GetValueOrDefault(0) > 0) )
                    {
                        // The bar exclusion for thimble top parts needs both bar-design settings
                        // switched on.
                        if(Config.ApplicationSettings.WaxupBottomAllowOnBarDesign && Config.ApplicationSettings.BarDesignModeForAnyReconstructionTypeAllowed)
                        {
                            if (Teeth.Any(t => t[ToothPartType.Bar] != null))
                                return false; //= we assume that it is really a "substructure crossing bar teeth setup" here and no we are in "not available" status because of the substructure crossing bar setup
                        }

                        return true; //Top substructure parts can have holes that get cut into them
                    }

                    //For the following parts, we do NOT want to cut the hole with whatever gets added into the substructure (by "Substructure crossing metadata" -> these objects simply get overwritten by EXOCAD and not anymore by dental base)
                    if (ToothPartTypeCollection.MergedBridgesOrWaxupsOrPonticsOrTeethExcludingSubstructuresAndOtherAppliances.Contains(this.PartType))
                        return false;

                    //What about all other object, which are not waxups or ponctics? (examples: prosthetic base or prosthetic upper...?)
                    if (Teeth.Count == 1)
                    {
                        if (ToothPartTypeCollection.AnatomicParts.Contains(PartType) || ToothPartTypeCollection.ReducedParts.Contains(PartType))
                        {
                            return false; //Waxup pieces are no subject for the metadata....
                        }
                    }


                    //Otherwise it is a situation where we can keep the screw holes....
                }
                // This bar rule is also reached by parts that fell through the thimble branch.
                if(Config.ApplicationSettings.WaxupBottomAllowOnBarDesign && Config.ApplicationSettings.BarDesignModeForAnyReconstructionTypeAllowed)
                {
                    if (ToothPartTypeCollection.WaxupsAnatomicFirstIncludingMerged.Contains(this.PartType))
                    {
                        if (Teeth.Any(t => t[ToothPartType.Bar] != null))
                            return false; //= we assume that it is really a "substructure crossing bar teeth setup" and we also do NOT allow screw hole output for the merged objects -> these might be drill guides etc.
                    }
                }
                    
                return true; //Everything else (Bridge etc) is screw retained
            }
        }

        /// <summary>
        /// This is the per-tooth counterpart of IsScrewRetained. It looks only at the given tooth's
        /// implant and parts, but the Teeth.Count checks still count all teeth of this part. A null
        /// tooth throws.
        /// </summary>
        public bool IsScrewRetainedInTooth(Tooth t)
        {
            if (t == null)
                throw new ArgumentNullException();

            if (PartType == ToothPartType.Abutment || PartType == ToothPartType.AbutmentTop || PartType == ToothPartType.AbutmentEditInterface)
                return true;

            //Check if any implant is attached that is screw retained:
            if (!t.ImplantTypeIsScrewRetained)
                return false; //Not screw retained block at all

            //IMPORTANT: all "if" statements in here must make sure that PartType itself is not present in the outcome date (=model builder dta) -> screw hole metadata was applied and needs to get removed for these....

            //Is it an outcome object? then it is either a abutment or already ignored metadata => outputs as "normal" object
            if (ToothPartTypeCollection.ModelBuilderResults.Contains(this.PartType))
                return false;

            if (t[ToothPartType.ThimbleCrownBottom] != null)
            {
                // allowCut only changes the answer for thimble top parts, which return it further
                // down.
                bool allowCut = true;
                // This gate uses the below-thimble setting, not
                // BarDesignModeForAnyReconstructionTypeAllowed as in the later bar rule.
                if (Config.ApplicationSettings.WaxupBottomAllowOnBarDesign && Config.ApplicationSettings.WaxupBottomAllowOnBarDesignBelowThimbleSubstructure)
                {
                    //bar is involved
                    if (t[ToothPartType.Bar] != null)
                    {
                        //Substructures
                        if(ToothPartTypeCollection.BarPartsWithMerged.Contains(PartType))
                        {
                            // Bar parts return true before the ThimbleCrownBottom check below, so
                            // a bar tooth with a thimble bottom still keeps the hole.
                            return true; //Bar substructures always need to get cut by "SolidProcessor.RemoveScrewHoleMetaDataFromMergedBars" for example -> else prosthesis sections will have barrel with a hole (partial frames)
                        }

                        allowCut = false; //disallow waxup to be cut, but see the Parts-Which-Are-Involed-With-Bar-Reconstruction: They still need the bar hole cutting --> bar substructure
                    }
                }

                //It is a thimble substructure as a part of the tooth ->
                if (PartType == ToothPartType.ThimbleCrownBottom)
                    return false;

                //We assume to be in a situation where all teeth are thimble substructure and not other stuff. (but substructure crossing is detected further below)

                //First we need to check if we want to cut the screw hole with the merge result for the respective substructure part:

                if (PartType == ToothPartType.ThimbleCrown || PartType == ToothPartType.ThimbleCrownPreparation || (Teeth.Count == 1 && GetMeshData_Int("PrereducedToothIsPrereducedThimbleCrown").GetValueOrDefault(0) > 0))
                {
                    return allowCut; //Top substructure parts can have holes that get cut into them
                }

                //For the following parts, we do NOT want to cut the hole with whatever gets added into the substructure (by "Substructure crossing metadata" -> these objects simply get overwritten by EXOCAD and not anymore by dental base)
                if (ToothPartTypeCollection.MergedBridgesOrWaxupsOrPonticsOrTeethExcludingSubstructuresAndOtherAppliances.Contains(this.PartType))
                    return false;

                //What about all other object, which are not waxups or ponctics? (examples: prosthetic base or prosthetic upper...?)
                if (Teeth.Count == 1)
                {
                    if (ToothPartTypeCollection.AnatomicParts.Contains(PartType) || ToothPartTypeCollection.ReducedParts.Contains(PartType))
                    {
                        return false; //Waxup pieces are no subject for the metadata....
                    }
                }


                //Otherwise it is a situation where we can keep the screw holes....
                
            }
            
            // When the below-thimble setting is on, thimble related parts are excluded here as
            // well as waxups.
            if (Config.ApplicationSettings.WaxupBottomAllowOnBarDesign && Config.ApplicationSettings.BarDesignModeForAnyReconstructionTypeAllowed)
            {
                if (t[ToothPartType.Bar] != null)
                {
                    if ( ToothPartTypeCollection.WaxupsAnatomicFirstIncludingMerged.Contains(this.PartType) || 
                        (Config.ApplicationSettings.WaxupBottomAllowOnBarDesignBelowThimbleSubstructure && ToothPartTypeCollection.ThimbleCrownRelatedParts.Contains(PartType)) ) 
                        return false; //= we assume that it is really a "substructure crossing bar teeth setup" and we also do NOT allow screw hole output for the merged objects -> these might be drill guides etc.
                }
            }

            return true; //Everything else (Bridge etc) is screw retained
        }

        
        /// <summary>
        /// This can be true even when IsScrewRetained is false. It only needs a screw-retained or
        /// abutment implant plus one of the screw channel metadata flags.
        /// </summary>
        public bool IsScrewRetainedOrHasSuperStructureScrewHoleCutByMergeParts
        {
            get
            {
                if(IsScrewRetained)
                    return true;

                //Only a situation when implant is involved makes sense here (then screw channels are involved that can not be cut otherwhise (cut them with merge parts)
                if (!Teeth.Any(t => t.ImplantTypeIsScrewRetained || t.ImplantTypeHasAbutment ))
                    return false;

                // Missing metadata counts as 0, so only a positive value marks a cut channel.
                if (GetMeshData_Int("HasScrewChannelForPartAboveAbutment").GetValueOrDefault(0) > 0)
                    return true; //Caused by cut abutment channel even for this?

                if (PartType == ToothPartType.OverPressed)
                {
                    if (GetMeshData_Int("Overpress_CutOutScrewChannel").GetValueOrDefault(0) > 0)
                        return true; //Overpress cut at once...
                }

                return false;
            }
        }


        /// <summary>
        /// Only MergedBridgeSLM parts can be split. The mere presence of the tooth-A entry counts,
        /// even with value 0. Otherwise a stored splitter axis decides.
        /// </summary>
        public bool IsSplitBridge
        {
            get
            {
                if (PartType != ToothPartType.MergedBridgeSLM)
                    return false;

                if (GetMeshData_Int("BridgeSplitAppliedForToothA") != null)
                    return true;

                return GetMeshData_Direction("BridgeSplitterLastAxis", true) != null;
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
            return t != null && Teeth.Contains(t);
        }
        public bool IsInTeethAtLeastOnce(List<Tooth> teeth)
        {
            return teeth != null && Teeth.Intersect(teeth).FirstOrDefault() != null;
        }
        /// <summary>
        /// A tooth that is in this part matches at once. Teeth with an unknown IsLower count as
        /// lower, and so does t. If any tooth is lower, the part counts as lower, so a part
        /// spanning both jaws matches only lower teeth it does not contain.
        /// </summary>
        public bool IsInSameJaw(Tooth t)
        {
            if (t == null)
                return false;
            if (Teeth.Count == 0)
                return false;

            bool anyLower = false;
            foreach (Tooth tt in Teeth)
            {
                if (t == tt)
                    return true;
                if (tt.IsLower ?? true)
                    anyLower = true;
            }
            if ((t.IsLower ?? true) == anyLower)
                return true;
            return false;
        }
        bool DebugSaveMeshToFileAllowConfidentialCryptoOnly
        {
            get
            {
                if (Config.ApplicationSettings.AllowSaveFileForProductionForToothModelsAllowCryptoOnly)
                {
                    if (ToothPartTypeCollection.Pontics.Contains(PartType) || ToothPartTypeCollection.Adapted.Contains(PartType) || PartType == ToothPartType.MergedPontic || PartType == ToothPartType.ProstheticMonoblock || PartType == ToothPartType.ProstheticBaseWithTeeth)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Any one of the three conditions forces crypto-only output before the base rule is
        /// consulted.
        /// </summary>
        public override bool SaveMeshToFileAllowCryptoOnly
        {
            get
            {


                if (DebugSaveMeshToFileAllowConfidentialCryptoOnly)
                    return true;

                if (Config.ApplicationSettings.CryptoMeshOutputEnforce)
                    return true;

                // An unknown lock state (null) is treated as not locked.
                if (CrownGenerationToothPartInformation.IsLockedCrown(this) ?? false)
                    return true;

                return base.SaveMeshToFileAllowCryptoOnly;
            }
        }

        /// <summary>
        /// The master switch is checked first and locked crowns never qualify. Parts that are
        /// neither crypto-only nor confidential just follow Viewer.LCSDFASupported.
        /// </summary>
        public bool SaveFileForProductionConfidentialAllowSaveToLCSDFA
        {
            get
            {


                if (!Config.ApplicationSettings.AllowSaveFileForProductionLCSDFAAtAll)
                    return false; //Nothing is allowed in the first place

                if (CrownGenerationToothPartInformation.IsLockedCrown(this) ?? false)
                    return false;

                if (SaveMeshToFileAllowCryptoOnly || IsConfidential || this.DebugSaveMeshToFileAllowConfidentialCryptoOnly)
                {
                    if (PartType == ToothPartType.ProstheticMonoblock || PartType == ToothPartType.ProstheticBaseWithTeeth) {
                        //Fullenture monoblock: only if production settings => "general" prosthetic production is activated!
                        if (!Config.ApplicationSettings.AllowSaveFileForProductionForProstheticMonoblockModelsWithLCSDFA)
                            return false; //Only falls back to CryptoMesh - desired for FD Monoblock, too
                        else
                            return Viewer.LCSDFASupported;
                    }
                    else if (PartType == ToothPartType.ProstheticTooth || PartType == ToothPartType.ProstheticToothLibraryModel)
                    {
                        //Fullenture, single teeth: only if production settings => "general" prosthetic production is activated!
                        if (!Config.ApplicationSettings.AllowSaveFileForProductionForProstheticToothModelsWithLCSDFA)
                            return false; //Only falls back to CryptoMesh - desired for FD Monoblock, too
                        
                        // A prosthetic tooth that passes this and the checks below still ends at
                        // the final Viewer.LCSDFASupported return.
                        if (!Viewer.LCSDFASupported)
                            return false;

                        // With closed files for full dentures not allowed, any one of these
                        // metadata flags blocks LCSDFA output. The flag mask is 2|4|8 = 14, so a
                        // flags value of 1 passes (1 & 14 = 0) while 4 or 6 blocks. Absent values
                        // count as 0.
                        if (!Config.ApplicationSettings.SaveToothModelsClosedFileAllowedFullDenture)
                        {
                            //proshetic stand-alone case = security files enforced by special code!
                            ToothPart currSection = this;
                            if (currSection.GetMeshData_Int("IsConfidentialProstheticToothOnly").GetValueOrDefault(0) > 0 ||
                                currSection.GetMeshData_Int("IsConfidentialActivatedAllowOpenWhenNoisingVestibularSides").GetValueOrDefault(0) > 0 ||
                                currSection.GetMeshData_Int("IsConfidentialFullDentureOnly").GetValueOrDefault(0) > 0 ||
                                (currSection.GetMeshData_Int("IsConfidentialActivatedFlags").GetValueOrDefault(0) & (2 | 4 | 8)) != 0)  //type 1, 2, 3
                            {
                                return false; //Stand-alone prosthetic tooth is forced to be LCSDFA "closed/un-usable" => there is some MetaDataInfo that forces the close....
                            }
                        }
                    }
                    else
                    {
                        //Anatomic parts: 
                        if (!Config.ApplicationSettings.AllowSaveFileForProductionForToothModelsWithLCSDFA)
                            return false; //Only falls back to CryptoMesh - used for Fotones, not for Splints!!

                        return Viewer.LCSDFASupported;
                    }
                }
                return Viewer.LCSDFASupported;
            }
        }

        /// <summary>
        /// Locked crowns are true, and the open crypto file format is false, before any
        /// type-specific setting is looked at.
        /// </summary>
        public bool SaveFileForProductionDisabledForThisPartBecauseOfCryptoOnly
        {
            get
            {
                if (CrownGenerationToothPartInformation.IsLockedCrown(this) ?? false)
                    return true; //these lcc use cryptomesh anyway -> so no extra handling....

                if (SaveMeshToFileAllowCryptoOnly || IsConfidential || this.DebugSaveMeshToFileAllowConfidentialCryptoOnly)
                {
                    if (IsConfidential_IgnoreForMergingDueToOpenCryptoFileFormat)
                        return false;



                    if (PartType == ToothPartType.ProstheticMonoblock || PartType == ToothPartType.ProstheticBaseWithTeeth)
                    {
                        //Fullenture monoblock: only if production settings => "general" prosthetic production is activated!
                        if (!Config.ApplicationSettings.AllowSaveFileForProductionForProstheticMonoblockModelsWithLCSDFA)
                            return true; //CryptoMesh only - desired for FD Monoblock, too
                    }
                    else if (PartType == ToothPartType.ProstheticTooth || PartType == ToothPartType.ProstheticToothLibraryModel)
                    {
                        //Fullenture, single teeth: only if production settings => "general" prosthetic production is activated!
                        if (!Config.ApplicationSettings.AllowSaveFileForProductionForProstheticToothModelsWithLCSDFA)
                            return true; //CryptoMesh only - desired for FD Monoblock, too
                    }
                    else if (ToothPartTypeCollection.Pontics.Contains(PartType) || ToothPartTypeCollection.Adapted.Contains(PartType))
                    {
                        //Anatomic parts:
                        if (!Config.ApplicationSettings.AllowSaveFileForProductionForToothModelsWithLCSDFA)
                            return true; //CryptoMesh only - used for Fotones or splints with all modes so far....
                    }

                    // With no crypto mesh extension configured, the part stays exportable only if
                    // LCSDFA output is allowed.
                    if (string.IsNullOrEmpty(Config.ApplicationSettings.CryptoMeshSaveExtension))
                    {
                        if (!SaveFileForProductionConfidentialAllowSaveToLCSDFA)
                            return true;
                    }
                }
                return false;
            }

        }

        /// <summary>
        /// Checks run in sequence. First the global switch, then locked crowns, then the prosthetic
        /// tooth rules, the merge check for the adapted base and the blank alignment licence.
        /// Adapted parts are then released, and crypto status is checked last.
        /// </summary>
        public bool SaveFileForProductionDisabledForThisPart
        {
            get
            {

                if (Config.ApplicationSettings.SaveFileToProductionDisabled)
                    return true; //Debugging!

                if (CrownGenerationToothPartInformation.IsLockedCrown(this) ?? false)
                    return true; //no export for LCC because of encryption issues....

                if (PartType == ToothPartType.ProstheticTooth)
                {
                    //IMPORTANT: We just CAN USE LCSDFA, which is really good for prosthesis workflow:  
                    if (IsConfidential && !SaveFileForProductionConfidentialAllowSaveToLCSDFA && !IsConfidential_IgnoreForMergingDueToOpenCryptoFileFormat)
                        return true; //Object not writable in currently LicenseMode for current license state

                    if (Config.ApplicationSettings.TotalProsthesisDisableOutputOfTeethInMergePartsInProstheticBaseWithTeethWorkflow)
                    {
                        if (ProstheticToothSet.IsProstheticBaseWithTeethProtheticMonoblockConfigurationMode(this) == true)
                        {
                            return true; //disable protheitc merge block for this mode (custome request)
                        }
                    }
                    // Null means the parameter is unset, so whether the tooth must be milled or
                    // printed decides. True disables output, and false falls through to the later
                    // checks.
                    var disableSpecificMergeOutput = GetCombinedNullableParameterForAllTeeth(ConstructionParam.FullDentureDisableOutputOfTeethInMergeParts, Config.ApplicationSettings.TotalProsthesisDisableOutputOfTeethInMergeParts);
                    if (disableSpecificMergeOutput == null)
                    {
                        if (ProstheticToothSet.ProstheticToothNeedsToBeMilledOrPrinted(this) == false)
                        {
                            return true;//closed model for fotones....yes crypto is still allowed...
                        }
                    }
                    else if( (bool)disableSpecificMergeOutput == true)
                    {
                        return true;
                    }
                    
                }


                if (PartType == ToothPartType.AdaptedProstheticBase && Config.ApplicationSettings.TotalProsthesisDisableProstheticBaseProductionWhenMergedMetaDataDoesNotExist)
                {
                    // Merged part objects store their own type as the first sub-object type. A
                    // missing or different value means the part did not come from a merge.
                    if (GetMeshData_String("SubObject_TypeString_0") != PartType.ToString())
                    {
                        //we can assume this  inputted part was no result of a merge, because the merged-parts-objects always have this info...
                        return true;
                    }
                }

                if (PartType == ToothPartType.AdaptedProstheticBase || PartType == ToothPartType.ProstheticMonoblock || PartType == ToothPartType.ProstheticBaseWithTeeth)
                {
                    // Without a tooth, the blank alignment licence check is skipped.
                    if(Tooth != null)
                    {
                        // ! here we want to match the Jaw.PrefixTypeUpperJaw / Jaw.PrefixTypeLowerJaw for being able to load the prcoduction blank alignment sets of the current jaw...
                        // > if this path gives a valid model (>0 datura) => license = DFA is required
                        ToothPart pba = ProstheticToothPreset.ProductionBlankAlignment.GetProstheticProductionBlankAlignmentObject(Tooth.Jaw, IsUpper ?? false); 
                        // A licence is needed only when an alignment object with triangles exists
                        // for this jaw. IsUpper being null, meaning both jaws or unknown, asks for
                        // the lower jaw set.
                        if (pba != null && pba.TriangleCount > 0)
                        {
                            // "!= true" means an unknown licence state also disables output.
                            if (ProstheticToothPreset.ProductionBlankAlignment.IsProductionBlankAlignmentAllowedByLicense(true) != true)
                                return true; //not allowed! P.218 !
                        }
                    }
                }



                //-----------------------------
                //Determine crypto-disable-status -> must be last because of crypto exceptions
                if (ToothPartTypeCollection.Adapted.Contains(PartType))
                    return false; //Adapted parts have a crunchy mesh part that we want to allow always in Eph....
                if (this.SaveFileForProductionDisabledForThisPartBecauseOfCryptoOnly)
                    return true;

                return false;
            }
        }



        /// <summary>
        /// Colours are saved only when all of these hold: scan colour transfer is on, the part is a
        /// model builder result, it has colouring, and a coloured output extension is set.
        /// </summary>
        public bool SaveFileForProductionShouldSaveColorData
        {
            get
            {
                if (Config.ApplicationSettings.ModelCreatorTransferScanColors && ToothPartTypeCollection.ModelBuilderResultsOfReallyAllTypesIncludingStudyModelAndDigitalWaxupEtc.Contains(PartType))
                {
                    if (this.HasVertexColoringLike2DTexture || this.Show2DTexturing != null)
                    {
                        //only save colored model if the respective property is set
                        if (!string.IsNullOrWhiteSpace(Config.ApplicationSettings.DefaultSaveExtensionForColoredProductionData))
                            return true;
                    }
                }

                return false;
            }

        }
    }
}
