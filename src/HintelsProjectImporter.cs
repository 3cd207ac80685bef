/*
 * Reads a text project file that lists, per tooth number, mesh files, axis files, construction
 * parameters and missing-tooth markers, and builds teeth and tooth parts on a given jaw and scene
 * from it. Two-letter codes in file names and line prefixes are turned into part, reconstruction
 * and implant types through lookup dictionaries, two of which are built once and cached in static
 * fields. ImportJaw drives the import line by line and may start an external feature-processor
 * program once when a referenced file is missing or empty. It then applies the collected axes and
 * can swap preparation parts for full tooth scans. GetHintelsFileName goes the other way, building
 * a file name from a part's type, tooth number and project name.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Globalization;
using EvreNor;

namespace EvreNor
{
    /// <summary>
    /// Holds only static members; the two cached dictionaries are shared by every caller for the
    /// life of the process.
    /// </summary>
    [Serializable]
    public class HintelsProjectImporter
    {
        /// <summary>
        /// Cache behind HintelsPartTypes; null until the first access, after which the same
        /// dictionary instance is returned.
        /// </summary>
        private static Dictionary<string, ToothPartType> _HintelsPartTypes;

        /// <summary>
        /// This can return null if the indicated ToothPart does not have a filename associated with it.
        /// </summary>
        public static string GetHintelsFileName(ToothPart part, string extensionWithPoint)
        {
            // A null part yields null, the same result as a part whose type has no code.
            if (part is null)
                return null;
            // Walks the code-to-type map in reverse: the first key whose type equals the part's
            // type wins. Antagonist is mapped from both "LJ" and "UJ", so an antagonist part gets
            // whichever of the two the dictionary enumerates first.
            foreach (string curKey in HintelsPartTypes.Keys)
            {
                if (part.PartType == HintelsPartTypes[curKey])
                {
                    // Find the Hintels name matching to part.PartType
                    string hintelsFilename = curKey;
                    // Add project name
                    if (part.Tooth != null)
                    {
                        // Example: a CrownPreparation part of tooth 16, whose jaw has project name
                        // "P", with extension ".stl", goes "FC" to "16_FC" to "P_16_FC" to
                        // "P_16_FC.stl".
                        int ToothNumber = part.Tooth.ToothNumber;
                        hintelsFilename = $"{ToothNumber}_{hintelsFilename}";
                        // Without a jaw, or with a jaw whose ProjectName is null, the name keeps
                        // only the tooth-number prefix, e.g. "16_FC".
                        if (part.Tooth.Jaw is Jaw partJaw)
                        {
                            if (partJaw.ProjectName is string partProjectName)
                            {
                                hintelsFilename = $"{partProjectName}_{hintelsFilename}";
                            }
                        }
                    }
                    // Add extension
                    if (extensionWithPoint != null)
                    {
                        // The extension is appended as given, so the caller supplies the leading
                        // period.
                        hintelsFilename += extensionWithPoint;
                    }
                    // A part without a tooth returns just the code plus extension, e.g. "FC.stl".
                    return hintelsFilename;
                }
            }
            // Reached when no code maps to the part's type, e.g. types added only under a setting
            // that was off when the map was built.
            return null;
        }

        /// <summary>
        /// This is a one-way mapping, Hintels part type to internal part type.
        /// </summary>
        public static Dictionary<string, ToothPartType> HintelsPartTypes
        {
            // Built lazily on first access and cached in _HintelsPartTypes, so
            // HintelsLoadImplantPreprocessing is read once; later changes to that setting do not
            // alter the map.
            get
            {
                // Returning the cached instance means callers that add to or remove from the
                // returned dictionary change it for every later lookup.
                if (_HintelsPartTypes != null)
                    return _HintelsPartTypes;
                Dictionary<string, ToothPartType> retVal = new Dictionary<string, ToothPartType>() {
                    { "AT", ToothPartType.HealthyTooth },
                    { "FC", ToothPartType.CrownPreparation },
                    { "LT", ToothPartType.Gingiva },
                    { "FL", ToothPartType.BelowPreparation },
                    { "LJ", ToothPartType.Antagonist },
                    { "UJ", ToothPartType.Antagonist },
                    { "TI", ToothPartType.UnsegmentedTooth },
                    { "EW", ToothPartType.CrownBottom },
                    { "UT", ToothPartType.UnsegmentedJaw },     // Unsegmented jaw STL
                    { "IM", ToothPartType.Implant },
                    { "IN", ToothPartType.InlayCavity },
                };
                // The four implant-related codes exist only when this setting is on at first
                // access; otherwise lines using them resolve to Invalid and are skipped by
                // ImportJaw.
                if (Config.ApplicationSettings.HintelsLoadImplantPreprocessing)
                {
                    retVal.Add("EP", ToothPartType.EmergenceProfile);
                    retVal.Add("AB", ToothPartType.AbutmentInterface);
                    retVal.Add("SC", ToothPartType.AbutmentScrew);
                    retVal.Add("IT", ToothPartType.AbutmentSupport);
                }
                // Added after the optional block so that it is present whatever the setting.
                retVal.Add("SF", ToothPartType.ScanAbutmentScan);
                _HintelsPartTypes = retVal;
                return retVal;
            }
        }


        /// <summary>
        /// Returns invalid if the string is unknown.
        /// </summary>
        private static ToothPartType GetHintelsPartType(string hintelsPartString)
        {
            // Indexes the property twice, which is cheap because the property returns the cached
            // dictionary after its first call.
            if (HintelsPartTypes.ContainsKey(hintelsPartString))
            {
                return HintelsPartTypes[hintelsPartString];
            }
            else
            {
                // ImportJaw uses Invalid as the signal to ignore a file line entirely.
                return ToothPartType.Invalid;
            }
        }


        /// <summary>
        /// Returns unknown parameter if the string is unknown.
        /// </summary>
        private static ConstructionParam GetHintelsParameterType(string hintelsParamString)
        {
            // A fresh dictionary is built on every call; lookups are exact and case-sensitive, so
            // "crown_fat" would be unknown.
            Dictionary<string, ConstructionParam> ParamNames = new Dictionary<string, ConstructionParam>() {
                {"CROWN_FAT", ConstructionParam.MinThickness },
                {"CEMENT_FAT", ConstructionParam.CementGapThickness },
                {"CONNECTOR_AREA", ConstructionParam.ConnectorArea },
                {"PREPLINE_ANGLE", ConstructionParam.CrownBorderAngle },
                {"PREPLINE_H", ConstructionParam.CrownBorderHorizontalSize },
                {"PREPLINE_V", ConstructionParam.CrownBorderVerticalSize },
                { "PREPLINE_A", ConstructionParam.CrownBorderAngledSize },
                {"OCCLUSAL_DISTANCE", ConstructionParam.DistanceToAntagonist },
                /* emperically determined HINTELS conversionsto tooth only */
                {"HEIGHT_WO_CEMENT", ConstructionParam.CementGapStart },
                {"HEIGHT_CEMENT_END", ConstructionParam.CementGapEnd },
                { "GINGIVA_DISTANCE", ConstructionParam.DistanceToGingiva },
                /* Allowed deviation */
                { "SIZE_CORRECTION_XY", ConstructionParam.CrownAdditionalSpacingX },
                { "SIZE_CORRECTION_Z", ConstructionParam.CrownAdditionalSpacingZ },
                { "MILLING_MACHINE_AXES", ConstructionParam.MillingMachineAxes },
            };
            // Example: "CEMENT_FAT" gives CementGapThickness; "FOO" gives UnknownParameter, which
            // ImportJaw then does not store.
            if (ParamNames.ContainsKey(hintelsParamString))
            {
                return ParamNames[hintelsParamString];
            }
            // Callers compare against UnknownParameter to decide whether to store a value.
            return ConstructionParam.UnknownParameter;
        }


        /// <summary>
        /// Returns none if the input string is unknown.
        /// </summary>
        private static ImplantType GetHintelsImplatType(string hintelsImplatString)
        {
            // The same reconstruction code is used for this lookup; codes not in the implant map,
            // such as "AC", give None and leave the tooth's implant type unchanged.
            if (!HintelsImplantTypes.ContainsKey(hintelsImplatString))
            {
                return ImplantType.None;
            }
            // HintelsImplantTypes builds a new dictionary per access, so this method builds one
            // for the check and another for the read.
            return HintelsImplantTypes[hintelsImplatString];
        }


        /// <summary>
        /// Not cached: every access returns a new dictionary, so changes a caller makes to it are
        /// not seen by later accesses.
        /// </summary>
        public static Dictionary<string, ImplantType> HintelsImplantTypes
        {
            get
            {
                return new Dictionary<string, ImplantType>() {
                    {"CA", ImplantType.CustomAbutment },
                    { "IP", ImplantType.CustomAbutment }, // Intraoral / Stratos IQ!
                    { "AB", ImplantType.StockAbutment },
                    {"SR", ImplantType.WithoutAbutment },
                    { "IR", ImplantType.WithoutAbutment }, // IR (Intraoral / Stratos IQ, TiBase)
                    { "BP", ImplantType.WithoutAbutment }, // BP (Intraoral / Stratos IQ, Base)
                };
            }
        }



        /// <summary>
        /// Built once and cached in _HintelsReconstructionTypes, so the command-line check below
        /// happens only at first access.
        /// </summary>
        public static Dictionary<string, ReconstructionType> HintelsReconstructionTypes
        {
            get
            {
                if (_HintelsReconstructionTypes != null)
                    return _HintelsReconstructionTypes;
                Dictionary<string, ReconstructionType> retVal = new Dictionary<string, ReconstructionType>() {
                    { "AC", ReconstructionType.AnatomicCrown },
                    { "FP", ReconstructionType.AnatomicPontic },
                    { "RP", ReconstructionType.ReducedPontic },
                };
                // Only the mapping of "FC" depends on the command line: with the switch present it
                // becomes Coping, otherwise OffsetCoping.
                if (Viewer.CommandLine.Contains("/NoOffsetCopings"))    // This is the safe way to find a match
                {
                    retVal.Add("FC", ReconstructionType.Coping);
                }
                else
                {
                    retVal.Add("FC", ReconstructionType.OffsetCoping);
                }
                // The rest of the entries use Add; a code added twice would throw here, so each
                // code in this list must stay unique.
                retVal.Add("RC", ReconstructionType.Coping);
                retVal.Add("IN", ReconstructionType.AnatomicInlay);
                retVal.Add("UJ", ReconstructionType.Antagonist);
                retVal.Add("LJ", ReconstructionType.Antagonist);
                retVal.Add("AT", ReconstructionType.HealthyTooth);
                retVal.Add("TC", ReconstructionType.PrimaryTelescope);
                retVal.Add("LT", ReconstructionType.LibraryTooth);
                retVal.Add("TA", ReconstructionType.PrimaryTelescope);
                retVal.Add("BA", ReconstructionType.BarSegment);
                retVal.Add("BP", ReconstructionType.BarPillar);
                retVal.Add("BC", ReconstructionType.BarPillar);
                retVal.Add("AM", ReconstructionType.Attachment);
                retVal.Add("OI", ReconstructionType.OffsetInlay);
                retVal.Add("IP", ReconstructionType.Coping);     // IP (Intraoral / Stratos IQ!)
                retVal.Add("CA", ReconstructionType.Coping);     // CA (Intraoral / Stratos IQ, CustomAbutment)
                retVal.Add("AB", ReconstructionType.Coping);     // AB (Intraoral / Stratos IQ, AnodizedBase)
                retVal.Add("SR", ReconstructionType.Coping);     // SR (Intraoral / Stratos IQ, ScanRotation)
                retVal.Add("IR", ReconstructionType.Coping);     // IR (Intraoral / Stratos IQ, TiBase)
                // Stored only after the map is complete, so an exception while building leaves the
                // cache empty and the next access retries.
                _HintelsReconstructionTypes = retVal;
                return retVal;
            }
        }


        /// <summary>
        /// Returns invalid if the string is unknown.
        /// </summary>
        private static ReconstructionType GetHintelsReconstructionType(string hintelsTypeString)
        {
            // Unknown codes fall through to Undefined.
            if (HintelsReconstructionTypes.ContainsKey(hintelsTypeString))
            {
                return HintelsReconstructionTypes[hintelsTypeString];
            }
            return ReconstructionType.Undefined;
        }


        /// <summary>
        /// Returns the first direction found in an axis file, or Vec3.NaN when no line yields three
        /// numbers. Errors opening or reading the file are not caught here; ImportJaw catches them
        /// around its call.
        /// </summary>
        public static Vec3 LoadHintelsAxisFile(string filename)
        {
            using (StreamReader project = new StreamReader(filename))
            {
                string line;
                // Scans line by line and stops at the first line that both matches and parses;
                // later direction lines are ignored.
                while ((line = project.ReadLine()) != null)
                {
                    // Needs the literal "Direction:" followed by one or more spaces and three
                    // single-space-separated numbers, each with an optional leading minus;
                    // anything after the third number is allowed.
                    Regex reAxisValue = new Regex(@"Direction: +(?<xvalue>-?[0-9]+.?[0-9]*) (?<yvalue>-?[0-9]+.?[0-9]*) (?<zvalue>-?[0-9]+.?[0-9]*).*$", RegexOptions.ExplicitCapture);
                    Match match = reAxisValue.Match(line);
                    if (match.Success)
                    {
                        // Invariant culture means a period is the decimal separator whatever the
                        // machine's locale. Example: "Direction: 0.1 -0.2 0.97" gives Vec3(0.1,
                        // -0.2, 0.97); if any of the three fails to parse, the line is skipped and
                        // scanning continues.
                        if (double.TryParse(match.Groups["xvalue"].Value, System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out double x)
                            && double.TryParse(match.Groups["yvalue"].Value, System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out double y)
                            && double.TryParse(match.Groups["zvalue"].Value, System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out double z))
                        {
                            project.Close();
                            return new Vec3(x, y, z);
                        }
                    }
                }
                project.Close();
            }
            // Callers test the result with isNaN to tell a missing axis from a real one.
            return Vec3.NaN;
        }

        /// <summary>
        /// Runs the configured feature-processor executable from the application's startup folder
        /// with the project path in quotes, so paths containing spaces stay one argument, and
        /// blocks until it exits.
        /// </summary>
        public static void LaunchFeatureProcessor(string projectFile)
        {
            try
            {
                Process proc = new Process();
                proc.StartInfo.FileName = Application.StartupPath + "\\" + Config.ApplicationSettings.HintelsFeatureProcessor;
                proc.StartInfo.Arguments = "\"" + projectFile + "\"";
                // Any failure to start or wait, such as a missing executable, is swallowed, and
                // the import carries on with whatever files exist.
                proc.Start();
                proc.WaitForExit_SafeWithoutMessageStallAndException();
            }
            catch (Exception)
            { }
        }



        /// <summary>
        /// Reads the project file and fills jawToAddTo and sceneToAddTo. Returns a list of error
        /// strings (empty when all went well), or null if an exception escaped the line processing.
        /// Each line is tried against four patterns in order (mesh file, axis file, parameter,
        /// missing tooth), and the first match ends handling of that line.
        /// </summary>
        public static List<string> ImportJaw(Jaw jawToAddTo, Scene sceneToAddTo, string projectFile)
        {
            // Axes are gathered here by tooth number and applied only after every line is read, so
            // a tooth's parts are in place before its insertion axis is decided.
            Dictionary<int, Vec3> hintelsAxes = new Dictionary<int, Vec3>();
            var errors = new List<string>();
            // Ensures the external feature processor is started at most once per import, however
            // many referenced files are missing.
            bool hintelsFeatureProcessorLaunched = false;
            // The current DebugConstructionParamBackups value is saved, switched off for the whole
            // import, and put back in the finally block, even when the import fails.
            bool debugConstructionParamBackups = Config.ApplicationSettings.DebugConstructionParamBackups;
            Config.ApplicationSettings.DebugConstructionParamBackups = false;
            try
            {
                // The full path is what is stored on the jaw and used as the base folder for every
                // relative file name in the project.
                projectFile = Path.GetFullPath(projectFile);
                using (var project = new StreamReader(projectFile))
                {
                    jawToAddTo.ProjectFile = projectFile;
                    jawToAddTo.ProjectFileOriginallyLoaded = projectFile;

                    string line;
                    while ((line = project.ReadLine()) != null)
                    {
                        // Tooth numbers are limited to two digits, first 1 to 4 and second 1 to 8
                        // (11 to 48). The file part runs from the last colon that lets the rest
                        // match, must end in "_CODE" and an extension matching stl or off in any
                        // letter case. Example: "16_AC_Prep:Case_16_FC.stl" gives tooth 16,
                        // reconstruction code "AC", file "Case_16_FC.stl" and part code "FC".
                        Regex reFile = new Regex(@"^(?<toothno>[1-4][1-8])_(?<recotype>[A-Z][A-Z])_.*:(?<filename>.*_(?<parttype>[A-Z]+)\.[sSoO][tTfF][lLfF])$", RegexOptions.ExplicitCapture);
                        Match match = reFile.Match(line);
                        if (match.Success)
                        {
                            // We got a file to load...
                            if (int.TryParse(match.Groups["toothno"].Value, out int toothno))
                            {
                                // Get tooth part type.
                                ToothPartType ptType = GetHintelsPartType(match.Groups["parttype"].Value);
                                // Lines whose part code is unknown are dropped without adding an
                                // error.
                                if (ptType != ToothPartType.Invalid)
                                {
                                    // The two letters after the tooth number feed both the
                                    // reconstruction lookup and the implant lookup; e.g. "IR" sets
                                    // Coping and WithoutAbutment.
                                    string reconstructionType = match.Groups["recotype"].Value;
                                    // Get reconstruction type
                                    ReconstructionType recoType = GetHintelsReconstructionType(reconstructionType);
                                    // Get implant type hints
                                    ImplantType implantType = GetHintelsImplatType(reconstructionType);
                                    // Load file
                                    string filename = Path.GetDirectoryName(projectFile) + "\\" + match.Groups["filename"].Value;
                                    // Missing or empty files trigger the feature processor once;
                                    // because the launch blocks until the process exits, the
                                    // File.Exists check further down sees anything it wrote.
                                    try
                                    {
                                        if (!File.Exists(filename) || new FileInfo(filename).Length == 0)
                                        {
                                            if (!hintelsFeatureProcessorLaunched)
                                            {
                                                hintelsFeatureProcessorLaunched = true;
                                                LaunchFeatureProcessor(projectFile);
                                            }
                                        }
                                    }
                                    catch (Exception ex) { ErrorReporting.HandleException(ex); }
                                    // Retrieve tooth object
                                    Tooth newOrCurrentTooth = jawToAddTo.GetOrCreateByNumber(toothno);
                                    // The tooth is created, and its reconstruction and implant
                                    // types set, even if the mesh file then fails to load.
                                    if (recoType != ReconstructionType.Invalid)
                                    {
                                        newOrCurrentTooth.ReconstructionType = recoType;
                                    }

                                    // A later line for the same tooth with a different code
                                    // overwrites an earlier non-None implant type.
                                    if (implantType != ImplantType.None)
                                    {
                                        newOrCurrentTooth.ImplantType = implantType;
                                    }
                                    // Only existence is checked here, so an empty file that is
                                    // still empty after the processor ran goes to the ToothPart
                                    // constructor and may end up in the catch below.
                                    if (File.Exists(filename))
                                    {
                                        ToothPart toothPartNew = null;
                                        try
                                        {
                                            toothPartNew = new ToothPart(ptType, sceneToAddTo, filename);
                                            if (toothPartNew == null)
                                            {
                                                continue;
                                            }
                                            // Assign part to tooth, either complete tooth or part of it.
                                            newOrCurrentTooth.AddPart(toothPartNew);
                                            // Trigger auto margin color detection after jaw matrix is set...
                                            if (ptType == ToothPartType.CrownPreparation || ptType == ToothPartType.InlayCavity)
                                            {
                                                // For preparations and inlay cavities, every vertex
                                                // on the mesh's longest boundary is labelled as
                                                // margin line; these labels are what the
                                                // margin-spline creation later works from.
                                                foreach (Vertex curVert in MeshWay.GetLongestBoundary(toothPartNew, true))
                                                {
                                                    curVert.ActivateFeatureLabel(FeatureLabel.MarginLine);
                                                }
                                            }
                                            toothPartNew.ZoomToObject();
                                            sceneToAddTo.EnforceDrawNow();
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failing mesh load is recorded and reported, and
                                            // the loop moves on to the next line.
                                            errors.Add("ErrorLoadingFile " + filename);
                                            ErrorReporting.HandleException(ex);
                                        }
                                    }
                                    else
                                    {
                                        errors.Add("ErrorLoadingFile " + filename);
                                    }
                                }
                            }
                            // Reached for every line matching the file pattern, so such a line is
                            // never tried against the axis, parameter or missing-tooth patterns.
                            continue;
                        }
                        // Same tooth-number rules as file lines, but the reconstruction code must
                        // be followed by "_Axis:" and the file must end in .ini in any letter
                        // case; the captured part code is not used.
                        Regex reAxis = new Regex(@"^(?<toothno>[1-4][1-8])_(?<recotype>[A-Z][A-Z])_Axis:(?<filename>.*_(?<parttype>[A-Z]+)\.[iI][nN][iI])$", RegexOptions.ExplicitCapture);

                        match = reAxis.Match(line);
                        if (match.Success)
                        {
                            if (int.TryParse(match.Groups["toothno"].Value, out int toothno))
                            {
                                try
                                {
                                    // Load file
                                    string filename = Path.GetDirectoryName(projectFile) + "\\" + match.Groups["filename"].Value;
                                    try
                                    {
                                        if (!File.Exists(filename) || new FileInfo(filename).Length == 0)
                                        {
                                            if (!hintelsFeatureProcessorLaunched)
                                            {
                                                hintelsFeatureProcessorLaunched = true;
                                                LaunchFeatureProcessor(projectFile);
                                            }
                                        }
                                    }
                                    catch (Exception ex) { ErrorReporting.HandleException(ex); }
                                    // Starts as NaN so that an exception in LoadHintelsAxisFile
                                    // ends up in the same error branch as a file without a
                                    // direction line.
                                    Vec3 curHintelsAxis = Vec3.NaN;
                                    try
                                    {
                                        // Retrieve axis from file and store into cache.
                                        curHintelsAxis = LoadHintelsAxisFile(filename);
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorReporting.HandleException(ex);
                                    }
                                    if (!curHintelsAxis.isNaN)
                                    {
                                        // A second axis line for the same tooth overwrites the
                                        // first.
                                        hintelsAxes[toothno] = curHintelsAxis;
                                    }
                                    else
                                    {
                                        errors.Add("ErrorLoadingFile " + filename);
                                    }
                                }
                                catch (Exception ex) { ErrorReporting.HandleException(ex); }

                            }
                            continue;
                        }

                        // Matches lines like "16_CEMENT_FAT:0.050" or "16_CEMENT_FAT  :0.050". The
                        // value needs digits, a period and digits, so "0.05" matches while "5",
                        // ".05" or "-0.05" do not, and such lines fall through to the next
                        // pattern.
                        var reParam = new Regex(@"^(?<toothno>[1-4][1-8])_(?<paramname>[A-Z0-9_]+) *:(?<value>[0-9]+\.[0-9]+)$", RegexOptions.ExplicitCapture);

                        match = reParam.Match(line);
                        if (match.Success)
                        {
                            if (int.TryParse(match.Groups["toothno"].Value, out int toothno))
                            {
                                string paramnammConfigParamter = match.Groups["paramname"].Value;
                                // Parsed with invariant culture so the period is always the
                                // decimal separator.
                                if (double.TryParse(match.Groups["value"].Value, System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out double value))
                                {
                                    ConstructionParam configParamter = GetHintelsParameterType(paramnammConfigParamter);
                                    // Unknown parameter names are ignored silently, but the tooth
                                    // is still not created for them since GetOrCreateByNumber is
                                    // called only inside this branch.
                                    if (configParamter != ConstructionParam.UnknownParameter)
                                    {
                                        jawToAddTo.GetOrCreateByNumber(toothno).SetConstructionParam(configParamter, value);
                                    }
                                    if (configParamter == ConstructionParam.CementGapStart)
                                    {
                                        // Historical artifact: When importing from hintels 2.4, the value was changed by 0.05 down below (in Jaw.cs) 
                                        // so as to delay cement gap to the emergence profile area. 
                                        // This is not required anymore, but we can use the UntouchentableZoneNearPreparationMargin to let the software
                                        // learn that Hintels 2.4 physiologic cement gap distances are *near* towards the preparation margin, and that
                                        // those distances can be applied near the preparation margin rather than a bit above.
                                        jawToAddTo.GetOrCreateByNumber(toothno).SetConstructionParam(ConstructionParam.UntouchableZoneNearPreparationMargin, value);
                                    }
                                }
                            }
                            continue;
                        }

                        // Marks a tooth as missing. A missing-tooth line that also fits the
                        // mesh-file pattern is handled there instead and never reaches this check.
                        var reMissingTooth = new Regex(@"^(?<toothno>[1-4][1-8])_MT_Missing:.*$", RegexOptions.ExplicitCapture);

                        match = reMissingTooth.Match(line);
                        if (match.Success)
                        {
                            // Toooth MT_Missing
                            if (int.TryParse(match.Groups["toothno"].Value, out int toothno))
                            {
                                jawToAddTo.GetOrCreateByNumber(toothno).ReconstructionType = ReconstructionType.MissingTooth;
                            }
                            // Lines that match none of the four patterns are skipped without any
                            // error.
                            continue;
                        }
                    }

                    // Runs only for teeth with a successfully loaded axis; teeth without one get
                    // neither an axis nor the hidden-storage call below.
                    foreach (int curToothNumber in hintelsAxes.Keys)
                    {
                        Tooth curHintelsOutTooth = jawToAddTo.GetOrCreateByNumber(curToothNumber);
                        try
                        {
                            // The occlusal axis is always set; the insertion axis is set
                            // additionally only when the matching setting is on and the tooth has
                            // the required part.
                            curHintelsOutTooth.SetAxisOcclusalOfJawScanData(hintelsAxes[curToothNumber], true);
                            if (Config.ApplicationSettings.HintelsSetInsertionAxesForCrowns
                                && (curHintelsOutTooth[ToothPartType.CrownPreparation] is ToothPart))
                            {
                                curHintelsOutTooth.AxisInsertion = hintelsAxes[curToothNumber];
                            }
                            // Uses the same axis as the crown case; if both settings apply, this
                            // second assignment stores the same vector again.
                            if (Config.ApplicationSettings.HintelsSetInsertionAxesForInlays
                                && ((curHintelsOutTooth[ToothPartType.InlayCavity] is ToothPart)
                                    || curHintelsOutTooth[ToothPartType.InlayBottom] is ToothPart))
                            {
                                curHintelsOutTooth.AxisInsertion = hintelsAxes[curToothNumber];
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorReporting.HandleException(ex);
                            // A failing axis is reported by tooth number, and the hidden-storage
                            // step below still runs for that tooth.
                            errors.Add("LoadAxisFailed " + curToothNumber);
                        }

                        // Runs after all parameter lines have been read, so it records the values
                        // taken from the project file.
                        curHintelsOutTooth.StoreAllCurrentlyDefinedConstructionParamsInHiddenStorage(true);

                    }

                    // Called after parts and axes are set up, so the default view can take them
                    // into account.
                    sceneToAddTo.SetDefaultViewOnStart();

                    project.Close();

                    // Optional second pass that replaces preparation or cavity meshes with a full
                    // tooth scan found next to them, and renames lone gingiva parts.
                    if (Config.ApplicationSettings.HintelsLoadToothScans)
                    {
                        foreach (Tooth curTooth in jawToAddTo.Teeth)
                        {
                            foreach (ToothPart curToothPart in curTooth.Parts)
                            {
                                string sourceFilename = null;
                                if (curToothPart.PartType == ToothPartType.InlayCavity)
                                {
                                    // Source names come from the lowercased part file name.
                                    // Example: "C:\Case\Case_16_IN.stl" gives
                                    // "c:\case\case_16_to.stl", and if that does not exist,
                                    // "c:\case\case_16_ti.stl".
                                    sourceFilename = curToothPart.FileName.ToLowerInvariant().Replace("_in.", "_to.");
                                    if (!File.Exists(sourceFilename))
                                    {
                                        sourceFilename = curToothPart.FileName.ToLowerInvariant().Replace("_in.", "_ti.");
                                    }
                                }
                                else if (curToothPart.PartType == ToothPartType.CrownPreparation)
                                {
                                    // Example: "C:\Case\Case_16_FC.stl" gives
                                    // "c:\case\case_16_fc.stl" with "_fc." replaced, i.e.
                                    // "c:\case\case_16_to.stl". Unlike the inlay case there is no
                                    // second name to try.
                                    sourceFilename = curToothPart.FileName.ToLowerInvariant().Replace("_fc.", "_to.");
                                }
                                else if (curToothPart.PartType == ToothPartType.Gingiva)
                                {
                                    // Special case: HINTELS creates only a Gingiva-leaf instead of a tooth-leaf. In these situations, we rename.
                                    if ((curTooth[ToothPartType.UnsegmentedTooth] is null) && (curTooth[ToothPartType.UnsegmentedJaw] is null))
                                    {
                                        // The gingiva part is retyped as an unsegmented tooth only
                                        // for pontics, missing teeth and healthy teeth that have
                                        // neither an unsegmented tooth nor an unsegmented jaw
                                        // part; the file is not reloaded.
                                        if (ReconstructionTypeCollection.Pontics.Contains(curTooth.ReconstructionType)
                                            || (curTooth.ReconstructionType == ReconstructionType.MissingTooth)
                                            || (curTooth.ReconstructionType == ReconstructionType.HealthyTooth)
                                            )
                                        {
                                            curToothPart.PartType = ToothPartType.UnsegmentedTooth;
                                        }
                                    }
                                }
                                // For parts of other types sourceFilename stays null and nothing
                                // is replaced.
                                if (sourceFilename != null && File.Exists(sourceFilename))
                                {
                                    try
                                    {
                                        // The scan is loaded before the old parts are removed, so
                                        // a file that fails to load leaves the tooth's parts
                                        // unchanged.
                                        var TO = new ToothPart(ToothPartType.UnsegmentedTooth, curToothPart.Scene, sourceFilename);
                                        // Removes every preparation, cavity, bottom and
                                        // unsegmented-tooth part of this tooth, not just the one
                                        // that pointed to the scan, before adding the scan as the
                                        // tooth's single unsegmented part.
                                        curTooth.RemovePartByType(new ToothPartTypeCollection(new ToothPartType[]{
                                    ToothPartType.InlayCavity, ToothPartType.InlayBottom,
                                    ToothPartType.CrownPreparation, ToothPartType.CrownBottom, ToothPartType.BelowPreparation, ToothPartType.UnsegmentedTooth}));
                                        curTooth.AddPart(TO);
                                        // Stops looking at this tooth's remaining parts once one
                                        // scan has replaced them.
                                        break;
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                    }
                    return errors;
                }
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(ex);
                // Null, unlike an empty list, tells the caller that the import stopped part-way;
                // parts already added to the jaw and scene stay there.
                return null;
            }
            finally
            {
                // Runs on success, on the null return and on any rethrow, so the setting never
                // stays switched off.
                Config.ApplicationSettings.DebugConstructionParamBackups = debugConstructionParamBackups;
            }
        }


        /// <summary>
        /// Returns the full path of the first axis file listed for the given tooth, built from the
        /// project file's folder, or null when no axis line names that tooth. Example: toothNo 16
        /// and "16_AC_Axis:Case_16_AX.ini" give the project folder plus "\Case_16_AX.ini".
        /// </summary>
        public static string GetAxisFilename(int toothNo, string projectFile)
        {
            using (var project = new StreamReader(projectFile))
            {
                string line;
                while ((line = project.ReadLine()) != null)
                {
                    // The tooth number is inserted as written, followed by any two capital letters
                    // and "_Axis:". Unlike ImportJaw, the file name may have any extension here
                    // and is not checked for existence.
                    Regex reAxis = new Regex(@"^" + toothNo.ToString() + @"_[A-Z][A-Z]_Axis:(?<filename>.*)$", RegexOptions.ExplicitCapture);
                    Match match = reAxis.Match(line);
                    if (match.Success)
                    {
                        // Load file
                        try
                        {
                            string filename = match.Groups["filename"].Value;
                            return Path.GetDirectoryName(projectFile) + "\\" + filename;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // Also reached when the project file has no lines; a missing project file throws
                // from the StreamReader constructor instead.
                return null;
            }
        }

        /// <summary>
        /// Cache behind HintelsReconstructionTypes; null until first access, after which that
        /// property returns this instance.
        /// </summary>
        private static Dictionary<string, ReconstructionType> _HintelsReconstructionTypes;
    }
}
