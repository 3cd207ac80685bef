/*
 * Tests the library services the host registers for implant and prosthetic libraries: validation
 * of vectors, meshes, zygomatic settings and screw channel angles, compatibility and lookup,
 * regulatory markets, usage statistics in the registry, part info signatures and caching, and
 * cloud upload requests. Services builds a container the same way the host does at start and sets
 * the program's translation provider if none is set. Library entries are made by Entry and turned
 * into an ImplantConfig by ConfigOf, since most services take the configuration and not the raw
 * entry. Tests that touch the registry, the installed library or application settings use unique
 * keys or IDs, or restore the settings afterwards.
 */
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.CloudStorage;
using DentalConfig.Crypto;
using DentalConfig.GenericLibrary;
using EvreNor.LibraryPartInfoNS;
using EvreNor.LibraryServices;
using EvreNor.LibraryServices.Validation;
using EvreNor.SurgicalGuide;
using Host;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using Xunit;

namespace EvreNor.Tests;

public class LibraryTests
{
    // The start as the host makes it; the host also hands the program its translations.
    private static IServiceProvider Services()
    {
        // Every call builds a new container, so services that read settings when they are created
        // see the current values; the upload test depends on this.
        var provider = HostStart.BuildServices(_ => { });
        // The ??= assigns only if no translation provider is set yet, so the first provider built
        // stays in use.
        ConfigBase.Translation ??= provider.GetRequiredService<ITranslationProvider>();
        return provider;
    }

    // The configurations the program builds from a library: one per leaf entry.
    private static ImplantConfig ConfigOf(ImplantLibraryEntry entry)
    {
        // The wrapper builds configurations from the entries it is given, and Single asserts that
        // a plain entry without types gives exactly one configuration.
        var library = new ImplantLibraryGenericWrapper(false);
        library.AddEntries(new[] { entry });
        return library.Entries.Single();
    }

    private static ImplantLibraryEntry Entry(ImplantLibraryType type, string keyword = "Lib") =>
        new ImplantLibraryEntry { Keyword = keyword, LibraryType = type };

    /// <summary>
    /// Unit vector in the x–z plane tilted from +Z by the given angle; for example 30° gives (0.5,
    /// 0, 0.866).
    /// </summary>
    private static Vec3 Tilted(double degrees) =>
        new Vec3(Math.Sin(degrees * Math.PI / 180), 0, Math.Cos(degrees * Math.PI / 180));

    // A library entry with vector properties, checked the way the surgical guide libraries check theirs.
    public class VectorEntry : IValidatable
    {
        /// <summary>
        /// The defaults (origin, unit Z axis, one zero mark) are all valid, so a new instance has
        /// no issues.
        /// </summary>
        [Point] public Vec3 Origin { get; set; } = Vec3.Zero;
        [Direction] public Vec3? Axis { get; set; } = Vec3.AxisZ;
        [PointCollection] public List<Vec3> Marks { get; set; } = new() { Vec3.Zero };
        public string DRMName => null;
        public string[] Keywords => new string[0];
        public string DisplayInformationDescriptorForSelectedWithoutKeywords => "vectors";
        /// <summary>
        /// Hands the checks to the reflection validator, which uses the Point, Direction and
        /// PointCollection attributes on the properties.
        /// </summary>
        public ValidateResult Validate(object scene, ref HashSet<string> files, ref HashSet<string> keywords) =>
            ImplantDataQualityAnalysis.ValidateByReflection(this, null, null, ref files, ref keywords);
    }

    private static List<string> Messages(IValidatable entry)
    {
        // The sets start as null and are passed by reference so the validator may fill them; only
        // the issue messages are kept.
        HashSet<string> files = null, keywords = null;
        return entry.Validate(null, ref files, ref keywords).Issues.Select(i => i.Message).ToList();
    }

