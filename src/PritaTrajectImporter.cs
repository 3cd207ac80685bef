using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.FileSystem;
using DentalConfig.Localization;
using DentalConfig.Localization.TranslationLibrary;
using DentalConfig.MathUtils;
using DentalConfig.UIWpf.VisualTreeManipulation;
using DentalConfig.Utils;
using EvreNor.Dicom;
using EvreNor.LegacyFormats;
using EvreNor.Utils;
using welnodor.Localization.TranslationLibrary;
using welnodor.Maintenance;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Serialization;
using EnumerableExtensions;

namespace EvreNor
{
/// <summary>
/// Every member shown is static, so instances carry no state; the only shared mutable state is the
/// two public static fields, which any caller can overwrite at any time.
/// </summary>
public class PritaTrajectImporter
{
    /// <summary>
    /// Public delegate slot taking a Tooth and returning a nullable bool. It starts as null, so any
    /// code that reads it must check for null before invoking it.
    /// </summary>
    public static Func<Tooth, bool?> LoadToothModelAsPonticFunction = null;

    /// <summary>
    /// Works out a placement matrix for one implant position and returns the implant parts placed
    /// with it, either loaded from the implant library or a single AbutmentSupport part built from
    /// an imported geometry file. Every failure path shows a message, logs a session event and
    /// returns null; a successful result is never empty. On success dt.ImplantConfig is replaced,
    /// and in the axis-based case ip.Position is moved in place, so calling twice with the same ip
    /// shifts it twice.
    /// </summary>
    public static List<ToothPart> GetImplantPartsFromPosition(ProjectFileXML.ImplantPosition ip, Tooth dt, Scene sceneToAddTo)
    {
        var implantConfig = new ImplantConfig();
        // True when the implant type has an abutment or when the tooth connects to neither
        // neighbour. Example: no abutment type and ConnectToMesialNeighbor set gives false; no
        // abutment type and no connectors gives true.
        var hasAbutment = (bool?)(dt.ImplantTypeHasAbutment || (!dt.ConnectToDistalNeighbor && !dt.ConnectToMesialNeighbor));
        // With auto-selection by rotation lock switched off, null is passed on instead of true or
        // false, so the abutment state is not used as a selection keyword.
        if (!Config.ApplicationSettings.ImplantLibraryAutoSelectWithOrWithoutRotationLock)
            hasAbutment = null;
        // The library lookup only runs when no imported geometry is given; with an imported
        // geometry the short-circuit skips SelectByKeywords and the check below runs against a
        // freshly constructed ImplantConfig.
        if (ip.ImportImplantGeometry == null && !implantConfig.SelectByKeywords(ip.Library, ip.Type, ip.Subtype, hasAbutment))
        {
            ErrorReporting.AddSessionEvent("ImplantLibraryEntryMissing : " + ip.Library + ":" + ip.Type + ":" + ip.Subtype + " Tooth:" + dt.ToothNumber);
            SolverenMessageBox.Show(ConfigBase.Translation["ImplantLibraryEntryMissing"] + " : " + Environment.NewLine + Environment.NewLine + "\"" + ip.Library + "\"");
            return null;
        }
        if (!implantConfig.IsSelectedAllowedForTooth(dt))
        {
            // Builds a comma-separated list of the allowed tooth numbers in display form for the
            // message. Aggregate without a seed needs at least one entry in
            // SelectedRestrictToTeethList.
            string tnums = implantConfig.SelectedRestrictToTeethList.Select(tn => I18nProvider.GetToothNumberForDisplay(tn)).Aggregate((tn1, tn2) => tn1 + "," + tn2);
            ErrorReporting.AddSessionEvent("ErrorImplantLibraryEntryNotAllowedForTooth : " + ip.Library + ":" + ip.Type + ":" + ip.Subtype + " Tooth:" + dt.ToothNumber);
            SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("ImplantConfig.NotAllowedForTooth.Description", implantConfig.DisplayInformationDescriptorForSelectedWithoutKeywords, dt.ToothNumberForDisplay, tnums), ConfigBase.Translation["ImplantConfig.NotAllowedForTooth.Title"]);
            return null;
        }
        // Matrix4.Zero marks "no matrix". The sources are tried in order: MatrixImplantGeometry
        // used as is, then TransformationMatrix transposed, then a matrix built from Position,
        // Axis and Orientation. A source is skipped when it is zero or holds NaN or infinity.
        var matrix = Matrix4.Zero;
        if (ip.MatrixImplantGeometry != Matrix4.Zero && !ip.MatrixImplantGeometry.isNaN_Or_Infinity)
            matrix = ip.MatrixImplantGeometry;
        else if (ip.TransformationMatrix != Matrix4.Zero && !ip.TransformationMatrix.isNaN_Or_Infinity)
            matrix = ip.TransformationMatrix.Transposed;
        else if (!ip.Position.isNaN_Or_Infinity && !ip.Axis.isNaN_Or_Infinity && !ip.Axis.isZeroVector)
        {
            // The axis is normalized so the position offset below is measured in the same units as
            // the setting, whatever length the file gave the axis.
            var axis = ip.Axis.GetNormalized();
            // The plane is built from the axis, and the file orientation is projected into it, so
            // the resulting orientation lies in that plane. When the file has no usable
            // orientation, the plane's first basis vector is used instead.
            var cplane = new CPlane(axis, 0);
            var orientation = (!ip.Orientation.isNaN_Or_Infinity && !ip.Orientation.isZeroVector)
                ? cplane.projectVector(ip.Orientation).GetNormalized()
                : cplane.BasisVector1;

            // Optional shift of the implant position along the axis. Example: offset 0.5 and axis
            // (0,0,2) normalize to (0,0,1), so Position moves by (0,0,0.5). NaN, infinity and zero
            // leave the position unchanged.
            var positionOffsetInAxisDirection = Config.ApplicationSettings.ProjectFileXML_ImplantPosition_PositionOffsetInAxisDirection;
            if (!double.IsNaN(positionOffsetInAxisDirection) && !double.IsInfinity(positionOffsetInAxisDirection) && (positionOffsetInAxisDirection != 0))
                ip.Position += axis * positionOffsetInAxisDirection;

            // Library axes of the selected entry: the screw direction and the asymmetric up
            // direction. They are used below to correct the matrix for libraries whose models are
            // not aligned with the file axes.
            var implantPositionAxisScrew = implantConfig.SelectedAxisOcclusal;
            var implantPositionAxisUp = implantConfig.SelectedAxisAsymmetric;

            // Base matrix from the in-plane orientation and the implant axis, with the (possibly
            // shifted) position as translation.
            matrix = Matrix4.TransformationToCoordinateSystem(Vec3.Zero, orientation, axis, ip.Position);

            // The library correction is prepended only when the library screw axis is usable and
            // either differs from +Z or the file supplied an orientation. Example: screw axis
            // (0,0,1) and no orientation in the file leaves the base matrix unchanged.
            if (!implantPositionAxisScrew.isNaN_Or_Infinity &&
                !implantPositionAxisScrew.isZeroVector &&
                (!implantPositionAxisScrew.Equals(Vec3.AxisZ) || (!ip.Orientation.isNaN_Or_Infinity && !ip.Orientation.isZeroVector)))
            {
                matrix = Matrix4.TransformationFromCoordinateSystem(Vec3.Zero, implantPositionAxisUp, implantPositionAxisScrew) * matrix;
            }
        }
        List<ToothPart> firstToothPartList = null;
        // A usable matrix must be non-zero, finite and have a positive 3x3 determinant, so
        // mirrored (negative determinant) or flattened (zero determinant) matrices end in the
        // invalid-matrix message.
        if (!matrix.isZero && !matrix.isNaN_Or_Infinity && matrix.Det3 > 0)
        {
            try
            {
                if (ip.ImportImplantGeometry == null)
                {
                    // The library loader places the parts with the matrix. A null result after the
                    // loader has already shown its own warning returns null here without a second
                    // message.
                    firstToothPartList = implantConfig.LoadPartsByPassConfiguationFilesAndApplyPositionAxisRotation(sceneToAddTo, matrix);
                    if ((firstToothPartList == null) && (implantConfig.WarningDisplayed || implantConfig.WarningDisplayedForFailedClearanceInRegulatoryMarketCaseInLoadImplantPart))
                        return null;
                }
                else
                {
                    // Imported abutment geometry is refused as soon as any regulatory market
                    // compliance entry is configured for abutment CAD, whatever the tooth.
                    if (Config.ApplicationSettings.RegulatoryMarketComplianceRequiredForAbutmentCAD.Count > 0)
                    {
                        ErrorReporting.AddSessionEvent("ErrorImplantLibraryEntryNotAllowedForToothDueToImportImplantGeometry : " + ip.Library + ":" + ip.Type + ":" + ip.Subtype + " Tooth:" + dt.ToothNumber);
                        SolverenMessageGroupBox.Show(ConfigBase.Translation["AbutmentDesignRegulatoryClearanceError.Title"], null, null, ConfigBase.Translation.StringFormat("AbutmentDesignRegulatoryClearanceMissing", dt.ToothNumberForDisplay, string.Join(", ", Config.ApplicationSettings.RegulatoryMarketComplianceRequiredForAbutmentCAD), implantConfig.DisplayInformationDescriptorForSelected));
                        return null;
                    }
                    var implantPositionAxisScrew = ip.ImportGeometryAxisScrew;

                    firstToothPartList = new List<ToothPart>();
                    // The imported geometry name is taken as relative to the jaw's project folder
                    // and joined with a backslash.
                    var tp = new ToothPart(ToothPartType.AbutmentSupport, sceneToAddTo, dt.Jaw.ProjectDir + "\\" + ip.ImportImplantGeometry);
                    // The occlusal axis of the part is the import's screw axis turned by the
                    // placement matrix, normalized to unit length.
                    tp.AxisOcclusal = matrix.MultDirMatrix(implantPositionAxisScrew).GetNormalized();

                    // Replaces the library selection with an empty entry, since the imported
                    // geometry has no library entry of its own.
                    implantConfig.SelectedLibraryEntry = new ImplantLibraryEntry();

                    // Stores the placement matrix on the mesh under "ImplantMatrixOnFileLoad";
                    // ProcessImplantPosition reads this key back to map a reference object onto
                    // the abutment support.
                    tp.SetMeshData_Matrix4("ImplantMatrixOnFileLoad", matrix);
                    if (ip.ImportGeometryInvertMesh)
                        tp.InvertMeshOrientation();
                    firstToothPartList.Add(tp);

                    SolverenAppInfo.StatisticsLogUsage("ImportJaw.ImplantPositionLoadAbutmentSupport");
                }
                // An empty or null list is turned into an exception so that it reaches the catch
                // below and is reported as an incomplete library entry, like any other loading
                // error.
                if ((firstToothPartList == null) || (firstToothPartList.Count == 0))
                    throw new Exception("LoadPartsAndApplyPositionAxisRotation returned nothing");

                // Tags every returned part as loaded from an implant position file.
                foreach (var tp in firstToothPartList)
                    tp.SetMeshData_Int("ImplantPartLoadedByImplantPositionXml", 1);

                // The tooth only gets the new implant configuration once parts have been loaded;
                // every failure path leaves dt.ImplantConfig as it was.
                dt.ImplantConfig = implantConfig;

                ErrorReporting.AddSessionEvent("ImplantLibraryEntryLoaded : " + ip.Library + ":" + ip.Type + ":" + ip.Subtype + " Tooth:" + dt.ToothNumber);
            }
            catch (Exception)
            {
                // Any exception while loading or tagging parts, including the empty-result
                // exception above, ends in the incomplete-entry message and a null result.
                ErrorReporting.AddSessionEvent("ErrorImplantLibraryEntryIncomplete : " + ip.Library + ":" + ip.Type + ":" + ip.Subtype + " Tooth:" + dt.ToothNumber);
                SolverenMessageBox.Show(ConfigBase.Translation["ErrorImplantLibraryEntryIncomplete"] + " : " + ip.Library + ":" + ip.Type + ":" + ip.Subtype + " Tooth:" + dt.ToothNumber);
                return null;
            }
        }
        else
        {
            ErrorReporting.AddSessionEvent("ErrorImplantLibraryEntryInvalidMatrix : " + ip.Library + ":" + ip.Type + ":" + ip.Subtype + " Tooth:" + dt.ToothNumber);
            SolverenMessageBox.Show(ConfigBase.Translation["ImplantLibraryEntryInvalidMatrix"] + " : " + ip.Library + ":" + ip.Type + ":" + ip.Subtype + " Tooth:" + dt.ToothNumber);
            return null;
        }
        return firstToothPartList;
    }

    /// <summary>
    /// First normalisation pass over the deserialized teeth. For prosthetic and duplicate-denture
    /// teeth it can copy the denture implant type and the denture scan-abutment scan into the
    /// regular fields; separately, for every tooth it can map BallAttachment to StockAbutment. Each
    /// change only happens when its application setting is on.
    /// </summary>
    public static void PritaTrajectFileApplyChangesRightAfterReading(ProjectFileXML.Treatment treatment)
    {
        foreach (var t in treatment.Teeth)
        {
            // ProstheticToothDuplicateDentureMode may cause lots of ProstheticTooth having ImplantType WithoutAbutmentManual and a ProsthesisPositionFinalXml having it's path in LibraryPta without Bore
            // After changing to ToothDuplicateDenture, the Reconstructions are changed to ProstheticTooth whereas the ProsthesisPositionFinalXmls are missing
            if ((t.ReconstructionType == ReconstructionType.ProstheticTooth) || (t.ReconstructionType == ReconstructionType.ProstheticToothDuplicateDenture))
            {
                // Writes the raw XML implant type string, not the parsed enum, so the denture
                // value goes through the same parsing as a value read from the file.
                if (Config.ApplicationSettings.PritaTrajectApplyDentureImplantType && !string.IsNullOrWhiteSpace(t.DentureImplantType))
                    t.ImplantTypeForXmlDeserialization = t.DentureImplantType;
                if (Config.ApplicationSettings.PritaTrajectApplyDentureScanAbutmentScan && t.DentureScanAbutmentScan != null)
                    t.ScanAbutmentScan = t.DentureScanAbutmentScan;
            }
            if (Config.ApplicationSettings.PritaTrajectImplantTypeBallAttachmentMapToStockAbutment)
            {
                if (t.ImplantType == ImplantType.BallAttachment)
                    t.ImplantType = ImplantType.StockAbutment;
            }
        }
    }

