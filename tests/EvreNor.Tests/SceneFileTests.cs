using System.Runtime.Serialization.Formatters.Binary;
using DentalBaseDotNet;
using Xunit;
using Xunit.Abstractions;

// Mono can't load the surgical-guide library types (they hold WPF images); once a test has tried, every type declaring them fails
// too, the tooth's guide configuration among them, and a jaw can no longer be written. So the scene-file test runs first.
[assembly: TestCollectionOrderer("EvreNor.Tests.SceneFileTestsFirst", "EvreNor.Tests")]

namespace EvreNor.Tests;

public class SceneFileTestsFirst : ITestCollectionOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
        collections.OrderBy(c => c.DisplayName.EndsWith("." + nameof(SceneFileTests)) ? 0 : 1);
}

public class SceneFileTests
{
    [Fact]
    public void ASavedJawComesBackThroughTheSceneFileLoadHooks()
    {
        var stl = Path.Combine(StartTests.TempDir(), "t.stl");
        File.WriteAllText(stl, "solid t\nfacet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex 1 0 0\nvertex 0 1 0\nendloop\nendfacet\nendsolid t\n");
        var jaw = new Jaw(null) { PatientIdForSyriBexBackend = "P-11" };
        jaw.PatientIdDto = null;
        var part = new ToothPart(ToothPartType.AnatomicCrown, (Scene)null, stl);
        jaw.GetOrCreateByNumber(11).AddPart(part);
        jaw.GetOrCreateByNumber(26);
        // A part stored while its single-tooth load was still running takes its axes from the metadata when the scene is loaded.
        part.SetMeshData_Direction("MesialDirection", Vec3.AxisX, true, true);
        part.SetMeshData_Direction("OcclusalDirection", Vec3.AxisZ, true, true);
        part.SetMeshData_Int("SavedDuringLoadSingleToothmodelProcessorNew", 1);
        var note = new DentalMarkupObject(null, "note", 12, Vec3.Zero, Vec3.AxisX, true);
        jaw.AddMarkupObject(note);

        var stream = new MemoryStream();
#pragma warning disable SYSLIB0011
        new BinaryFormatter().Serialize(new MemoryStream(), jaw);
        // A markup note's load hook posts to the WPF dispatcher (Application.Current), which Mono lacks, so it is read back without the note.
        jaw.RemoveMarkupObject(note);
        new BinaryFormatter().Serialize(stream, jaw);
        stream.Position = 0;
        var loaded = (Jaw)new BinaryFormatter().Deserialize(stream);
#pragma warning restore SYSLIB0011
        loaded.OnDeserializedSceneFile();

        Assert.Equal(new[] { 11, 26 }, loaded.Teeth.Select(t => t.ToothNumber).OrderBy(n => n));
        var loadedPart = Assert.Single(loaded[11].Parts);
        Assert.Same(loaded[11], loadedPart.Tooth);
        Assert.Equal(3, loadedPart.VertexCount);
        Assert.True(loadedPart.AxisMesial.isEqual(Vec3.AxisX, 1e-9) && loadedPart.AxisOcclusal.isEqual(Vec3.AxisZ, 1e-9));
        Assert.Null(loadedPart.GetMeshData_Int("SavedDuringLoadSingleToothmodelProcessorNew"));
        Assert.Equal(jaw.DesignGUID, loaded.DesignGUID);
        Assert.Equal(jaw.JawSceneHistoryTokens.Count + 1, loaded.JawSceneHistoryTokens.Count);
        Assert.Equal("P-11", loaded.PatientIdDto.OriginalPatientId);
    }

    [Fact]
    public void DebugInformationOfASceneFileKeepsTheModificationTimeOfALoadedFile()
    {
        var file = Path.Combine(StartTests.TempDir(), "settings.xml");
        File.WriteAllText(file, "<settings/>");
        var written = new DateTime(2020, 5, 6, 7, 8, 9);
        File.SetLastWriteTime(file, written);
        var info = new SceneFileDebugInformation();

        info.AddTextFile(file);

        Assert.Equal(written, Assert.Single(info.LoadedFiles).FileDate);
    }
}