    [Fact]
    public void LibraryValidationReportsInvalidPointsAndDirections()
    {
        // Called only for its side effect of setting the translation provider that the messages go
        // through.
        Services();
        Assert.Empty(Messages(new VectorEntry()));
        // Each property is broken in a different way: NaN in a point, a direction of length 2, and
        // a collection with an infinite coordinate.
        var messages = Messages(new VectorEntry
        {
            Origin = new Vec3(double.NaN, 0, 0),
            Axis = new Vec3(0, 0, 2),
            Marks = new() { Vec3.Zero, new Vec3(0, double.PositiveInfinity, 0) },
        });
        Assert.Contains("ValidateResult.Vec3.NanOrInfinityPoint", messages);
        Assert.Contains("ValidateResult.Vec3.NonUnitaryDirection", messages);
        Assert.Contains("ValidateResult.PointCollection.SomeInvalidPoints", messages);
        // An unset optional direction is not checked.
        Assert.Empty(Messages(new VectorEntry { Axis = null }));
    }

    [Fact]
    public void DirectionCheckTellsZeroFromNonUnitAndRejectsBadArguments()
    {
        var service = Services().GetRequiredService<IVec3ValidationService>();
        // A length of 1.00005 is accepted and 1.0002 is not, so the unit-length tolerance lies
        // between these two values.
        Assert.Equal(Vec3ValidationResult.ValidVec3, service.ValidateAsDirection(new Vec3(0, 0, 1.00005)));
        Assert.Equal(Vec3ValidationResult.NonUnitaryDirection, service.ValidateAsDirection(new Vec3(0, 0, 1.0002)));
        // A zero vector and a NaN vector give different results, not the generic non-unit one.
        Assert.Equal(Vec3ValidationResult.AlmostZeroDirection, service.ValidateAsDirection(Vec3.Zero));
        Assert.Equal(Vec3ValidationResult.NanOrInfinityDirection, service.ValidateAsDirection(Vec3.NaN));
        Assert.Equal(Vec3ValidationResult.ValidVec3, service.ValidateAsPoint(new Vec3(0, 0, 5)));
        // A null object, an unknown property name, and a property the service does not take as a
        // vector each throw an argument exception.
        Assert.Throws<ArgumentNullException>(() => service.ValidateVec3(null, "Origin"));
        Assert.Throws<ArgumentException>(() => service.ValidateVec3(new VectorEntry(), "Missing"));
        Assert.Throws<ArgumentException>(() => service.ValidateVec3(new ImplantConfig(), "SelectedAxisOcclusal"));
    }

    [Fact]
    public void PointCollectionAttributeOnOtherTypeIsAnError()
    {
        var service = Services().GetRequiredService<IPointCollectionValidationService>();
        var property = typeof(MisplacedAttribute).GetProperty(nameof(MisplacedAttribute.Names));
        // The attribute is allowed only on point collections; on a List<string> the service throws
        // instead of reporting an issue.
        Assert.Throws<InvalidOperationException>(() => service.Validate(property, new MisplacedAttribute()));
    }

    public class MisplacedAttribute
    {
        [PointCollection] public List<string> Names { get; set; } = new() { "a" };
    }

    [Fact]
    public void ZygomaticSettingIsCheckedAgainstLibraryTypeAndLowerJawTeeth()
    {
        var service = Services().GetRequiredService<IZygomaticImplantValidationService>();
        var translation = (I18nProvider)I18nProvider.Current;
        // The translation for the lower-jaw message gets a placeholder so the test can check the
        // tooth list filled into it.
        translation.Set("ValidateResult.ZygomaticImplant.LowerJawTeethAllowed", "lower jaw teeth {0}");

        var zygomatic = Entry(ImplantLibraryType.Implant);
        zygomatic.IsZygomaticImplant = true;
        zygomatic.RestrictToTeeth = "11,36,46";
        // In FDI numbering, 36 and 46 are lower-jaw teeth; they are listed comma-separated and 11
        // is left out.
        Assert.Equal("lower jaw teeth 36, 46", Assert.Single(service.Validate(ConfigOf(zygomatic)).Issues).Message);
        zygomatic.RestrictToTeeth = "11,21";
        Assert.Empty(service.Validate(ConfigOf(zygomatic)).Issues);
        // The check passes with only upper teeth, and also when the entry is not marked as
        // zygomatic and has no tooth restriction.
        zygomatic.IsZygomaticImplant = false;
        zygomatic.RestrictToTeeth = null;
        Assert.Empty(service.Validate(ConfigOf(zygomatic)).Issues);

        var abutment = Entry(ImplantLibraryType.CADProsthetic);
        // With the setting left unset, a CAD prosthetic entry has no issue; setting it, even to
        // false, is reported because it is meant only for implant libraries.
        Assert.Empty(service.Validate(ConfigOf(abutment)).Issues);
        abutment.IsZygomaticImplant = false;
        Assert.Equal("ValidateResult.ZygomaticImplant.SpecifiedForOtherLibraryThanImplant", Assert.Single(service.Validate(ConfigOf(abutment)).Issues).Message);
        // A configuration not built from a library entry is refused with an exception.
        Assert.Throws<ArgumentException>(() => service.Validate(new ImplantConfig()));
    }

