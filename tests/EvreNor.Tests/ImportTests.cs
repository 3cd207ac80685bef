/*
 * Tests how the importers read scan, jaw-movement, order, prescription, patient and image data
 * from files and streams. Each test writes its input into a private temporary folder, or builds it
 * in memory, and then calls the reader directly. The constructor saves the scanner program-version
 * patterns held in the shared application settings and replaces them with the test's own. Dispose
 * puts those patterns back and deletes the folder. Tests that change other settings save and
 * restore them in their own try/finally blocks, so later tests see the values they started with.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using DentalBaseDotNet;
using DentalConfig;
using EvreNor.JawMovementFileFormats.AD;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Fixes;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.OrderId;
using EvreNor.Scanning.Metadata._2D.Common;
using EvreNor.Scanning.Metadata._2D.Helper;
using EvreNor.SyriBex;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvreNor.Tests;

public class ImportTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own folder; the "N" format
    /// gives 32 hex digits with no hyphens.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "q1-imports-" + Guid.NewGuid().ToString("N"));
    private readonly ApplicationSettingsProviderCAD _settings = Config.ApplicationSettings;
    /// <summary>
    /// Holds the two pattern settings found at construction so Dispose can restore them.
    /// </summary>
    private readonly (string Rth, string Angie) _savedPatterns;

    public ImportTests()
    {
        Directory.CreateDirectory(_dir);
        // The host hands in its translation provider at start; scanner image types and tags are named through it.
        ConfigBase.Translation ??= I18nProvider.Current;
        // Saved before the overwrite below, because the settings object comes from
        // Config.ApplicationSettings and keeps its values after this test.
        _savedPatterns = (_settings.ScanCameraImages_briviNorImagesData_ProgramVersionRegex_briviNorRth, _settings.ScanCameraImages_briviNorImagesData_ProgramVersionRegex_Angie);
        // Settings the program reads from its settings file; the scanner patterns are the test's own.
        _settings.ScanCameraImages_briviNorImagesData_ProgramVersionRegex_briviNorRth = "^ImpScanR|^ImpScan ";
        _settings.ScanCameraImages_briviNorImagesData_ProgramVersionRegex_Angie = "ImpScanA";
    }

    /// <summary>
    /// Restores the patterns before deleting the folder; the recursive delete also removes the
    /// archives and subfolders the tests created.
    /// </summary>
    public void Dispose()
    {
        _settings.ScanCameraImages_briviNorImagesData_ProgramVersionRegex_briviNorRth = _savedPatterns.Rth;
        _settings.ScanCameraImages_briviNorImagesData_ProgramVersionRegex_Angie = _savedPatterns.Angie;
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Takes a name relative to the test folder, creates any missing parent folders, and returns
    /// the full path so it can be passed straight to a reader.
    /// </summary>
    private string Write(string name, string text)
    {
        var path = Path.Combine(_dir, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void JawMovementFilesLoadThroughTheProvider()
    {
        // The AD text has an [Info] section in braces, one calib line of nine numbers, a header
        // line, and one sample row of an index plus nine coordinates; "1,5" is expected to be read
        // as 1.5 and "-9" as the anterior z.
        var ad = JawMovementDataProvider.LoadADFile(Write("rec.ad", "[Info]\n{\nPatient: P1\n}\ncalib 1 0 0 0 1 0 0 0 1\ntime left.x left.y left.z right.x right.y right.z ant.x ant.y ant.z\n0 1,5 2 3 4 5 6 7 8 -9\n"));
        Assert.Equal("P1", ad.Sections["Info"]["Patient"]);
        Assert.Single(ad.Calibrations);
        Assert.Equal(new Vec3(1.5, 2, 3), Assert.Single(ad.Samples).Left);
        Assert.Equal(-9, ad.Samples[0].Anterior.z);

        // The measurement file is read as XML, so the root element's local name is the check.
        Assert.Equal("study", JawMovementDataProvider.LoadDentalMeasurementFile(Write("projection.dent", "<study><point name=\"a\" x=\"1\" y=\"2\" z=\"3\"/></study>")).Root.Name.LocalName);
    }

    [Fact]
    public void AdLinePatternsAcceptExactlyNineNumbers()
    {
        // A tab may separate the index from the values, and commas may be decimal marks; the index
        // plus eight values is rejected.
        Assert.Matches(RegExUtils.posLineExpr, "12\t1,5 -2 3 4 5 6 7 8 9");
        Assert.DoesNotMatch(RegExUtils.posLineExpr, "12 1 2 3 4 5 6 7 8");
        // Nine values are accepted, and 1.25 shows that decimals are allowed; ten values are
        // rejected.
        Assert.Matches(RegExUtils.calibLineExpr, "calib 1 0 0 0 1 0 0 0 1.25");
        Assert.DoesNotMatch(RegExUtils.calibLineExpr, "calib 1 0 0 0 1 0 0 0 1 1");
        Assert.Matches(RegExUtils.keyValuePairExpr, "Patient: P1");
        // A line with two colons does not match, so a value cannot contain a further colon.
        Assert.DoesNotMatch(RegExUtils.keyValuePairExpr, "a:b:c");
    }

    /// <summary>
    /// Zips a content folder holding data/scan.json and data/img/c0.jpg. Repeated calls overwrite
    /// scan.json in the same content folder, and each archive needs its own name because
    /// ZipFile.CreateFromDirectory throws when the target archive already exists.
    /// </summary>
    private string Archive(string metadataJson, string name = "case")
    {
        var content = Path.Combine(_dir, "content");
        Write(Path.Combine("content", "data", "scan.json"), metadataJson);
        Write(Path.Combine("content", "data", "img", "c0.jpg"), "jpeg");
        var archive = Path.Combine(_dir, name + ".niri");
        ZipFile.CreateFromDirectory(content, archive);
        return archive;
    }

    [Fact]
    public void ScanImagesOfAJawLoadThroughTheFactoryIntoTheMatcher()
    {
        // Minimal metadata: version 1.0 for both the file and compatibility, a program version
        // matching the RTH pattern, and one color image of the upper jaw with an identity 4×4
        // transform written as 16 numbers.
        var archive = Archive("{\"program version\":\"ImpScan 1.2.3.4\",\"file version\":\"1.0\",\"compatibility version\":\"1.0\",\"jaws\":{\"upper_jaw\":{\"images\":[{\"color\":" +
                              "{\"position_weight\":1,\"timestamp\":0,\"local_to_world_tx\":\"1 0 0 0 0 1 0 0 0 0 1 0 0 0 0 1\",\"url\":\"img/c0.jpg\"}}]}}}");
        // The second argument is an XML file holding the same identity matrix.
        var factory = new BriviNorFileOpenDialogImageMatcherFactory(archive, Write("transform.xml", "<m>1 0 0 0 0 1 0 0 0 0 1 0 0 0 0 1</m>"));

        // The module is disposable, and the using declaration releases it when the test ends.
        using var module = factory.CreateModule(null, Matrix4.Identity);

        Assert.Same(factory, module.Origin);
        // With a single jaw in the metadata, the first available tag is the upper jaw.
        var upper = module.ImageMatcher.GetAvailableImageTags()[0];
        var image = Assert.Single(module.ImageMatcher.GetImagesForTag(upper, ScannerCameraImageType.Color));
        Assert.Equal("img/c0.jpg", image.Path);
        // The jaw comes from the "upper_jaw" key the image was listed under.
        Assert.Equal(JawType.Upper, module.ImageJawMatcher.GetVisibleJawInImage(image));
        // The metadata has no near-infrared entry, so that type yields an empty list rather than
        // an error.
        Assert.Empty(module.ImageMatcher.GetImagesForTag(upper, ScannerCameraImageType.NearInfrared));
    }

    [Fact]
    public void ScanMetadataVersionsOutsideTheReadersAreRefused()
    {
        // Parts are compared as numbers, so minor 10 is newer than minor 9.
        Assert.True(NiriFileVersion.FromString("1.10").Value.CompareTo(NiriFileVersion.FromString("1.9").Value) > 0);
        // A leading zero in a part, or a third part, makes the parse return null.
        Assert.Null(NiriFileVersion.FromString("01.2"));
        Assert.Null(NiriFileVersion.FromString("1.2.3"));

        // Each call builds its own archive under the given name, then expects CreateModule to
        // throw InvalidFileException; the values are spliced in as raw JSON, which lets "null"
        // stand for a missing version.
        void Refused(string name, string fileVersion, string compatibility) => Assert.Throws<InvalidFileException>(() => new BriviNorFileOpenDialogImageMatcherFactory(
            Archive($"{{\"program version\":\"ImpScan 1.0.0.0\",\"file version\":{fileVersion},\"compatibility version\":{compatibility}}}", name), "").CreateModule(null, Matrix4.Identity));
        // A major file version of 2 is refused, and so is a compatibility version of 1.9 with file
        // version 1.0; a null file version is refused as well.
        Refused("major", "\"2.0\"", "\"1.0\"");
        Refused("compatibility", "\"1.0\"", "\"1.9\"");
        Refused("unversioned", "null", "\"1.0\"");

        var noMetadata = Path.Combine(_dir, "empty.zip");
        File.WriteAllText(noMetadata, "not a zip");
        // A file that is not a zip fails the readability check by returning false instead of
        // throwing; a path with no file fails even the existence check.
        Assert.False(new BriviNorFileOpenDialogImageMatcherFactory(noMetadata, "").IsDataAvailable(null, ImageMatcherAvailabilityCheckDepth.CheckMetadataReadability));
        Assert.False(new BriviNorFileOpenDialogImageMatcherFactory(Path.Combine(_dir, "none.niri"), "").IsDataAvailable(null, ImageMatcherAvailabilityCheckDepth.CheckMetadataExistence));
    }

    [Fact]
    public void ScannerProgramVersionTakesFirstMatchingPatternAndFourPartVersion()
    {
        var angie = ScannerProgramVersion.FromString("ImpScanA 5.1.0.12");
        Assert.Equal(ScannerType.Angie, angie.Type);
        Assert.Equal(new Version(5, 1, 0, 12), angie.Version);
        // The string matches both patterns, and the RTH pattern wins.
        Assert.Equal(ScannerType.BriviNorRTH, ScannerProgramVersion.FromString("ImpScanR ImpScanA 1.0.0.0").Type);
        Assert.Equal(ScannerType.Unknown, ScannerProgramVersion.FromString("Other 1.0.0.0").Type);
        // Three parts give a null Version, and so does a part too large for an Int32.
        Assert.Null(ScannerProgramVersion.FromString("ImpScan 1.2.3").Version);
        Assert.Null(ScannerProgramVersion.FromString("ImpScan 1.2.3.99999999999").Version);
        // A null string yields Unknown instead of throwing.
        Assert.Equal(ScannerType.Unknown, ScannerProgramVersion.FromString(null).Type);
    }

    /// <summary>
    /// Builds a RIFF container with one chunk. The RIFF size counts "WEBP" (4 bytes) plus the chunk
    /// header (8 bytes) plus the payload, and the chunk size counts only the payload; both are
    /// written in machine byte order by BitConverter.
    /// </summary>
    private static MemoryStream WebP(string chunk, params byte[] payload)
    {
        var data = new List<byte>();
        data.AddRange(Encoding.ASCII.GetBytes("RIFF"));
        data.AddRange(BitConverter.GetBytes(4 + 8 + payload.Length));
        data.AddRange(Encoding.ASCII.GetBytes("WEBP" + chunk));
        data.AddRange(BitConverter.GetBytes(payload.Length));
        data.AddRange(payload);
        return new MemoryStream(data.ToArray());
    }

    /// <summary>
    /// The VP8X payload starts with 4 flag and reserved bytes, then width − 1 and height − 1 as
    /// 24-bit little-endian fields; only the low two bytes are filled, so sizes above 65536 cannot
    /// be built here.
    /// </summary>
    private static MemoryStream ExtendedWebP(int width, int height) =>
        WebP("VP8X", 0, 0, 0, 0, (byte)(width - 1), (byte)((width - 1) >> 8), 0, (byte)(height - 1), (byte)((height - 1) >> 8), 0);

    /// <summary>
    /// Lets the fix check take a URL and a camera id without any scan metadata.
    /// </summary>
    private class ColorImage(string url, int cameraId) : AngieRegionOfInterestFixUtilities.IJawColorImage
    {
        public string Url => url;
        public int CameraId => cameraId;
    }

    [Fact]
    public void WebPSizeDecidesWhetherScannerImagesNeedTheRegionOfInterestFix()
    {
        // In the lossy chunk, the last four bytes give width 0x0280 = 640 and height 0x01E0 = 480
        // as little-endian 16-bit values.
        Assert.Equal(new System.Drawing.Size(640, 480), WebPImageSizeReader.ReadImageSize(WebP("VP8 ", 0, 0, 0, 0x9D, 0x01, 0x2A, 0x80, 0x02, 0xE0, 0x01)));
        // Lossless packs width − 1 in the low 14 bits and height − 1 in the next 14, so 99 and 49
        // are read back as 100 × 50.
        var lossless = (uint)(99 | (49 << 14));
        // The single 0x2F byte is placed before the packed sizes.
        Assert.Equal(new System.Drawing.Size(100, 50), WebPImageSizeReader.ReadImageSize(WebP("VP8L", new byte[] { 0x2F }.Concat(BitConverter.GetBytes(lossless)).ToArray())));
        // A non-RIFF stream gives null instead of an exception.
        Assert.Null(WebPImageSizeReader.ReadImageSize(new MemoryStream(Encoding.ASCII.GetBytes("GIF89a............"))));

        // The fix check is switched on for this test only and restored in the finally block.
        var attempt = _settings.ScanCameraImages_briviNorImagesData_AttemptAngieRegionOfInterestFix;
        _settings.ScanCameraImages_briviNorImagesData_AttemptAngieRegionOfInterestFix = true;
        try
        {
            // Every URL resolves to a stream of an extended WebP of the given size, so only the
            // size and the file extension vary.
            bool NeedsFix(int w, int h, string url = "c.webp") => AngieRegionOfInterestFixUtilities.DoesRequireAngieRegionOfInterestFix(new[] { new ColorImage(url, 0) }, _ => ExtendedWebP(w, h));
            // 960 × 540 needs no fix, 862 × 484 does, and any other size (100 × 100) is treated as
            // an invalid file.
            Assert.False(NeedsFix(960, 540));
            Assert.True(NeedsFix(862, 484));
            Assert.Throws<InvalidFileException>(() => NeedsFix(100, 100));
            // A non-WebP extension is refused even when the size is fine.
            Assert.Throws<InvalidFileException>(() => NeedsFix(960, 540, "c.jpg"));
        }
        finally
        {
            _settings.ScanCameraImages_briviNorImagesData_AttemptAngieRegionOfInterestFix = attempt;
        }
    }

    [Fact]
    public void OrderIdComesFromTheFirstReadableCaseInfoFile()
    {
        var pattern = _settings.ScanCameraImages_briviNorImagesData_AnonymizedNiriAndItrJsonFileNameSearchPattern;
        // The pattern decides which files a folder source looks at; "*.json" takes both files in
        // the order folder.
        _settings.ScanCameraImages_briviNorImagesData_AnonymizedNiriAndItrJsonFileNameSearchPattern = "*.json";
        try
        {
            // The malformed file has to be skipped for the next readable one to supply the ID.
            Write(Path.Combine("order", "a.json"), "{ broken");
            var good = Write(Path.Combine("order", "b.json"), "{\"AnonymizedCaseInfo\":{\"HashedOrderID\":{\"Digest\":\"D42\"}}}");
            // Written outside the order folder, so the folder source never sees it.
            var noKey = Write("other.json", "{\"AnonymizedCaseInfo\":{}}");

            // The folder source and the single-file source give the same digest.
            Assert.Equal("D42", new AnonymizedCaseInfoJsonOrderIdSource(new DirectoryInfo(Path.GetDirectoryName(good))).GetOrderId());
            Assert.Equal("D42", new AnonymizedCaseInfoJsonOrderIdSource(new FileInfo(good)).GetOrderId());
            // A file without the HashedOrderID key, or a path with no file, gives null.
            Assert.Null(new AnonymizedCaseInfoJsonOrderIdSource(new FileInfo(noKey)).GetOrderId());
            Assert.Null(new AnonymizedCaseInfoJsonOrderIdSource(new FileInfo(Path.Combine(_dir, "none.json"))).GetOrderId());
        }
        finally
        {
            _settings.ScanCameraImages_briviNorImagesData_AnonymizedNiriAndItrJsonFileNameSearchPattern = pattern;
        }
    }

    [Fact]
    public void RxFormJsonImportsIntoTheModel()
    {
        var model = new RxFormDataModel();
        // "FiposEngine" is expected to map onto the AlignmentEngine property; unknown keys
        // ("Extra" inside General, "Custom" at the top) go into AdditionalData.
        model.Import(new MemoryStream(Encoding.UTF8.GetBytes(@"{""BelriRexRx"":{""Version"":""2"",
  ""General"":{""FiposEngine"":""GoPlus"",""ScanId"":""S1"",""Extra"":{""k"":[1,2.5]}},
  ""Jaw"":{""Upper"":{""11"":{""Crown"":true,""ToothIntegrity"":""MissingOmit""},""12"":null}},
  ""Custom"":""x""}}")));

        var rx = model.RxForm.BelriRexRx;
        Assert.Equal("2", rx.Version);
        Assert.Equal(ToothAlignmentEngine.GoPlus, rx.General.AlignmentEngine);
        // Nested JSON comes back as plain .NET objects: the integer as long and the decimal as
        // double.
        Assert.Equal(new List<object> { 1L, 2.5 }, ((Dictionary<string, object>)rx.General.AdditionalData["Extra"])["k"]);
        // Tooth "12" is null in the JSON and is not kept, so only tooth 11 remains.
        var tooth = Assert.Single(rx.Jaw.Upper);
        Assert.Equal(11, tooth.Key);
        Assert.True(tooth.Value.Crown);
        Assert.Equal(SyriBex.Model.ToothIntegrity.MissingOmit, tooth.Value.ToothIntegrity);
        Assert.Equal("x", rx.AdditionalData["Custom"]);
    }

    [Fact]
    public void RxFormTakesProjectPlansAndKeepsTeethOnOverwrite()
    {
        var model = new RxFormDataModel();
        // Tooth 11 starts as a veneer, which the project data should replace.
        model.RxForm.BelriRexRx.Jaw.Upper[11] = new SyriBex.Model.RxTooth { Veneer = true };
        var treatment = new ProjectFileXML.Treatment();
        treatment.Teeth.Add(new ProjectFileXML.Tooth { Number = 11, ToothReductionPlanForCrown = true });
        treatment.Teeth.Add(new ProjectFileXML.Tooth { Number = 12, ToothReductionPlanForCrown = true });

        // Only teeth already in the form take the plan; tooth 11 becomes a crown and loses the
        // veneer, and tooth 12 is not added.
        model.AddProjectFileData(treatment);
        Assert.True(model.RxForm.BelriRexRx.Jaw.Upper[11].Crown);
        Assert.False(model.RxForm.BelriRexRx.Jaw.Upper[11].Veneer);
        Assert.False(model.RxForm.BelriRexRx.Jaw.Upper.ContainsKey(12));

        var edited = model.DeepCopy();
        edited.BelriRexRx.Jaw.Upper.Remove(11);
        // A tooth marked ExistsOnlyForUi is left out when the form is overwritten.
        edited.BelriRexRx.Jaw.Upper[13] = new SyriBex.Model.RxTooth { ExistsOnlyForUi = true };
        edited.BelriRexRx.Jaw.Upper[21] = new SyriBex.Model.RxTooth { Extracted = true };
        // Tooth 11 survives even though the copy removed it, and tooth 21 is taken from the copy,
        // which leaves {11, 21}.
        model.OverwriteFormByValueCompletely(edited);
        Assert.Equal(new[] { 11, 21 }, model.RxForm.BelriRexRx.Jaw.Upper.Keys.OrderBy(k => k));
        Assert.True(model.RxForm.BelriRexRx.Jaw.Upper[21].Extracted);
    }

    [Fact]
    public void RxFormCopyKeepsTheTopLevelAdditionalDataThroughAnOverwrite()
    {
        var model = new RxFormDataModel();
        model.RxForm.BelriRexRx.AdditionalData["Custom"] = "x";

        // The copy carries top-level AdditionalData, and a key added to it does not reach the
        // model until the overwrite.
        var edited = model.DeepCopy();
        Assert.Equal("x", edited.BelriRexRx.AdditionalData["Custom"]);
        edited.BelriRexRx.AdditionalData["Added"] = "y";
        Assert.False(model.RxForm.BelriRexRx.AdditionalData.ContainsKey("Added"));

        model.OverwriteFormByValueCompletely(edited);
        Assert.Equal(new[] { "Added", "Custom" }, model.RxForm.BelriRexRx.AdditionalData.Keys.OrderBy(k => k));
    }

    [Fact]
    public void RandomPatientIdsCarryPrefixAndTagAndKeepTheFirstIdAsOriginal()
    {
        var prefix = _settings.SyriBexPatientIdForSyriBexBackendPrefix;
        _settings.SyriBexPatientIdForSyriBexBackendPrefix = "PFX";
        try
        {
            var dto = new PatientIdDto();
            var raised = new List<string>();
            dto.OnPatientIdModified += (_, id) => raised.Add(id);
            var modifier = new PatientIdModifier(dto);

            // false produces the "R" form and true the "S" form, each as prefix, colon, letter and
            // 63 uppercase hex digits.
            var first = modifier.RandomizePatientId(false);
            var sample = modifier.RandomizePatientId(true);
            // Clearing the current ID fires the event with null but adds nothing to the history.
            dto.CurrentPatientId = null;

            Assert.Matches("^PFX:R[0-9A-F]{63}$", first);
            Assert.Matches("^PFX:S[0-9A-F]{63}$", sample);
            // Only the first generated ID becomes the original, and later ones leave it as it is.
            Assert.Equal(first, dto.OriginalPatientId);
            Assert.Equal(new[] { first, sample }, dto.PatientIdHistory);
            Assert.Equal(new[] { first, sample, null }, raised);
        }
        finally
        {
            _settings.SyriBexPatientIdForSyriBexBackendPrefix = prefix;
        }
    }

    /// <summary>
    /// Writes one element as group, element number, 32-bit length and value, with no VR field; the
    /// bytes are in machine order.
    /// </summary>
    private static byte[] Element(ushort group, ushort element, byte[] value) =>
        BitConverter.GetBytes(group).Concat(BitConverter.GetBytes(element)).Concat(BitConverter.GetBytes(value.Length)).Concat(value).ToArray();

    [Fact]
    public void DicomTagFileChoosesThePatientDataShown()
    {
        var dicom = Path.Combine(_dir, "dicom", "slice1");
        Directory.CreateDirectory(Path.GetDirectoryName(dicom));
        // Writes modality "CT", patient name, a patient ID padded to an even length with a space,
        // and a 16-bit row count, which is enough for one patient to be found.
        File.WriteAllBytes(dicom, Element(0x0008, 0x0060, Encoding.ASCII.GetBytes("CT"))
            .Concat(Element(0x0010, 0x0010, Encoding.ASCII.GetBytes("Doe^Jo")))
            .Concat(Element(0x0010, 0x0020, Encoding.ASCII.GetBytes("ID7 ")))
            .Concat(Element(0x0028, 0x0010, BitConverter.GetBytes((ushort)2))).ToArray());
        // The tag file lists the name and the birth date; the file has no birth date.
        var tags = Write("tags.xml", "<ElementsToBeDisplayed><PatientInfo><I><Tag>0010,0010</Tag><Description>Name</Description></I><I><Tag>0010,0030</Tag><Description>Birth</Description></I></PatientInfo></ElementsToBeDisplayed>");

        var patient = Assert.Single(new DicomInfo(Path.GetDirectoryName(dicom)).Patients);
        var provider = new DicomDataProvider(tags);

        // Only listed tags that the file holds are shown, so the name is the single entry.
        var shown = Assert.Single(provider.GetAdditionalDicomFileInformationPatient(patient));
        Assert.Equal(("Name", "Doe^Jo"), (shown.Description, shown.Information));
        // The full list also includes unlisted tags, each formatted as "(gggg,eeee) " with a
        // trailing space.
        Assert.Contains(provider.GetAllAvailableDicomFileInformationPatient(patient), i => i.Tag == "(0010,0020) ");
        Assert.Throws<FileNotFoundException>(() => new DicomDataProvider(Path.Combine(_dir, "missing.xml")));
    }

    [Fact]
    public void TreatmentImageNamesResolveAgainstTheImageFolder()
    {
        var folder = Path.Combine(_dir, "images");
        var photo = Write(Path.Combine("images", "p.jpg"), "jpg");

        // A bare name is looked up inside the image folder.
        Assert.Equal(photo, TreatmentImagesFileWriter.GetFullImage2DFileNamePathIfExistsOrNull("p.jpg", folder));
        // A full path whose folder is gone falls back to the same file name in the image folder.
        Assert.Equal(photo, TreatmentImagesFileWriter.GetFullImage2DFileNamePathIfExistsOrNull(Path.Combine(_dir, "gone", "p.jpg"), folder));
        Assert.Null(TreatmentImagesFileWriter.GetFullImage2DFileNamePathIfExistsOrNull("q.jpg", folder));
        // Whitespace gives null, the same as a file that is not there.
        Assert.Null(TreatmentImagesFileWriter.GetFullImage2DFileNamePathIfExistsOrNull(" ", folder));

        Assert.Equal("p.jpg", TreatmentImagesFileWriter.GetAdjustedFileNamePathForWritingToXmlPurposes("p.jpg", folder));
        // A path inside the folder is written relative to it; a bare name stays as it is, and null
        // stays null.
        Assert.Equal(Path.Combine("sub", "a.jpg"), TreatmentImagesFileWriter.GetAdjustedFileNamePathForWritingToXmlPurposes(Path.Combine(folder, "sub", "a.jpg"), folder));
        Assert.Null(TreatmentImagesFileWriter.GetAdjustedFileNamePathForWritingToXmlPurposes(null, folder));
    }
}
