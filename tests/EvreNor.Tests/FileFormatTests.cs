/*
 * Checks the program's XML file formats by writing sample text into a temporary folder, loading or
 * deserializing it through the serializers that ConfigBase hands out, and inspecting both the
 * objects read and the XML written back. The cases are unknown values that must survive a round
 * trip, values left out while unset, validation against a default parameter file, and copies that
 * must not share state. Tests that change settings in Config save the earlier values and put them
 * back in finally blocks, because those settings are static and seen by every later test.
 */
using System.IO;
using System.Xml.Serialization;
using DentalConfig;
using EvreNor.PrinterPresetXML;
using ProjectFileXML;
using Xunit;

namespace EvreNor.Tests;

public class FileFormatTests : IDisposable
{
    /// <summary>
    /// A new GUID for each instance, and xUnit makes one instance per test, so each test writes
    /// into its own folder, which the constructor creates.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "q1-formats-" + Guid.NewGuid().ToString("N"));

    public FileFormatTests() => Directory.CreateDirectory(_dir);

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Writes the text to a named file in the test folder and returns its full path, for loaders
    /// that read from disk.
    /// </summary>
    private string Write(string name, string text)
    {
        var path = Path.Combine(_dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>
    /// Serialize and Deserialize both take the serializer from ConfigBase.GetXmlSerializer, so a
    /// round trip uses one serializer setup in both directions.
    /// </summary>
    private static string Serialize(Type type, object value)
    {
        using var writer = new StringWriter();
        ConfigBase.GetXmlSerializer(type).Serialize(writer, value);
        return writer.ToString();
    }

    private static T Deserialize<T>(string xml)
    {
        using var reader = new StringReader(xml);
        return (T)ConfigBase.GetXmlSerializer(typeof(T)).Deserialize(reader);
    }

    [Fact]
    public void ProjectFileReadKeepsUnknownTextAndWritesItBack()
    {
        // The input mixes known and unknown values: an AntagonistType written as text=known name,
        // a reconstruction type the enum does not have, and a parameter whose type is unknown.
        var path = Write("case.xml", @"<Treatment>
  <AntagonistType>FmtNewKind=DigitalImpressionScan</AntagonistType>
  <Teeth><Tooth>
    <Number>11</Number><ReconstructionType>FmtFutureCrown</ReconstructionType><ImplantType>StockAbutment</ImplantType>
    <Parameters><Parameter><Type>FmtFutureParam</Type><Value>2.5</Value><StepSize>0</StepSize></Parameter></Parameters>
  </Tooth></Teeth>
</Treatment>");

        // The third argument sets the expected encryption: true refuses a plain file, null accepts
        // one (next test), and false reads this plain file.
        var treatment = (Treatment)PritaTrajectImporter.LoadPritaTrajectRelatedXmlFile(path, typeof(Treatment), false);

        // The name after '=' becomes the enum value, while the written XML further down keeps only
        // the text before it.
        Assert.Equal(AntagonistType.DigitalImpressionScan, treatment.AntagonistType);
        var tooth = Assert.Single(treatment.Teeth);
        // An unknown reconstruction type does not fail the load; it becomes UnknownDueToParseError
        // and its text is written back unchanged.
        Assert.Equal(ReconstructionType.UnknownDueToParseError, tooth.ReconstructionType);
        Assert.Equal(ImplantType.StockAbutment, tooth.ImplantType);
        var parameter = Assert.Single(tooth.Parameters);
        Assert.True(parameter.IsUnkownParameter);
        Assert.Equal("FmtFutureParam", parameter.GetOriginalUnknownParameterName);
        Assert.Equal(2.5, parameter.Value);

        // On writing, each unknown text reappears, while the StepSize of 0 read from the file and
        // the unset ScannerAxisNasal are left out.
        var written = Serialize(typeof(Treatment), treatment);
        Assert.Contains("<AntagonistType>FmtNewKind</AntagonistType>", written);
        Assert.Contains("<ReconstructionType>FmtFutureCrown</ReconstructionType>", written);
        Assert.Contains("<Type>FmtFutureParam</Type>", written);
        Assert.DoesNotContain("StepSize", written);
        Assert.DoesNotContain("ScannerAxisNasal", written);
    }

    [Fact]
    public void ProjectFileLoaderRefusesFilesThatDoNotFitTheMode()
    {
        // Three inputs: a plain treatment file, a file that is not XML, and an XML fragment that
        // cannot be parsed.
        var plain = Write("plain.xml", "<Treatment><Notes>n</Notes></Treatment>");
        var other = Write("other.bin", "not an xml file of this kind");
        var tiny = Write("tiny.xml", "<T>");

        Assert.Throws<LoadPritaTrajectRelatedXmlFileNotEncryptedException>(() => PritaTrajectImporter.LoadPritaTrajectRelatedXmlFile(plain, typeof(Treatment), true));
        Assert.Equal("n", ((Treatment)PritaTrajectImporter.LoadPritaTrajectRelatedXmlFile(plain, typeof(Treatment), null)).Notes);
        // The truncated XML gives FileFormatException, not the decryption error that the non-XML
        // file gets below.
        Assert.Throws<FileFormatException>(() => PritaTrajectImporter.LoadPritaTrajectRelatedXmlFile(tiny, typeof(Treatment), null));
        // A file without the plain root is taken as encrypted; the decryption stand-in refuses it.
        Assert.Throws<InvalidDataException>(() => PritaTrajectImporter.LoadPritaTrajectRelatedXmlFile(other, typeof(Treatment), null));
    }

    [Fact]
    public void ProjectFileAfterReadingAppliesDentureAndBallAttachmentSettings()
    {
        // Both flags are saved here and restored in finally, since they live in the static
        // application settings.
        var settings = Config.ApplicationSettings;
        var (denture, ball) = (settings.PritaTrajectApplyDentureImplantType, settings.PritaTrajectImplantTypeBallAttachmentMapToStockAbutment);
        settings.PritaTrajectApplyDentureImplantType = true;
        settings.PritaTrajectImplantTypeBallAttachmentMapToStockAbutment = true;
        try
        {
            var treatment = new Treatment();
            // Tooth 11 is prosthetic and 12 healthy, both with the same denture implant text; 13
            // is healthy with a ball attachment.
            treatment.Teeth.Add(new ProjectFileXML.Tooth { Number = 11, ReconstructionType = ReconstructionType.ProstheticTooth, DentureImplantType = "WithoutAbutmentManual" });
            treatment.Teeth.Add(new ProjectFileXML.Tooth { Number = 12, ReconstructionType = ReconstructionType.HealthyTooth, DentureImplantType = "WithoutAbutmentManual" });
            treatment.Teeth.Add(new ProjectFileXML.Tooth { Number = 13, ReconstructionType = ReconstructionType.HealthyTooth, ImplantType = ImplantType.BallAttachment });

            PritaTrajectImporter.PritaTrajectFileApplyChangesRightAfterReading(treatment);

            // The denture text becomes the ImplantType only for the prosthetic tooth, so 12 stays
            // None; the second flag maps 13's ball attachment to StockAbutment.
            Assert.Equal(ImplantType.WithoutAbutmentManual, treatment.Teeth[0].ImplantType);
            Assert.Equal(ImplantType.None, treatment.Teeth[1].ImplantType);
            Assert.Equal(ImplantType.StockAbutment, treatment.Teeth[2].ImplantType);
        }
        finally
        {
            settings.PritaTrajectApplyDentureImplantType = denture;
            settings.PritaTrajectImplantTypeBallAttachmentMapToStockAbutment = ball;
        }
    }

    /// <summary>
    /// Each call writes a new GUID-named file; extra is placed before the closing tag to add
    /// parameters. The first entry has all limits, the second only a value.
    /// </summary>
    private string DefaultsFile(string extra = "") => Write("defaults-" + Guid.NewGuid().ToString("N") + ".xml", @"<ArrayOfParameter>
  <Parameter><Type>DuplicateDentureMode</Type><Value>1</Value><MinValue>0</MinValue><MaxValue>3</MaxValue><StepSize>1</StepSize></Parameter>
  <Parameter><Type>ProstheticBiteTemplateMode</Type><Value>0</Value></Parameter>" + extra + @"
</ArrayOfParameter>");

    [Fact]
    public void DefaultParameterFileGivesDefaultsLimitsAndRefusesUnknownNamesWhenAsked()
    {
        var provider = new DefaultParamProvider();
        provider.Load(DefaultsFile());

        // The indexer gives the Value, limits left out of the file come back as NaN, and a
        // parameter missing from the file throws.
        Assert.Equal(1, provider[ConstructionParam.DuplicateDentureMode]);
        Assert.Equal(3, provider.GetMaximumOrNaN(ConstructionParam.DuplicateDentureMode));
        Assert.Equal(1, provider.GetStepSizeOrNaN(ConstructionParam.DuplicateDentureMode));
        Assert.True(double.IsNaN(provider.GetMinimumOrNaN(ConstructionParam.ProstheticBiteTemplateMode)));
        // Assert.Throws matches the exact type, so the indexer has to throw a plain Exception
        // here, not a subclass.
        Assert.Throws<Exception>(() => provider[ConstructionParam.ConnectToothToToothDirectlyMode]);

        var settings = Config.ApplicationSettings;
        var isError = settings.DefaultParamsUnknownConstructionParamsIsError;
        // With this flag on, a parameter type the enum does not know makes Load throw; without it
        // the name would not stop the load.
        settings.DefaultParamsUnknownConstructionParamsIsError = true;
        try
        {
            var unknown = DefaultsFile("<Parameter><Type>FmtRetiredParam</Type><Value>1</Value></Parameter>");
            Assert.Throws<UnknownConstructionParamException>(() => new DefaultParamProvider().Load(unknown));
        }
        finally
        {
            settings.DefaultParamsUnknownConstructionParamsIsError = isError;
        }
    }

    [Fact]
    public void PrinterPresetKeepsOneSettingPerParameterAndValidatesAgainstDefaults()
    {
        var preset = Deserialize<PrinterPreset>(@"<PrinterPreset xmlns=""http://welnodor.com/library/production""><MaterialParameterPresets>
  <MaterialPreset><Name>M</Name>
    <ConstructionParameters><Param>DuplicateDentureMode</Param><Value>NaN</Value><MaxValue>2</MaxValue></ConstructionParameters>
    <ConstructionParameters><Param>DuplicateDentureMode</Param><Value>9</Value></ConstructionParameters>
    <ConstructionParameters><Param>FmtNoSuchParam</Param><Value>1</Value></ConstructionParameters>
  </MaterialPreset></MaterialParameterPresets></PrinterPreset>");

        var settings = preset.MaterialParameterPresets.Single().ConstructionParameters;
        // The two DuplicateDentureMode entries collapse into one setting and the unknown name
        // stays as UnknownParameter, giving a count of 2.
        Assert.Equal(2, settings.Count);
        Assert.Contains(settings, s => s.Param == ConstructionParam.UnknownParameter);
        Assert.True(preset.HasMaterialPresetWithConstructionParam(ConstructionParam.DuplicateDentureMode));

        var saved = Config.DefaultParameters;
        // Validation is checked against a fresh provider loaded from the test defaults; the
        // previous global provider is put back in finally.
        Config.DefaultParameters = new DefaultParamProvider();
        try
        {
            Config.DefaultParameters.Load(DefaultsFile());
            var setting = settings.First(s => s.Param == ConstructionParam.DuplicateDentureMode);
            Assert.True(preset.ValidateAfterDeserialization());
            // After a successful validation the kept setting holds 1, the Value from the default
            // file.
            Assert.Equal(1, setting.Value);
            // The defaults allow 0 to 3 in steps of 1 and the first entry gave MaxValue 2; 2.5 is
            // off that step and above 2, and validation now returns false.
            setting.Value = 2.5;
            Assert.False(preset.ValidateAfterDeserialization());
        }
        finally
        {
            Config.DefaultParameters = saved;
        }
    }

    [Fact]
    public void DesignInfoFileLeavesOutUnsetToothModelValues()
    {
        var info = new DesignInfoFileXML.DesignInfo();
        // Only the library name, the occlusal axis and an all-zero matrix are set; the written XML
        // must leave the zero matrix out like the values never set.
        info.PlacedToothModels.Add(new DesignInfoFileXML.ToothModel { ToothLibraryName = "L", ToothModelAxisOcclusal = DentalBaseDotNet.Vec3.AxisZ, ToothModelMatrix = DentalBaseDotNet.Matrix4.Zero });

        var xml = Serialize(typeof(DesignInfoFileXML.DesignInfo), info);

        Assert.Contains("<ToothLibraryName>L</ToothLibraryName>", xml);
        Assert.Contains("ToothModelAxisOcclusal", xml);
        foreach (var unset in new[] { "ToothLibraryToothNumberFDI", "ToothModelMatrix", "ToothModelAxisMesial", "WasFreeformApplied", "ToothModelOBox3" })
            Assert.DoesNotContain(unset, xml);
        var read = Deserialize<DesignInfoFileXML.DesignInfo>(xml);
        // Read back, an axis that was left out comes back as NaN or infinity, not as a zero
        // vector.
        Assert.True(read.HasAnyToothModel);
        Assert.True(read.PlacedToothModels[0].ToothModelAxisMesial.isNaN_Or_Infinity);
    }

    [Fact]
    public void BarProfileExportIsOneLineWithoutUnsetMarkers()
    {
        // The export must be one line, with the given name, index and type, and with no element
        // for unset DisplayIndexBolt, FixedHeight or points.
        var text = new BarProfile("FmtBar") { DisplayIndex = 3, ProfileType = BarProfileType.Retention }.ExportToString();

        Assert.NotNull(text);
        Assert.DoesNotContain("\n", text);
        Assert.Contains("<BarProfileFile", text);
        Assert.Contains("<DisplayName>FmtBar</DisplayName>", text);
        Assert.Contains("<DisplayIndex>3</DisplayIndex>", text);
        Assert.Contains("<ProfileType>Retention</ProfileType>", text);
        Assert.DoesNotContain("DisplayIndexBolt", text);
        Assert.DoesNotContain("FixedHeight", text);
        Assert.DoesNotContain("<Points", text);
    }

    [Fact]
    public void BarProfileKeepsAllLockBitsAndFieldsThroughExportAndCopy()
    {
        // 15 is 1 + 2 + 4 + 8, four lock bits; the export read back as the holder must still carry
        // all four.
        var profile = new BarProfile("Locked") { CustomizationDisabledFlags = 15, MinWidthBelowFixedPart = 1.5, ProfileType = BarProfileType.Retention };

        Assert.Equal(15, Deserialize<BarProfileSerializationStringHolder>(profile.ExportToString()).Profile.CustomizationDisabledFlags);
        var copy = new BarProfile(profile);
        Assert.Equal((1.5, BarProfileType.Retention), (copy.MinWidthBelowFixedPart, copy.ProfileType));
    }

    [Fact]
    public void AbutmentDesignCloneDoesNotShareParameters()
    {
        // Parameters sit both on the design and on each tooth type entry, so Clone has to copy
        // both lists.
        var design = new AbutmentDesign("Clone") { Parameters = { new AbutmentDesign.AbutmentDesignParameter("Height", true, 2) } };
        design.ToothTypes.Add(new AbutmentDesign.ToothTypeEntry { Parameters = { new AbutmentDesign.AbutmentDesignParameter("ShoulderHeightOffset", true, 1) } });

        var clone = (AbutmentDesign)design.Clone();
        clone.SetParameterValue("Height", 5);
        clone.ToothTypes[0].Parameters[0].Value = 3;

        // The source keeps 2 and 1 after the clone is set to 5 and 3, so no parameter object is
        // shared between them.
        Assert.Equal((2.0, 5.0), (design.GetParameterValue("Height"), clone.GetParameterValue("Height")));
        Assert.Equal(1.0, design.ToothTypes[0].Parameters[0].Value);
    }

    [Fact]
    public void ImplantPlanningNamesSortInNaturalOrder()
    {
        var names = new List<string> { "file10", "a7", "file2", "File1", "a07", "", null };
        names.Sort(ImplantPlanningInfoFile.StringLogicalComparer.Compare);

        // Expected order: null before empty, a07 before a7, case ignored so File1 precedes file2,
        // and 2 before 10 by numeric value.
        Assert.Equal(new[] { null, "", "a07", "a7", "File1", "file2", "file10" }, names);
        Assert.Equal(0, ImplantPlanningInfoFile.StringLogicalComparer.Compare("Tooth", "tooth"));
        // Against a non-number, a number sorts first: comparing 1 with "a" gives -1.
        Assert.Equal(-1, new ImplantPlanningInfoFile.NumericComparer().Compare(1, "a"));
    }
}