    [Fact]
    public void ScrewChannelParametersAreCheckedAgainstTheUserAngleRange()
    {
        var service = Services().GetRequiredService<IScrewChannelParameterValidationService>();
        const string root = "ValidateResult.ScrewChannelParameters.";

        var implant = Entry(ImplantLibraryType.Implant);
        // An implant entry with no screw channel axis has no issues, but giving it an axis is an
        // error because that parameter belongs to CAD prosthetics.
        Assert.Empty(service.Validate(ConfigOf(implant), null).Issues);
        implant.AxisScrewChannel = Tilted(10);
        Assert.Equal(root + "ScrewChannelParameterSpecifiedInNotCADProsthetic", Assert.Single(service.Validate(ConfigOf(implant), null).Issues).Message);

        var abutment = Entry(ImplantLibraryType.CADProsthetic);
        // A 30° axis with a 20° maximum is out of range; raising the maximum to 30.0005 is
        // accepted, so the angle check allows a small tolerance.
        abutment.AxisScrewChannel = Tilted(30);
        abutment.AxisScrewChannelMaxUserAngle = 20;
        Assert.Equal(root + "ScrewChannelAxisOutOfRange", Assert.Single(service.Validate(ConfigOf(abutment), null).Issues).Message);
        abutment.AxisScrewChannelMaxUserAngle = 30.0005;
        Assert.Empty(service.Validate(ConfigOf(abutment), null).Issues);

        // A minimum of 32 above the maximum of 30.0005 is an error.
        abutment.AxisScrewChannelMinUserAngle = 32;
        var inverted = Assert.Single(service.Validate(ConfigOf(abutment), null).Issues);
        Assert.Equal((root + "MinGreaterThanMaxUserAngle", ValidateResult.Severity.Error), (inverted.Message, inverted.Severity));
        // A minimum of 27 leaves a range of about 3°, which is under 5°, so it is only a warning.
        abutment.AxisScrewChannelMinUserAngle = 27;
        var narrow = Assert.Single(service.Validate(ConfigOf(abutment), null).Issues);
        Assert.Equal((root + "UserDefinedScrewChannelAngleRangeSmallerThan5Degrees", ValidateResult.Severity.Warning), (narrow.Message, narrow.Severity));

        // With neither bound set there is still a single warning.
        abutment.AxisScrewChannelMinUserAngle = null;
        abutment.AxisScrewChannelMaxUserAngle = null;
        var noBound = Assert.Single(service.Validate(ConfigOf(abutment), null).Issues);
        Assert.Equal(ValidateResult.Severity.Warning, noBound.Severity);
    }

