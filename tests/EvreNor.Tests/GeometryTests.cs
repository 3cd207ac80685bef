/*
 * Tests geometry code on inputs built in the test itself: small generated files (an STL patch,
 * tooth set and preset XML, articulator XML, a zip package) go into a temporary folder per
 * instance, which Dispose removes, and are read back through the program's loaders. Results are
 * compared with values worked out by hand, such as translations, cross products and midpoints.
 * Vector results are compared through Near, a distance check with a tolerance, because they come
 * out of floating-point work. Several objects are saved and loaded again before use, so the checks
 * cover both the computation and the file path that feeds it.
 */
using System.Globalization;
using System.IO.Packaging;
using System.Text;
using DentalBaseDotNet;
using DentalConfig;
using EvreNor.Mellavik;
using EvreNor.Services;
using ProjectFileXML;
using Xunit;

namespace EvreNor.Tests;

// Geometry and analysis jobs that run without a scene: registration, tooth numbering and directions,
// tooth set geometry, articulator definitions and the smile-design export archive.
public sealed class GeometryTests : IDisposable
{
    /// <summary>
    /// Created in the field initializer and deleted with all its contents in Dispose; the GUID
    /// keeps each test instance in its own folder.
    /// </summary>
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "q3-geo-" + Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Compares by Euclidean distance, so the tolerance bounds the total error rather than each
    /// component; the default is 1e-6.
    /// </summary>
    private static void Near(Vec3 expected, Vec3 actual, double tolerance = 1e-6) =>
        Assert.True(expected.distanceTo(actual) < tolerance, $"expected {expected}, got {actual}");

    // A curved, unsymmetric 8 x 8 patch written as ASCII STL, so that a best fit has one answer.
    private string WritePatchStl()
    {
        // The x*y term breaks mirror symmetry and the sine changes height along y only, so the
        // surface has no shape a shifted copy could also fit.
        double Z(int x, int y) => 0.08 * x * x + 0.05 * x * y + 0.6 * Math.Sin(0.9 * y);
        // Invariant culture keeps a dot as the decimal sign in the STL text on every machine
        // locale.
        string V(int x, int y) => string.Format(CultureInfo.InvariantCulture, "vertex {0} {1} {2}\n", x, y, Z(x, y));
        var sb = new StringBuilder("solid patch\n");
        // 7 by 7 grid cells over the 8 by 8 vertices, each split into two triangles, give 98
        // facets; all normals are written as +Z rather than computed.
        for (int x = 0; x < 7; x++)
            for (int y = 0; y < 7; y++)
            {
                sb.Append("facet normal 0 0 1\nouter loop\n").Append(V(x, y)).Append(V(x + 1, y)).Append(V(x, y + 1)).Append("endloop\nendfacet\n");
                sb.Append("facet normal 0 0 1\nouter loop\n").Append(V(x + 1, y)).Append(V(x + 1, y + 1)).Append(V(x, y + 1)).Append("endloop\nendfacet\n");
            }
        var path = Path.Combine(_dir, "patch.stl");
        File.WriteAllText(path, sb.Append("endsolid patch\n").ToString());
        return path;
    }

