/*
 * Post-processes a treatment just read from a project file, copies per-tooth material and color
 * data onto a tooth model, and loads XML that may be stored plain or as an encrypted blob. The
 * first method walks treatment.Teeth in several passes. It rewrites reconstruction types, implant
 * types and construction parameters in place, then sorts unknown parameters into a fatal list and
 * the caller's warning builder, returning false when loading must stop. The material method
 * changes both sides: colors recovered from material strings are written back into the source
 * tooth's color fields. Behavior toggles come from Config.ApplicationSettings, read on each call.
 */
using DentalBaseDotNet.DataTypes;
using DentalConfig.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace EvreNor
{
    public partial class PritaTrajectImporter {
        /// <summary>
        /// Returns true when the treatment may be used and false when a fatal problem was found;
        /// the treatment is changed in place either way. hideAnyOutputForBackgroundReading
        /// suppresses session events and message boxes. Non-fatal unknown parameters are appended
        /// to strUnkownParametersWarnOnly, which the caller owns and which is never cleared here.
        /// The passes run in a fixed order, and later passes see types rewritten by earlier ones;
        /// for example, a ProstheticToothDuplicateDenture tooth becomes ProstheticTooth before the
        /// bridge-bottom check in the same iteration.
        /// </summary>
        public static bool PritaTrajectFileApplyChangesRightAfterReadingAfterRegulatoryMarketCheck(ProjectFileXML.Treatment treatment,
            System.Text.StringBuilder strUnkownParametersWarnOnly,
            string projectFile,
            string ProductName,
            bool hideAnyOutputForBackgroundReading = false)
        {
            // The three filters are built lazily, at most once per call, from configured patterns
            // and only when an unknown parameter reaches them, so an invalid pattern throws only
            // if such a parameter exists.
            Regex unknownConstructionParamsIgnoreRegEx = null;
            Regex unknownConstructionParamsAlwaysErrorRegEx = null;
            Regex unknownConstructionParamsWarnOnlyRegEx = null;
            
            // When the setting is on, every AnatomicInlay tooth is relabeled Veneer before any
            // other pass looks at the type.
            if (Config.ApplicationSettings.LoadInlaysAsVeneer)
            {
                foreach (var pt in treatment.Teeth)
                {
                    if (pt.ReconstructionType == ReconstructionType.AnatomicInlay)
                    {
                        pt.ReconstructionType = ReconstructionType.Veneer;
                    }
                }
            }
            foreach (var pt in treatment.Teeth)
            {
                // Any setting value other than the two handled leaves the type as MockupTooth, but
                // the cut-mode parameter below is still forced for every mockup tooth, because it
                // sits inside this outer check rather than in the branches.
                if (pt.ReconstructionType == ReconstructionType.MockupTooth)
                {
                    if (Config.ApplicationSettings.MockupToothChangeReconstructionTypeOnLoad == 1) // Attention! Magic Constant! 1 means change reconstruction type to pontic
                    {
                        pt.ReconstructionType = ReconstructionType.AnatomicPontic;
                        if (!hideAnyOutputForBackgroundReading)
                        {
                            DentalConfig.ErrorReporting.AddSessionEvent("PritaTrajectReconstructionTypeMockupToothSwitchedToAnatomicPontic(ToothNumber=" + pt.Number + ")");
                        }
                    }
                    else if (Config.ApplicationSettings.MockupToothChangeReconstructionTypeOnLoad == 2) // Attention! Magic Constant! 2 means change reconstruction type to waxup pontic
                    {
                        pt.ReconstructionType = ReconstructionType.WaxupPontic;
                        if (!hideAnyOutputForBackgroundReading)
                        {
                            DentalConfig.ErrorReporting.AddSessionEvent("PritaTrajectReconstructionTypeMockupToothSwitchedToWaxupPontic(ToothNumber=" + pt.Number + ")");
                        }
                        // Only the waxup pontic branch clears SeparateWaxupScan; the anatomic
                        // pontic branch leaves it as read.
                        pt.SeparateWaxupScan = false;
                    }

                    // Reuses the first matching parameter or appends a new one; if the file holds
                    // duplicates, only the first is overwritten.
                    var ConstructionParamAdaptToGingivaHardDirectCutModePWords = pt.Parameters.FirstOrDefault(p => p.Type == ConstructionParam.AdaptToGingivaHardDirectCutMode);

                    if (ConstructionParamAdaptToGingivaHardDirectCutModePWords == null)
                    {
                        ConstructionParamAdaptToGingivaHardDirectCutModePWords = new ProjectFileXML.Parameter();
                        ConstructionParamAdaptToGingivaHardDirectCutModePWords.Type = ConstructionParam.AdaptToGingivaHardDirectCutMode;
                        pt.Parameters.Add(ConstructionParamAdaptToGingivaHardDirectCutModePWords);
                    }
                    ConstructionParamAdaptToGingivaHardDirectCutModePWords.Value = 1; // Attention! Magic Constant! 1 means True
                }
            }

            foreach (var pt in treatment.Teeth)
            {
                // A bite splint tooth with a BiteSplintToothMode parameter may be retyped; a
                // missing parameter or a NaN, zero or negative value leaves it a BiteSplint.
                if (pt.ReconstructionType == ReconstructionType.BiteSplint)
                {
                    var BiteSplintToothModePWords = pt.Parameters.FirstOrDefault(p => p.Type == ConstructionParam.BiteSplintToothMode);
                    if (BiteSplintToothModePWords != null)
                    {
                        double BiteSplintToothModePWordsDouble = BiteSplintToothModePWords.Value;
                        if (!Double.IsNaN(BiteSplintToothModePWordsDouble) && BiteSplintToothModePWordsDouble > 0)
                        {
                            // Rounds before casting, so 2.4 becomes mode 2 and 2.6 becomes 3; a
                            // value such as 0.3 passes the > 0 check but rounds to 0, which the
                            // next test then skips.
                            BiteSplintToothMode current_BiteSplintToothMode = (BiteSplintToothMode)((int)Math.Round(BiteSplintToothModePWordsDouble));

                            // Mode BiteSplint and a rounded zero keep the type; Gap and Tooth map
                            // to their own reconstruction types, and any other mode is treated as
                            // a parse error.
                            if (current_BiteSplintToothMode != BiteSplintToothMode.BiteSplint && (int)current_BiteSplintToothMode != 0)
                            {
                                if (current_BiteSplintToothMode == BiteSplintToothMode.BiteSplintGap)
                                {
                                    pt.ReconstructionType = ReconstructionType.BiteSplintGap;
                                    if (!hideAnyOutputForBackgroundReading)
                                    {
                                        DentalConfig.ErrorReporting.AddSessionEvent("PritaTrajectReconstructionTypeBiteSplintToothModeSwitchedToBiteSplintGap(ToothNumber=" + pt.Number + ")");
                                    }
                                }
                                else if (current_BiteSplintToothMode == BiteSplintToothMode.BiteSplintTooth)
                                {
                                    pt.ReconstructionType = ReconstructionType.BiteSplintTooth;
                                    if (!hideAnyOutputForBackgroundReading)
                                    {
                                        DentalConfig.ErrorReporting.AddSessionEvent("PritaTrajectReconstructionTypeBiteSplintToothModeSwitchedToBiteSplintTooth(ToothNumber=" + pt.Number + ")");
                                    }
                                }
                                else
                                {
                                    if (!hideAnyOutputForBackgroundReading)
                                    {
#pragma warning disable CS0612 // Typ oder Element ist veraltet
                                        DentalConfig.ErrorReporting.AddSessionEvent("PritaTrajectReconstructionTypeUnknownDueToParseError(ReconstructionType=" + pt.ReconstructionTypeForXmlDeserialization + ", ToothNumber=" + pt.Number + ", BiteSplintToothMode=" + current_BiteSplintToothMode + ")");
#pragma warning restore CS0612 // Typ oder Element ist veraltet
                                    }
                                    if (!hideAnyOutputForBackgroundReading)
                                    {
                                        DentalConfig.SolverenMessageBox.Show(
                                        DentalConfig.ConfigBase.Translation.StringFormat("PritaTrajectIncompatibleProjectFile",
                                            projectFile,
                                            ProductName,
#pragma warning disable CS0612 // Typ oder Element ist veraltet
                                            DentalConfig.ConfigBase.Translation.StringFormat("ErrorUnknownReconstructionType",
                                            pt.ReconstructionTypeForXmlDeserialization + ", BiteSplintToothMode=" + current_BiteSplintToothMode + ") (PritaTrajectUnknownReconstructionType:" + pt.ReconstructionTypeForXmlDeserialization + ")"
#pragma warning restore CS0612 // Typ oder Element ist veraltet
                                            )),
                                        DentalConfig.ConfigBase.Translation["PritaTrajectIncompatibleProjectFile.Title"],
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Error);
                                        // This return sits inside the output check, so during
                                        // background reading an unrecognized mode is neither
                                        // reported nor fatal, and the tooth stays BiteSplint.
                                        return false;
                                    }
                                }
                            }
                        }


                    }
                }
            }
            foreach (var pt in treatment.Teeth)
            {
                // ProstheticToothDuplicateDenture is folded into ProstheticTooth, with the denture
                // mode kept as a parameter of at least 1: NaN or 0.5 becomes 1, while 3 is kept.
                if (pt.ReconstructionType == ReconstructionType.ProstheticToothDuplicateDenture)
                {
                    var DuplicateDentureModePWords = pt.Parameters.FirstOrDefault(p => p.Type == ConstructionParam.DuplicateDentureMode);
                    if (DuplicateDentureModePWords != null)
                    {
                        if (Double.IsNaN(DuplicateDentureModePWords.Value) || DuplicateDentureModePWords.Value < 1) // Attention! Magic Constant
                        {
                            DuplicateDentureModePWords.Value = 1; // Attention! Magic Constant
                        }
                    }
                    else
                    {
                        pt.Parameters.Add(new ProjectFileXML.Parameter
                        {
                            Type = ConstructionParam.DuplicateDentureMode,
                            Value = 1, // Attention! Magic Constant
                        });
                    }

                    // Set after the parameter fix-up so the ProstheticTooth check just below also
                    // applies to this tooth in the same iteration.
                    pt.ReconstructionType = ReconstructionType.ProstheticTooth;
                }
                if (pt.ReconstructionType == ReconstructionType.ProstheticTooth && Config.ApplicationSettings.TotalProsthesisProstheticBridgeBottomGenerationAllowed)// Attention! Magic Constant
                {
                    var ProstheticBridgeBottomGenerationPWords = pt.Parameters.FirstOrDefault(p => p.Type == ConstructionParam.ProstheticBridgeBottomGeneration);
                    // A missing parameter, NaN and 0 all fall back to the configured default; for
                    // example, no parameter with a default of 12 yields 12, which passes the
                    // threshold below.
                    double ProstheticBridgeBottomGeneration = 0;
                    if (ProstheticBridgeBottomGenerationPWords != null && !Double.IsNaN(ProstheticBridgeBottomGenerationPWords.Value))
                    {
                        ProstheticBridgeBottomGeneration = ProstheticBridgeBottomGenerationPWords.Value;
                    }
                    if (ProstheticBridgeBottomGeneration == 0)
                    {
                        ProstheticBridgeBottomGeneration = Config.ApplicationSettings.TotalProsthesisProstheticBridgeBottomGenerationDefault;
                    }
                    // At or above the threshold, ConnectToothToToothDirectlyMode is overwritten or
                    // added with 5 whatever its previous value; below it nothing changes, so 10.9
                    // leaves the parameter untouched.
                    if (ProstheticBridgeBottomGeneration >= 11)// Attention! Magic Constant
                    {
                        var ConnectToothToToothDirectlyModePWords = pt.Parameters.FirstOrDefault(p => p.Type == ConstructionParam.ConnectToothToToothDirectlyMode);
                        if (ConnectToothToToothDirectlyModePWords != null)
                        {
                            ConnectToothToToothDirectlyModePWords.Value = 5; // Attention! Magic Constant
                        }
                        else
                        {
                            pt.Parameters.Add(new ProjectFileXML.Parameter
                            {
                                Type = ConstructionParam.ConnectToothToToothDirectlyMode,
                                Value = 5, // Attention! Magic Constant
                            });
                        }

                        
                    }
                }
            }


            // Overrides whatever antagonist type the file specified.
            if (Config.ApplicationSettings.PritaTrajectForceDigitalImpressionScan)
            {
                treatment.AntagonistType = AntagonistType.DigitalImpressionScan;
            }

            unknownConstructionParamsIgnoreRegEx = null;
            unknownConstructionParamsAlwaysErrorRegEx = null;
            unknownConstructionParamsWarnOnlyRegEx = null;

            // Collects names of unknown parameters that must stop loading; if anything ends up
            // here, the method returns false after the loop.
            var strUnknownParamsError = new StringBuilder();

            foreach (var pt in treatment.Teeth)
            {
                // Each unknown parameter is classified in this order: ignore pattern,
                // IsRequiredFor, always-error pattern, warn-only pattern, then the global is-error
                // setting. For example, with the is-error setting on, a name matching only the
                // warn-only pattern is a warning, while one whose IsRequiredFor matches is fatal
                // even if it also matches warn-only.
                foreach (var p in pt.Parameters.Where(p => p.IsUnkownParameter))
                {
                    string unkownParameterName = p.GetOriginalUnknownParameterName;
                    // Unknown parameters without a recorded name are dropped silently and appear
                    // in neither list.
                    if (string.IsNullOrWhiteSpace(unkownParameterName))
                    {
                        continue; // When this happen something is! VERY!! wrong.. 
                    }

                    if (!string.IsNullOrWhiteSpace(Config.ApplicationSettings.PritaTrajectUnknownConstructionParamsIgnore))
                    {
                        if (unknownConstructionParamsIgnoreRegEx == null)
                        {
                            // IgnorePatternWhitespace makes spaces in the configured pattern
                            // insignificant and lets # start a comment, so a setting of "Foo Bar"
                            // matches "foobar"; matching ignores case, and IsMatch succeeds on a
                            // match anywhere in the name.
                            unknownConstructionParamsIgnoreRegEx = new Regex(Config.ApplicationSettings.PritaTrajectUnknownConstructionParamsIgnore, RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                        }
                        if (unknownConstructionParamsIgnoreRegEx.IsMatch(unkownParameterName))
                        {
                            continue; // this param should be ignored
                        }
                    }

                    bool alwaysError = false;
                    // Check if the parameter is required to be handled by DentalCAD otherwise it will always result to an error
                    if (!string.IsNullOrWhiteSpace(p.IsRequiredFor))
                    {
                        // Both sides are lowercased, so an IsRequiredFor value containing the
                        // checked name in any letter case makes the parameter fatal; a non-empty
                        // value without it skips the parameter entirely, before any error setting
                        // is consulted.
                        if (!p.IsRequiredFor.ToLowerInvariant().Contains("DentalCADApp".ToLowerInvariant()))
                        {
                            continue; // no need to handle this param
                        }
                        else
                        {
                            alwaysError = true;
                        }
                    }
                    // Chck if the parameter ist forced to raise an error
                    if (!string.IsNullOrWhiteSpace(Config.ApplicationSettings.PritaTrajectUnknownConstructionParamsAlwaysError))
                    {
                        if (unknownConstructionParamsAlwaysErrorRegEx == null)
                        {
                            unknownConstructionParamsAlwaysErrorRegEx = new Regex(Config.ApplicationSettings.PritaTrajectUnknownConstructionParamsAlwaysError, RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                        }
                        if (unknownConstructionParamsAlwaysErrorRegEx.IsMatch(unkownParameterName))
                        {
                            alwaysError = true;
                        }
                    }

                    bool warnOnly = false;
                    // The warn-only pattern is consulted only when nothing has already made the
                    // parameter fatal, so it cannot downgrade an IsRequiredFor or always-error
                    // match.
                    if (!alwaysError && !string.IsNullOrWhiteSpace(Config.ApplicationSettings.PritaTrajectUnknownConstructionParamsWarnOnly))
                    {
                        if (unknownConstructionParamsWarnOnlyRegEx == null)
                        {
                            unknownConstructionParamsWarnOnlyRegEx = new Regex(Config.ApplicationSettings.PritaTrajectUnknownConstructionParamsWarnOnly, RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                        }
                        if (unknownConstructionParamsWarnOnlyRegEx.IsMatch(unkownParameterName))
                        {
                            warnOnly = true;
                        }
                    }

                    // With the global setting on, every unknown parameter not marked warn-only
                    // becomes fatal; with it off, only the explicit cases above are fatal.
                    if (Config.ApplicationSettings.PritaTrajectUnknownConstructionParamsIsError && warnOnly == false)
                    {
                        alwaysError = true; // because user has enabled PritaTrajectUnknownConstructionParamsIsError
                    }

                    if (alwaysError)
                    {
                        // Fatal names are separated by blank lines for the message box; warnings
                        // go one per line into the caller's builder.
                        strUnknownParamsError.AppendLine(unkownParameterName);
                        strUnknownParamsError.AppendLine();
                    }
                    else
                    {
                        strUnkownParametersWarnOnly.Append(unkownParameterName);
                        strUnkownParametersWarnOnly.AppendLine();
                    }
                }
                // Runs in the same per-tooth loop after the parameter scan. A CustomAbutmentOnly
                // tooth must carry a custom abutment implant type, so None or a raw 0 becomes
                // CustomAbutment, and each WithoutAbutment variant maps to its CustomAbutment
                // counterpart.
                if (pt.ReconstructionType == ReconstructionType.CustomAbutmentOnly)
                {
                    if (pt.ImplantType == ImplantType.None || (int)pt.ImplantType == 0)
                    {
                        pt.ImplantType = ImplantType.CustomAbutment;
                    }
                    else if (pt.ImplantType == ImplantType.WithoutAbutment || pt.ImplantType == ImplantType.WithoutAbutmentManual || pt.ImplantType == ImplantType.WithoutAbutmentWithImport)
                    {
                        if (!hideAnyOutputForBackgroundReading)
                        {
                            // This message does not stop loading: the implant type is corrected
                            // below and the method goes on.
                            DentalConfig.SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["InvalidInplantTypeForReconstructionTypeCustomAbutmentOnly"] + " : " + pt.ImplantType + " tooth=" + pt.Number + " in " + projectFile);
                        }
                        if (pt.ImplantType == ImplantType.WithoutAbutmentManual)
                        {
                            pt.ImplantType = ImplantType.CustomAbutmentManual;
                        }
                        else if (pt.ImplantType == ImplantType.WithoutAbutmentWithImport)
                        {
                            pt.ImplantType = ImplantType.CustomAbutmentWithImport;
                        }
                        else
                        {
                            pt.ImplantType = ImplantType.CustomAbutment;
                        }
                    }
                }
                // An OffsetSubstructure tooth always ends with SubstructureScan; the session event
                // is logged only when the implant type actually changes.
                if (pt.ReconstructionType == ReconstructionType.OffsetSubstructure)
                {
                    if (pt.ImplantType != ImplantType.SubstructureScan)
                    {
                        if (!hideAnyOutputForBackgroundReading)
                        {
                            DentalConfig.ErrorReporting.AddSessionEvent("WarningForcingOffsetSubstructureImplantTypeSubstructureScanForTooth(Tooth=" + pt.Number + ", OldImplantType=" + pt.ImplantType + ", NewImplantType=" + ImplantType.SubstructureScan + ")");
                        }
                    }
                    pt.ImplantType = ImplantType.SubstructureScan;
                }
                else if (pt.ReconstructionType == ReconstructionType.OffsetCoping && pt.ImplantType == ImplantType.SubstructureScan && Config.ApplicationSettings.OffsetCopingImplantTypeSubstructureAndVirtualGingivaRequiredConvertToOffsetSubstructure)
                {
                    // Only a VirtualGingivaDesignMode above 1 triggers conversion: 2 converts,
                    // while 1 or a missing parameter does not. The conversion then spreads to
                    // every other tooth whose IsUpperNumber result matches and that is also
                    // OffsetCoping with SubstructureScan, including teeth the loop already passed.
                    // For example, if teeth 14 and 16 both qualify and 14 has mode 2, the event
                    // lists "14-16". Teeth converted ahead of the loop later enter the
                    // OffsetSubstructure branch with SubstructureScan already set, so they log
                    // nothing.
                    var pvg = pt.Parameters.FirstOrDefault(x => x.Type == ConstructionParam.VirtualGingivaDesignMode);
                    if (pvg != null && pvg.Value > 1)
                    {
                        pt.ReconstructionType = ReconstructionType.OffsetSubstructure;
                        List<int> toothnumbersToCorrect = new List<int>();
                        toothnumbersToCorrect.Add(pt.Number);
                        //convert all other teeth in same jaw with OffsetCoping and SubstructureScan to OffsetSubstructure as well
                        foreach (var ptct in treatment.Teeth)
                        {
                            if (pt.Number != ptct.Number && Tooth.IsUpperNumber(ptct.Number) == Tooth.IsUpperNumber(pt.Number) && ptct.ReconstructionType == ReconstructionType.OffsetCoping && ptct.ImplantType == ImplantType.SubstructureScan)
                            {
                                toothnumbersToCorrect.Add(ptct.Number);
                                ptct.ReconstructionType = ReconstructionType.OffsetSubstructure;
                            }
                        }
                        if (!hideAnyOutputForBackgroundReading)
                        {
                            DentalConfig.ErrorReporting.AddSessionEvent("PritaTrajectReconstructionTypeOffsetCopingImplantTypeSubstructureAndVirtualGingivaRequiredConvertToOffsetSubstructure(ToothNumbers=" + String.Join("-", toothnumbersToCorrect) + ")");
                        }
                    }
                }
            }

            // Unlike the bite splint error, this return is outside the output check, so fatal
            // unknown parameters fail the load in background reading as well.
            if (strUnknownParamsError.Length > 0)
            {
                if (!hideAnyOutputForBackgroundReading)
                {
                    DentalConfig.SolverenMessageBox.Show(
                        DentalConfig.ConfigBase.Translation.StringFormat("TheFollowingConstructionParamsAreUnknownInThisSystem",
                        strUnknownParamsError.ToString()),
                    DentalConfig.ConfigBase.Translation["ErrorTheProjectContainsConstructionParamsThatAreUnkownInThisSystemAndCannotBeIgnored"],
                    MessageBoxButton.OK, MessageBoxImage.Error);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies every material and material name from the file tooth pt to the model tooth dt,
        /// then resolves colors. Several steps write back into pt, because its color fields are
        /// passed by ref or filled from partial fallbacks, so pt is changed after the call.
        /// treatment supplies the default tooth color.
        /// </summary>
        public static void ParseAndImportMaterialsToTooth(ProjectFileXML.Treatment treatment, ProjectFileXML.Tooth pt, Tooth dt)
        {
            dt.Material = pt.Material;
            dt.MaterialName = pt.MaterialName;

            dt.MaterialOverpress = pt.MaterialOverpress;
            dt.MaterialNameOverpress = pt.MaterialNameOverpress;

            dt.MaterialAbutment = pt.MaterialAbutment;
            dt.MaterialNameAbutment = pt.MaterialNameAbutment;

            dt.MaterialThimbleCrown = pt.MaterialThimbleCrown;
            dt.MaterialNameThimbleCrown = pt.MaterialNameThimbleCrown;

            dt.MaterialThimbleSubstructure = pt.MaterialThimbleSubstructure;
            dt.MaterialNameThimbleSubstructure = pt.MaterialNameThimbleSubstructure;

            dt.PostAndCoreMaterial = pt.PostAndCoreMaterial;
            dt.PostAndCoreMaterialName = pt.PostAndCoreMaterialName;

            dt.MaterialModel = pt.MaterialModel;
            dt.MaterialNameModel = pt.MaterialNameModel;

            dt.MaterialModelGingiva = pt.MaterialModelGingiva;
            dt.MaterialNameModelGingiva = pt.MaterialNameModelGingiva;

            dt.MaterialSurgicalGuide = pt.MaterialSurgicalGuide;
            dt.MaterialNameSurgicalGuide = pt.MaterialNameSurgicalGuide;

            dt.MaterialFixationGuide = pt.MaterialFixationGuide;
            dt.MaterialNameFixationGuide = pt.MaterialNameFixationGuide;

            dt.MaterialProstheticTooth = pt.MaterialProstheticTooth;
            dt.MaterialNameProstheticTooth = pt.MaterialNameProstheticTooth;

            dt.MaterialProstheticGingiva = pt.MaterialProstheticGingiva;
            dt.MaterialNameProstheticGingiva = pt.MaterialNameProstheticGingiva;

            dt.MaterialProstheticMonoblock = pt.MaterialProstheticMonoblock;
            dt.MaterialNameProstheticMonoblock = pt.MaterialNameProstheticMonoblock;

            dt.MaterialProstheticBaseWithTeeth = pt.MaterialProstheticBaseWithTeeth;
            dt.MaterialNameProstheticBaseWithTeeth = pt.MaterialNameProstheticBaseWithTeeth;

            // Partial-denture values fill the prosthetic tooth and gingiva fields only when the
            // specific value is blank, so a file giving both keeps the prosthetic one.
            if (String.IsNullOrWhiteSpace(dt.MaterialProstheticTooth) && !String.IsNullOrWhiteSpace(pt.MaterialPartialTooth))
            {
                // more generic
                dt.MaterialProstheticTooth = pt.MaterialPartialTooth;
            }

            if (String.IsNullOrWhiteSpace(dt.MaterialNameProstheticTooth) && !String.IsNullOrWhiteSpace(pt.MaterialNamePartialTooth))
            {
                // more generic
                dt.MaterialNameProstheticTooth = pt.MaterialNamePartialTooth;
            }

            if (String.IsNullOrWhiteSpace(dt.MaterialProstheticGingiva) && !String.IsNullOrWhiteSpace(pt.MaterialPartialGingiva))
            {
                // more generic
                dt.MaterialProstheticGingiva = pt.MaterialPartialGingiva;
            }

            if (String.IsNullOrWhiteSpace(dt.MaterialNameProstheticGingiva) && !String.IsNullOrWhiteSpace(pt.MaterialNamePartialGingiva))
            {
                // more generic
                dt.MaterialNameProstheticGingiva = pt.MaterialNamePartialGingiva;
            }

            dt.MaterialPartialFramework = pt.MaterialPartialFramework;
            dt.MaterialNamePartialFramework = pt.MaterialNamePartialFramework;

            dt.RenderEffectMaterialName = pt.RenderEffectMaterialName;
            dt.RenderEffectMaterialNameAbutment = pt.RenderEffectMaterialNameAbutment;

            //****** Colors
            if (String.IsNullOrWhiteSpace(pt.Color))
            {
                // When the tooth has no explicit color, dt.Material and pt.Color are both passed
                // by ref, so a color found in the material string can land in pt.Color and alter
                // dt.Material before the checks below.
                TryParseColorFromMaterialAndStripFromMaterial(ref dt.Material, ref pt.Color);
            }
            // A color counts only if it is non-empty and not made solely of dashes; "-" or "---"
            // fall back to the treatment's color.
            if (!String.IsNullOrEmpty(pt.Color) && pt.Color != "-" && pt.Color.Trim(new char[] { '-' }) != "")
            {
                dt.ToothColor = pt.Color;
            }
            else
            {
                // set default color
                dt.ToothColor = treatment.ToothColor;
            }

            // The treatment color is also registered under its own keyword when it passes the same
            // dash test, whether or not the tooth had its own color.
            if (!String.IsNullOrWhiteSpace(treatment.ToothColor) && treatment.ToothColor != "-" && treatment.ToothColor.Trim(new char[] { '-' }) != "")
            {
                dt.SetToothColorByKeyword("ToothColorFromTreatment", treatment.ToothColor);
            }

            // Fallbacks are written into pt itself, so the prosthetic checks below see the partial
            // color.
            if (String.IsNullOrWhiteSpace(pt.ColorProstheticTooth) && !String.IsNullOrWhiteSpace(pt.ColorPartialTooth))
            {
                pt.ColorProstheticTooth = pt.ColorPartialTooth; // more generic
            }

            if (String.IsNullOrWhiteSpace(pt.ColorProstheticGingiva) && !String.IsNullOrWhiteSpace(pt.ColorPartialGingiva))
            {
                pt.ColorProstheticGingiva = pt.ColorPartialGingiva; // more generic
            }
            if (!String.IsNullOrWhiteSpace(pt.ColorPartialFramework))
            {
                dt.SetToothColorByKeyword("PartialFramework", pt.ColorPartialFramework);
            }
            if (String.IsNullOrWhiteSpace(pt.ColorProstheticTooth))
            {
                // Same recovery as for the main color, this time from the prosthetic tooth
                // material.
                TryParseColorFromMaterialAndStripFromMaterial(ref dt.MaterialProstheticTooth, ref pt.ColorProstheticTooth);
            }
            if (!String.IsNullOrWhiteSpace(pt.ColorProstheticTooth))
            {
                dt.SetToothColorByKeyword("ProstheticTooth", pt.ColorProstheticTooth);
                // The prosthetic color becomes the tooth color only when none is set, or, for a
                // ProstheticTooth, when the set value is only dashes, underscores or spaces, such
                // as a treatment color of "-" copied above.
                if (String.IsNullOrWhiteSpace(dt.ToothColor) || (((pt.ReconstructionType == ReconstructionType.ProstheticTooth) && (dt.ToothColor.Trim(new char[] { '-', '_', ' ' }).Length == 0))))
                {
                    dt.ToothColor = pt.ColorProstheticTooth;
                }
            }
            if (String.IsNullOrWhiteSpace(pt.ColorProstheticGingiva))
            {
                TryParseColorFromMaterialAndStripFromMaterial(ref dt.MaterialProstheticGingiva, ref pt.ColorProstheticGingiva);
            }
            // Unlike the other keywords, ProstheticGingiva and ProstheticMonoblock are set even
            // when the color is still blank after recovery.
            dt.SetToothColorByKeyword("ProstheticGingiva", pt.ColorProstheticGingiva);
            if (String.IsNullOrWhiteSpace(pt.ColorProstheticMonoblock))
            {
                TryParseColorFromMaterialAndStripFromMaterial(ref dt.MaterialProstheticMonoblock, ref pt.ColorProstheticMonoblock);
            }
            dt.SetToothColorByKeyword("ProstheticMonoblock", pt.ColorProstheticMonoblock);
            // Recovery from the base-with-teeth material is attempted only when that material is
            // present.
            if (!String.IsNullOrWhiteSpace(dt.MaterialProstheticBaseWithTeeth) && String.IsNullOrWhiteSpace(pt.ColorProstheticBaseWithTeeth))
            {
                TryParseColorFromMaterialAndStripFromMaterial(ref dt.MaterialProstheticBaseWithTeeth, ref pt.ColorProstheticBaseWithTeeth);
            }
            if (!String.IsNullOrWhiteSpace(pt.ColorProstheticBaseWithTeeth))
            {
                dt.SetToothColorByKeyword("ProstheticBaseWithTeeth", pt.ColorProstheticBaseWithTeeth);
                // Runs after the prosthetic tooth step, so a usable color set there is not
                // replaced; the base color wins only if the tooth color is still blank or
                // placeholder-only.
                if (String.IsNullOrWhiteSpace(dt.ToothColor) || (((pt.ReconstructionType == ReconstructionType.ProstheticTooth) && (dt.ToothColor.Trim(new char[] { '-', '_', ' ' }).Length == 0))))
                {
                    dt.ToothColor = pt.ColorProstheticBaseWithTeeth;
                }
            }

            if (!String.IsNullOrWhiteSpace(pt.ColorAbutment))
            {
                dt.SetToothColorByKeyword("Abutment", pt.ColorAbutment);
            }
            //****** Colors END

            dt.ImplantLibraryRestrictionRegex = pt.ForceImplantLibrary;
            // Restriction patterns are copied as given, without validation here.
            dt.ImplantLibraryRestrictionRegexAbutment = pt.ForceImplantLibraryAbutment;
            dt.ProstheticToothSetLibraryRestrictionRegEx = pt.ForceProstheticToothSets;
        }

        /// <summary>
        /// DoLoadEncryptedXml has three states: false deserializes the file directly, and null
        /// detects plain XML and otherwise decrypts. true requires the encrypted form and throws
        /// LoadPritaTrajectRelatedXmlFileNotEncryptedException for plain XML. Returns the object
        /// the serializer builds for typeOfXml.
        /// </summary>
        public static object LoadPritaTrajectRelatedXmlFile(string fname, Type typeOfXml, bool? DoLoadEncryptedXml)
        {
            var serializer = DentalConfig.ConfigBase.GetXmlSerializer(typeOfXml);
            using (var sr = new System.IO.FileStream(fname, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                if (DoLoadEncryptedXml.HasValue && DoLoadEncryptedXml == false)
                {
                    return serializer.Deserialize(sr);
                }

                // Plain files are recognized by the root tag text, such as "<Treatment" for a type
                // named Treatment, searched in the first 2000 bytes.
                string xmlRootStrForFormatCheck = "<" + typeOfXml.Name;

                Byte[] buffer = new byte[2000];

                // A file yielding 4 bytes or fewer is rejected before detection; bytes beyond what
                // was read stay zero and decode as NUL characters, which cannot match the tag.
                if (StreamUtils.ReadAtLeast(sr, buffer, 0, buffer.Length) <= 4)
                {
                    throw new System.IO.FileFormatException("File too small.");
                }

                // Both the system default encoding and UTF-8 are tried, so a tag readable in
                // either counts as plain XML.
                if ((System.Text.Encoding.Default.GetString(buffer).Contains(xmlRootStrForFormatCheck))
                    || (System.Text.Encoding.UTF8.GetString(buffer).Contains(xmlRootStrForFormatCheck)))
                {
                    if (DoLoadEncryptedXml == null)
                    {
                        // Rewinds because the detection read consumed the start of the stream.
                        sr.Seek(0, System.IO.SeekOrigin.Begin);
                        return serializer.Deserialize(sr);
                    }
                    else
                    {
                        throw new LoadPritaTrajectRelatedXmlFileNotEncryptedException(fname);
                    }
                }
                // Closes the stream so this handle no longer holds the file while LoadCryptoBlob
                // opens it by name; disposing it again at the end of the using block is harmless.
                sr.Close();
                var theBlob = DentalBaseDotNet.DentalBaseNatives.LoadCryptoBlob(fname);
                // A null or empty blob is treated as unreadable data rather than deserialized.
                if (theBlob == null || theBlob.Length == 0)
                {
                    throw new System.IO.InvalidDataException();
                }

                using (System.IO.MemoryStream masteralignerfile = new System.IO.MemoryStream(theBlob))
                {
                    // With CustomerID 0, the decrypted content is written as UTF-8 text to the
                    // trace output before deserialization.
                    if (DentalBaseDotNet.Viewer.CustomerID == 0)
                    {
                        var strMem = Encoding.UTF8.GetString(masteralignerfile.ToArray());
                        System.Diagnostics.Trace.WriteLine("LoadPritaTrajectRelatedXmlFile: " + fname + " type=" + typeOfXml + " content=" + Environment.NewLine + strMem);
                        masteralignerfile.Seek(0, System.IO.SeekOrigin.Begin);
                    }
                    return serializer.Deserialize(masteralignerfile);
                }
            }
        }
    }
}