    [Fact]
    public void MinimumThicknessMeshNeedsOneBoundaryAndOutwardNormals()
    {
        var service = Services().GetRequiredService<ILibraryMinimumThicknessValidationService>();
        var viewer = new Viewer();
        // Builds a mesh object from vertices and triangle index triples on one shared viewer.
        ViewerObject Mesh(Vec3[] v, int[] t) { var o = new ViewerObject(viewer); o.SetMesh(v, t); return o; }
        var square = new[] { new Vec3(0, 0, 0), new Vec3(1, 0, 0), new Vec3(1, 1, 0), new Vec3(0, 1, 0) };

        // The indices 0,1,2 and 0,2,3 wind counter-clockwise seen from +Z, so the normals point
        // along the given direction; the reverse winding is reported as inside out.
        Assert.Equal(LibraryMinimumThicknessValidationResult.Valid, service.ValidateMinimumThicknessMesh(Mesh(square, new[] { 0, 1, 2, 0, 2, 3 }), Vec3.AxisZ));
        Assert.Equal(LibraryMinimumThicknessValidationResult.InsideOut, service.ValidateMinimumThicknessMesh(Mesh(square, new[] { 0, 2, 1, 0, 3, 2 }), Vec3.AxisZ));
        // A second copy of the square shifted by 5 in x gives two separate boundary loops, which
        // is too many.
        var twoPieces = square.Concat(square.Select(p => p + new Vec3(5, 0, 0))).ToArray();
        Assert.Equal(LibraryMinimumThicknessValidationResult.TooManyBoundaries, service.ValidateMinimumThicknessMesh(Mesh(twoPieces, new[] { 0, 1, 2, 0, 2, 3, 4, 5, 6, 4, 6, 7 }), Vec3.AxisZ));
        // The four triangles close the tetrahedron, so it has no boundary at all.
        var tetrahedron = new[] { new Vec3(0, 0, 0), new Vec3(1, 0, 0), new Vec3(0, 1, 0), new Vec3(0, 0, 1) };
        Assert.Equal(LibraryMinimumThicknessValidationResult.MissingBoundary, service.ValidateMinimumThicknessMesh(Mesh(tetrahedron, new[] { 0, 2, 1, 0, 1, 3, 1, 2, 3, 0, 3, 2 }), Vec3.AxisZ));

        // An object with no mesh set throws ArgumentNullException; a valid single triangle with a
        // direction of length 2 throws ArgumentException.
        Assert.Throws<ArgumentNullException>(() => service.ValidateMinimumThicknessMesh(new ViewerObject(viewer), Vec3.AxisZ));
        Assert.Throws<ArgumentException>(() => service.ValidateMinimumThicknessMesh(Mesh(square, new[] { 0, 1, 2 }), new Vec3(0, 0, 2)));
    }

    [Fact]
    public void LibrariesAreInterchangeableOnlyWithASharedConnectionAndEqualReference()
    {
        var service = Services().GetRequiredService<IImplantLibraryCompatibilityService>();
        // Builds a configuration with a keyword, a reference height offset and any number of
        // connection IDs.
        ImplantConfig Lib(string keyword, double height, params string[] connections)
        {
            var e = Entry(ImplantLibraryType.Implant, keyword);
            e.ImplantConnectionIDs = connections.ToList();
            e.ReferenceHeightOffset = height;
            return ConfigOf(e);
        }

        // A shared connection (C2) and heights 1.0 and 1.005 count as equal, so no transformation
        // is needed.
        Assert.IsType<ImplantLibraryInterchangeabilityWithoutReferenceCoordinateSystemTransformation<ImplantConfig>>(
            service.AreLibrariesInterchangeableWithoutReferenceCoordinateSystemTransformation(Lib("A", 1.0, "C1", "C2"), Lib("B", 1.005, "C2")));
        // A height difference of 0.02 needs a transformation, so the height tolerance lies between
        // 0.005 and 0.02.
        Assert.IsType<ImplantLibraryInterchangeabilityWithReferenceCoordinateSystemTransformation<ImplantConfig>>(
            service.AreLibrariesInterchangeableWithoutReferenceCoordinateSystemTransformation(Lib("A", 1.0, "C1"), Lib("B", 1.02, "C1")));
        // No shared connection means the libraries are incompatible; a library with no connections
        // at all gives an undetermined result instead.
        Assert.IsType<ImplantLibraryConnectionIncompatibility<ImplantConfig>>(
            service.AreLibrariesInterchangeableWithoutReferenceCoordinateSystemTransformation(Lib("A", 1.0, "C1"), Lib("B", 1.0, "C2")));
        Assert.IsType<ImplantLibraryUndeterminedConnectionCompatibility<ImplantConfig>>(
            service.AreLibrariesInterchangeableWithoutReferenceCoordinateSystemTransformation(Lib("A", 1.0), Lib("B", 1.0, "C2")));
    }

