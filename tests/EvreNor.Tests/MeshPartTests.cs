/*
 * Exercises mesh parts through temporary STL and PNG files. Each test writes its input into its
 * own temporary directory, loads it as a ViewerObject or ToothPart, and compares vertex positions
 * within a distance of 1e-4. A save is checked by reloading the written file and comparing each
 * vertex with the caller's matrix applied to the world position. Tests that change the static
 * output flag or the shared settings put the old values back in finally blocks.
 */
using System.Drawing;
using DentalBaseDotNet;
using Xunit;

namespace EvreNor.Tests;

/// <summary>
/// DisableParallelization keeps this collection from running alongside other collections, since
/// some tests change static flags and shared settings.
/// </summary>
[CollectionDefinition(nameof(MeshPartTests), DisableParallelization = true)]
public sealed class MeshPartCollection { }

// Mesh parts as the tooth parts use them (the parts themselves need WPF): saving through ViewerObject.SaveToFile as
// ToothPart.SaveToFile calls it, and a photo loaded through the file constructor that Image2DPart's constructor calls.
[Collection(nameof(MeshPartTests))]
public sealed class MeshPartTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets a fresh directory, and the GUID
    /// in "N" format keeps the names apart.
    /// </summary>
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "q3-mesh-" + Guid.NewGuid().ToString("N"))).FullName;

    /// <summary>
    /// Deletes the directory recursively, together with every file a test wrote into it.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Compares the distance between the two points rather than each component, so rounding from
    /// the matrix products up to 1e-4 passes; a failure message shows both vectors.
    /// </summary>
    private static void Near(Vec3 expected, Vec3 actual) => Assert.True(expected.distanceTo(actual) < 1e-4, $"expected {expected}, got {actual}");

    /// <summary>
    /// Writes an ASCII STL with one facet whose vertices are (0,0,0), (1,0,0) and (0,1,0), then
    /// loads it; every call writes the same t.stl.
    /// </summary>
    private ViewerObject Triangle(Viewer viewer)
    {
        var file = Path.Combine(_dir, "t.stl");
        File.WriteAllText(file, "solid t\nfacet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex 1 0 0\nvertex 0 1 0\nendloop\nendfacet\nendsolid t\n");
        return new ViewerObject(viewer, file);
    }

    [Fact]
    public void ASavedPartLiesWhereTheSceneMatrixOfTheCallerPutsIt()
    {
        using var viewer = new Viewer();
        var part = Triangle(viewer);
        // A rotation combined with a translation gives the part a world placement other than
        // identity, so the check fails if the save ignores MatrixToWorld.
        part.MatrixToWorld = Matrix4.Rotation(Vec3.AxisZ, Math.PI / 2) * Matrix4.Translation(new Vec3(5, 0, 0));
        // The caller's matrix is not identity either, so the written file must reflect both
        // matrices.
        var toBlank = Matrix4.Translation(new Vec3(0, 0, -2)) * Matrix4.Rotation(Vec3.AxisX, Math.PI / 2);
        var file = Path.Combine(_dir, "blank.stl");

        Assert.Equal(RetVal.OK, part.SaveToFile(MeshFileFormat.Stl, file, toBlank));

        var saved = new ViewerObject(viewer, file);
        for (int i = 0; i < 3; i++)
            Near(toBlank * (part.MatrixToWorld * part.GetVertexAt(i).Position), saved.GetVertexAt(i).Position);
    }

    [Fact]
    public void AWrappedMeshThatIsNoToothPartShowsItsFileAsToolTip()
    {
        using var viewer = new Viewer();
        var mesh = Triangle(viewer);

        // The tool tip is the full path the mesh was loaded from.
        Assert.Equal(Path.Combine(_dir, "t.stl"), new SelectableViewerObject(mesh).DisplayToolTip);
    }

    [Fact]
    public void AMonoblockPlacedApartFromItsBaseIsExportedLikeTheBase()
    {
        var file = Path.Combine(_dir, "t.stl");
        File.WriteAllText(file, "solid t\nfacet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex 1 0 0\nvertex 0 1 0\nendloop\nendfacet\nendsolid t\n");
        // Both parts load the same triangle file, so their local vertices are equal; the tooth
        // joins them as base and monoblock.
        var tooth = new Jaw(null).GetOrCreateByNumber(36);
        var prostheticBase = new ToothPart(ToothPartType.AdaptedProstheticBase, (Scene)null, file);
        var monoblock = new ToothPart(ToothPartType.ProstheticMonoblock, (Scene)null, file);
        tooth.AddPart(prostheticBase);
        tooth.AddPart(monoblock);
        // The parts get different world placements, so equal production positions can only come
        // from the monoblock's production matrix making up for its offset from the base.
        prostheticBase.MatrixToWorld = Matrix4.Rotation(Vec3.AxisZ, Math.PI / 2) * Matrix4.Translation(new Vec3(2, 0, 1));
        monoblock.MatrixToWorld = Matrix4.Translation(new Vec3(5, 0, 0));

        var baseToProduction = prostheticBase.CalculateMatrixToProductionCoordinateSystem(out _);
        var monoblockToProduction = monoblock.CalculateMatrixToProductionCoordinateSystem(out _);

        // The same mesh vertex ends in the same production place, whichever of the two parts it is exported from.
        for (int i = 0; i < 3; i++)
        {
            // Local positions come from the monoblock only, because both parts loaded the same
            // file.
            var local = monoblock.GetVertexAt(i).Position;
            Near(baseToProduction * (prostheticBase.MatrixToWorld * local), monoblockToProduction * (monoblock.MatrixToWorld * local));
        }
    }

    [Fact]
    public void LoadMetadataOfAnAddedPartIsTakenOnceByAPartWithout()
    {
        var part = new ToothPart(ToothPartType.UnsegmentedJaw, (Scene)null);
        var added = new ToothPart(ToothPartType.UnsegmentedJaw, (Scene)null);
        // Only the added part carries a value under this key; the receiving part has none before
        // the call.
        added.SetMeshData_String("CryptoMetaDataOnLoad", "scan");

        part.ScanPluginsAddMetaDataOnLoad(added);

        Assert.Equal("scan", part.GetMeshData_String("CryptoMetaDataOnLoad"));
    }

    [Fact]
    public void AModelBuilderPartSetToFlatShadingIsDrawnFlat()
    {
        // The old value is kept, so the finally block can restore the shared settings even when an
        // assertion fails.
        var settings = Config.ApplicationSettings;
        var saved = settings.FlatShadingOnlyParameterForModelBuilderParts;
        settings.FlatShadingOnlyParameterForModelBuilderParts = FlatShadingParameter.Flat;
        try
        {
            // The part is created only after the setting has been changed.
            var part = new ToothPart(ToothPartType.ModelBasePlate, (Scene)null);
            Assert.True(part.FlatShadingOnly);
            Assert.Equal(FlatShadingParameter.Flat, part.FlatShadingOnlyParameter);
        }
        finally { settings.FlatShadingOnlyParameterForModelBuilderParts = saved; }
    }

    [Fact]
    public void ADemoBuildWritesNoPart()
    {
        using var viewer = new Viewer();
        var part = Triangle(viewer);
        var file = Path.Combine(_dir, "demo.stl");
        // The flag is static, so it is reset in finally, which keeps later saves in other tests
        // working.
        Viewer.CustomerDisableOutputWriting = true;
        try
        {
            Assert.Equal(RetVal.CUSTOMER_DISABLES_SAVING, part.SaveToFile(MeshFileFormat.Stl, file, Matrix4.Identity));
        }
        finally { Viewer.CustomerDisableOutputWriting = false; }
        // Checked after the flag is reset: the refused save must leave no file behind, not even an
        // empty one.
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void APhotoLoadsAsATexturedQuadWithItsCornersInImageOrder()
    {
        var file = Path.Combine(_dir, "photo.png");
        // A blank PNG of 40 by 20 pixels; because width and height differ, swapped axes would show
        // up in the checks below.
        using (var bitmap = new Bitmap(40, 20)) bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
        using var viewer = new Viewer();

        var photo = new ViewerObject(viewer, file, false, false, MeshFileFormat.Default);

        Assert.Equal(4, photo.VertexCount);
        Assert.NotNull(photo.GetTexture());
        Image2DPart.CalculateCorners(photo, true, out var topLeft, out var lowerLeft, out var topRight, out var lowerRight, out _);
        // The downward image axis is read from the mesh metadata, because only the top edge is
        // expected to lie along AxisX.
        var axisY = photo.GetMeshData_Direction("IsTextureMeshViewAxisY", true).Value;
        // Worked numbers: a width of 40 pixels gives a top edge 40 units along X, and a height of
        // 20 gives a left edge 20 units along the stored Y axis.
        Near(Vec3.AxisX * 40, topRight - topLeft);
        Near(axisY * 20, lowerLeft - topLeft);
        Near(topRight + axisY * 20, lowerRight);
        // Vertices 0 to 3 must be the corners in the order top-left, lower-left, top-right,
        // lower-right.
        for (int i = 0; i < 4; i++)
            Near(new[] { topLeft, lowerLeft, topRight, lowerRight }[i], photo.GetVertexAt(i).Position);
        // A clipped photo gets its full rectangle from the texture coordinates, read by the same corner numbers.
        var full = MeshFactoryDotNet.DeriveOriginalImage2DSizeUsing2DTextureCoordinates(photo);
        // Corner numbers 0, 2, 4 and 6 of the full rectangle must match the same four corners in
        // the same order.
        Near(topLeft, full.GetCorner(0)); Near(lowerLeft, full.GetCorner(2)); Near(topRight, full.GetCorner(4)); Near(lowerRight, full.GetCorner(6));
    }
}