    [Fact]
    public void BestFitRegistrationUndoesTheShiftOfALoadedMesh()
    {
        var file = WritePatchStl();
        var factory = new ViewerObjectFactoryService();
        using var viewer = new Viewer();
        // Both objects load the same file, so once the second is shifted the exact correction is
        // the opposite translation.
        using var fixedScan = factory.CreateViewerObject(viewer, file, false, false);
        using var movedScan = factory.CreateViewerObject(viewer, file, false, false);
        // Shifts the second copy by (0.3, -0.2, 0.15) in world space; the registration has to find
        // (-0.3, 0.2, -0.15).
        movedScan.MatrixToWorld = Matrix4.Translation(new Vec3(0.3, -0.2, 0.15));

        // The arguments map in order to 60 iterations, stop error 1e-10, maximum distance 2.0 and
        // overlap 0.5, as the next assert confirms.
        var config = new Registration3DSettingsConfig(60, 1e-10, 2.0, 0.5);
        var settings = new Registration3DSettingsFactoryService().CreateRegistration3DSettings(config);
        Assert.Equal((60, 1e-10, 2.0, 0.5), (settings.NIterations, settings.StopError, settings.MaxDistance, settings.OverlapFactor));

        var matrix = Matrix4.Identity;
        // matrix starts as identity and is updated by reference; the return value is the RMS error
        // of the fit.
        var rms = new Registration3DService().BestFitRegistration(fixedScan, movedScan, ref matrix, settings, new AsyncOperationWatchDog());

        Assert.True(rms < 1e-4, "rms " + rms);
        var p = new Vec3(3, 4, 1);
        // The moved transform sends (3, 4, 1) to (3.3, 3.8, 1.15), and the found matrix must bring
        // it back to (3, 4, 1) within 1e-3.
        Near(p, matrix.Mult(movedScan.MatrixToWorld.Mult(p)), 1e-3);
    }

    [Fact]
    public void ExtendedToothNumbersRunAlongEachArch()
    {
        // Each arch is numbered as one run: 18 to 11 give 101 to 108 and 21 to 28 give 109 to 116;
        // 38 to 31 give 201 to 208 and 41 to 48 give 209 to 216.
        Assert.Equal(new[] { 101, 108, 109, 116, 201, 208, 209, 216 },
            new[] { 18, 11, 21, 28, 38, 31, 41, 48 }.Select(ToothSorter.TOOTH_NUMBER_TO_EXTENDED));
        // 19 is no tooth number and gives 0.
        Assert.Equal(0, ToothSorter.TOOTH_NUMBER_TO_EXTENDED(19));
        // Every valid number survives the round trip; 117 lies past the upper run's 116 and 200
        // before the lower run's 201, so both give 0.
        Assert.All(ToothSorter.AllToothNumbers, tn => Assert.Equal(tn, ToothSorter.TOOTH_NUMBER_FROM_EXTENDED(ToothSorter.TOOTH_NUMBER_TO_EXTENDED(tn))));
        Assert.Equal(0, ToothSorter.TOOTH_NUMBER_FROM_EXTENDED(117));
        Assert.Equal(0, ToothSorter.TOOTH_NUMBER_FROM_EXTENDED(200));
        Assert.False(ToothSorter.VALID_TOOTH_NUMBER(20));
        Assert.False(ToothSorter.VALID_TOOTH_NUMBER(50));
    }

    [Fact]
    public void TeethAreSortedAlongTheJawWithInvalidNumbersFirst()
    {
        // The invalid 99 leads, then the upper arch from 18 over 11 to 21, then the lower arch
        // from 38 to 48, as their extended numbers order them.
        Assert.Equal(new[] { 99, 18, 11, 21, 38, 48 }, ToothSorter.GetSortedTeethAlongJaw(new[] { 21, 48, 11, 18, 38, 99 }));

        // The in-place sort of Tooth objects follows the same order, giving 17, 24, 45.
        var teeth = new List<Tooth> { new Tooth(24), new Tooth(17), new Tooth(45) };
        ToothSorter.SortTeethAlongJaw(teeth);
        Assert.Equal(new[] { 17, 24, 45 }, teeth.Select(t => t.ToothNumber));
    }

    [Fact]
    public void AConnectionTowardsAnEmptyMesialSlotLinksNoReconstruction()
    {
        var jaw = new Jaw(null);
        // The jaw holds only tooth 12, so its mesial neighbour is missing and the connect flag
        // alone must not count as a link to a reconstruction.
        var tooth = jaw.GetOrCreateByNumber(12);
        tooth.ConnectToMesialNeighbor = true;

        Assert.Null(tooth.MesialNeighbor);
        Assert.False(tooth.ConnectToMesialNeighborWhichIsReconstruction);
        Assert.False(tooth.ConnectToNeighborWhichIsReconstruction);
    }