    [Fact]
    public void CompatibleImplantIsFoundByCompatibilityIdOrImplantId()
    {
        var service = Services().GetRequiredService<IImplantLibraryCompatibilityService>();
        var library = new ImplantLibraryGenericWrapper(false);
        var byId = Entry(ImplantLibraryType.Implant, "ById");
        byId.ImplantID = "IMP-1";
        var byCompatibility = Entry(ImplantLibraryType.Implant, "ByCompatibility");
        byCompatibility.ImplantID = "IMP-2";
        byCompatibility.ImplantCompatibilityID = "COMP-2";
        library.AddEntries(new[] { byId, byCompatibility });

        // A match on the implant ID sets the out flag to false, and a match on the compatibility
        // ID sets it to true.
        Assert.Same(byId, service.FindFirstCompatibleImplant(library, "IMP-1", out bool isCompatibility).SelectedLibraryEntry);
        Assert.False(isCompatibility);
        Assert.Same(byCompatibility, service.FindFirstCompatibleImplant(library, "COMP-2", out isCompatibility).SelectedLibraryEntry);
        Assert.True(isCompatibility);
        // An entry with a compatibility ID is not found by its implant ID.
        Assert.Null(service.FindFirstCompatibleImplant(library, "IMP-2", out _));

        var result = new ValidateResult();
        // The same missing ID listed twice gives two separate NotFound errors, and the ID that is
        // found adds none.
        service.LookForCompatibilitiesInLibraryFolderAndUpdateValidateResult(library, new[] { "IMP-1", "NONE", "NONE" }, byId, result);
        Assert.Equal(2, result.Issues.Count(i => i.Message == "ValidateResult.ImplantConfig.NotFound" && i.Severity == ValidateResult.Severity.Error));
    }

    [Fact]
    public void ImplantIdOfAnEntryWithoutTypesSelectsItsLibrary()
    {
        var library = new ImplantLibraryGenericWrapper(false);
        var entry = Entry(ImplantLibraryType.Implant, "NoTypes");
        entry.ImplantID = "IMP-NT";
        library.AddEntries(new[] { entry });
        var filtered = new FilteredImplantLibrary(library);

        // The entry has no types, so choosing it by implant ID selects its library and leaves the
        // type null.
        filtered.SetSelectionFromImplantID("IMP-NT");

        Assert.Equal("NoTypes", filtered.SelectedLibrary?.Keyword);
        Assert.Null(filtered.SelectedType);
        Assert.Same(entry, filtered.SelectedObject.SelectedLibraryEntry);
    }

    [Fact]
    public void RegulatoryMarketsFollowLibraryTypeAndClearance()
    {
        var service = Services().GetRequiredService<ILibraryRegulatoryRequirementService>();
        var abutment = Entry(ImplantLibraryType.CADProsthetic);
        // The clearance list is split on semicolons and commas and trimmed; "fda" keeps its case
        // in the result, so the match on FDA ignores case.
        abutment.RegulatoryClearance = "EU; fda ,CA";
        Assert.Equal(new[] { "fda" }, service.GetRelevantMarkets(ConfigOf(abutment), "SelectedMinimumThicknessFilename"));
        // Markets are returned only for the minimum thickness file of a CAD prosthetic, and not
        // for other properties, unknown names, implant libraries or a configuration with no entry.
        Assert.Empty(service.GetRelevantMarkets(ConfigOf(abutment), "SelectedImplantFilename"));
        Assert.Empty(service.GetRelevantMarkets(ConfigOf(abutment), "NoSuchProperty"));

        var implant = Entry(ImplantLibraryType.Implant);
        implant.RegulatoryClearance = "FDA";
        Assert.Empty(service.GetRelevantMarkets(ConfigOf(implant), "SelectedMinimumThicknessFilename"));
        Assert.Empty(service.GetRelevantMarkets(new ImplantConfig(), "SelectedMinimumThicknessFilename"));
    }

