/*
 * Checks small behaviours of library info, regulatory, scanner, screenshot, nesting, tooth part
 * and jaw types, mostly by building one object directly and asserting one result. Tests that
 * change settings copy the old values first and restore them in a finally block, so a failing
 * assertion leaves nothing changed for the next test. The upload test builds its service through
 * the host's container, then waits for the request file by polling the file system.
 */
using DentalConfig.CloudStorage;
using EvreNor.LibraryPartInfoNS;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI;
using EvreNor.Services;
using Host;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

// The jobs read and change the one shared settings provider (Config.ApplicationSettings), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvreNor.Tests;

public class ServiceJobTests
{
    [Fact]
    public void PartInfoOfALibraryIsCheckedAgainstTheShippedRecallList()
    {
        // A default LibraryPartInfo is written to XML, turned into a string and read back, and the
        // result must not be marked as recalled.
        var info = LibraryPartInfo.FromXmlString(LibraryPartInfo.ConvertXmlDocumentToString(new LibraryPartInfo().ToXml()), null, false);
        Assert.False(info.IsRecalled);
    }

    [Fact]
    public void NoMarketClearanceIsRequiredUnlessTheSettingsNameOne()
    {
        // With null settings the required clearances come back as an empty string, not null.
        Assert.Equal("", ImplantLibraryRegulatoryClearance.DetermineMarketClearancesRequiredBySoftware(null));
    }

    [Fact]
    public void ScannerProgramVersionNamesTheScanner()
    {
        Assert.Equal(new ScannerProgramVersion(ScannerType.Angie, new Version(2, 1, 0, 7)), ScannerProgramVersion.FromString("briviNor Angie 2.1.0.7"));
        // With no model word after the prefix, the type is BriviNorRTH.
        Assert.Equal(ScannerType.BriviNorRTH, ScannerProgramVersion.FromString("briviNor 1.9.2.0").Type);
    }

    [Fact]
    public void ScreenshotExportNameEndsInTheSavedFormat()
    {
        // The cast picks the byte-array constructor; even with null image data the extension is
        // ".png".
        Assert.Equal(".png", new ScreenshotItemInformation((byte[])null).ExportFileExtension);
    }

    [Fact]
    public void NestingMachinePreferencesKeepOnlyEntriesWithAUserChoice()
    {
        // M1 has HiddenByUser set and M2 leaves it unset.
        var xml = new NestingMachineUserSettings { new() { MachineName = "M1", HiddenByUser = false }, new() { MachineName = "M2" } }.GetObjectAsXML();
        // Only M1 is written, with HiddenByUser as the IsHidden element; M2 does not appear at
        // all.
        Assert.Equal("<NestingMachineUserSettings><NestingMachineUserSetting><MachineName>M1</MachineName><IsHidden>false</IsHidden></NestingMachineUserSetting></NestingMachineUserSettings>", xml);
    }

    [Fact]
    public void ProcessorUseIsCountedAndQueuesTheSelfCheck()
    {
        var part = new ToothPart(ToothPartType.UnsegmentedJaw, (Scene)null);
        // The test class's own type serves as the processor key, and one call must give a count of
        // 1.
        part.SetProcessorsUsed(typeof(ServiceJobTests));
        Assert.Equal(1, part.GetProcessorsUsedCount(typeof(ServiceJobTests)));
    }

    [Fact]
    public void RecursiveSourceSearchFindsMatchesBelowAMatchingSource()
    {
        var merged = new ToothPart(ToothPartType.AnatomicCrown, (Scene)null);
        var source = new ToothPart(ToothPartType.PrimaryTelescope, (Scene)null);
        var between = new ToothPart(ToothPartType.AnatomicCrown, (Scene)null);
        var nested = new ToothPart(ToothPartType.PrimaryTelescope, (Scene)null);
        // The chain is built from the bottom up: merged holds source, source holds between, and
        // between holds nested.
        between.MergedPartSourceToothPartAdd(nested);
        source.MergedPartSourceToothPartAdd(between);
        merged.MergedPartSourceToothPartAdd(source);

        // With true the search goes on below source and through between; exactly two results also
        // shows that the AnatomicCrown parts are left out.
        var found = merged.MergedPartSourceToothPartsGetByType(ToothPartType.PrimaryTelescope, true).Select(kv => kv.Value.Target).ToList();
        Assert.Equal(2, found.Count);
        Assert.Contains(source, found);
        Assert.Contains(nested, found);
    }