    /// <summary>
    /// Second normalisation pass, which also decides whether the project can be loaded at all. It
    /// rewrites reconstruction types and construction parameters in place, then sorts unknown
    /// parameters into errors and warnings. It returns false when an unknown bite-splint mode is
    /// found while output is shown, or when any unknown parameter counts as an error; all rewrites
    /// made before that point stay in the treatment.
    /// </summary>
    public static bool PritaTrajectFileApplyChangesRightAfterReadingAfterRegulatoryMarketCheck(ProjectFileXML.Treatment treatment, StringBuilder strUnkownParametersWarnOnly, string projectFile, string ProductName, bool hideAnyOutputForBackgroundReading = false)
    {
        // Optionally loads every AnatomicInlay tooth as a Veneer.
        if (Config.ApplicationSettings.LoadInlaysAsVeneer)
        {
            foreach (var t in treatment.Teeth)
                if (t.ReconstructionType == ReconstructionType.AnatomicInlay)
                    t.ReconstructionType = ReconstructionType.Veneer;
        }

        foreach (var t in treatment.Teeth)
        {
            if (t.ReconstructionType == ReconstructionType.MockupTooth)
            {
                // Setting 1 turns mockup teeth into AnatomicPontic and setting 2 into WaxupPontic
                // without a separate waxup scan; any other value keeps MockupTooth.
                if (Config.ApplicationSettings.MockupToothChangeReconstructionTypeOnLoad == 1)
                {
                    t.ReconstructionType = ReconstructionType.AnatomicPontic;
                    if (!hideAnyOutputForBackgroundReading)
                        ErrorReporting.AddSessionEvent("PritaTrajectReconstructionTypeMockupToothSwitchedToAnatomicPontic(ToothNumber=" + t.Number.ToString() + ")");
                }
                else if (Config.ApplicationSettings.MockupToothChangeReconstructionTypeOnLoad == 2)
                {
                    t.ReconstructionType = ReconstructionType.WaxupPontic;
                    if (!hideAnyOutputForBackgroundReading)
                        ErrorReporting.AddSessionEvent("PritaTrajectReconstructionTypeMockupToothSwitchedToWaxupPontic(ToothNumber=" + t.Number.ToString() + ")");
                    t.SeparateWaxupScan = false;
                }
                // Whatever the setting, each mockup tooth ends with
                // AdaptToGingivaHardDirectCutMode set to 1, creating the parameter when the file
                // has none.
                var cutModeParameter = t.Parameters.FirstOrDefault(p => p.Type == ConstructionParam.AdaptToGingivaHardDirectCutMode);
                if (cutModeParameter == null)
                {
                    cutModeParameter = new ProjectFileXML.Parameter();
                    cutModeParameter.Type = ConstructionParam.AdaptToGingivaHardDirectCutMode;
                    t.Parameters.Add(cutModeParameter);
                }
                cutModeParameter.Value = 1;
            }
        }

        foreach (var t in treatment.Teeth)
        {
            if (t.ReconstructionType != ReconstructionType.BiteSplint)
                continue;
            var modeParameter = t.Parameters.FirstOrDefault(p => p.Type == ConstructionParam.BiteSplintToothMode);
            if (modeParameter == null)
                continue;
            // Only positive, non-NaN mode values change the type. The value is rounded with
            // Math.Round, which rounds halves to even: 2.4 and 2.5 give 2, and 3.5 gives 4, before
            // the cast to the enum.
            var modeValue = modeParameter.Value;
            if (double.IsNaN(modeValue) || (modeValue <= 0))
                continue;
            var biteSplintToothMode = (BiteSplintToothMode)(int)Math.Round(modeValue);
            // BiteSplint and the enum default keep the tooth as a plain BiteSplint.
            if ((biteSplintToothMode == BiteSplintToothMode.BiteSplint) || (biteSplintToothMode == default(BiteSplintToothMode)))
                continue;
            if (biteSplintToothMode == BiteSplintToothMode.BiteSplintGap)
            {
                t.ReconstructionType = ReconstructionType.BiteSplintGap;
                if (!hideAnyOutputForBackgroundReading)
                    ErrorReporting.AddSessionEvent("PritaTrajectReconstructionTypeBiteSplintToothModeSwitchedToBiteSplintGap(ToothNumber=" + t.Number.ToString() + ")");
            }
            else if (biteSplintToothMode == BiteSplintToothMode.BiteSplintTooth)
            {
                t.ReconstructionType = ReconstructionType.BiteSplintTooth;
                if (!hideAnyOutputForBackgroundReading)
                    ErrorReporting.AddSessionEvent("PritaTrajectReconstructionTypeBiteSplintToothModeSwitchedToBiteSplintTooth(ToothNumber=" + t.Number.ToString() + ")");
            }
            else
            {
                // Unrecognised mode. With output hidden nothing is logged or shown and the loop
                // goes on, so the tooth keeps BiteSplint and the method does not fail on it; with
                // output shown, the user gets the incompatible-project message and false is
                // returned at once.
                if (!hideAnyOutputForBackgroundReading)
                    ErrorReporting.AddSessionEvent("PritaTrajectReconstructionTypeUnknownDueToParseError(ReconstructionType=" + t.ReconstructionTypeForXmlDeserialization + ", ToothNumber=" + t.Number.ToString() + ", BiteSplintToothMode=" + biteSplintToothMode.ToString() + ")");
                if (!hideAnyOutputForBackgroundReading)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("PritaTrajectIncompatibleProjectFile", projectFile, ProductName,
                                           ConfigBase.Translation.StringFormat("ErrorUnknownReconstructionType", t.ReconstructionTypeForXmlDeserialization + ", BiteSplintToothMode=" + biteSplintToothMode.ToString() + ") (PritaTrajectUnknownReconstructionType:" + t.ReconstructionTypeForXmlDeserialization + ")")),
                                       ConfigBase.Translation["PritaTrajectIncompatibleProjectFile.Title"], MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
        }

        foreach (var t in treatment.Teeth)
        {
            if (t.ReconstructionType == ReconstructionType.ProstheticToothDuplicateDenture)
            {
                // Duplicate dentures are loaded as ProstheticTooth with DuplicateDentureMode at
                // least 1. Example: a stored 0.3 or NaN becomes 1, a stored 2 stays 2, and a
                // missing parameter is added with value 1.
                var duplicateDentureMode = t.Parameters.FirstOrDefault(p => p.Type == ConstructionParam.DuplicateDentureMode);
                if (duplicateDentureMode != null)
                {
                    if (double.IsNaN(duplicateDentureMode.Value) || (duplicateDentureMode.Value < 1))
                        duplicateDentureMode.Value = 1;
                }
                else
                    t.Parameters.Add(new ProjectFileXML.Parameter { Type = ConstructionParam.DuplicateDentureMode, Value = 1 });
                // Because the type changes before the next check, the same tooth is evaluated
                // right away as a ProstheticTooth for the bite-template conversion below.
                t.ReconstructionType = ReconstructionType.ProstheticTooth;
            }
            if (t.ReconstructionType == ReconstructionType.ProstheticTooth)
            {
                // A missing, NaN or zero bite-template mode falls back to the application default.
                // Only the resulting value 1 turns the tooth into a ProstheticBiteTemplate.
                var biteTemplateModeParameter = t.Parameters.FirstOrDefault(p => p.Type == ConstructionParam.ProstheticBiteTemplateMode);
                var biteTemplateMode = 0.0;
                if (biteTemplateModeParameter != null && !double.IsNaN(biteTemplateModeParameter.Value))
                    biteTemplateMode = biteTemplateModeParameter.Value;
                if (biteTemplateMode == 0)
                    biteTemplateMode = Config.ApplicationSettings.ProstheticBiteTemplateModeDefault;
                if (biteTemplateMode == 1)
                {
                    t.ReconstructionType = ReconstructionType.ProstheticBiteTemplate;
                    // Each pair maps a base-plate parameter (Key) to the prosthetic-base parameter
                    // it is copied from (Value).
                    var basePlateParameterSources = new List<KeyValuePair<ConstructionParam, ConstructionParam>>
                    {
                        new KeyValuePair<ConstructionParam, ConstructionParam>(ConstructionParam.ProstheticBasePlateBottomBlockOutOffset, ConstructionParam.ProstheticBaseBottomBlockOutOffset),
                        new KeyValuePair<ConstructionParam, ConstructionParam>(ConstructionParam.ProstheticBasePlateBottomBlockOutAngle, ConstructionParam.ProstheticBaseBottomBlockOutAngle),
                        new KeyValuePair<ConstructionParam, ConstructionParam>(ConstructionParam.ProstheticBasePlateBottomMorphologicalClosureRadius, ConstructionParam.ProstheticBaseBottomMorphologicalClosureRadius),
                        new KeyValuePair<ConstructionParam, ConstructionParam>(ConstructionParam.ProstheticBasePlateMillingDiameter, ConstructionParam.ProstheticBaseMillingDiameter),
                        new KeyValuePair<ConstructionParam, ConstructionParam>(ConstructionParam.ProstheticBasePlateBottomMaxAllowedUndercut, ConstructionParam.ProstheticBaseBottomMaxAllowedUndercut),
                        new KeyValuePair<ConstructionParam, ConstructionParam>(ConstructionParam.ProstheticBasePlateBottomOffsetToScanData, ConstructionParam.ProstheticBaseBottomOffsetToScanData),
                        new KeyValuePair<ConstructionParam, ConstructionParam>(ConstructionParam.ProstheticBasePlateMillingMode, ConstructionParam.ProstheticBaseMillingMode),
                        new KeyValuePair<ConstructionParam, ConstructionParam>(ConstructionParam.ProstheticBasePlateBottomGenerationAbutmentOffset, ConstructionParam.ProstheticBaseBottomGenerationAbutmentOffset),
                        new KeyValuePair<ConstructionParam, ConstructionParam>(ConstructionParam.ProstheticBasePlateBottomGenerationAbutmentMode, ConstructionParam.ProstheticBaseBottomGenerationAbutmentMode),
                        new KeyValuePair<ConstructionParam, ConstructionParam>(ConstructionParam.ProstheticBasePlateMaxHeight, ConstructionParam.ProstheticBaseMaxHeight),
                        new KeyValuePair<ConstructionParam, ConstructionParam>(ConstructionParam.ProstheticBasePlateMillingMachineAxes, ConstructionParam.ProstheticBaseMillingMachineAxes),
                        new KeyValuePair<ConstructionParam, ConstructionParam>(ConstructionParam.ProstheticBasePlateThickness, ConstructionParam.ProstheticBaseThickness),
                        new KeyValuePair<ConstructionParam, ConstructionParam>(ConstructionParam.ProstheticBasePlateMorphologicalClosureRadius, ConstructionParam.ProstheticBaseMorphologicalClosureRadius),
                        new KeyValuePair<ConstructionParam, ConstructionParam>(ConstructionParam.ProstheticBasePlateMinThickness, ConstructionParam.ProstheticBaseMinThickness),
                    };
                    // A base-plate value is copied only when the tooth lacks it and has the source
                    // parameter, so values already in the file are never overwritten. Example: the
                    // file has ProstheticBaseThickness but no ProstheticBasePlateThickness, so the
                    // plate thickness takes the base thickness value.
                    foreach (var pair in basePlateParameterSources)
                    {
                        if (t.Parameters.FirstOrDefault(p => p.Type == pair.Key) != null)
                            continue;
                        var sourceParameter = t.Parameters.FirstOrDefault(p => p.Type == pair.Value);
                        if (sourceParameter != null)
                            t.Parameters.Add(new ProjectFileXML.Parameter { Type = pair.Key, Value = sourceParameter.Value });
                    }
                }
            }
            // Teeth converted to ProstheticBiteTemplate above no longer match here. A missing, NaN
            // or zero bottom-generation value falls back to the configured default.
            if ((t.ReconstructionType == ReconstructionType.ProstheticTooth) && Config.ApplicationSettings.TotalProsthesisProstheticBridgeBottomGenerationAllowed)
            {
                var bottomGenerationParameter = t.Parameters.FirstOrDefault(p => p.Type == ConstructionParam.ProstheticBridgeBottomGeneration);
                var bottomGeneration = 0.0;
                if (bottomGenerationParameter != null && !double.IsNaN(bottomGenerationParameter.Value))
                    bottomGeneration = bottomGenerationParameter.Value;
                if (bottomGeneration == 0)
                    bottomGeneration = Config.ApplicationSettings.TotalProsthesisProstheticBridgeBottomGenerationDefault;
                // At 11 or more, ConnectToothToToothDirectlyMode is forced to 5, set on the
                // existing parameter or added. Example: 12 sets it, 10 leaves it alone.
                if (bottomGeneration >= 11)
                {
                    var connectModeParameter = t.Parameters.FirstOrDefault(p => p.Type == ConstructionParam.ConnectToothToToothDirectlyMode);
                    if (connectModeParameter != null)
                        connectModeParameter.Value = 5;
                    else
                        t.Parameters.Add(new ProjectFileXML.Parameter { Type = ConstructionParam.ConnectToothToToothDirectlyMode, Value = 5 });
                }
            }
        }

        if (Config.ApplicationSettings.PritaTrajectForceDigitalImpressionScan)
            treatment.AntagonistType = AntagonistType.DigitalImpressionScan;

        // The three classification patterns come from settings and are compiled lazily, at most
        // once per call, and then shared by every tooth. An empty setting means that pattern is
        // never built or tested.
        Regex ignoreRegex = null;
        Regex alwaysErrorRegex = null;
        Regex warnOnlyRegex = null;
        var strUnknownParametersError = new StringBuilder();
        foreach (var t in treatment.Teeth)
        {
            // Sorting of each unknown parameter, in this order: a blank name or an ignore-pattern
            // match drops it; a non-empty IsRequiredFor drops it unless it names DentalCADApp
            // (case-insensitive), in which case it is an error; an always-error match makes it an
            // error; the warn-only pattern is tested only for parameters that are not yet errors;
            // finally the global "unknown is error" setting turns everything not marked warn-only
            // into an error.
            foreach (var parameter in t.Parameters.Where(p => p.IsUnkownParameter))
            {
                var parameterName = parameter.GetOriginalUnknownParameterName;
                if (string.IsNullOrWhiteSpace(parameterName))
                    continue;
                if (!string.IsNullOrWhiteSpace(Config.ApplicationSettings.PritaTrajectUnknownConstructionParamsIgnore))
                {
                    if (ignoreRegex == null)
                        ignoreRegex = new Regex(Config.ApplicationSettings.PritaTrajectUnknownConstructionParamsIgnore, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);
                    if (ignoreRegex.IsMatch(parameterName))
                        continue;
                }
                var isError = false;
                // Example: IsRequiredFor "OtherApp" drops the parameter silently, while
                // "dentalcadapp;OtherApp" makes it an error that even a warn-only pattern cannot
                // downgrade.
                if (!string.IsNullOrWhiteSpace(parameter.IsRequiredFor))
                {
                    if (!parameter.IsRequiredFor.ToLowerInvariant().Contains("DentalCADApp".ToLowerInvariant()))
                        continue;
                    isError = true;
                }
                if (!string.IsNullOrWhiteSpace(Config.ApplicationSettings.PritaTrajectUnknownConstructionParamsAlwaysError))
                {
                    if (alwaysErrorRegex == null)
                        alwaysErrorRegex = new Regex(Config.ApplicationSettings.PritaTrajectUnknownConstructionParamsAlwaysError, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);
                    if (alwaysErrorRegex.IsMatch(parameterName))
                        isError = true;
                }
                var isWarnOnly = false;
                if (!isError && !string.IsNullOrWhiteSpace(Config.ApplicationSettings.PritaTrajectUnknownConstructionParamsWarnOnly))
                {
                    if (warnOnlyRegex == null)
                        warnOnlyRegex = new Regex(Config.ApplicationSettings.PritaTrajectUnknownConstructionParamsWarnOnly, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);
                    if (warnOnlyRegex.IsMatch(parameterName))
                        isWarnOnly = true;
                }
                if (Config.ApplicationSettings.PritaTrajectUnknownConstructionParamsIsError && !isWarnOnly)
                    isError = true;
                if (isError)
                {
                    // Error names are collected with a blank line after each for the dialog below.
                    // Warnings go to the caller's builder, which is appended to and never cleared
                    // here.
                    strUnknownParametersError.AppendLine(parameterName);
                    strUnknownParametersError.AppendLine();
                }
                else
                {
                    strUnkownParametersWarnOnly.Append(parameterName);
                    strUnkownParametersWarnOnly.AppendLine();
                }
            }

            // CustomAbutmentOnly needs a custom-abutment implant type: None or the enum default
            // becomes CustomAbutment silently, while each WithoutAbutment variant is mapped to its
            // custom counterpart after a message when output is shown. Other implant types are
            // kept.
            if (t.ReconstructionType == ReconstructionType.CustomAbutmentOnly)
            {
                if ((t.ImplantType == ImplantType.None) || (t.ImplantType == default(ImplantType)))
                    t.ImplantType = ImplantType.CustomAbutment;
                else if ((t.ImplantType == ImplantType.WithoutAbutment) || (t.ImplantType == ImplantType.WithoutAbutmentManual) || (t.ImplantType == ImplantType.WithoutAbutmentWithImport))
                {
                    if (!hideAnyOutputForBackgroundReading)
                        SolverenMessageBox.Show(ConfigBase.Translation["InvalidInplantTypeForReconstructionTypeCustomAbutmentOnly"] + " : " + t.ImplantType.ToString() + " tooth=" + t.Number.ToString() + " in " + projectFile);
                    if (t.ImplantType == ImplantType.WithoutAbutmentManual)
                        t.ImplantType = ImplantType.CustomAbutmentManual;
                    else if (t.ImplantType == ImplantType.WithoutAbutmentWithImport)
                        t.ImplantType = ImplantType.CustomAbutmentWithImport;
                    else
                        t.ImplantType = ImplantType.CustomAbutment;
                }
            }

            // OffsetSubstructure always ends with SubstructureScan; the change is logged only when
            // the type was different.
            if (t.ReconstructionType == ReconstructionType.OffsetSubstructure)
            {
                if ((t.ImplantType != ImplantType.SubstructureScan) && !hideAnyOutputForBackgroundReading)
                    ErrorReporting.AddSessionEvent("WarningForcingOffsetSubstructureImplantTypeSubstructureScanForTooth(Tooth=" + t.Number.ToString() + ", OldImplantType=" + t.ImplantType.ToString() + ", NewImplantType=" + ImplantType.SubstructureScan.ToString() + ")");
                t.ImplantType = ImplantType.SubstructureScan;
            }
            else if ((t.ReconstructionType == ReconstructionType.OffsetCoping) && (t.ImplantType == ImplantType.SubstructureScan) && Config.ApplicationSettings.OffsetCopingImplantTypeSubstructureAndVirtualGingivaRequiredConvertToOffsetSubstructure)
            {
                var virtualGingivaDesignMode = t.Parameters.FirstOrDefault(p => p.Type == ConstructionParam.VirtualGingivaDesignMode);
                if ((virtualGingivaDesignMode != null) && (virtualGingivaDesignMode.Value > 1))
                {
                    t.ReconstructionType = ReconstructionType.OffsetSubstructure;
                    var convertedToothNumbers = new List<int>();
                    convertedToothNumbers.Add(t.Number);
                    foreach (var other in treatment.Teeth)
                        if ((t.Number != other.Number) && (Tooth.IsUpperNumber(other.Number) == Tooth.IsUpperNumber(t.Number)) && (other.ReconstructionType == ReconstructionType.OffsetCoping) && (other.ImplantType == ImplantType.SubstructureScan))
                        {
                            convertedToothNumbers.Add(other.Number);
                            other.ReconstructionType = ReconstructionType.OffsetSubstructure;
                        }
                    if (!hideAnyOutputForBackgroundReading)
                        ErrorReporting.AddSessionEvent("PritaTrajectReconstructionTypeOffsetCopingImplantTypeSubstructureAndVirtualGingivaRequiredConvertToOffsetSubstructure(ToothNumbers=" + string.Join("-", convertedToothNumbers) + ")");
                }
            }
        }

        // Any error-class unknown parameter makes the load fail; the dialog is skipped when output
        // is hidden, but false is still returned.
        if (strUnknownParametersError.Length > 0)
        {
            if (!hideAnyOutputForBackgroundReading)
                SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("TheFollowingConstructionParamsAreUnknownInThisSystem", strUnknownParametersError.ToString()), ConfigBase.Translation["ErrorTheProjectContainsConstructionParamsThatAreUnkownInThisSystemAndCannotBeIgnored"], MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Pure arithmetic mapping: numbers below 109 are reflected as 139 minus the number, others are
    /// shifted down by 68. Examples: 100 gives 39, 108 gives 31, 109 gives 41, 120 gives 52.
    /// </summary>
    private static int GetFakeToothNumber(int dtNumber)
    {
        if (dtNumber < 109)
            return 139 - dtNumber;
        return dtNumber - 68;
    }

    /// <summary>
    /// Reads a library preselection file and, only if the named default library exists and may be
    /// used as default, stores its name on the jaw. In every other case a message is shown and the
    /// jaw is left unchanged; exceptions from opening or deserializing the file are not caught
    /// here.
    /// </summary>
    private static void ApplyToothLibraryPreselection(Jaw jawToAddTo, string libraryPreselectionFile)
    {
        var serializer = ConfigBase.GetXmlSerializer(typeof(ProjectFileXML.ToothLibraryPreselection));
        using var reader = new FileStream(libraryPreselectionFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        var libPresTmp = (ProjectFileXML.ToothLibraryPreselection)serializer.Deserialize(reader);
        var f = ToothLibrary.Find(libPresTmp.Default);

        if (f == null)
        {
            SolverenMessageBox.Show(ConfigBase.Translation["ToothLibraryNotFound"] + libPresTmp.Default);
            return;
        }

        if (!f.CanBeUsedAsDefault)
        {
            // A null unlock state is treated as unlocked, so such a library is reported as
            // incomplete, not locked.
            if (!((bool?)f.IsUnlocked ?? true))
                SolverenMessageBox.Show(ConfigBase.Translation["LibraryLocked"] + ": " + libPresTmp.Default);
            else
                SolverenMessageBox.Show(ConfigBase.Translation["LibraryIncomplete"] + ": " + libPresTmp.Default);
            return;
        }
        jawToAddTo.PreselectedToothLibrary = libPresTmp.Default;
    }

    /// <summary>
    /// Interactive import of external meshes and implant pin data next to a project file. It works
    /// out which mesh types the teeth need, asks for a source file for each one and copies or
    /// merges it into a fixed destination name, then reads implant_pin_data_*.xml files from a
    /// folder the user picks and writes one .implantPosition file per tooth. Aborting at a mesh
    /// prompt returns at once, so no pin data is imported either.
    /// </summary>
    private static void ImportFromExternalSource(string projectFile, ProjectFileXML.Treatment prj)
    {
        var expectedExternalImportFiles = new Dictionary<ToothPartType, string>();
        // Destination names share the project file's path without extension. Example:
        // folder\case.xml gives folder\case.stl for the jaw and folder\case-gingiva.stl,
        // folder\case-marker.stl and so on for the other types.
        var dir = Path.GetDirectoryName(projectFile) + @"\" + Path.GetFileNameWithoutExtension(projectFile);
        expectedExternalImportFiles.Add(ToothPartType.UnsegmentedJaw, dir + @".stl");
        var implantPositionList = new List<int>();
        string foundAnyAssociatedMeshFilePath = null;
        CoordinateSystem implantPositionCoordinateSystem;

        // Specify missing ToothPartTypes that may will be imported
        foreach (var t in prj.Teeth)
        {
            // Each part type is added at most once, however many teeth ask for it; the ContainsKey
            // checks keep Add from throwing on the second request.
            if (t.SeparateGingivaScan == true && !expectedExternalImportFiles.ContainsKey(ToothPartType.Gingiva))
                expectedExternalImportFiles.Add(ToothPartType.Gingiva, dir + @"-gingiva.stl");
            if (t.SituScan && !expectedExternalImportFiles.ContainsKey(ToothPartType.SituScan))
                expectedExternalImportFiles.Add(ToothPartType.SituScan, dir + @"-situ.stl");
            // A waxup reconstruction with SeparateWaxupScan unset counts as having a separate
            // waxup scan.
            if (ReconstructionTypeCollection.Waxups.Contains(t.ReconstructionType) && (t.SeparateWaxupScan ?? true) && !expectedExternalImportFiles.ContainsKey(ToothPartType.WaxupScan))
                expectedExternalImportFiles.Add(ToothPartType.WaxupScan, dir + @"-waxup.stl");
            if (t.ReconstructionType == ReconstructionType.Antagonist && !expectedExternalImportFiles.ContainsKey(ToothPartType.Antagonist))
                expectedExternalImportFiles.Add(ToothPartType.Antagonist, dir + @"-antagonist.stl");
            // Implant teeth are either queued for pin data (when importing with implant positions)
            // or make the project expect a marker scan; the queue can only fill while that setting
            // is on.
            if (t.ImplantType == ImplantType.CustomAbutment || t.ImplantType == ImplantType.WithoutAbutment)
            {
                if (Config.ApplicationSettings.DoImportWithImplantPositions)
                implantPositionList.Add(t.Number);
                else if (!expectedExternalImportFiles.ContainsKey(ToothPartType.ScanAbutmentScan))
                    expectedExternalImportFiles.Add(ToothPartType.ScanAbutmentScan, dir + @"-marker.stl");
            }
        }
        // Ask If Customer Wants To Import Position By Scanners
        implantPositionCoordinateSystem = CoordinateSystem.OpticalModelScan;
        // Index 0 keeps the optical model scan coordinate system. Indices 1 and 2 switch to
        // ImplantMeasurement and expect a marker scan. Adding the marker key cannot collide here,
        // since a non-empty queue means the setting is on, and then the loop above never adds that
        // key.
        if (implantPositionList.Count > 0)
        {
            var out_selectionIndex = MultiMessageBox.Show(ConfigBase.Translation["SelectImplantPositionImportMode"],
                            new[] { "ImportFromSameScanner", // return 0
                                    "ImportFromDifferentScanners", // return 1
                                    "ImportFromDifferentScannersWithRegistrationObject" }); // return 2
            // Adjust the expected files so that ImplantPosition imports the correct mesh files later
            if (out_selectionIndex > 0)
            {
                implantPositionCoordinateSystem = CoordinateSystem.ImplantMeasurement;
                expectedExternalImportFiles.Add(ToothPartType.ScanAbutmentScan, dir + @"-marker.stl");
                var implantreferenceFile = dir + "-implantreference.stl";
                // For index 1, an existing reference object file from an earlier import is deleted
                // only after the user confirms; index 2 instead expects that file as a
                // registration object.
                if ((out_selectionIndex == 1) && File.Exists(implantreferenceFile))  // only for safety!
                    if (SolverenMessageBox.Show(ConfigBase.Translation["DeletePreviouslyImportedReferenceObject"], "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        File.Delete(implantreferenceFile);
                if (out_selectionIndex == 2)
                    expectedExternalImportFiles.Add(ToothPartType.ImplantReferenceObjectForRegistration, implantreferenceFile);
            }
        }

        foreach (var tpt in expectedExternalImportFiles.Keys)
        {
            var dstFile = expectedExternalImportFiles[tpt];
            // Ask To replaceOrKeep
            if (File.Exists(dstFile))
            {
                // An existing destination gives three choices: 0 keeps it and moves to the next
                // type, 1 replaces it, 2 aborts the whole import.
                var selectionIndex = MultiMessageBox.Show(ConfigBase.Translation["ScanAlreadyExistsOfType"] + " " + ConfigBase.Translation[tpt.ToString()],
                                                                  new[] { "KeepMesh", "ReplaceMesh", "AbortImport" });
                if (selectionIndex == 0)
                    continue;
                if (selectionIndex == 2)
                    return;
            }

            // Ask for File
            var title = ConfigBase.Translation["PleaseSelectFileToLoadFor"] + " " + ConfigBase.Translation[tpt.ToString()];
            var srcFiles = Scene.GetMeshFilenamesFromDialog(title,
                                                            true, true, Path.GetDirectoryName(projectFile));
            // Cancelling the file dialog or selecting nothing skips only this part type.
            if ((srcFiles == null) || (srcFiles.Length == 0))
                continue;

            // Import File
            using (new HourGlassHolder())
            {
                // Several source files are merged into one mesh and written in PLY format to the
                // destination path. A file that fails is reported on its own and the rest are
                // still merged; nothing is written when no vertices were collected.
                if (srcFiles.Length > 1)
                {
                    try
                    {
                        using (new HourGlassHolder())
                        using (var v = new Viewer())
                        using (var vo = new ViewerObject(v))
                        {
                            foreach (var file in srcFiles)
                            {
                                try
                                {
                                    // Files with these extensions are refused by throwing into the
                                    // generic catch, which reports them as load errors.
                                    if ((file.ToLowerInvariant().EndsWith(".sdfa")) || file.ToLowerInvariant().EndsWith(".drmsdfa") || file.ToLowerInvariant().EndsWith(".csdfa"))
                                        throw new Exception();
                                    using (var voSrc = new ViewerObject(v, file))
                                    {
                                        if (voSrc.VertexCount == 0)
                                            throw new Exception("Empty mesh");
                                        vo.CopyIntoMesh(voSrc, true);
                                    }
                                    // The folder of the last successfully loaded file becomes the
                                    // start folder of the pin-data folder dialog below.
                                    foundAnyAssociatedMeshFilePath = Path.GetDirectoryName(Path.GetFullPath(file));
                                }
                                catch (MeshFileIOInvalidEncryptionExceptionDotNet e)
                                {
                                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingEncryptedFile"] + ":" + file + " [Error-Details: " + e.Message + "]", title);
                                }
                                catch (MeshFileIOExceptionDotNet e)
                                {
                                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + file + " [Error-Details: " + e.Message + "]", title);
                                }
                                catch (Exception ex)
                                {
                                    ErrorReporting.HandleException(ex, !(ex is SystemException) && !(ex is SE_ExceptionDotNet));
                                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + file + " [Error-Details: " + ex.Message + "]", title);
                                }
                            }
                            if (vo.VertexCount > 0)
                            {
                                try
                                {
                                    if (vo.SaveToFile(MeshFileFormat.PLY, dstFile) != RetVal.Ok)
                                        throw new Exception();
                                }
                                catch (Exception)
                                {
                                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorCopyingFileToProjectDir"]);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["ErrorCopyingFileToProjectDir"]);
                    }
                }
                else
                    try
                    {
                        // A single file is copied as is, overwriting the destination.
                        File.Copy(srcFiles[0], dstFile, true);
                        foundAnyAssociatedMeshFilePath = Path.GetDirectoryName(Path.GetFullPath(srcFiles[0]));
                    }
                    catch (Exception)
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["ErrorCopyingFileToProjectDir"] + " : " + srcFiles[0] + " -> " + dstFile);
                    }
            }
        }
        // Find or guess pinfile folder
        if (implantPositionList.Count > 0)
        {
            string[] files = null;
            // Repeats the folder dialog until the user cancels (files stays null) or picks a
            // folder whose top level holds at least one implant_pin_data_*.xml file.
            while (true)
            {
                var fbd = new System.Windows.Forms.FolderBrowserDialog();
                fbd.Description = ConfigBase.Translation["SelectFolderWithImplantPinData"];
                if (foundAnyAssociatedMeshFilePath != null)
                    fbd.SelectedPath = foundAnyAssociatedMeshFilePath;
                fbd.ShowNewFolderButton = false;
                if (fbd.ShowDialog((System.Windows.Application.Current?.MainWindow) as System.Windows.Forms.IWin32Window) != System.Windows.Forms.DialogResult.OK)
                {
                    files = null;
                    break;
                }
                files = System.IO.Directory.GetFiles(fbd.SelectedPath, "implant_pin_data_*.xml", System.IO.SearchOption.TopDirectoryOnly);
                if (files.Any())
                    break;
                SolverenMessageBox.Show(ConfigBase.Translation["DirectoryDoesntContainSuitableImplantPositionFiles"]);
            }

            if (files != null)
            {
                // Ask For Override
                bool? replaceAllOrKeepAll = null;

                foreach (var f in files)
                {
                    // The tooth number is the last underscore-separated part of the file name:
                    // implant_pin_data_14.xml gives "14", which is turned into an FDI number. A
                    // non-numeric last part makes int.Parse throw, and that is not caught here.
                    var nameParts = Path.GetFileNameWithoutExtension(f).Split('_');
                    var tnFDI = I18nProvider.GetToothNumberFDI(int.Parse(nameParts[nameParts.Length - 1]));
                    // A pin file for a tooth not queued as an implant only shows a warning and is
                    // still imported; a queued tooth is removed from the queue so that only teeth
                    // without a file are left at the end.
                    if (!implantPositionList.Contains(tnFDI))
                        SolverenMessageBox.Show(ConfigBase.Translation["ImplantPositionFoundForToothButIsNotDefinedAccordinglyInDentalDB"] + " " + I18nProvider.GetToothNumberForDisplay(tnFDI));
                    else
                        implantPositionList.Remove(tnFDI);
                    ProjectFileXML.Implant implant = null;
                    var serializer = ConfigBase.GetXmlSerializer(typeof(ProjectFileXML.Implant));
                    // Deserialization errors are swallowed and show up below as a null implant
                    // with an invalid-format message.
                    try
                    {
                        using var reader = new StreamReader(f);
                        implant = (ProjectFileXML.Implant)serializer.Deserialize(reader);
                    }
                    catch
                    { }
                    if (implant == null)
                        SolverenMessageBox.Show(ConfigBase.Translation["InvalidImplantXMLFileFormat"] + " " + f);
                    else
                    {
                        var ip = new ProjectFileXML.ImplantPosition();

                        // The library name is the configured prefix followed by the pin file's
                        // system; an empty system leaves the library null.
                        if (string.IsNullOrEmpty(implant.System))
                            ip.Library = null;
                        else
                            ip.Library = Config.ApplicationSettings.ImplantPinDataLibraryImportPrefix + implant.System;
                        ip.CoordinateSystem = implantPositionCoordinateSystem;

                        ip.Axis.x = implant.AxisI;
                        ip.Axis.y = implant.AxisJ;
                        ip.Axis.z = implant.AxisK;
                        ip.Position.x = implant.OriginI;
                        ip.Position.y = implant.OriginJ;
                        ip.Position.z = implant.OriginK;
                        ip.Orientation.x = implant.OrientationI;
                        ip.Orientation.y = implant.OrientationJ;
                        ip.Orientation.z = implant.OrientationK;
                        // A usable orientation is replaced by Axis × Orientation. Example: axis
                        // (0,0,1) and orientation (1,0,0) give (0,1,0).
                        if (!ip.Orientation.isNaN_Or_Infinity && !ip.Orientation.isZeroVector)
                            ip.Orientation = ip.Axis.Cross(ip.Orientation);
                        // Imported positions always use +Z as the screw axis and the type
                        // "default".
                        ip.ImportGeometryAxisScrew = new Vec3(0, 0, 1);
                        ip.Type = "default";
                        var positionSerializer = ConfigBase.GetXmlSerializer(typeof(ProjectFileXML.ImplantPosition));

                        // Ask if overriding
                        var dstFile = dir + "-" + tnFDI.ToString() + ".implantPosition";
                        if (File.Exists(dstFile))
                        {
                            // replaceAllOrKeepAll stays null until the user picks "none" (false:
                            // later existing files are skipped silently) or "all" (true: later
                            // ones are overwritten without asking). Choice 0 skips this file only
                            // and choice 1 overwrites this file only.
                            if (replaceAllOrKeepAll == false)
                                continue;
                            if (replaceAllOrKeepAll == null)
                            {
                                var selectionIndex = MultiMessageBox.Show(
                                    ConfigBase.Translation["ImplantPositionAlreadyStoredForTooth"] + " " +
                                    I18nProvider.GetToothNumberForDisplay(tnFDI) + "\n\n" + ConfigBase.Translation["ReplaceQuestion"],
                                    new[] { "ImportOverwriteImplantNo", // return 0
                                            "ImportOverwriteImplantYes", // return 1
                                            "ImportOverwriteImplantNone", // return 2
                                            "ImportOverwriteImplantAll" }); // return 3
                                if (selectionIndex == 0)
                                    continue;
                                if (selectionIndex == 2)
                                {
                                    replaceAllOrKeepAll = false;
                                    continue;
                                }
                                if (selectionIndex == 3)
                                    replaceAllOrKeepAll = true;
                            }
                        }

                        // Save File
                        try
                        {
                            // Serialization errors are shown and the loop moves on to the next pin
                            // file.
                            using var writer = new StreamWriter(dstFile);
                            positionSerializer.Serialize(writer, ip);
                        }
                        catch (Exception)
                        {
                            SolverenMessageBox.Show(ConfigBase.Translation["ErrorImportingImplantPositionFile"]);
                        }
                    }
                }
            }

            // Queued implant teeth left over had no pin file, or the user cancelled the folder
            // dialog; all of them are listed in one message.
            if (implantPositionList.Count > 0)
            {
                var missingTeeth = "";
                foreach (var tnfdi in implantPositionList)
                    missingTeeth += " " + I18nProvider.GetToothNumberForDisplay(tnfdi);
                SolverenMessageBox.Show(ConfigBase.Translation["ImplantPositionNotFoundForTooth"] + missingTeeth);
            }
        }
    }

    /// <summary>
    /// Copies material, colour, library restriction and device fields from a project tooth onto a
    /// scene tooth. Older files carry colours as a "_Color_" suffix inside material strings; these
    /// are split off in a fixed order, and both pt and dt are changed along the way.
    /// Partial-denture materials and colours only fill prosthetic fields that are still blank.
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

        dt.MaterialBar = pt.MaterialBar;
        dt.MaterialNameBar = pt.MaterialNameBar;

        dt.PostAndCoreMaterial = pt.PostAndCoreMaterial;
        dt.PostAndCoreMaterialName = pt.PostAndCoreMaterialName;

        dt.MaterialModel = pt.MaterialModel;  // ModelMaterial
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

        #region xml to deserialization backward compatibility 15.1
        // Example: MaterialPartialTooth "Mat_Color_Red" with no partial colour becomes material
        // "Mat" and colour "Red", before the values are copied over below.
        if (!string.IsNullOrWhiteSpace(pt.MaterialPartialTooth) && string.IsNullOrWhiteSpace(pt.ColorPartialTooth))
            TryParseColorFromMaterialAndStripFromMaterial(ref pt.MaterialPartialTooth, ref pt.ColorPartialTooth);

        if (!string.IsNullOrWhiteSpace(pt.MaterialPartialGingiva) && string.IsNullOrWhiteSpace(pt.ColorPartialGingiva))
            TryParseColorFromMaterialAndStripFromMaterial(ref pt.MaterialPartialGingiva, ref pt.ColorPartialGingiva);

        //this has to be done after TryParseColorFromMaterialAndStripFromMaterial so that the colors are processed (old struture only)
        if (string.IsNullOrWhiteSpace(dt.MaterialProstheticTooth) && !string.IsNullOrWhiteSpace(pt.MaterialPartialTooth))
            dt.MaterialProstheticTooth = pt.MaterialPartialTooth;

        if (string.IsNullOrWhiteSpace(dt.MaterialNameProstheticTooth) && !string.IsNullOrWhiteSpace(pt.MaterialNamePartialTooth))
            dt.MaterialNameProstheticTooth = pt.MaterialNamePartialTooth;

        if (string.IsNullOrWhiteSpace(dt.MaterialProstheticGingiva) && !string.IsNullOrWhiteSpace(pt.MaterialPartialGingiva))
            dt.MaterialProstheticGingiva = pt.MaterialPartialGingiva;

        if (string.IsNullOrWhiteSpace(dt.MaterialNameProstheticGingiva) && !string.IsNullOrWhiteSpace(pt.MaterialNamePartialGingiva))
            dt.MaterialNameProstheticGingiva = pt.MaterialNamePartialGingiva;
        #endregion

        dt.MaterialPartialFramework = pt.MaterialPartialFramework;
        dt.MaterialNamePartialFramework = pt.MaterialNamePartialFramework;

        dt.RenderEffectMaterialName = pt.RenderEffectMaterialName;
        dt.RenderEffectMaterialNameAbutment = pt.RenderEffectMaterialNameAbutment;

        // With no explicit colour, a colour suffix is split off dt.Material, which was copied from
        // pt above, and written into pt.Color.
        if (string.IsNullOrWhiteSpace(pt.Color))
            TryParseColorFromMaterialAndStripFromMaterial(ref dt.Material, ref pt.Color);
        // Empty, "-" and all-dash colours count as unset and fall back to the treatment colour.
        // Example: "--" trims to "" and so uses treatment.ToothColor.
        if (!string.IsNullOrEmpty(pt.Color) && (pt.Color != "-") && (pt.Color.Trim('-') != ""))
            dt.ToothColor = pt.Color;
        else
            dt.ToothColor = treatment.ToothColor;
        // A set treatment colour is always stored under its own keyword, even when the tooth has
        // its own colour.
        if (!string.IsNullOrWhiteSpace(treatment.ToothColor) && (treatment.ToothColor != "-") && (treatment.ToothColor.Trim('-') != ""))
            dt.SetToothColorByKeyword("ToothColorFromTreatment", treatment.ToothColor);
        //this has to be done after TryParseColorFromMaterialAndStripFromMaterial so that the colors are processed (old structure only)
        if (string.IsNullOrWhiteSpace(pt.ColorProstheticTooth) && !string.IsNullOrWhiteSpace(pt.ColorPartialTooth))
            pt.ColorProstheticTooth = pt.ColorPartialTooth;

        if (string.IsNullOrWhiteSpace(pt.ColorProstheticGingiva) && !string.IsNullOrWhiteSpace(pt.ColorPartialGingiva))
            pt.ColorProstheticGingiva = pt.ColorPartialGingiva;

        if (!string.IsNullOrWhiteSpace(pt.ColorPartialFramework))
            dt.SetToothColorByKeyword("PartialFramework", pt.ColorPartialFramework);

        if (string.IsNullOrWhiteSpace(pt.ColorProstheticTooth))
            TryParseColorFromMaterialAndStripFromMaterial(ref dt.MaterialProstheticTooth, ref pt.ColorProstheticTooth);
        // ToothColor is replaced by the prosthetic tooth colour when it is blank, or, for
        // ProstheticTooth reconstructions, when it holds only dashes, underscores and spaces.
        if (!string.IsNullOrWhiteSpace(pt.ColorProstheticTooth))
        {
            dt.SetToothColorByKeyword("ProstheticTooth", pt.ColorProstheticTooth);
            if ((string.IsNullOrWhiteSpace(dt.ToothColor)) || ((pt.ReconstructionType == ReconstructionType.ProstheticTooth) && (dt.ToothColor.Trim('-', '_', ' ').Length == 0)))
                dt.ToothColor = pt.ColorProstheticTooth;
        }

        if (string.IsNullOrWhiteSpace(pt.ColorProstheticGingiva))
            TryParseColorFromMaterialAndStripFromMaterial(ref dt.MaterialProstheticGingiva, ref pt.ColorProstheticGingiva);
        // The gingiva and monoblock keywords are set even when the colour stays blank after
        // parsing, unlike most keywords above, which are only set when non-blank.
        dt.SetToothColorByKeyword("ProstheticGingiva", pt.ColorProstheticGingiva);

        if (string.IsNullOrWhiteSpace(pt.ColorProstheticMonoblock))
            TryParseColorFromMaterialAndStripFromMaterial(ref dt.MaterialProstheticMonoblock, ref pt.ColorProstheticMonoblock);
        dt.SetToothColorByKeyword("ProstheticMonoblock", pt.ColorProstheticMonoblock);

        // The base-with-teeth colour is parsed only when the material is present and no colour was
        // given; it can fill ToothColor under the same rule as the prosthetic tooth colour above.
        if (!string.IsNullOrWhiteSpace(dt.MaterialProstheticBaseWithTeeth) && string.IsNullOrWhiteSpace(pt.ColorProstheticBaseWithTeeth))
            TryParseColorFromMaterialAndStripFromMaterial(ref dt.MaterialProstheticBaseWithTeeth, ref pt.ColorProstheticBaseWithTeeth);
        if (!string.IsNullOrWhiteSpace(pt.ColorProstheticBaseWithTeeth))
        {
            dt.SetToothColorByKeyword("ProstheticBaseWithTeeth", pt.ColorProstheticBaseWithTeeth);
            if ((string.IsNullOrWhiteSpace(dt.ToothColor)) || ((pt.ReconstructionType == ReconstructionType.ProstheticTooth) && (dt.ToothColor.Trim('-', '_', ' ').Length == 0)))
                dt.ToothColor = pt.ColorProstheticBaseWithTeeth;
        }

        if (!string.IsNullOrWhiteSpace(pt.ColorAbutment))
            dt.SetToothColorByKeyword("Abutment", pt.ColorAbutment);

        // The raw restriction patterns and device ids are passed through unchanged.
        dt.ImplantLibraryRestrictionRegex = pt.ForceImplantLibrary;
        dt.ImplantLibraryRestrictionRegexAbutment = pt.ForceImplantLibraryAbutment;
        dt.ProstheticToothSetLibraryRestrictionRegEx = pt.ForceProstheticToothSets;
        dt.OcclusalPlaneRegistrationDeviceID = pt.OcclusalPlaneRegistrationDeviceID;
        dt.GothicArchTracerID = pt.GothicArchTracerID;
    }

    /// <summary>
    /// DoLoadEncryptedXml has three states. False reads plain XML only. Null accepts plain or
    /// encrypted. True requires encrypted and throws
    /// LoadPritaTrajectRelatedXmlFileNotEncryptedException for plain files.
    /// </summary>
    public static object LoadPritaTrajectRelatedXmlFile(string fname, Type typeOfXml, bool? DoLoadEncryptedXml)
    {
        // Inside this method the parameter DoLoadEncryptedXml hides the static field of the same
        // name, so only the argument decides the mode.
        var serializer = ConfigBase.GetXmlSerializer(typeOfXml);

        using var reader = new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.Read);

        if (DoLoadEncryptedXml == false)
        {
            return serializer.Deserialize(reader);
        }

        // Plain files are recognised by the root element tag, which is "<" plus the type name.
        // Example: ProjectFileXML.Implant is searched for as "<Implant".
        var noEncryptedSearchTerm = "<" + typeOfXml.Name.ToString();

        const int BufferSize = 2000;
        var buffer = new byte[BufferSize];

        // Only up to the first 2000 bytes are sniffed, so a plain file whose root tag starts later
        // than that is treated as encrypted. Files of 4 bytes or fewer are rejected outright.
        var bytesRead = StreamUtils.ReadAtLeast(reader, buffer, 0, buffer.Length);
        if (bytesRead <= 4)
            throw new FileFormatException("File too small.");

        // The buffer is decoded both with the default ANSI code page and as UTF-8, so the tag is
        // found in either encoding.
        if (Encoding.Default.GetString(buffer).Contains(noEncryptedSearchTerm) || Encoding.UTF8.GetString(buffer).Contains(noEncryptedSearchTerm))
        {
            if (DoLoadEncryptedXml == null)
            {
                // The sniff moved the stream forward, so it is rewound before the serializer reads
                // the whole file.
                reader.Seek(0, SeekOrigin.Begin);
                return serializer.Deserialize(reader);
            }

            throw new LoadPritaTrajectRelatedXmlFileNotEncryptedException(fname);
        }

        // The stream is closed before the file is handed by name to the native LoadCryptoBlob.
        reader.Close();

        var res = DentalBaseNatives.LoadCryptoBlob(fname);
        // A null or empty decrypted blob is treated as invalid data.
        if (res == null || res.Length == 0)
            throw new InvalidDataException();

        using var memory = new MemoryStream(res);
        // With CustomerID 0 the full decrypted XML is written to the trace output, and the stream
        // is set back to the start before deserializing.
        if (Viewer.CustomerID == 0)
        {
            var resStr = Encoding.UTF8.GetString(memory.ToArray());
            Trace.WriteLine("LoadPritaTrajectRelatedXmlFile: " + fname + " type=" + typeOfXml?.ToString() + " content=" + Environment.NewLine + resStr);
            // Restore Position
            memory.Seek(0, SeekOrigin.Begin);
        }

        return serializer.Deserialize(memory);
    }

    #region process project
    /// <summary>
    /// Loads the implant parts for one tooth from an implant position and adds them to the tooth.
    /// For positions measured outside the optical model and intraoral scans it also hides those
    /// parts and attaches a registration reference object and a marker scan, or records them as
    /// missing meshes. Returns null when GetImplantPartsFromPosition fails, leaving the tooth
    /// without implant parts.
    /// </summary>
    static List<ToothPart> ProcessImplantPosition(Jaw jawToAddTo, Scene sceneToAddTo, ToothPartProvider partProvider, Tooth dt, ProjectFileXML.ImplantPosition ip)
    {
        if (!string.IsNullOrEmpty(ip.ImplantPositionFilename))
            jawToAddTo.SceneFileDebugInformation.AddTextFile(ip.ImplantPositionFilename);

        using (new HourGlassHolder())
        {
            var parts = GetImplantPartsFromPosition(ip, dt, sceneToAddTo);
            if ((parts == null) || (parts.Count == 0))
                ErrorReporting.AddSessionEvent("ImplantPositionFileProcessForToothFailed(Tooth=" + dt.ToothNumber.ToString() + ")");
            else
                ErrorReporting.AddSessionEvent("ImplantPositionFileProcessForToothLoadedParts(Tooth=" + dt.ToothNumber.ToString() + ", Count=" + parts.Count.ToString() + ")");
            if (parts == null)
                return null;

            // The position file path is stored relative to the project folder together with the
            // position itself.
            var implantPositionFilename = ip.ImplantPositionFilename;
            ConfigBase.MakePathRelativeTo(ref implantPositionFilename, jawToAddTo.ProjectDir);
            dt.PritaTrajectImplantPositionFile = new KeyValuePair<string, ProjectFileXML.ImplantPosition>(implantPositionFilename, ip);
            // Positions in any other coordinate system still have to be registered into the scan,
            // so their parts stay hidden until then.
            if ((ip.CoordinateSystem != CoordinateSystem.OpticalModelScan) && (ip.CoordinateSystem != CoordinateSystem.IntraoralScan) && (parts != null))
            {
                foreach (var t in parts)
                    t.Visible = false;

                // The reference object is looked for in order: already on the tooth, from the part
                // provider, and finally built from the implant library.
                var ip_implantReferenceObjectForRegistration = dt[ToothPartType.ImplantReferenceObjectForRegistration];
                if (ip_implantReferenceObjectForRegistration == null)
                {
                    ip_implantReferenceObjectForRegistration = partProvider.GetPart(dt.ToothNumber, "implantreference", ToothPartType.ImplantReferenceObjectForRegistration, false, true);
                    if (ip_implantReferenceObjectForRegistration != null)
                        dt.AddPart(ip_implantReferenceObjectForRegistration);
                }
                if (ip_implantReferenceObjectForRegistration == null)
                {
                    var at = parts.FirstOrDefault(p => p.PartType == ToothPartType.AbutmentSupport);
                    if ((at != null) && (dt.ImplantConfig != null))
                    {
                        ToothPart newImplantReferenceObjectForRegistration = null;
                        try
                        {
                            newImplantReferenceObjectForRegistration = dt.ImplantConfig.LoadImplantPart(sceneToAddTo, ToothPartType.ScanAbutmentGeometry); // ScanAbutmentGeometry is LibraryPta of implantReferenceObjectForRegistration
                        }
                        catch
                        { }
                        if (newImplantReferenceObjectForRegistration != null)
                        {
                            // Places the library reference object like the abutment support: its
                            // own load matrix is undone, the abutment support's load matrix is
                            // applied, then the abutment support's world matrix. A missing load
                            // matrix counts as identity.
                            newImplantReferenceObjectForRegistration.MatrixToWorld = (newImplantReferenceObjectForRegistration.GetMeshData_Matrix4("ImplantMatrixOnFileLoad") ?? Matrix4.Identity).Inverse() *
                                                                                     (at.GetMeshData_Matrix4("ImplantMatrixOnFileLoad") ?? Matrix4.Identity) *
                                                                                     at.MatrixToWorld;// mapping MatrixToWorld from AbutmentSupport to ScanAbutmentGeometry
                            newImplantReferenceObjectForRegistration.ApplyTransformationToMesh();

                            // At most one reference object per jaw side: when that side already
                            // has one, the new mesh is copied into it and the new object disposed;
                            // otherwise the new object is retyped and becomes the reference
                            // object.
                            ip_implantReferenceObjectForRegistration = jawToAddTo.AllPartsOfType(ToothPartType.ImplantReferenceObjectForRegistration, dt.IsUpper).FirstOrDefault();
                            if (ip_implantReferenceObjectForRegistration == null)
                            {
                                newImplantReferenceObjectForRegistration.PartType = ToothPartType.ImplantReferenceObjectForRegistration;
                                newImplantReferenceObjectForRegistration.IsAddedToViewer = true;
                                newImplantReferenceObjectForRegistration.SetColorAndOpacityByType();
                                ip_implantReferenceObjectForRegistration = newImplantReferenceObjectForRegistration;
                            }
                            else
                            {
                                ip_implantReferenceObjectForRegistration.CopyIntoMesh(newImplantReferenceObjectForRegistration, true);
                                newImplantReferenceObjectForRegistration.Dispose();
                            }
                            dt.AddPart(ip_implantReferenceObjectForRegistration);
                        }
                    }
                }
                // Parts that could not be found are recorded as missing meshes on the tooth, so
                // the user can supply them later.
                if (ip_implantReferenceObjectForRegistration == null)
                    jawToAddTo.AddMissingMesh(ToothPartType.ImplantReferenceObjectForRegistration, dt);

                var ip_markerScan = partProvider.GetPart(dt.ToothNumber, "marker", ToothPartType.ScanAbutmentScan);
                if (ip_markerScan == null)
                    jawToAddTo.AddMissingMesh(ToothPartType.ScanAbutmentScan, dt);
                else
                    dt.AddPart(ip_markerScan);
            }
            // Parts are added to the tooth only after the coordinate system is set; this runs for
            // every coordinate system.
            dt.ImplantPositionCoordinateSystem = ip.CoordinateSystem;
            foreach (var p in parts)
                dt.AddPart(p);
            return parts;
        }
    }

    /// <summary>
    /// For each non-antagonist tooth on one side (lower when lowerOnly, else upper), fetches an
    /// unsegmented jaw scan from the provider and returns the last one found. A scan not yet in the
    /// jaw is attached to a free tooth slot next to the existing teeth: first searching mesially,
    /// then distally, preferring a healthy or new tooth over a missing one. If it ends up on no
    /// tooth, it is attached to the tooth that produced it.
    /// </summary>
    static ToothPart LoadAdditionalOverviewScan(Jaw jawToAddTo, ToothPartProvider partProvider, bool lowerOnly)
    {
        var createdTeeth = new List<Tooth>();
        ToothPart tp = null;

        foreach (var dt in lowerOnly ? jawToAddTo.LowerTeeth : jawToAddTo.UpperTeeth)
        {
            if (dt.ReconstructionType != ReconstructionType.Antagonist)
            {
                var newtp = partProvider.GetPart(dt.ToothNumber, "", ToothPartType.UnsegmentedJaw, true, true);
                if (newtp != null)
                {
                    tp = newtp;
                    if (!jawToAddTo.AllParts.Contains(newtp))
                    {
                        ErrorReporting.AddSessionEvent("LoadingMissingOverviewScan...");
                        var lookingForNextIsMissingTooth = false;
                        // Both passes run even after the first one succeeds, so the same scan can
                        // be attached to one tooth per pass.
                        for (var looking = 0; looking < 2; looking++)
                        {
                            var lookingForNextMesially = looking == 0; // at first search for next neighbours that are not yet set, then try to search if there are any free gaps remaining in all Mesial directions 
                            Tooth addToInsteadTooth = null;
                            Tooth missingTooth = null;
                            var axisOcclusalOfNewTtmp = Vec3.NaN;
                            // Only teeth without a neighbour in the searched direction are start
                            // points. The next tooth in that direction, or a new tooth created
                            // from its possible number, is the candidate; a non-positive possible
                            // number skips the start point.
                            foreach (var n in lowerOnly ? jawToAddTo.LowerTeeth : jawToAddTo.UpperTeeth)
                                if (lookingForNextMesially ? n.MesialNeighbor == null : n.DistalNeighbor == null)
                                {
                                    int possibleToothNumberOfTCold = -1;
                                    if (lookingForNextMesially)
                                    {
                                        addToInsteadTooth = n.GetNextInMesialDirOrItsPossibleNumber(null, out possibleToothNumberOfTCold);
                                    }
                                    else
                                    {
                                        addToInsteadTooth = n.GetNextInDistalDirOrItsPossibleNumber(null, out possibleToothNumberOfTCold);
                                    }
                                    if (addToInsteadTooth == null)
                                    {
                                        if (possibleToothNumberOfTCold <= 0)
                                            continue;
                                        addToInsteadTooth = new Tooth(possibleToothNumberOfTCold);
                                        addToInsteadTooth.DebugInformationDeveloperTag = "LoadAdditionalOverviewScan";
                                        createdTeeth.Add(addToInsteadTooth);
                                        jawToAddTo.AddTooth(addToInsteadTooth);
                                    }
                                    else if ((addToInsteadTooth != null) && ReconstructionTypeCollection.TeethWithReconstructions.Contains(addToInsteadTooth.ReconstructionType))
                                    {
                                        addToInsteadTooth = null;
                                        continue;
                                    }
                                    if (addToInsteadTooth.ReconstructionType == ReconstructionType.MissingTooth)
                                    {
                                        if (missingTooth == null)
                                            missingTooth = addToInsteadTooth;
                                        continue;
                                    }
                                    else
                                    {
                                        axisOcclusalOfNewTtmp = n.AxisOcclusal;
                                        Trace.Assert((addToInsteadTooth.ReconstructionType == ReconstructionType.Undefined) || ReconstructionTypeCollection.HealthyToothOrPreviouslyReconstructedTooth.Contains(addToInsteadTooth.ReconstructionType), "a.ReconstructionType == ReconstructionType.Undefined || ReconstructionTypeCollection.HealthyToothOrPreviouslyReconstructedTooth.Contains(a.ReconstructionType)");
                                        addToInsteadTooth.ReconstructionType = ReconstructionType.HealthyTooth;
                                        ErrorReporting.AddSessionEvent("LoadingMissingOverviewScan CreatedHealthyTooth(" + addToInsteadTooth.ToothNumber.ToString() + ")");
                                        break;
                                    }
                                }
                            // The missing-tooth fallback is used at most once; after any
                            // attachment the flag stays set, so later passes only use healthy or
                            // new teeth.
                            if (addToInsteadTooth == null)
                                if (!lookingForNextIsMissingTooth)
                                {
                                    addToInsteadTooth = missingTooth;
                                    lookingForNextIsMissingTooth = true;
                                }
                            if (addToInsteadTooth != null)
                            {
                                if (addToInsteadTooth.ReconstructionType == ReconstructionType.MissingTooth) // may happen if there exist Missing teeth that are created upon import. If code was correct this shouldnt happen. Problem appears because we have regioned areas of teeth (left and right section of incisors) and then only on of the regions is present (right section). Then the overwiew will only be load to the present region and we need to rename it to Healthy now
                                {
                                    ErrorReporting.AddSessionEvent("LoadingMissingOverviewScan UsingMissingToothButRenamedItToHealthyToAvoidBugs(" + addToInsteadTooth.ToothNumber.ToString() + ")");
                                    addToInsteadTooth.ReconstructionType = ReconstructionType.HealthyTooth;
                                }
                                lookingForNextIsMissingTooth = true;
                                addToInsteadTooth.AddPart(newtp);
                                // When the missing-tooth fallback is used, axisOcclusalOfNewTtmp
                                // is still NaN at this point.
                                addToInsteadTooth.SetAxisOcclusalOfJawScanData(axisOcclusalOfNewTtmp);
                            }
                        }
                        // No slot found in either pass: the scan goes to the tooth it was
                        // requested for.
                        if (newtp.Teeth.Count == 0)
                        {
                            ErrorReporting.AddSessionEvent("LoadingMissingOverviewScan AssignedToSameTooth(" + dt.ToothNumber.ToString() + ")");
                            dt.AddPart(newtp);
                        }
                    }
                }
            }
        }
        return tp;
    }

    /// <summary>
    /// Finds a denture occlusal plane register or aesthetic plate scan and attaches it, hidden and
    /// marked unregistered, to all prosthetic and bite-template teeth. When none is found, teeth
    /// set to register in the wizard get a missing-mesh entry. Nothing happens when registration is
    /// forbidden.
    /// </summary>
    static void LoadDentureBiteRegisterScan(Jaw jawToAddTo, Scene sceneToAddTo, ToothPartProvider partProvider)
    {
        var regmode = ProstheticBiteTemplateChecks.GetOcclusalPlaneRegistrationMode(jawToAddTo.Teeth);
        if (regmode != null && regmode == OcclusalPlaneRegistrationMode.Forbidden)
            return;

        // A jaw-wide scan (tooth number -1) is tried first; after that each prosthetic or
        // bite-template tooth is asked for a register scan and then an aesthetic plate, and the
        // first hit wins.
        var tpMouthGuide = partProvider.GetPart(-1, "prostheticplaneregister", ToothPartType.ProstheticPlaneRegister, true, true);
        if (tpMouthGuide == null)
        {
            foreach (var dt in jawToAddTo.Teeth)
                if ((dt.ReconstructionType == ReconstructionType.ProstheticTooth) || (dt.ReconstructionType == ReconstructionType.ProstheticBiteTemplate))
                {
                    tpMouthGuide = partProvider.GetPart(dt.ToothNumber, "prostheticplaneregister", ToothPartType.ProstheticPlaneRegister, false, true);
                    if (tpMouthGuide != null)
                        break;
                    tpMouthGuide = partProvider.GetPart(dt.ToothNumber, "aestheticplate", ToothPartType.AestheticPlate, false, true);
                    if (tpMouthGuide != null)
                        break;
                }
        }
        if (tpMouthGuide == null)
        {
            foreach (var dt in jawToAddTo.Teeth)
            {
                // Only the InWizard mode records a missing mesh: a plane register for bite
                // templates, an aesthetic plate for prosthetic teeth.
                OcclusalPlaneRegistrationMode aestheticPlateUsed = dt.GetConstructionParamAsEnum<OcclusalPlaneRegistrationMode>(ConstructionParam.OcclusalPlaneRegistrationMode, OcclusalPlaneRegistrationMode.Default);
                if ((dt.ReconstructionType == ReconstructionType.ProstheticBiteTemplate) && (aestheticPlateUsed == OcclusalPlaneRegistrationMode.InWizard))
                    jawToAddTo.AddMissingMesh(ToothPartType.ProstheticPlaneRegister, dt);
                else if ((dt.ReconstructionType == ReconstructionType.ProstheticTooth) && (aestheticPlateUsed == OcclusalPlaneRegistrationMode.InWizard))
                    jawToAddTo.AddMissingMesh(ToothPartType.AestheticPlate, dt);
            }
        }
        else
        {
            // An existing registration state is kept; only an unset state becomes "unregistered".
            if (tpMouthGuide.IsUnregistered == null)
                tpMouthGuide.IsUnregistered = true;
            tpMouthGuide.Visible = false;
            foreach (var dt in jawToAddTo.Teeth)
                if ((dt.ReconstructionType == ReconstructionType.ProstheticBiteTemplate) || (dt.ReconstructionType == ReconstructionType.ProstheticTooth))
                {
                    if (!dt.IsPart(tpMouthGuide))
                        dt.AddPart(tpMouthGuide);
                }
        }
    }

    /// <summary>
    /// Attaches an articulator bitefork scan, hidden and marked unregistered, to every non-missing
    /// tooth. It is skipped when bitefork registration is off, or when it is limited to the facebow
    /// antagonist type and the project's type name differs.
    /// </summary>
    static void LoadArticulatorBiteforkRegisterScan(Jaw jawToAddTo, Scene sceneToAddTo, ToothPartProvider partProvider)
    {
        if (!Config.ApplicationSettings.ArticulatorBiteforkRegistrationAllowed)
            return;
        if (Config.ApplicationSettings.ArticulatorBiteforkRegistrationAllowedOnlyForAntagonistTypeDigitalImpressionScanFacebow && !string.Equals((jawToAddTo.AntagonistTypeNameFromProjectFile), "DigitalImpressionScanFacebow"))
            return;
        var tpMouthGuide = partProvider.GetPart(-1, "bitefork", ToothPartType.ArticulatorBiteforkRegisterScan, true, true);
        if (tpMouthGuide == null)
            foreach (var dt in jawToAddTo.Teeth)
            {
                tpMouthGuide = partProvider.GetPart(dt.ToothNumber, "bitefork", ToothPartType.ArticulatorBiteforkRegisterScan, false, true);
                if (tpMouthGuide != null)
                    break;
            }
        if (tpMouthGuide == null)
            return;

        if (tpMouthGuide.IsUnregistered == null)
            tpMouthGuide.IsUnregistered = true;
        tpMouthGuide.Visible = false;
        jawToAddTo.Teeth.Where(dt => (dt.ReconstructionType != ReconstructionType.MissingTooth) && !dt.IsPart(tpMouthGuide)).ForEach(dt => dt.AddPart(tpMouthGuide));
    }

    static void PerformPreparationScanRegistration(Jaw jawToAddTo, ToothPartProvider partProvider)
    {
        ErrorReporting.AddSessionEvent("PerformPreparationScanRegistration...");
        // Pass 0 works on the upper side, pass 1 on the lower side. The overview scan of that side
        // is the fixed part; every other unsegmented jaw or tooth scan of the side is a floating
        // part, unless both have teeth and their first teeth lie in opposite jaws.
        for (var lowerOnlyFlag = 0; lowerOnlyFlag <= 1; lowerOnlyFlag++)
        {
            var createdTeeth = new List<Tooth>();
            var tpFloatingJaw = LoadAdditionalOverviewScan(jawToAddTo, partProvider, lowerOnlyFlag == 1);
            var fixedParts = new List<ToothPart>();
            var floatingParts = new List<ToothPart>();
            if (tpFloatingJaw != null)
            {
                fixedParts.Add(tpFloatingJaw);
                foreach (var tp in jawToAddTo.AllPartsOfType(new ToothPartTypeCollection(ToothPartType.UnsegmentedJaw, ToothPartType.UnsegmentedTooth), lowerOnlyFlag == 0))
                    if (tp != tpFloatingJaw)
                    {
                        var floatingJawIsIgnored = false;
                        if ((tp.Teeth.Count > 0) && (tpFloatingJaw.Teeth.Count > 0))
                            if (tp.Teeth[0].IsUpper != null)
                                if (tpFloatingJaw.Teeth[0].IsUpper != null)
                                    if (tp.Teeth[0].IsUpper != tpFloatingJaw.Teeth[0].IsUpper)
                                        floatingJawIsIgnored = true;
                        if (!floatingJawIsIgnored)
                            floatingParts.Add(tp);
                    }
            }
            if ((floatingParts.Count > 0) && (fixedParts.Count == 1))
            {
                // Each floating part is registered alone against the overview scan, so one failed
                // fit does not move the others.
                foreach (var floatingPart in floatingParts)
                {
                    var floatingPartList = new List<ToothPart>();
                    floatingPartList.Add(floatingPart);
                    bool? removePartsFromFloatingParts = null;
                    // With the cut setting on, vertices of the fixed part near the floating part
                    // are marked after registration. Otherwise nothing is cut.
                    if (Config.ApplicationSettings.PerformPreparationScanRegistrationCut)
                        removePartsFromFloatingParts = false;
                    // Triangle counts from before registration; a fixed part that had triangles
                    // and has none afterwards, or that has 2 vertices or fewer, is removed.
                    // Example: 5000 triangles before and 0 after removes it, while a part with 0
                    // before is only removed when its vertices are 2 or fewer.
                    var hasLessTriangles = new Dictionary<ToothPart, int>();
                    foreach (var f in fixedParts)
                        hasLessTriangles[f] = f.TriangleCount;
                    PostRegistration(fixedParts, floatingPartList, removePartsFromFloatingParts);
                    foreach (var f in fixedParts)
                        if ((f.VertexCount <= 2) || ((f.TriangleCount == 0) && (hasLessTriangles[f] > 0)))
                        {
                            var t = f.Tooth;
                            f.RemovePart();
                            if ((t != null) && (t.Parts.Count == 0) && createdTeeth.Contains(t) && (t.Jaw != null))
                                t.Jaw.RemoveTooth(t);
                        }
                }
            }
        }
    }

    /// <summary>
    /// Registers all floatingParts onto fixedParts[0] only and bakes the result into their meshes.
    /// removePartsFromFloatingInsteadOfFixed: null cuts nothing, false marks fixed vertices near
    /// the floating parts, true marks floating vertices near the fixed part. Errors are logged, not
    /// thrown, and visibility is always restored.
    /// </summary>
    static void PostRegistration(List<ToothPart> fixedParts, List<ToothPart> floatingParts, bool? removePartsFromFloatingInsteadOfFixed)
    {
        // Nothing happens without a fixed part, floating parts or fixed triangles.
        if (fixedParts.Count == 0)
            return;
        ToothPart fixedPart = fixedParts[0];
        if ((fixedPart == null) || (floatingParts == null) || (floatingParts.Count == 0) || (fixedPart.TriangleCount == 0))
            return;
        Trace.WriteLine("Registration of " + floatingParts.Count.ToString() + " parts against " + fixedPart.ToString());
        ErrorReporting.AddSessionEvent("PostRegistration(" + floatingParts.Count.ToString() + " parts against " + fixedPart.ToString() + ")");
        var partIlluminations = new List<ViewerObject.IlluminationAcquiration>();
        using (new HourGlassHolder())
        {
            // The visibility of every tooth part in the viewer is saved and every part not taking
            // part is hidden during registration; the finally block restores them all.
            var visTmp = new Dictionary<ToothPart, double>();
            foreach (var vo in fixedPart.Viewer.ViewerObjects)
                if (vo is ToothPart part)
                {
                    visTmp[part] = part.OpacitySignedWithVisibility;
                    if (!floatingParts.Contains(part) && !fixedParts.Contains(part))
                        part.Visible = false;
                }
            try
            {
                SolverenAppInfo.StatisticsLogUsage("ImportJaw.PostRegistration");
                fixedPart.Scene.EnforceDrawNow();
                DentalConfig.VisualTreeConfigurator.DoWPFRedrawEvents();

                var matrixToWorld = Matrix4.Identity;
                // Model sampling is switched off for both the moving and the static side.
                var registration3DSettings = new Registration3DSettings(400, 0.001, 0.4, 0.2);
                registration3DSettings.disable_model_sampling_moving = true;
                registration3DSettings.disable_model_sampling_static = true;

                var floatingParts2 = new List<ViewerObject>();
                var fixedParts2 = new List<ViewerObject>();

                registration3DSettings.visualizationType = Config.ApplicationSettings.PerformPreparationScanRegistrationVisualize;
                partIlluminations.Add(fixedPart.AcquireIllumination(ViewerObject.IlluminationAcquirationType.TransparantChrominance));
                fixedParts2.Add(fixedPart);

                foreach (var floatingPart in floatingParts)
                {
                    floatingParts2.Add(floatingPart);
                    partIlluminations.Add(floatingPart.AcquireIllumination(ViewerObject.IlluminationAcquirationType.TransparantChrominanceLabelBased));
                }
                fixedPart.Scene.ZoomToObjects(floatingParts2);
                fixedPart.Scene.EnforceDrawNow();
                DentalConfig.VisualTreeConfigurator.DoWPFRedrawEvents();
                var regLinRms3D = 0.0;
                // When every floating part only needs duplicate surfaces removed, no fit is run:
                // the RMS stays 0 and the matrix stays identity, so the floating meshes are only
                // baked with their current matrix.
                if (floatingParts.All(p => ToothPartProvider.RequireRemoveDuplicateSurfacesOnly(p)))
                {
                    ErrorReporting.AddSessionEvent("PostRegistration(" + floatingParts.Count.ToString() + " parts against " + fixedPart.ToString() + "->RequireRemoveDuplicateSurfacesOnly)");
                    regLinRms3D = 0.0;
                }
                else
                {
                    ErrorReporting.AddSessionEvent("PostRegistration(" + floatingParts.Count.ToString() + " parts against " + fixedPart.ToString() + "->BestFitRegistrationMultipleObjects)");
                    // Only floating parts that need a real fit take part in the best fit, but the
                    // resulting matrix is applied below to all floating parts.
                    regLinRms3D = Registration3D.BestFitRegistrationMultipleObjects(fixedParts2, floatingParts2.Where(vo => !ToothPartProvider.RequireRemoveDuplicateSurfacesOnly(vo as ToothPart)).ToList(), ref matrixToWorld, registration3DSettings, new AsyncOperationWatchDog());
                }
                // A fit counts as successful when the RMS is a number below 10000; otherwise the
                // floating parts are not moved, but the cut step below still runs.
                if ((!double.IsNaN(regLinRms3D)) && (regLinRms3D < 10000))
                {
                    SolverenAppInfo.StatisticsLogUsage("ImportJaw.PostRegistration.Success");
                    // The registration flag of the first fixed part that has one is copied to
                    // every floating part; null when no fixed part has a flag.
                    bool? unregisteredFlagOfFixedPart = null;
                    foreach (var t in fixedParts)
                        if (t.IsUnregistered != null)
                        {
                            unregisteredFlagOfFixedPart = t.IsUnregistered;
                            break;
                        }
                    foreach (var t in floatingParts)
                    {
                        t.MatrixToWorld = t.MatrixToWorld * matrixToWorld;
                        t.ApplyTransformationToMesh();
                        t.IsUnregistered = unregisteredFlagOfFixedPart; // we copy this flag to the registered partner. If both parts have the flag set, we dont need to lift off again
                    }
                }
                else
                    SolverenAppInfo.StatisticsLogUsage("ImportJaw.PostRegistration.Failed");
                fixedPart.Scene.EnforceDrawNow();
                DentalConfig.VisualTreeConfigurator.DoWPFRedrawEvents();
                if (removePartsFromFloatingInsteadOfFixed != null)
                {
                    // true marks floating vertices near the fixed part, false marks fixed vertices
                    // near the floating parts, using the configured cut distance.
                    var floatingList = ((bool)removePartsFromFloatingInsteadOfFixed) ? floatingParts2 : fixedParts2;
                    var fixedList = ((bool)removePartsFromFloatingInsteadOfFixed) ? fixedParts2 : floatingParts2;
                    ErrorReporting.AddSessionEvent("PostRegistration(" + floatingParts.Count.ToString() + " parts against " + fixedPart.ToString() + "->RemoveNearVertices)");
                    if (Registration3D.MarkNearVertices(floatingList, fixedList, Config.ApplicationSettings.PerformPreparationScanRegistrationCutDistance) > 0)
                        SolverenAppInfo.StatisticsLogUsage("ImportJaw.PostRegistration.RemovedOverlaps");
                    fixedPart.Scene.EnforceDrawNow();
                    DentalConfig.VisualTreeConfigurator.DoWPFRedrawEvents();
                }
            }
            catch (Exception e)
            {
                // Errors are wrapped and reported, not rethrown; the finally block still releases
                // the illumination handles and restores visibility and zoom.
                ErrorReporting.HandleException(new Exception("PostRegistration failed", e));
                fixedPart.Scene.EnforceDrawNow();
            }
            finally
            {
                foreach (var v in partIlluminations)
                    v.Dispose();
                foreach (var t in visTmp.Keys)
                    t.OpacitySignedWithVisibility = visTmp[t];
                fixedPart.Scene.EnforceDrawNow();
                fixedPart.Scene.ZoomToFullScene();
            }
        }
    }

    /// <summary>
    /// Sets a default occlusal axis on every tooth of both jaws and copies it to the tooth's
    /// post-space parts. Teeth with an abutment support keep their implant-derived axis.
    /// Antagonists without an articulator get a negated default, and only when their axis is still
    /// NaN. Exceptions are swallowed per tooth.
    /// </summary>
    static void SetApproximateAxes(Jaw jawToAddTo, bool useArticulator)
    {
        ErrorReporting.AddSessionEvent("ImportingJawSetApproximateAxes...");

        Vec3 axisOfImplantForLowerJaw;
        Vec3 UpperVectorLower;

        // The articulator and non-articulator settings each give one vector for the upper teeth
        // (in axisOfImplantForLowerJaw) and one for the lower teeth (in UpperVectorLower).
        if (useArticulator)
        {
            axisOfImplantForLowerJaw = Config.ApplicationSettings.DefaultAxisUpperJawArticulator;
            UpperVectorLower = Config.ApplicationSettings.DefaultAxisLowerJawArticulator;
        }
        else
        {
            axisOfImplantForLowerJaw = Config.ApplicationSettings.DefaultAxisUpperJaw;
            UpperVectorLower = Config.ApplicationSettings.DefaultAxisLowerJaw;
        }

        foreach (var t in jawToAddTo.UpperTeeth)
        {
            List<ToothPart> partsOfTooth = new List<ToothPart>();
            partsOfTooth.AddRange(t.GetAllPartsByType(ToothPartType.PostSpace));

            if (t[ToothPartType.AbutmentSupport] != null)
                Trace.WriteLine("Not setting axis for tooth " + t.ToothNumber.ToString() + " because it is already defined as " + t.AxisOcclusal.ToString());
            else
                try
            {
                if (!useArticulator && (t.ReconstructionType == ReconstructionType.Antagonist))
                {
                    // assume upper antagonist with hinge
                    if (t.AxisOcclusal.isNaN)
                    {
                        // An upper antagonist takes the negated lower-teeth vector, and a lower
                        // antagonist below takes the negated upper-teeth vector.
                        t.SetAxisOcclusalOfJawScanData(-UpperVectorLower);
                        foreach (var tp in partsOfTooth.Where(tp => tp != null).ToList())
                            tp.AxisOcclusal = t.AxisOcclusal;
                    }
                }
                else
                {
                    t.SetAxisOcclusalOfJawScanData(axisOfImplantForLowerJaw);
                    foreach (var tp in partsOfTooth.Where(tp => tp != null).ToList())
                        tp.AxisOcclusal = t.AxisOcclusal;
                }
            }
            catch (Exception)
            {
            }
        }

        foreach (var t in jawToAddTo.LowerTeeth)
        {
            List<ToothPart> partsOfTooth = new List<ToothPart>();
            partsOfTooth.AddRange(t.GetAllPartsByType(ToothPartType.PostSpace));

            if (t[ToothPartType.AbutmentSupport] != null)
                Trace.WriteLine("Not setting axis for tooth " + t.ToothNumber.ToString() + " because it is already defined." + t.AxisOcclusal.ToString());
            else
                try
            {
                if (!useArticulator && (t.ReconstructionType == ReconstructionType.Antagonist))
                {
                    // assume lower antagonist with hinge
                    if (t.AxisOcclusal.isNaN)
                    {
                        t.SetAxisOcclusalOfJawScanData(-axisOfImplantForLowerJaw);
                        foreach (var tp in partsOfTooth.Where(tp => tp != null).ToList())
                            tp.AxisOcclusal = t.AxisOcclusal;
                    }
                }
                else
                {
                    t.SetAxisOcclusalOfJawScanData(UpperVectorLower);
                    foreach (var tp in partsOfTooth.Where(tp => tp != null).ToList())
                        tp.AxisOcclusal = t.AxisOcclusal;
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Sets the camera for a freshly loaded project. The jaw side with reconstructions decides
    /// which default axis faces the viewer, a project matrix can rotate the view axes, and the view
    /// is then zoomed onto the scene with or without animation.
    /// </summary>
    public static void SetDefaultViewWhileLoadingProject(Jaw jawToAddTo, Scene sceneToAddTo, bool loadForScanWizard, bool? PartsAreSuitableForSettingAxes, bool? redrawFlag, bool? animate = null)
    {
        // An articulator is assumed for antagonist types ordered after DigitalImpressionScan in
        // the enum, or for unknown articulator types.
        var useArticulator = (jawToAddTo.AntagonistType > AntagonistType.DigitalImpressionScan) || jawToAddTo.AntagonistType.IsUnknownArticulator();

        var hasOtherLowerReconstructionsVisible = jawToAddTo.Teeth.Any(t => (t.IsLower == true) && ReconstructionTypeCollection.TeethWithReconstructions.Contains(t.ReconstructionType));
        var hasOtherUpperReconstructionsVisible = jawToAddTo.Teeth.Any(t => (t.IsUpper == true) && ReconstructionTypeCollection.TeethWithReconstructions.Contains(t.ReconstructionType));
        Vec3 axisOcclusal;
        Vec3 upperVector;
        // A visible face scan always puts the lower side in front.
        if (jawToAddTo.AllPartsOfTypes(ToothPartType.FaceScan).Any(f => f.Visible))
        {
            hasOtherLowerReconstructionsVisible = true;
            hasOtherUpperReconstructionsVisible = false;
        }
        if (useArticulator)
        {
            axisOcclusal = Config.ApplicationSettings.DefaultAxisUpperJawArticulator;
            upperVector = Config.ApplicationSettings.DefaultAxisLowerJawArticulator;
            // When both sides or neither have reconstructions, the articulator view picks the
            // lower side and the plain view the upper side.
            if (hasOtherLowerReconstructionsVisible == hasOtherUpperReconstructionsVisible)
            {
                hasOtherLowerReconstructionsVisible = true;
                hasOtherUpperReconstructionsVisible = false;
            }
        }
        else
        {
            axisOcclusal = Config.ApplicationSettings.DefaultAxisUpperJaw;
            upperVector = Config.ApplicationSettings.DefaultAxisLowerJaw;
            if (hasOtherLowerReconstructionsVisible == hasOtherUpperReconstructionsVisible)
            {
                hasOtherLowerReconstructionsVisible = false;
                hasOtherUpperReconstructionsVisible = true;
            }
            // Without an articulator, two defaults pointing the same way in z are made opposite by
            // flipping the one belonging to the side not in front. Example: both z components 1
            // with the upper side in front gives upperVector a z of -1.
            if (upperVector.z * axisOcclusal.z > 0)
            {
                if (hasOtherUpperReconstructionsVisible)
                    upperVector = -upperVector;
                else
                    axisOcclusal = -axisOcclusal;
            }
        }

        var transformationMatrix = Matrix4.Identity;
        // The project matrix and the tilt are undone, and the result is used only when it is
        // finite, non-zero and not close to identity.
        if (jawToAddTo.PritaTrajectMatrixFile != null)
        {
            var tm = jawToAddTo.PritaTrajectMatrixFile.Value.Inverse();
            tm *= jawToAddTo.TiltProjectMatrix.Inverse();
            if (!tm.isNaN_Or_Infinity && !tm.isZero && !tm.isAlmostEqual_SinglePrecision(Matrix4.Identity))
                transformationMatrix = tm;
        }

        if (!hasOtherLowerReconstructionsVisible && !hasOtherUpperReconstructionsVisible)
            hasOtherLowerReconstructionsVisible = true;

        var defaultOcclusalAxesAreUsed = true;
        var defaultViewAngle = Config.ApplicationSettings.DefaultViewAngleOnStart;
        var defaultViewAngleOnStartUsesDefaultOcclusalAxes = true;
        var defaultViewAngleOnStartUpDownValue = Config.ApplicationSettings.DefaultViewAngleOnStartUpDownValue;

        var jaw = jawToAddTo;
        var invertSceneFromBottomLeftToFrontRight = false;
        // An active articulator decides by its sign. Otherwise, with the occlusal-axis flag fixed
        // to true, the scene is inverted when the lower side is in front and up.z is below 0, or
        // when the upper side is in front and up.z is above 0; a z near zero leaves it uninverted.
        if (jaw != null && jaw.IsArticulatorActive != 0)
            invertSceneFromBottomLeftToFrontRight = jaw.IsArticulatorActive < 0;
        else
        {
            var up = upperVector;
            if (!up.isZeroVector && !up.isNaN_Or_Infinity && !up.z.IsAlmostZero())
            {
                if (!defaultViewAngleOnStartUsesDefaultOcclusalAxes || hasOtherLowerReconstructionsVisible)
                    invertSceneFromBottomLeftToFrontRight = up.z < 0;
                else
                    invertSceneFromBottomLeftToFrontRight = up.z > 0;
            }
        }

        Vec3 initialViewAxis, initialRightAxis, initialUpperAxis;
        sceneToAddTo.GetDefaultViewByAngleValueAndParameters(defaultViewAngle, invertSceneFromBottomLeftToFrontRight, defaultViewAngleOnStartUpDownValue, out initialViewAxis, out initialRightAxis, out initialUpperAxis);

        if (!transformationMatrix.isZero && !transformationMatrix.isIdentity)
        {
            initialViewAxis = transformationMatrix.MultDirMatrix(initialViewAxis);
            initialRightAxis = transformationMatrix.MultDirMatrix(initialRightAxis);
            initialUpperAxis = transformationMatrix.MultDirMatrix(initialUpperAxis);
        }

        // Animation follows the argument, or the viewer setting when it is null; AnimateFrom must
        // run before the axes change and AnimateTo after the zoom for the change to animate.
        var delayedZoomToScene = (animate ?? Config.ApplicationSettings.ViewerAnimateViewChanges) && defaultOcclusalAxesAreUsed;
        if (delayedZoomToScene)
            sceneToAddTo.AnimateFrom();
        else
            sceneToAddTo.AnimateFinishNow();
        sceneToAddTo.SetViewAxes(initialViewAxis, initialRightAxis, initialUpperAxis);
        if (defaultOcclusalAxesAreUsed)
        {
            var sceneBox = sceneToAddTo.DetermineSceneBox(new ToothPartTypeCollection(ToothPartType.Marker_ToothNumber).Join(ToothPartTypeCollection.Marker));
            if (!sceneBox.IsEmpty)
            {
                if ((sceneToAddTo.AnimateFromIsActive) || (sceneToAddTo.AnimationOfViewIsGoingOn))
                    sceneToAddTo.ZoomToScene(sceneBox, true, initialUpperAxis, initialRightAxis);
                else
                    sceneToAddTo.ZoomToScene(sceneBox);
            }
        }
        if (delayedZoomToScene)
            sceneToAddTo.AnimateTo(true);
        if (redrawFlag ?? false)
            sceneToAddTo.EnforceDrawNow();
    }

    /// <summary>
    /// Bar segments that are not screw-retained and connect to neither neighbour are connected on
    /// both sides. Segments with at least one connector are left as they are.
    /// </summary>
    static void ConnectUnconnectedBarSegmentsIfNecessary(Jaw jaw)
    {
        var unconnectedBarSegments = new List<Tooth>();
        foreach (var cteeth in jaw.Teeth)
            if ((cteeth.ReconstructionType == ReconstructionType.BarSegment) && (cteeth.ImplantType != ImplantType.WithoutAbutment) && (cteeth.ImplantType != ImplantType.WithoutAbutmentManual) && (cteeth.ImplantType != ImplantType.WithoutAbutmentWithImport) && !cteeth.ConnectToDistalNeighbor && !cteeth.ConnectToMesialNeighbor)
                unconnectedBarSegments.Add(cteeth);
        foreach (var ubs in unconnectedBarSegments)
        {
            ubs.ConnectToMesialNeighbor = true;
            ubs.ConnectToDistalNeighbor = true;
        }
    }

    static void ConnectorToMissingToothHack(Jaw jaw)
    {
        foreach (var t in jaw.Teeth)
        {
            // The neighbour check is made on the old state and only ever sets connectors; the call
            // below then drops healthy-to-reconstruction connectors again.
            var n = t.MesialNeighbor; // Xml files containing missing teeth do not store if the connector is missing to a healthy tooth. Therefore we are going to add it here
            if (n != null)
                if ((t.ReconstructionType == ReconstructionType.HealthyTooth) && (n.ReconstructionType == ReconstructionType.HealthyTooth))
                    t.ConnectToMesialNeighbor = true;
        }

        DisableConnectorFromHealthyToReconstructionFlags(jaw);
    }

    // Currently the tooth libraries dont allow to connect to abutments directly, so we disable the connectors that doesnt work. This may change in the future: For example all teeth with reconstruction or healthy teeth could allow it, but not healthy to reconstruction. 
    public static void DisableConnectorFromHealthyToReconstructionFlags(Jaw jaw)
    {
        foreach (var t in jaw.Teeth)
            if (t.ReconstructionType == ReconstructionType.HealthyTooth)
            {
                // Only connectors already set are checked, and the tooth is looked up with
                // GetNextInMesialDir/GetNextInDistalDir, not the stored neighbour fields.
                var n = t.ConnectToMesialNeighbor ? t.GetNextInMesialDir() : null;
                if (n != null)
                    if (ReconstructionTypeCollection.TeethWithReconstructions.Contains(n.ReconstructionType))
                    {
                        Trace.WriteLine("Warning: DisableConnectorFromHealthyToReconstructionFlags disabled Mesial connector from " + t.ToothNumber.ToString() + " to " + n.ToothNumber.ToString() + " because it would connect Healthy teeth to non-Healthy teeth");
                        t.ConnectToMesialNeighbor = false;
                    }
                n = t.ConnectToDistalNeighbor ? t.GetNextInDistalDir() : null;
                if (n != null)
                    if (ReconstructionTypeCollection.TeethWithReconstructions.Contains(n.ReconstructionType))
                    {
                        Trace.WriteLine("Warning: DisableConnectorFromHealthyToReconstructionFlags disabled Distal connector from " + t.ToothNumber.ToString() + " to " + n.ToothNumber.ToString() + " because it would connect Healthy teeth to non-Healthy teeth");
                        t.ConnectToDistalNeighbor = false;
                    }
            }
    }

    static void ComplainAboutScrewRetainedBridges(Jaw jaw)
    {
        // At most one message per call, however many WithoutAbutment teeth are connected to a
        // neighbour.
        var impossibleScrewRetainedBridge = false;
        foreach (var t in jaw.Teeth)
            if (t.ImplantType == ImplantType.WithoutAbutment)
                if ((t.DistalNeighbor != null) && t.ConnectToDistalNeighbor)
                    impossibleScrewRetainedBridge = true;
                else if ((t.MesialNeighbor != null) && t.ConnectToMesialNeighbor)
                    impossibleScrewRetainedBridge = true;
        if (impossibleScrewRetainedBridge)
            SolverenMessageBox.Show(ConfigBase.Translation["ScrewRetainedBridgesCantBeProduced"]);
    }

    /// <summary>
    /// Rewrites every mesial connector flag where a mesial neighbour exists: true when either tooth
    /// is a pontic, false otherwise, so flags from the file are overwritten. Example: a crown next
    /// to a pontic connects, and two crowns are disconnected even if the file connected them.
    /// </summary>
    static void AutodetectRequiredConnectors(Jaw jaw)
    {
        ErrorReporting.AddSessionEvent("AutodetectRequiredConnectors...");
        foreach (var tm in jaw.Teeth)
        {
            var tt = tm.MesialNeighbor;
            if (tt != null)
            {
                if (ReconstructionTypeCollection.Pontics.Contains(tm.ReconstructionType) || ReconstructionTypeCollection.Pontics.Contains(tt.ReconstructionType))
                    tm.ConnectToMesialNeighbor = true;
                else
                    tm.ConnectToMesialNeighbor = false;
            }
        }
    }
    #endregion

    #region static helpers
    /// <summary>
    /// Works on a copy of the material string, so the caller's material stays unchanged and only
    /// the colour is written back.
    /// </summary>
    public static bool TryParseColorFromMaterial(string Material, ref string out_color_if_exists)
    {
        var s = Material;
        return TryParseColorFromMaterialAndStripFromMaterial(ref s, ref out_color_if_exists);
    }

    /// <summary>
    /// Splits a colour written as "_Color_" plus code off the end of a material string. It returns
    /// true and changes both references only when a non-blank colour remains after trimming spaces,
    /// underscores, '#', line breaks and dashes.
    /// </summary>
    public static bool TryParseColorFromMaterialAndStripFromMaterial(ref string Material, ref string out_color_if_exists)
    {
        if (String.IsNullOrWhiteSpace(Material))
            return false;

        // The last marker wins and 7 is the marker's length. Example: "Zr_Color_#B2 " gives colour
        // "B2" and material "Zr", "A_Color_B_Color_C" gives colour "C" and material "A_Color_B",
        // and "X_Color_-" trims to nothing, so it returns false.
        var i = Material.LastIndexOf("_Color_", StringComparison.Ordinal);
        if (i >= 0)
        {
            var s = Material.Substring(i + 7).Trim(' ', '_', '#', '\n', '\r', '-');
            if (!String.IsNullOrWhiteSpace(s))
            {
                out_color_if_exists = s;
                Material = Material.Substring(0, i);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first library-model part of the tooth that carries the reader's load tag and has
    /// at least one triangle; null for a null tooth or when none matches.
    /// </summary>
    public static ToothPart GetToothModelOrPonticModelThatWasLoadedAutomaticallyByPritaTrajectFileReader(Tooth t)
    {
        if (t == null)
            return null;
        foreach (var tp in t.GetPartsOfTypes(ToothPartTypeCollection.PartsCreatedFromLibraryModelWithoutReducedLibraryModelFirst))
            if (tp != null)
                if ((tp.GetMeshData_Int("ToothModelLoadedByPritaTrajectFileReader") ?? 0) > 0)
                    if (tp.TriangleCount > 0)
                        return tp;
        return null;
    }

    /// <summary>
    /// Carries the reader's part-type tag and its two stored matrices from one mesh to its
    /// replacement. When the world matrices differ, both stored matrices are multiplied by the
    /// old-to-new change; null matrices stay null, and nothing is done for null or identical
    /// objects.
    /// </summary>
    public static void SetMeshDataFromMeshToNewMeshThatIsRelevantForPritaTrajectAndCoordinateSystemsAssociations(ViewerObject oldObject, ViewerObject newObject)
    {
        if ((oldObject == null) || (newObject == null) || (oldObject == newObject))
            return;

        // ToothPart-Type
        newObject.SetMeshData_Int("LoadToothPartByPritaTrajectFileReader", oldObject.GetMeshData_Int("LoadToothPartByPritaTrajectFileReader"));

        var changeMatrices = Matrix4.Identity;
        {
            var old_m = oldObject.MatrixToWorld;
            if (!old_m.isAlmostEqual_SinglePrecision(newObject.MatrixToWorld))
            {
                Trace.Assert(BuildInfo.BuildNumberDay == 0, "Warning: This code branch has not been tested well and should be debugged at least once if it happens, and then remove the code path. It is still much better to supply only objects with same MatrixToWorld for now");
                // The change matrix is the old object's to-world matrix times the new object's
                // from-world matrix.
                changeMatrices = oldObject.MatrixToWorld * newObject.MatrixFromWorld;
            }
        }

        var identityMatrix = oldObject.GetMeshData_Matrix4("PritaTrajectFileReaderIdentityMatrix");
        if (identityMatrix != null)
            identityMatrix = identityMatrix * changeMatrices;
        newObject.SetMeshData_Matrix4("PritaTrajectFileReaderIdentityMatrix", identityMatrix);

        var loadToothPartMatrix = oldObject.GetMeshData_Matrix4("LoadToothPartMatrix");
        if (loadToothPartMatrix != null)
            loadToothPartMatrix = loadToothPartMatrix * changeMatrices;
        newObject.SetMeshData_Matrix4("LoadToothPartMatrix", loadToothPartMatrix);
    }

    /// <summary>
    /// Example: "Scan.PLY" gives "ply". Blank paths and the literal "uninitialized_string" give an
    /// empty string.
    /// </summary>
    public static string GetMeshFileExtensionFromMeshPath(string meshPath)
    {
        if (String.IsNullOrWhiteSpace(meshPath) || (meshPath == "uninitialized_string"))
            return "";
        return Path.GetExtension(meshPath).TrimStart('.', ' ').ToLowerInvariant();
    }

    /// <summary>
    /// Returns the jaw's scanner guess and stores it on the jaw, keeping a valid existing guess.
    /// Otherwise it tries, in order, mesh metadata of the jaw scans, the import device, the order
    /// id (which overrides the device result when both give a valid name) and, unless a scene is
    /// being loaded, project folder metadata; when all fail it stores "Unknown".
    /// </summary>
    public static string JawScannerGuessSetIfUndefinedFromMetaData(Jaw jaw, bool isLoadingScene = false)
    {
        var loggedAlready = false;
        try
        {
            if (jaw == null)
                return null;

            if (!MeshFileGuessScanSoftwareManufacturer.StringIsEmptyOrInvalidScannerName((jaw.JawScannerGuess)))
                return jaw.JawScannerGuess;

            // A non-blank guess that the validity check rejects marks an earlier attempt, so the
            // tried and failed statistics are not logged twice.
            loggedAlready = !string.IsNullOrWhiteSpace(jaw.JawScannerGuess);
            jaw.JawScannerGuess = null;

            if (!loggedAlready)
                SolverenAppInfo.StatisticsLogUsage("ImportJaw.ScannerFromProjectTried");

            var partsContainingScannerInformation = jaw.AllPartsOfTypes(ToothPartTypeCollection.ScanDataOfJaw);
            if (partsContainingScannerInformation.IsNullOrEmpty())
                return null;

            // Try to find scan software manufacturer from Mesh Meta Data
            foreach (var tp in ToothSorter.OrderTeethByTheRightSideBeforeLeftSideAndUpperBeforeLowerFrontToBack(partsContainingScannerInformation))
            {
                var manufacturer = MeshFileGuessScanSoftwareManufacturer.GuessScanSoftwareManufacturerFromMeshMetaData(tp);
                if (!MeshFileGuessScanSoftwareManufacturer.StringIsEmptyOrInvalidScannerName(manufacturer))
                {
                    ErrorReporting.AddSessionEvent("JawScannerGuess(Scanner=\"" + manufacturer + "\")");
                    SolverenAppInfo.StatisticsLogUsage("ImportJaw.Scanner_" + manufacturer);
                    jaw.JawScannerGuess = manufacturer;
                    break;
                }
            }

            // Try to find scan software manufacturer from project folder information
            if (string.IsNullOrWhiteSpace(jaw.JawScannerGuess))
            {
                if (!string.IsNullOrWhiteSpace(jaw.ProjectImportedFromDevice))
                {
                    var manufacturer = MeshFileGuessScanSoftwareManufacturer.GuessScanSoftwareManufacturerFromScanImportDevice(jaw.ProjectImportedFromDevice);
                    if (!MeshFileGuessScanSoftwareManufacturer.StringIsEmptyOrInvalidScannerName(manufacturer))
                    {
                        ErrorReporting.AddSessionEvent("JawScannerGuessFromImportedDevice(Scanner=\"" + manufacturer + "\")");
                        SolverenAppInfo.StatisticsLogUsage("ImportJaw.ScannerFromImportedDevice_" + manufacturer);
                        SolverenAppInfo.StatisticsLogUsage("ImportJaw.Scanner_" + manufacturer);
                        jaw.JawScannerGuess = manufacturer;
                    }
                }
                if (!string.IsNullOrWhiteSpace(jaw.ImportedOrderId))
                {
                    var manufacturer = MeshFileGuessScanSoftwareManufacturer.GuessScanSoftwareManufacturerFromScanImportDevice(jaw.ImportedOrderId);
                    if (!MeshFileGuessScanSoftwareManufacturer.StringIsEmptyOrInvalidScannerName(manufacturer))
                    {
                        ErrorReporting.AddSessionEvent("JawScannerGuessFromImportedOrderId(Scanner=\"" + manufacturer + "\")");
                        SolverenAppInfo.StatisticsLogUsage("ImportJaw.ScannerFromImportedOrderId_" + manufacturer);
                        SolverenAppInfo.StatisticsLogUsage("ImportJaw.Scanner_" + manufacturer);
                        jaw.JawScannerGuess = manufacturer;
                    }
                }
            }

            // guess from .ply folder meta information
            if (string.IsNullOrWhiteSpace(jaw.JawScannerGuess) && !isLoadingScene)
            {
                var manufacturer = MeshFileGuessScanSoftwareManufacturer.GuessScanSoftwareManufacturerByProjectFolderMetaData(jaw.ProjectDir);
                if (!MeshFileGuessScanSoftwareManufacturer.StringIsEmptyOrInvalidScannerName(manufacturer))
                {
                    ErrorReporting.AddSessionEvent("JawScannerGuessFromImportedProjectDirFolderMetaData(Scanner=\"" + manufacturer + "\")");
                    SolverenAppInfo.StatisticsLogUsage("ImportJaw.ScannerFromProjectFolderMetaData_" + manufacturer);
                    SolverenAppInfo.StatisticsLogUsage("ImportJaw.Scanner_" + manufacturer);
                    jaw.JawScannerGuess = manufacturer;
                }
            }

            if (string.IsNullOrWhiteSpace(jaw.JawScannerGuess))
            {
                var manufacturer = "Unknown";
                ErrorReporting.AddSessionEvent("JawScannerGuessFromImportedProjectDirUnknown(Scanner=\"" + manufacturer + "\")");
                if (!loggedAlready)
                {
                    SolverenAppInfo.StatisticsLogUsage("ImportJaw.ScannerFromProjectFailed");
                    SolverenAppInfo.StatisticsLogUsage("ImportJaw.Scanner_" + manufacturer);
                }
                jaw.JawScannerGuess = manufacturer;
            }

            return jaw.JawScannerGuess;
        }
        catch (Exception ex)
        {
            // On an exception the jaw gets "Unknown", but null is returned, unlike the normal
            // path, which returns the stored value.
            ErrorReporting.AddSessionEvent("JawScannerGuessFromImportedProjectDirUnknown(Exception=\"" + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex) + "\")");
            if (!loggedAlready)
            {
                SolverenAppInfo.StatisticsLogUsage("ImportJaw.ScannerFromProjectFailed");
            }
            if (jaw != null)
                jaw.JawScannerGuess = "Unknown";
            return null;
        }
    }

    /// <summary>
    /// Shared tri-state flag starting at false. It is separate from the parameter of the same name
    /// on LoadPritaTrajectRelatedXmlFile, so it only affects loading when a caller passes it as the
    /// argument.
    /// </summary>
    public static bool? DoLoadEncryptedXml = false;
    #endregion static helpers
}
}