    [Fact]
    public void LibraryUseIsCountedPerFolderInTheRegistry()
    {
        var service = Services().GetRequiredService<IImplantLibraryStatisticsService>();
        // A unique keyword gives this test its own registry key under HKCU, which the finally
        // block deletes.
        string keyword = "q2-" + Guid.NewGuid().ToString("N");
        string folderKey = LibraryStatisticsService.BaseRegistryKey + @"\implant\" + keyword;
        var entry = Entry(ImplantLibraryType.Implant, keyword);
        try
        {
            // Installation is registered and persisted first; the two uses that follow are read
            // straight back without another Persist.
            service.RegisterInstalledLibrary(entry);
            service.Persist();
            service.RegisterUsedLibrary(entry, null);
            service.RegisterUsedLibrary(entry, null);
            using var key = Registry.CurrentUser.OpenSubKey(folderKey);
            Assert.NotNull(key.GetValue("FIRST_FOUND_DATEUTC"));
            Assert.Equal("Implant", key.GetValue("FOUND_TYPE"));
            // The counts are read back as integers, so they are stored as DWORD values.
            Assert.Equal(2, key.GetValue("USE_COUNT"));
            // No signature: counted under the empty signature hash.
            Assert.Equal(2, key.GetValue("USE_COUNT_SIGNATUREMD5_"));
        }
        finally
        {
            Registry.CurrentUser.DeleteSubKeyTree(folderKey, false);
        }
    }

    [Fact]
    public void IdentifiersAreLookedUpInTheInstalledLibrary()
    {
        var service = Services().GetRequiredService<ILibraryIdentifierService>();
        string id = "Q2-" + Guid.NewGuid().ToString("N");
        var entry = Entry(ImplantLibraryType.Implant, "Installed");
        entry.ImplantID = id;
        // Adds to the shared installed library that the service searches; the unique ID keeps it
        // apart from other entries.
        ImplantLibrary.Entries.Add(entry);

        var found = service.FindInLibraryFolder<ImplantConfig>(id);
        Assert.True(found.Success);
        Assert.Same(entry, found.Result.SelectedLibraryEntry);
        // A missing ID gives a single cache error, not an exception; a whitespace ID and a type
        // that is not a library configuration each give a single argument error.
        Assert.IsType<DentalConfig.Utils.FileUtils.CacheInvalidException>(Assert.Single(service.FindInLibraryFolder<ImplantConfig>("Q2-missing").Errors));
        Assert.IsType<ArgumentNullException>(Assert.Single(service.CanBeFoundInLibraryFolder<ImplantConfig>(" ").Errors));
        Assert.IsType<ArgumentException>(Assert.Single(service.CanBeFoundInLibraryFolder(typeof(string), id).Errors));
    }

    // A library with one implant mesh and its part info, signed for the part info key the library names.
    private static (ImplantLibraryEntry Entry, LibraryPartInfo PartInfo, string PartInfoFile) PartInfoLibrary(RSA libraryKey)
    {
        // The library gets a fresh temporary folder with a minimal ASCII STL file for the implant
        // mesh.
        var dir = StartTests.TempDir();
        File.WriteAllText(Path.Combine(dir, "implant.stl"), "solid x\nendsolid x\n");
        var entry = Entry(ImplantLibraryType.Implant, "WithPartInfo");
        entry.FullDirectoryName = dir;
        entry.ImplantFilename = "implant.stl";
        // The part info allows exactly this signature string, so it belongs to this library.
        entry.InfoSignatureV6 = "library-signature";
        entry.PartInfoKeyInfo = new PartInfoKeyValue(libraryKey, false);
        var partInfo = new LibraryPartInfo
        {
            Parts = new ObservableCollection<Part> { new Part { PartInfos = new ObservableCollection<PartInfo> { new PartInfo { LanguageString = "en", PartNumber = "PN-7", PartName = "Test implant" } } } },
            AllowedInfoSignatures = new ObservableCollection<string> { "library-signature" },
        };
        // The part info file name is the mesh file name followed by the part info extension.
        return (entry, partInfo, Path.Combine(dir, "implant.stl" + LibraryPartInfo.FileExtension));
    }

