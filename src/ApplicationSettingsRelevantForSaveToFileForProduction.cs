/*
 * Captures the application settings that affect production file output as a snapshot and decides
 * whether a change between two snapshots requires the parts to be saved to production again. Every
 * public field is filled from Config.ApplicationSettings when an instance is constructed, so a new
 * instance reflects the settings at that moment. Current builds a fresh snapshot on each read and
 * compares it with the cached one through
 * IsSaveToProductionCallRequiredBeforeWritingConstructionInfoForExistingSavedParts, with no tooth
 * part given. It replaces the cache only when a relevant difference is found and otherwise hands
 * back the cached instance. The comparison can also be narrowed to the settings that apply to one
 * ToothPart.
 */
using DentalConfig;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvreNor
{
    [Serializable()]
    [welnodor.GenerateXmlSerializerIncludeAttribute()]
    public class ApplicationSettingsRelevantForSaveToFileForProduction
    {
        /// <summary>
        /// Copied into OutputVersionNumber of every new snapshot, and a snapshot compares as
        /// needing a new save when old carries a lower number. This field must stay declared above
        /// _CurrentLast, because static field initializers run in textual order and the instance
        /// built for _CurrentLast would otherwise read 0.
        /// </summary>
        private static int _CurrentOutputVersionNumber = 1;

        public static ApplicationSettingsRelevantForSaveToFileForProduction Current
        {
            // Callers get the same instance for as long as no compared setting changes, so
            // comparing two reads of Current by reference shows whether a compared setting moved
            // in between.
            get
            {
                ApplicationSettingsRelevantForSaveToFileForProduction result = new ApplicationSettingsRelevantForSaveToFileForProduction();
                // The cached snapshot is the receiver and the new one is passed as old. With tp
                // null every part-type group of checks runs. Settings the method never compares,
                // such as the mesh reduction values or
                // SaveToFileForProductionAlsoOuterShellsOnRemoveParam, never cause a new instance
                // here.
                if (_CurrentLast == null || _CurrentLast.IsSaveToProductionCallRequiredBeforeWritingConstructionInfoForExistingSavedParts(tp: null, result))
                {
                    _CurrentLast = result;
                    return result;
                }
                return _CurrentLast;
            }
        }

        /// <summary>
        /// Starts as a snapshot of the settings taken at type initialization, and Current replaces
        /// it whenever a newer snapshot differs in a compared setting.
        /// </summary>
        private static ApplicationSettingsRelevantForSaveToFileForProduction _CurrentLast = new ApplicationSettingsRelevantForSaveToFileForProduction();

        public int OutputVersionNumber = _CurrentOutputVersionNumber;

        public double? SaveToFileForProductionMeshReduction = Config.ApplicationSettings.SaveToFileForProductionMeshReduction;

        public double? SaveToFileForProductionMeshReductionBarOrAbutments = Config.ApplicationSettings.SaveToFileForProductionMeshReductionBarOrAbutments;

        public double? SaveToFileForProductionMeshReductionProvisionalCrown = Config.ApplicationSettings.SaveToFileForProductionMeshReductionProvisionalCrown;

        public double? SaveToFileForProductionMeshReductionModel = Config.ApplicationSettings.SaveToFileForProductionMeshReductionModel;

        public bool ModelBuilderSaveModelRelativeToLibraryBasePlate = Config.ApplicationSettings.ModelBuilderSaveModelRelativeToLibraryBasePlate;

        public bool SaveAbutmentClosedSTLFile = Config.ApplicationSettings.SaveAbutmentClosedSTLFile;

        /// <summary>
        /// The file name is kept only while the closed STL option is on and is null otherwise, so a
        /// name left in the settings for a disabled option is not carried into the snapshot.
        /// </summary>
        public string SaveAbutmentClosedSTLFileName = Config.ApplicationSettings.SaveAbutmentClosedSTLFile ? Config.ApplicationSettings.SaveAbutmentClosedSTLFileName : null;

        public bool SaveToFileForProductionAlsoSeparateScrewChannel = Config.ApplicationSettings.SaveToFileForProductionAlsoSeparateScrewChannel;

        public bool SaveToFileForProductionAlsoOuterShellsOnImplants = Config.ApplicationSettings.SaveToFileForProductionAlsoOuterShellsOnImplants;

        public int SaveToFileForProductionAlsoOuterShellsOnRemoveParam = Config.ApplicationSettings.SaveToFileForProductionAlsoOuterShellsOnRemoveParam;

        public bool SaveToFileForProductionExportAnatomicFeatureLabelsToSTL = Config.ApplicationSettings.SaveToFileForProductionExportAnatomicFeatureLabelsToSTL;

        public bool SaveAbutmentScrewHolePlaneCutSTL = Config.ApplicationSettings.SaveAbutmentScrewHolePlaneCutSTL;

        public string SaveAbutmentScrewHolePlaneCutSTLFileName = Config.ApplicationSettings.SaveAbutmentScrewHolePlaneCutSTL ? Config.ApplicationSettings.SaveAbutmentScrewHolePlaneCutSTLFileName : null;

        /// <summary>
        /// NaN marks the distance as unused while the plane cut is off. The comparison treats two
        /// NaN values as equal.
        /// </summary>
        public double SaveAbutmentScrewHolePlaneCutDistance = Config.ApplicationSettings.SaveAbutmentScrewHolePlaneCutSTL ? Config.ApplicationSettings.SaveAbutmentScrewHolePlaneCutDistance : double.NaN;

        public bool RotateRestorationsToZAxis = Config.ApplicationSettings.RotateRestorationsToZAxis;

        public bool RotateAbutmentsToZAxis = Config.ApplicationSettings.RotateAbutmentsToZAxis;

        public bool? RotateNothingToZAxisIfPartialFrameworkReconstructionTypeExists = Config.ApplicationSettings.RotateNothingToZAxisIfPartialFrameworkReconstructionTypeExists;

        public bool? RotateNothingToZAxis = Config.ApplicationSettings.RotateNothingToZAxis;

        public bool RotateAbutmentsToImplantLibrary = Config.ApplicationSettings.RotateAbutmentsToImplantLibrary;

        public bool RotateAbutmentsToSecondaryAxis = Config.ApplicationSettings.RotateAbutmentsToSecondaryAxis;

        public bool RotateTelescopesToSecondaryAxis = Config.ApplicationSettings.RotateTelescopesToSecondaryAxis;

        public bool? RotateTelescopesToSecondaryAxisButNotTelescopeBridges = Config.ApplicationSettings.RotateTelescopesToSecondaryAxisButNotTelescopeBridges;

        public double RotateAbutmentsToImplantLibraryPostRotationAngleX = Config.ApplicationSettings.RotateAbutmentsToImplantLibraryPostRotationAngleX;

        public double RotateAbutmentsToImplantLibraryPostRotationAngleY = Config.ApplicationSettings.RotateAbutmentsToImplantLibraryPostRotationAngleY;

        public double RotateAbutmentsToImplantLibraryPostRotationAngleZ = Config.ApplicationSettings.RotateAbutmentsToImplantLibraryPostRotationAngleZ;

        /// <summary>
        /// Stored as an int cast from the setting, so the comparison works on the numeric value.
        /// </summary>
        public int RotateRestorationsToLongestAxis = (int)Config.ApplicationSettings.RotateRestorationsToLongestAxis;

        public int RotateRestorationsToDentalMidline = (int)Config.ApplicationSettings.RotateRestorationsToDentalMidline;

        public bool RotateRestorationsToZAxisUndoScanDataOrientationIfDisabled = Config.ApplicationSettings.RotateRestorationsToZAxisUndoScanDataOrientationIfDisabled;

        public bool? RotateDentureTeethToZAxisDisabled = Config.ApplicationSettings.RotateDentureTeethToZAxisDisabled;

        public bool? RotateDentureBaseToZAxisDisabled = Config.ApplicationSettings.RotateDentureBaseToZAxisDisabled;

        public bool? RotateDentureTeethToDentureBase = Config.ApplicationSettings.RotateDentureTeethToDentureBase;

        public bool? RotateDentureToZAxisUpsideDown = Config.ApplicationSettings.RotateDentureToZAxisUpsideDown;

        public bool? SurgicalGuideRotateOutputToZAxis = Config.ApplicationSettings.SurgicalGuideRotateOutputToZAxis;

        public bool MoveRestorationsToOrigin = Config.ApplicationSettings.MoveRestorationsToOrigin;

        public int? AngulatedScrewChannelTypeOverrideConstructionParam = Config.ApplicationSettings.AngulatedScrewChannelTypeOverrideConstructionParam;

        public int? AngulatedScrewChannelTypeDefaultConstructionParam = Config.ApplicationSettings.AngulatedScrewChannelTypeDefaultConstructionParam;

        public bool? ImplantCloseHoles = Config.ApplicationSettings.ImplantCloseHoles;

        public int? ImplantCloseHolesAlgorithmType = Config.ApplicationSettings.ImplantCloseHolesAlgorithmType;

        public bool? ImplantCloseHoleAlgorithmTypeSwitchTypeTwoToThree = Config.ApplicationSettings.ImplantCloseHoleAlgorithmTypeSwitchTypeTwoToThree;

        /// <summary>
        /// Returns true as soon as one compared setting differs between this snapshot and old, so
        /// the answer is the OR of all checks and their order only affects how early it returns. tp
        /// narrows which groups apply. When tp is null every group runs; otherwise the model
        /// builder, abutment, denture and surgical guide settings are compared only for matching
        /// part types, while the restoration rotation, telescope, origin and version checks run for
        /// any part. A null old always yields false.
        /// </summary>
        public bool IsSaveToProductionCallRequiredBeforeWritingConstructionInfoForExistingSavedParts(ToothPart tp, ApplicationSettingsRelevantForSaveToFileForProduction old)
        {
            if (old != null)
            {
                // An old snapshot with a lower output version always needs a new save, whatever
                // its settings. Two snapshots made from the same _CurrentOutputVersionNumber never
                // trigger here.
                if (old.OutputVersionNumber < OutputVersionNumber)
                {
                    return true;
                }

                if (tp == null || ToothPartTypeCollection.ModelBuilderResults.Contains(tp.PartType))
                {
                    if (ModelBuilderSaveModelRelativeToLibraryBasePlate != old.ModelBuilderSaveModelRelativeToLibraryBasePlate)
                    {
                        return true;
                    }
                }

                // Abutment output settings apply to abutments, abutment tops, screw-retained
                // parts, and parts whose tooth has an AbutmentBottom while its implant type has no
                // abutment. tp.Tooth is checked for null before it is indexed.
                if (tp == null || tp.PartType == ToothPartType.Abutment || tp.IsScrewRetained || tp.PartType == ToothPartType.AbutmentTop || (tp.Tooth != null && tp.Tooth[ToothPartType.AbutmentBottom] != null && !tp.Tooth.ImplantTypeHasAbutment))
                {
                    if (SaveAbutmentClosedSTLFile != old.SaveAbutmentClosedSTLFile)
                    {
                        return true;
                    }

                    // The name matters only while the closed STL file is written. When the option
                    // is off in this snapshot, a different name is ignored.
                    if (SaveAbutmentClosedSTLFile && !string.Equals(SaveAbutmentClosedSTLFileName, old.SaveAbutmentClosedSTLFileName))
                    {
                        return true;
                    }

                    if (SaveToFileForProductionAlsoSeparateScrewChannel != old.SaveToFileForProductionAlsoSeparateScrewChannel)
                    {
                        return true;
                    }

                    if (SaveToFileForProductionAlsoOuterShellsOnImplants != old.SaveToFileForProductionAlsoOuterShellsOnImplants)
                    {
                        return true;
                    }

                    if (SaveToFileForProductionExportAnatomicFeatureLabelsToSTL != old.SaveToFileForProductionExportAnatomicFeatureLabelsToSTL)
                    {
                        return true;
                    }

                    if (SaveAbutmentScrewHolePlaneCutSTL != old.SaveAbutmentScrewHolePlaneCutSTL)
                    {
                        return true;
                    }

                    // Plain != is always true for NaN, so without this branch two snapshots that
                    // both hold NaN would always report a change. Example: this NaN and old NaN
                    // gives no change, this NaN and old 0.5 gives true, and this 0.5 and old NaN
                    // gives true through the else branch.
                    if (SaveAbutmentScrewHolePlaneCutSTL)
                    {
                        if (double.IsNaN(SaveAbutmentScrewHolePlaneCutDistance))
                        {
                            if (!double.IsNaN(old.SaveAbutmentScrewHolePlaneCutDistance))
                            {
                                return true;
                            }
                        }
                        else if (SaveAbutmentScrewHolePlaneCutDistance != old.SaveAbutmentScrewHolePlaneCutDistance)
                        {
                            return true;
                        }
                    }

                    if (RotateAbutmentsToZAxis != old.RotateAbutmentsToZAxis)
                    {
                        return true;
                    }

                    if (RotateAbutmentsToImplantLibrary != old.RotateAbutmentsToImplantLibrary)
                    {
                        return true;
                    }

                    if (RotateAbutmentsToSecondaryAxis != old.RotateAbutmentsToSecondaryAxis)
                    {
                        return true;
                    }

                    if (RotateAbutmentsToImplantLibraryPostRotationAngleX != old.RotateAbutmentsToImplantLibraryPostRotationAngleX)
                    {
                        return true;
                    }

                    if (RotateAbutmentsToImplantLibraryPostRotationAngleY != old.RotateAbutmentsToImplantLibraryPostRotationAngleY)
                    {
                        return true;
                    }

                    if (RotateAbutmentsToImplantLibraryPostRotationAngleZ != old.RotateAbutmentsToImplantLibraryPostRotationAngleZ)
                    {
                        return true;
                    }

                    int? num = AngulatedScrewChannelTypeOverrideConstructionParam;
                    int? num2 = old.AngulatedScrewChannelTypeOverrideConstructionParam;
                    // This is a lifted comparison of two int? values, which differ if exactly one
                    // is null or both hold different numbers. Null and 0 count as different,
                    // because HasValue differs even though GetValueOrDefault gives 0 for both.
                    if (num.GetValueOrDefault() != num2.GetValueOrDefault() || num.HasValue != num2.HasValue)
                    {
                        return true;
                    }

                    int? num3 = AngulatedScrewChannelTypeDefaultConstructionParam;
                    num = old.AngulatedScrewChannelTypeDefaultConstructionParam;
                    if (num3.GetValueOrDefault() != num.GetValueOrDefault() || num3.HasValue != num.HasValue)
                    {
                        return true;
                    }

                    // The close-holes settings are compared only when old has a value, so a null
                    // in old never triggers a new save. The reverse still counts: old false
                    // against a null in this snapshot compares false with null and returns true.
                    if (old.ImplantCloseHoles.HasValue)
                    {
                        bool? flag = old.ImplantCloseHoles.Value;
                        bool? flag2 = ImplantCloseHoles;
                        if (flag != flag2)
                        {
                            return true;
                        }
                    }

                    if (old.ImplantCloseHolesAlgorithmType.HasValue)
                    {
                        int? num4 = old.ImplantCloseHolesAlgorithmType.Value;
                        num = ImplantCloseHolesAlgorithmType;
                        if (num4.GetValueOrDefault() != num.GetValueOrDefault() || num4.HasValue != num.HasValue)
                        {
                            return true;
                        }
                    }

                    if (old.ImplantCloseHoleAlgorithmTypeSwitchTypeTwoToThree.HasValue)
                    {
                        bool? flag3 = old.ImplantCloseHoleAlgorithmTypeSwitchTypeTwoToThree.Value;
                        bool? flag2 = ImplantCloseHoleAlgorithmTypeSwitchTypeTwoToThree;
                        if (flag3 != flag2)
                        {
                            return true;
                        }
                    }
                }

                // Restoration rotation to the Z axis is compared for every part type, not only
                // inside a part-type group.
                if (RotateRestorationsToZAxis != old.RotateRestorationsToZAxis)
                {
                    return true;
                }

                // Denture orientation settings apply only to merged full denture parts. These
                // checks also run when tp is null.
                if (tp == null || ToothPartTypeCollection.MergedFullDentureParts.Contains(tp.PartType))
                {
                    if (old.RotateDentureTeethToZAxisDisabled.HasValue)
                    {
                        bool? flag = old.RotateDentureTeethToZAxisDisabled.Value;
                        bool? flag2 = RotateDentureTeethToZAxisDisabled;
                        if (flag != flag2)
                        {
                            return true;
                        }
                    }

                    if (old.RotateDentureBaseToZAxisDisabled.HasValue)
                    {
                        bool? flag = old.RotateDentureBaseToZAxisDisabled.Value;
                        bool? flag2 = RotateDentureBaseToZAxisDisabled;
                        if (flag != flag2)
                        {
                            return true;
                        }
                    }

                    if (old.RotateDentureTeethToDentureBase.HasValue)
                    {
                        bool? flag = old.RotateDentureTeethToDentureBase.Value;
                        bool? flag2 = RotateDentureTeethToDentureBase;
                        if (flag != flag2)
                        {
                            return true;
                        }
                    }

                    if (old.RotateDentureToZAxisUpsideDown.HasValue)
                    {
                        bool? flag = old.RotateDentureToZAxisUpsideDown.Value;
                        bool? flag2 = RotateDentureToZAxisUpsideDown;
                        if (flag != flag2)
                        {
                            return true;
                        }
                    }
                }

                if (RotateTelescopesToSecondaryAxis != old.RotateTelescopesToSecondaryAxis)
                {
                    return true;
                }

                // The bridge exception is compared only while telescopes are rotated to the
                // secondary axis and old holds a value. A null in this snapshot against a value in
                // old still counts as a change.
                if (RotateTelescopesToSecondaryAxis && old.RotateTelescopesToSecondaryAxisButNotTelescopeBridges.HasValue)
                {
                    bool? flag = RotateTelescopesToSecondaryAxisButNotTelescopeBridges;
                    bool? flag2 = old.RotateTelescopesToSecondaryAxisButNotTelescopeBridges;
                    if (flag != flag2)
                    {
                        return true;
                    }
                }

                // A missing value counts as false on both sides, so null and false are treated as
                // the same setting.
                if (RotateNothingToZAxis.GetValueOrDefault(defaultValue: false) != old.RotateNothingToZAxis.GetValueOrDefault(defaultValue: false))
                {
                    return true;
                }

                // Here a missing value counts as true, so null and true match. A difference
                // matters only when tp is null or one of tp's teeth uses the PartialFramework
                // reconstruction type. Because of the short-circuit &&, the Any scan runs only
                // when the values already differ.
                if (RotateNothingToZAxisIfPartialFrameworkReconstructionTypeExists.GetValueOrDefault(defaultValue: true) != old.RotateNothingToZAxisIfPartialFrameworkReconstructionTypeExists.GetValueOrDefault(defaultValue: true) && (tp == null || tp.Teeth.Any((Tooth t) => t.ReconstructionType == ReconstructionType.PartialFramework)))
                {
                    return true;
                }

                if (RotateRestorationsToLongestAxis != old.RotateRestorationsToLongestAxis)
                {
                    return true;
                }

                if (RotateRestorationsToDentalMidline != old.RotateRestorationsToDentalMidline)
                {
                    return true;
                }

                if (RotateRestorationsToZAxisUndoScanDataOrientationIfDisabled != old.RotateRestorationsToZAxisUndoScanDataOrientationIfDisabled)
                {
                    return true;
                }

                if (MoveRestorationsToOrigin != old.MoveRestorationsToOrigin)
                {
                    return true;
                }

                // The surgical guide output orientation is checked for merged surgical and
                // fixation guides and when tp is null, and the comparison includes null.
                if (tp == null || tp.PartType == ToothPartType.MergedSurgicalGuide || tp.PartType == ToothPartType.MergedFixationGuide)
                {
                    bool? flag = old.SurgicalGuideRotateOutputToZAxis;
                    bool? flag2 = SurgicalGuideRotateOutputToZAxis;
                    if (flag != flag2)
                    {
                        return true;
                    }
                }
            }

            // Reached when old is null or when no compared setting differs.
            return false;
        }
    }
}