    [Fact]
    public void MolarsBeforeIncisalsKeepsOrMixesTheJaws()
    {
        List<Tooth> Teeth() => new[] { 11, 31, 18, 21, 48 }.Select(n => new Tooth(n)).ToList();

        var separate = Teeth();
        ToothSorter.SortTeethMolarsBeforeIncisials(separate, false);
        // This call puts the lower teeth first (48, 31), then the upper (18, 21, 11), each going
        // from molar to incisor.
        Assert.Equal(new[] { 48, 31, 18, 21, 11 }, separate.Select(t => t.ToothNumber));

        var mixed = Teeth();
        ToothSorter.SortTeethMolarsBeforeIncisials(mixed, true);
        // With true the jaws mix: both molars 48 and 18 come before the incisors 31, 21 and 11.
        Assert.Equal(new[] { 48, 18, 31, 21, 11 }, mixed.Select(t => t.ToothNumber));

        var incisalsFirst = Teeth();
        ToothSorter.SortTeethIncisialsBeforeMolars(incisalsFirst, true);
        // The reverse sort with true starts at the incisors of both jaws (11, 21, 31) and ends
        // with the molars 18 and 48.
        Assert.Equal(new[] { 11, 21, 31, 18, 48 }, incisalsFirst.Select(t => t.ToothNumber));
    }

    [Fact]
    public void BridgesReachingPastTheStartTeethAndGapsInTheLowerArchAreFound()
    {
        var jaw = new Jaw(null);
        var t11 = jaw.GetOrCreateByNumber(11, ReconstructionType.AnatomicCrown);
        var t12 = jaw.GetOrCreateByNumber(12, ReconstructionType.AnatomicCrown);
        var t14 = jaw.GetOrCreateByNumber(14, ReconstructionType.AnatomicCrown);
        // Only 12 carries the connect flag, pointing to 11; the start list below holds just 11 and
        // 14.
        t12.ConnectToMesialNeighbor = true;

        // 11 is joined to 12, which is not a start tooth; 14 stands alone.
        ToothSorter.FindBridges(new List<Tooth> { t11, t14 }, false, false, out var bridges, out var unconnected);
        // The bridge reached from 11 also takes in 12, listed as 12 then 11; 14 has no connection
        // and comes back as unconnected.
        Assert.Equal(new[] { 12, 11 }, Assert.Single(bridges).Select(t => t.ToothNumber));
        Assert.Equal(new[] { 14 }, unconnected.Select(t => t.ToothNumber));

        // The last tooth of the upper arch has no follower; the lower teeth after it still get theirs.
        var teeth = new List<Tooth> { jaw.GetOrCreateByNumber(28), jaw.GetOrCreateByNumber(38), jaw.GetOrCreateByNumber(36) };
        ToothSorter.FillInTeethInBetween(ref teeth, true);
        // Filled-in teeth are appended after the given ones rather than placed in order, so 37
        // ends up last.
        Assert.Equal(new[] { 28, 38, 36, 37 }, teeth.Select(t => t.ToothNumber));
    }