    [Fact]
    public void PartInfoUnsignedOrSignedWithAForeignKeyIsNotVerified()
    {
        using var libraryKey = RSA.Create();
        using var foreignKey = RSA.Create();

        var (unsignedEntry, unsignedInfo, unsignedFile) = PartInfoLibrary(libraryKey);
        // The file is saved with no signature, so loading with the check on does not mark it
        // valid; a null result also counts as not valid.
        unsignedInfo.SaveToFile(unsignedFile);
        Assert.False(unsignedEntry.GetLibraryPartInfoForFileName("implant.stl", false, true)?.HadValidSignatureOnLoad ?? false);

        var (foreignEntry, foreignInfo, foreignFile) = PartInfoLibrary(libraryKey);
        var document = foreignInfo.ToXml();
        // Signed with a key other than the one the library names, so the check fails.
        XMLSignatures.SignXml(document, foreignKey);
        File.WriteAllText(foreignFile, LibraryPartInfo.ConvertXmlDocumentToString(document));
        Assert.False(foreignEntry.GetLibraryPartInfoForFileName("implant.stl", false, true)?.HadValidSignatureOnLoad ?? false);
        // Read without the check, the same file is neither checked nor valid.
        var plain = new ImplantLibraryEntry { FullDirectoryName = foreignEntry.FullDirectoryName }.GetLibraryPartInfoForFileName("implant.stl", false, false);
        Assert.Equal((false, false), (plain.SignatureWasCheckedOnLoad.Value, plain.HadValidSignatureOnLoad));

        // Signing part infos is refused for a library that is not signed.
        Assert.Contains("IsSignedConfig", Assert.Throws<ArgumentException>(() => foreignInfo.Sign(libraryKey, ConfigOf(foreignEntry))).Message);
    }

    [Fact]
    public void MadeUpLibrarySignatureDoesNotVerify()
    {
        var dir = StartTests.TempDir();
        File.WriteAllText(Path.Combine(dir, "config.xml"), "<ImplantLibraryEntry />");
        // The keyword matches the folder name, and the folder holds a minimal config.xml.
        var entry = Entry(ImplantLibraryType.Implant, Path.GetFileName(dir));
        entry.FullDirectoryName = dir;
        var config = ConfigOf(entry);

        Assert.Null(InfoSignatureBase.HighestSpecifiedInfoSignatureVersion(entry));
        Assert.True(InfoSignatureBase.RequiredInfoSignatureVersion(entry).Version < 6);
        // Any base64 value set as a V6 signature raises the required version to 6, and this
        // arbitrary 256-byte value does not verify.
        entry.InfoSignatureV6 = Convert.ToBase64String(new byte[256]);
        var required = InfoSignatureBase.RequiredInfoSignatureVersion(entry);
        Assert.Equal(6u, required.Version);
        Assert.False(required.VerifySignature());
        Assert.False(config.IsSignedConfig);
        // With the file, part info and file signature checks switched off, the required signature
        // is still checked and reported as invalid.
        var result = ImplantDataQualityAnalysis.CheckSignaturesAndIntegrity(config, dir, checkForMissingFiles: false, checkPartInfos: false, checkFileSignatures: false);
        Assert.Contains(result.Issues, i => i.Message == "ValidateResult.RequiredInfoSignatureInvalid");
    }