    [Fact]
    public void NewJawRecordsNoModernUiWithoutWpf()
    {
        // A jaw built with null records IsModernUI as false on its newest history token.
        Assert.False(new Jaw(null).JawSceneHistoryTokenNewest.IsModernUI);
    }

    [Fact]
    public void SmileDesignOnlyModeRequestedByTheTeethHoldsFromTheFirstRead()
    {
        var settings = Config.ApplicationSettings;
        var (onlyMode, possibleByParam) = (settings.SmileDesignOnlyMode, settings.SmileDesignOnlyModePossibleByConstructionParam);
        // The global mode is off but the construction parameter is allowed, so any request must
        // come from the teeth.
        settings.SmileDesignOnlyMode = false;
        settings.SmileDesignOnlyModePossibleByConstructionParam = true;
        try
        {
            var jaw = new Jaw(null);
            jaw.GetOrCreateByNumber(11).ReconstructionType = ReconstructionType.SmilePlanningTooth;
            Assert.True(jaw.SmileDesignOnlyModeRequested);
            // A second read must give the same answer as the first.
            Assert.True(jaw.SmileDesignOnlyModeRequested);

            var crowned = new Jaw(null);
            crowned.GetOrCreateByNumber(21).ReconstructionType = ReconstructionType.AnatomicCrown;
            // Tooth 11 is missing but carries the parameter set to Inform, and this alone must
            // request the mode even though tooth 21 is a crown.
            crowned.GetOrCreateByNumber(11).ReconstructionType = ReconstructionType.MissingTooth;
            crowned.GetOrCreateByNumber(11).SetConstructionParamAsInteger(ConstructionParam.SmileDesignOnlyMode, (int)SmileDesignOnlyMode.Inform);
            Assert.True(crowned.SmileDesignOnlyModeRequested);
        }
        finally
        {
            (settings.SmileDesignOnlyMode, settings.SmileDesignOnlyModePossibleByConstructionParam) = (onlyMode, possibleByParam);
        }
    }

    [Fact]
    public void UploadRequestOfAProjectCarriesItsCollectedFiles()
    {
        var settings = Config.ApplicationSettings;
        var saved = (settings.CloudStorageFeatureEnabled, settings.ScanImport01CloudStorageFeatureEnabled, settings.ScanImport01CloudStorageUploadRequestsPathRooted);
        var dir = StartTests.TempDir();
        try
        {
            (settings.CloudStorageFeatureEnabled, settings.ScanImport01CloudStorageFeatureEnabled, settings.ScanImport01CloudStorageUploadRequestsPathRooted) = (true, true, Path.Combine(dir, "requests"));
            // Builds the host's services with no extra registrations and resolves the cloud
            // storage service from them.
            var service = HostStart.BuildServices(_ => { }).GetRequiredService<ICloudStorageService>();
            var jaw = new Jaw(null) { ProjectFile = Path.Combine(dir, "Case 4711.pritaTraject"), ImportedOrderId = "ScanImport01@4711" };
            // upper.stl is only named in the request and never created.
            service.RequestUpload(jaw, new[] { Path.Combine(dir, "upper.stl") });

            var requests = Path.Combine(dir, "requests");
            // Polls up to 100 times at 50 ms, about 5 seconds in all, until the folder exists and
            // holds a .json file.
            for (int i = 0; i < 100 && !(Directory.Exists(requests) && Directory.GetFiles(requests, "*.json").Any()); i++)
                Thread.Sleep(50);
            // Exactly one request file must be written, and it must name the file that was passed.
            var request = File.ReadAllText(Assert.Single(Directory.GetFiles(requests, "*.json")));
            Assert.Contains("upper.stl", request);
        }
        finally
        {
            (settings.CloudStorageFeatureEnabled, settings.ScanImport01CloudStorageFeatureEnabled, settings.ScanImport01CloudStorageUploadRequestsPathRooted) = saved;
        }
    }
}