    [Fact]
    public void MesialOrDistalIsReadAgainstTheNasalAxis()
    {
        var occlusal = Vec3.AxisZ;
        var nasal = new Vec3(1, 0.1, 0);
        // Removing the occlusal part of (1, 0, 5) leaves (1, 0, 0), which points along the nasal
        // axis (1, 0.1, 0) and reads as mesial; (-1, 0, 0) points against it and reads as distal.
        Assert.Equal(ToothDir.Mesial, ToothDirHelper.distinguishMesialDistal(new Vec3(1, 0, 5), occlusal, nasal, 1));
        Assert.Equal(ToothDir.Distal, ToothDirHelper.distinguishMesialDistal(new Vec3(-1, 0, 0), occlusal, nasal, 1));

        // Without an occlusal axis the tilt is not projected away and the estimate stays undecided.
        Assert.Equal(ToothDir.Unknown, ToothDirHelper.distinguishMesialDistal(new Vec3(1, 0, 5), Vec3.NaN, nasal, 1));
        // A zero estimate has no direction and gives Unknown even with both axes set.
        Assert.Equal(ToothDir.Unknown, ToothDirHelper.distinguishMesialDistal(Vec3.Zero, occlusal, nasal, 1));

        // Nearly perpendicular estimates are decided by the rotation sense, which flips between quadrants 1 and 2.
        var across = new Vec3(0, 1, 0);
        var q1 = ToothDirHelper.distinguishMesialDistal(across, occlusal, Vec3.AxisX, 1);
        var q2 = ToothDirHelper.distinguishMesialDistal(across, occlusal, Vec3.AxisX, 2);
        Assert.NotEqual(ToothDir.Unknown, q1);
        Assert.Equal(q1 == ToothDir.Mesial ? ToothDir.Distal : ToothDir.Mesial, q2);
        // Quadrant 3 decides like quadrant 1, and 0 is no quadrant, so it gives Unknown.
        Assert.Equal(q1, ToothDirHelper.distinguishMesialDistal(across, occlusal, Vec3.AxisX, 3));
        Assert.Equal(ToothDir.Unknown, ToothDirHelper.distinguishMesialDistal(across, occlusal, Vec3.AxisX, 0));
    }

    [Fact]
    public void BuccalAxisIsFlippedInQuadrantsOneAndThree()
    {
        // Without a flip the result here is (0, -1, 0), the cross product of X with Z; quadrant 1
        // reverses it and reports flipped, quadrant 4 keeps it.
        Near(new Vec3(0, 1, 0), ToothDirHelper.CalculateAxisBuccal(new Vec3(2, 0, 0), Vec3.AxisZ, 1, out var flipped1));
        Assert.True(flipped1);
        Near(new Vec3(0, -1, 0), ToothDirHelper.CalculateAxisBuccal(new Vec3(2, 0, 0), Vec3.AxisZ, 4, out var flipped4));
        Assert.False(flipped4);
        // A NaN mesial axis yields a NaN result instead of an exception.
        Assert.True(ToothDirHelper.CalculateAxisBuccal(Vec3.NaN, Vec3.AxisZ, 1, out _).isNaN);
    }

    [Fact]
    public void ToothSetMedianPlaneRunsBetweenTheOpposingDistalTeeth()
    {
        // Saving and loading again checks that the file keeps the set's type, positions and
        // occlusal plane.
        ProstheticToothSet Reload(ProstheticToothSet set)
        {
            var file = Path.Combine(_dir, Guid.NewGuid().ToString("N") + ".xml");
            set.SaveToFile(file);
            return ProstheticToothSet.LoadFromFile(file);
        }
        // Every tooth sits at height 2 above the occlusal plane z = 0.
        ProstheticToothSet.Tooth T(int n, double x, double y) => new ProstheticToothSet.Tooth(n) { Position = new Vec3(x, y, 2) };

        var upper = Reload(new ProstheticToothSet.PosteriorSet
        {
            Teeth = { T(16, -24, -6), T(15, -20, 0), T(14, -18, 5), T(24, 18, 5), T(25, 20, 0) },
            OcclusalPlane = new CPlane(Vec3.AxisZ, 0.0),
        });
        Assert.IsType<ProstheticToothSet.PosteriorSet>(upper);
        // 16 has no 26 in the opposing quadrant, so 15 with its partner 25 is the most distal
        // pair.
        Assert.Equal(15, upper.FindMostDistalToothWhichAlsoExistsInOpposingQuadrant().Number);
        var plane = upper.RapheMedianPlaneEstiate;
        Assert.True(plane.IsValid);
        Near(Vec3.AxisX, plane.Normal.GetNormalized());
        // 15 at (-20, 0) and 25 at (20, 0) give a plane through their midpoint with normal along
        // +X, that is x = 0, so (0, 7, 3) lies at distance 0.
        Assert.Equal(0, plane.distanceTo(new Vec3(0, 7, 3)), 6);

        // In the lower jaw the direction is flipped, so the normal again points to the same side.
        var lower = Reload(new ProstheticToothSet.PosteriorSet
        {
            Teeth = { T(36, 21, 0), T(35, 19, 5), T(46, -21, 0) },
            OcclusalPlane = new CPlane(Vec3.AxisZ, 0.0),
        });
        // Here 36 at (21, 0) to 46 at (-21, 0) runs along -X before the flip.
        Near(Vec3.AxisX, lower.RapheMedianPlaneEstiate.Normal.GetNormalized());

        var withoutPlane = Reload(new ProstheticToothSet.PosteriorSet { Teeth = { T(15, -20, 0), T(25, 20, 0) } });
        // With no occlusal plane the estimate is invalid even though 15 and 25 form a pair.
        Assert.False(withoutPlane.RapheMedianPlaneEstiate.IsValid);
        var oneSide = new ProstheticToothSet.PosteriorSet { Teeth = { T(15, -20, 0), T(16, -24, 0) } };
        // Both teeth are in quadrant 1, so neither has a partner and the search returns null; this
        // set needs no reload.
        Assert.Null(oneSide.FindMostDistalToothWhichAlsoExistsInOpposingQuadrant());
    }