    [Fact]
    public void PartInfoServiceCachesPartNumbersOfReadPartInfos()
    {
        var provider = Services();
        // The cache is a keyed singleton from the container and is shared with the service built
        // below, so the test can look into it.
        var cache = provider.GetRequiredKeyedService<IDictionary<string, IReadOnlyCollection<string>>>("IPartInfoService.PreviewPartNumberCache");
        // Built by hand with the shared cache and null for the second argument, with the other
        // dependencies taken from the container.
        var service = new PartInfoService(cache, null, provider.GetRequiredService<DentalConfig.Services.FileSystem.IFileSystemService>(),
            provider.GetRequiredService<DentalConfig.Services.UI.IUIMessagingService>(), provider.GetRequiredService<ITranslationProvider>());
        using var key = RSA.Create();
        var (entry, info, file) = PartInfoLibrary(key);
        info.SaveToFile(file);
        var config = ConfigOf(entry);
        var types = new[] { ToothPartType.Implant, ToothPartType.ImplantScrew };

        // Only part infos the library has already read give part numbers.
        Assert.Empty(service.GetAllCachedPartNumbersFor(config, types));
        // Reading the part info through the entry is what makes its part numbers known to the
        // library.
        Assert.Equal("PN-7", entry.GetLibraryPartInfoForFileName("implant.stl", false, false).Parts.Single().PartInfos.Single().PartNumber);
        // The empty answer stays cached until the cache is refreshed.
        Assert.Empty(service.GetAllCachedPartNumbersFor(config, types));
        // Only a refresh replaces the cached empty answer; afterwards the numbers are stored under
        // the configuration's CAM descriptor.
        service.RefreshCache(new[] { config }, types);
        Assert.Equal(new[] { "PN-7" }, service.GetAllCachedPartNumbersFor(config, types));
        Assert.Equal(new[] { "PN-7" }, cache[config.CAMDescriptorForSelected]);
    }

    [Fact]
    public void UploadRequestIsWrittenToTheFolderTheSettingNamesOnlyWhenSwitchedOn()
    {
        var settings = Config.ApplicationSettings;
        // Saves all three settings so the finally block can restore them even if an assertion
        // fails.
        var (enabled, scanImport, path) = (settings.CloudStorageFeatureEnabled, settings.ScanImport01CloudStorageFeatureEnabled, settings.ScanImport01CloudStorageUploadRequestsPathRooted);
        var folder = Path.Combine(StartTests.TempDir(), "requests");
        try
        {
            settings.CloudStorageFeatureEnabled = true;
            settings.ScanImport01CloudStorageFeatureEnabled = true;
            settings.ScanImport01CloudStorageUploadRequestsPathRooted = folder;
            // The manager is taken from a new container after the settings change and must be
            // initialized before it chooses a transfer service.
            var manager = (EvreNor.Services.CloudStorageManager)Services().GetRequiredService<ICloudStorageManager>();
            manager.Initialize();

            // Only an order ID with the "ScanImport01@" prefix gets the upload service; the bare
            // number gets none.
            var transfer = manager.ChooseTransferService("ScanImport01@4711");
            Assert.Null(manager.ChooseTransferService("4711"));
            Assert.True(transfer.IsOrderEligibleForUpload("ScanImport01@4711"));
            // The lowercase sample case is not eligible, and the display ID drops the prefix.
            Assert.False(transfer.IsOrderEligibleForUpload("scanimport01@samplecase"));
            Assert.Equal("4711", transfer.GetDisplayOrderId(null, "ScanImport01@4711"));

            var request = new CloudStorageUploadRequest { ProjectName = "Case 4711", ProjectGuid = "guid-4711", ProjectDirectory = folder, RequestUuid = Guid.NewGuid() };
            // The request is written as a file in the configured folder whose name starts with the
            // request UUID in "D" format and whose content holds the project name.
            Assert.True(transfer.RequestUpload(request).Success);
            var written = Assert.Single(Directory.GetFiles(folder));
            Assert.StartsWith(request.RequestUuid.ToString("D"), Path.GetFileName(written));
            Assert.Contains("Case 4711", File.ReadAllText(written));

            // Switched off as a whole or for the scan import, there is no upload service.
            foreach (var (all, forScanImport) in new[] { (false, true), (true, false) })
            {
                (settings.CloudStorageFeatureEnabled, settings.ScanImport01CloudStorageFeatureEnabled) = (all, forScanImport);
                // Each settings combination needs a new container and a new Initialize to take
                // effect.
                manager = (EvreNor.Services.CloudStorageManager)Services().GetRequiredService<ICloudStorageManager>();
                manager.Initialize();
                Assert.Null(manager.ChooseTransferService("ScanImport01@4711"));
            }
        }
        finally
        {
            (settings.CloudStorageFeatureEnabled, settings.ScanImport01CloudStorageFeatureEnabled, settings.ScanImport01CloudStorageUploadRequestsPathRooted) = (enabled, scanImport, path);
        }
    }
}