    [Fact]
    public void PresetValidationFlagsMirroredTeethAndTiltedPlanes()
    {
        ProstheticToothPreset Reload(CPlane raphe)
        {
            // Tooth 11 gets a mirroring scale of -1 on X and 21 a plain translation, so only 11
            // should draw an error.
            var preset = new ProstheticToothPreset
            {
                Name = "preset",
                OcclusalPlane = new CPlane(Vec3.AxisZ, 0.0),
                RapheMedianPlaneUpperJaw = raphe,
                Teeth = new List<ProstheticToothPreset.Tooth>
                {
                    new ProstheticToothPreset.Tooth { Number = 11, TransformationMatrix = Matrix4.Scaling(new Vec3(-1, 1, 1)) },
                    new ProstheticToothPreset.Tooth { Number = 21, TransformationMatrix = Matrix4.Translation(new Vec3(4, 0, 0)) },
                },
            };
            var file = Path.Combine(_dir, Guid.NewGuid().ToString("N") + ".xml");
            preset.SaveToFile(file);
            return ProstheticToothPreset.LoadFromFile(file);
        }

        // The host hands in its translation provider at start; validation messages need one.
        ConfigBase.Translation ??= I18nProvider.Current;
        // A raphe normal along X stands perpendicular to the occlusal normal along Z, so this
        // preset has no plane error.
        var upright = Reload(new CPlane(Vec3.AxisX, 0.0));
        var result = upright.Validate(_dir);
        Assert.Equal(2, upright.Teeth.Count);
        Assert.Contains(result.Issues, i => Equals(i.Entry, upright.Teeth[0]) && i.Severity == DentalConfig.GenericLibrary.ValidateResult.Severity.Error);
        Assert.DoesNotContain(result.Issues, i => Equals(i.Entry, upright.Teeth[1]) && i.Severity == DentalConfig.GenericLibrary.ValidateResult.Severity.Error);

        // A raphe plane that does not stand on the occlusal plane adds one error.
        var tilted = Reload(new CPlane(new Vec3(1, 0, 1), 0.0));
        // The normal (1, 0, 1) has a dot product of 1 with the occlusal Z instead of 0, so the
        // plane leans.
        Assert.Equal(result.Issues.Count(i => i.Severity == DentalConfig.GenericLibrary.ValidateResult.Severity.Error) + 1, tilted.Validate(_dir).Issues.Count(i => i.Severity == DentalConfig.GenericLibrary.ValidateResult.Severity.Error));

        var noIdentifier = Path.Combine(_dir, "no-id.xml");
        File.WriteAllText(noIdentifier, "<ProstheticToothPreset><UniqueIdentifier></UniqueIdentifier><Name>x</Name></ProstheticToothPreset>");
        // An empty UniqueIdentifier makes LoadFromFile return null instead of a preset.
        Assert.Null(ProstheticToothPreset.LoadFromFile(noIdentifier));
    }

    /// <summary>
    /// The plain BennettAngleLeft of 99 should give way to the parameter's 15; tilt is collapsed,
    /// Bennett is not; the full denture override sets only MinValue 5 and leaves NaN elsewhere.
    /// </summary>
    private const string ArticulatorXml = @"<?xml version=""1.0""?>
<ArticulatorSettings>
  <BennettAngleLeft>99</BennettAngleLeft>
  <CollapseBennettAngle>false</CollapseBennettAngle>
  <CollapseTiltCondylarGuide>true</CollapseTiltCondylarGuide>
  <BennettAngleLeftParam><Type>BennettAngleLeft</Type><Value>15</Value><MinValue>0</MinValue><MaxValue>30</MaxValue></BennettAngleLeftParam>
  <BennettAngleRightParam><Type>BennettAngleRight</Type><Value>10</Value><MinValue>0</MinValue><MaxValue>30</MaxValue></BennettAngleRightParam>
  <TiltCondylarGuideLeftParam><Type>TiltCondylarGuideLeft</Type><Value>30</Value><MinValue>0</MinValue><MaxValue>60</MaxValue></TiltCondylarGuideLeftParam>
  <TiltCondylarGuideRightParam><Type>TiltCondylarGuideRight</Type><Value>35</Value><MinValue>0</MinValue><MaxValue>60</MaxValue></TiltCondylarGuideRightParam>
  <RetrusionParam><Type>Retrusion</Type><Value>1.5</Value><MinValue>0</MinValue><MaxValue>2</MaxValue></RetrusionParam>
  <FullDentureParamOverride>
    <Param><Type>BennettAngleLeft</Type><Value>NaN</Value><MinValue>5</MinValue><MaxValue>NaN</MaxValue></Param>
  </FullDentureParamOverride>
</ArticulatorSettings>";

    // Read as ArticulatorParamProvider.Load reads it (Load itself also needs a Jaw, which needs WPF).
    private ArticulatorSettings LoadArticulator()
    {
        var file = Path.Combine(_dir, "articulator.xml");
        File.WriteAllText(file, ArticulatorXml);
        // Opened read-only with ReadWrite sharing, so another open handle on the file does not
        // block the read.
        using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        return (ArticulatorSettings)ConfigBase.GetXmlSerializer(typeof(ArticulatorSettings)).Deserialize(stream);
    }

    [Fact]
    public void ArticulatorParametersFillTheirValuesUnlessCollapsed()
    {
        var settings = LoadArticulator();
        // Copies each parameter's Value into its plain field: 15 and 10 replace the 99, while both
        // tilt fields stay 0 because CollapseTiltCondylarGuide is true, though their parameters
        // hold 30 and 35.
        settings.UpdateValueFieldsFromParams();

        Assert.Equal((15.0, 10.0), (settings.BennettAngleLeft, settings.BennettAngleRight));
        Assert.Equal((0.0, 0.0), (settings.TiltCondylarGuideLeft, settings.TiltCondylarGuideRight));
        Assert.Equal(1.5, settings.Retrusion);
        Assert.True(settings.IsCollapsedParameter(ConstructionParam.TiltCondylarGuideRight));
        Assert.False(settings.IsCollapsedParameter(ConstructionParam.BennettAngleLeft));
        // Retrusion has no collapse flag in this file and is not reported as collapsed.
        Assert.False(settings.IsCollapsedParameter(ConstructionParam.Retrusion));
        Assert.Equal(10, settings.GetParameterForConstructionParam(ConstructionParam.BennettAngleRight).Value);
    }

    [Fact]
    public void ArticulatorOverridesChangeOnlyTheGivenLimits()
    {
        var settings = LoadArticulator();
        // The override list has one entry and the call returns 1; the NaN Value and MaxValue keep
        // 15 and 30, and only MinValue becomes 5.
        Assert.Equal(1, settings.ApplyOverrideParam(settings.FullDentureParamOverride));
        var bennett = settings.BennettAngleLeftParam;
        Assert.Equal((5.0, 30.0, 15.0), (bennett.MinValue, bennett.MaxValue, bennett.Value));

        // A null list applies nothing and returns 0, while a single Parameter of default type, or
        // of a type not set here, throws.
        Assert.Equal(0, settings.ApplyOverrideParam((List<Parameter>)null));
        Assert.ThrowsAny<Exception>(() => settings.ApplyOverrideParam(new Parameter()));
        // No Parameter of that type is set in this articulator.
        Assert.ThrowsAny<Exception>(() => settings.ApplyOverrideParam(new Parameter { Type = ConstructionParam.Protrusion, Value = 1 }));
    }

    [Fact]
    public void ArticulatorCopyKeepsDisabledMovements()
    {
        var settings = LoadArticulator();
        // All four movement flags are switched off, so the copy constructor has to carry each
        // false value over.
        settings.UseProtrusion = settings.UseRetrusion = settings.UseLaterotrusionLeft = settings.UseLaterotrusionRight = false;

        var copy = new ArticulatorSettings(settings);

        Assert.Equal((false, false, false, false), (copy.UseProtrusion, copy.UseRetrusion, copy.UseLaterotrusionLeft, copy.UseLaterotrusionRight));
    }

    [Fact]
    public void SmileDesignExportIsSplitIntoJawsAndTeeth()
    {
        // The file name uses the reader's own ending.
        var zipFile = Path.Combine(_dir, "case." + MellavikReader.FILE_ENDING);
        byte[] shape = { 1, 2, 3 }, designer = { 4, 5 }, scan = { 6 };
        using (var zip = Package.Open(zipFile, FileMode.Create))
        {
            // Each byte array becomes one part of the package at the given path.
            void Add(string name, byte[] data) { using var s = zip.CreatePart(new Uri("/" + name, UriKind.Relative), "application/octet-stream").GetStream(); s.Write(data, 0, data.Length); }
            void AddText(string name, string text) => Add(name, Encoding.UTF8.GetBytes(text));
            // Tooth 16 has a json, a shape and a designer shape; tooth~2 has a shape but no json;
            // tooth~3 has a json with id 14 but no shape; the lower jaw has a base line, gingiva
            // values and a scan but no teeth.
            AddText("upper/tooth/tooth.json", "{\"uniqueId\":16,\"crownCenter\":{\"x\":1,\"y\":2,\"z\":3},\"extractionStage\":2}");
            Add("upper/tooth/shape.ply", shape);
            Add("upper/tooth/qedge/shape.ply", designer);
            Add("upper/tooth~2/shape.ply", shape);
            AddText("upper/tooth~3/tooth~3.json", "{\"uniqueId\":14}");
            AddText("lower/base_line.json", "{\"plane\":{\"normal\":{\"x\":0,\"y\":0,\"z\":1},\"distance\":4.5}}");
            AddText("lower/gingiva_surface_params.json", "{\"lowThickness\":0.5,\"highThickness\":2}");
            Add("lower/jaw_scan/shape.ply", scan);
        }

        var data = new MellavikReader().LoadScene(zipFile);

        var upper = data.GetUpperJaw();
        // Only folders with a json yield a tooth, so 16 and 14 appear and the lone shape in
        // tooth~2 adds none.
        Assert.Equal(new[] { 16, 14 }, upper.Teeth.Select(t => t.ToothNumber));
        var first = upper.Teeth[0];
        Near(new Vec3(1, 2, 3), first.CrownCenter);
        // RootCenter is absent from the json and comes back as NaN.
        Assert.True(first.RootCenter.isNaN);
        Assert.Equal(2, first.ExtractionStage);
        Assert.Equal(shape, first.Shape.ToArray());
        Assert.Equal(designer, first.DesignerShape.ToArray());
        // 14 had no shape part, so its Shape is null, and the upper jaw had no scan.
        Assert.Null(upper.Teeth[1].Shape);
        Assert.Null(upper.JawScan);

        var lower = data.GetLowerJaw();
        Assert.Empty(lower.Teeth);
        Assert.Equal(4.5, lower.BaseLine.Plane.Distance);
        Assert.Equal(2, lower.GingivaParams.HighThickness);
        Assert.Equal(scan, lower.JawScan.ToArray());

        // A missing file gives null rather than an exception.
        Assert.Null(new MellavikReader().LoadScene(Path.Combine(_dir, "missing." + MellavikReader.FILE_ENDING)));
    }

    [Fact]
    public void ImplantReferenceFrameChangeFromMapsTheOtherFrameOntoThisOne()
    {
        var here = new ImplantLibraryReferenceCoordinateSystem(Vec3.AxisZ, Vec3.AxisX, new Vec3(1, 2, 3));
        var there = new ImplantLibraryReferenceCoordinateSystem(Vec3.AxisY, Vec3.AxisZ, new Vec3(-4, 0, 5));

        // Equal frames give identity.
        Near(new Vec3(7, -1, 2), here.GetTransformationFrom(here).Mult(new Vec3(7, -1, 2)));
        // The other frame's point and axes land on this frame's.
        var m = here.GetTransformationFrom(there);
        // m maps the other frame into this one: its point through Mult, and its two axes as
        // directions through MultDirMatrix.
        Near(here.ReferencePoint, m.Mult(there.ReferencePoint));
        Near(here.AxisOcclusal, m.MultDirMatrix(there.AxisOcclusal));
        Near(here.AxisImplantOrientation, m.MultDirMatrix(there.AxisImplantOrientation));
    }

    [Fact]
    public void FirstToothOfASmileDesignExportTakesOnlyItsOwnEntries()
    {
        // Each raw entry pairs a path with a stream of its bytes.
        MellavikRawData Raw(string id, string text) => new MellavikRawData { Id = id, Data = new MemoryStream(Encoding.UTF8.GetBytes(text)) };
        string Text(MemoryStream data) => Encoding.UTF8.GetString(data.ToArray());
        // The second tooth's entries come first: each of them holds the first tooth's plain name,
        // and its line around the tooth also ends in "tooth.json".
        var raw = new List<MellavikRawData>
        {
            Raw("upper/tooth~2/line_around_tooth.json", "{\"labial\":{\"points\":[]}}"),
            Raw("upper/tooth~2/tooth~2.json", "{\"uniqueId\":15}"),
            Raw("upper/tooth~2/shape.ply", "shape 15"),
            Raw("upper/tooth~2/qedge/shape.ply", "designer 15"),
            Raw("upper/tooth/tooth.json", "{\"uniqueId\":16}"),
            Raw("upper/tooth/shape.ply", "shape 16"),
            Raw("upper/tooth/qedge/shape.ply", "designer 16"),
        };
        var scene = new MellavikScene();
        // The same entries go through two paths, the reader's sorting and a scene filled directly;
        // both must give the same teeth.
        scene.UpperJaw.AddRange(raw);

        foreach (var jaw in new[] { new MellavikReader().SortMellavikData(raw).GetUpperJaw(), scene.GetUpperJaw() })
        {
            // 16 comes first though its entries are listed last; its shapes must be its own, and
            // the line around the tooth belongs to 15 only.
            Assert.Equal(new[] { 16, 15 }, jaw.Teeth.Select(t => t.ToothNumber));
            Assert.Equal("shape 16", Text(jaw.Teeth[0].Shape));
            Assert.Equal("designer 16", Text(jaw.Teeth[0].DesignerShape));
            Assert.Null(jaw.Teeth[0].LineAroundTooth);
            Assert.NotNull(jaw.Teeth[1].LineAroundTooth);
        }
    }
}
