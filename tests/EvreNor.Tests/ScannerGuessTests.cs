/*
 * Each test checks how the scan software that produced a mesh is guessed, from file headers,
 * import-device names or project-folder files. Every test instance owns a fresh temporary folder,
 * a viewer and a factory. `Load` writes the given bytes into that folder and opens them through
 * the factory, so the loader sets the metadata the guess then reads. `Dispose` disposes the viewer
 * and deletes the folder with everything the tests wrote.
 */
using System.Text;
using DentalBaseDotNet;
using EvreNor.Services;
using EvreNor.Utils;
using Xunit;

namespace EvreNor.Tests;

// Guessing the scan software from a mesh file: the file is loaded into a ViewerObject as the program does, and
// MeshFileGuessScanSoftwareManufacturer reads the header text the loader kept.
public sealed class ScannerGuessTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own GUID-named folder and
    /// tests cannot see each other's files.
    /// </summary>
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "q3-scan-" + Guid.NewGuid().ToString("N"))).FullName;
    private readonly Viewer _viewer = new Viewer();
    private readonly ViewerObjectFactoryService _factory = new ViewerObjectFactoryService();

    public void Dispose()
    {
        _viewer.Dispose();
        // The delete is recursive, which also removes the per-call subfolders that
        // `ProjectFolderMetadataIsCheckedInOrder` creates.
        Directory.Delete(_dir, true);
    }

    private ViewerObject Load(string name, byte[] content)
    {
        var path = Path.Combine(_dir, name);
        File.WriteAllBytes(path, content);
        // The file is read from disk as a real import would read it; a name with no extension the
        // loader handles gives no useful object.
        return _factory.CreateViewerObject(_viewer, path, false, false);
    }

    private static byte[] BinaryStl(string header)
    {
        var bytes = new byte[84 + 50];
        Encoding.ASCII.GetBytes(header).CopyTo(bytes, 0);
        BitConverter.GetBytes(1u).CopyTo(bytes, 80);
        // Offset 108 is the x of the second vertex and offset 124 the y of the third, so the
        // triangle is (0,0,0), (1,0,0), (0,1,0) with a zero normal.
        BitConverter.GetBytes(1f).CopyTo(bytes, 84 + 24);
        BitConverter.GetBytes(1f).CopyTo(bytes, 84 + 40);
        return bytes;
    }

    [Fact]
    public void ScanSoftwareIsGuessedFromTheHeaderOfALoadedStl()
    {
        using var named = Load("named.stl", BinaryStl("Exported by OrbitScan 4"));
        Assert.Equal(1, named.TriangleCount);
        // The header "Exported by OrbitScan 4" must yield "OrbitScan4", with the space before the
        // number gone.
        Assert.Equal("OrbitScan4", MeshFileGuessScanSoftwareManufacturer.GuessScanSoftwareManufacturerFromMeshMetaData(named));

        using var plain = Load("plain.stl", Encoding.ASCII.GetBytes("solid ascii\nfacet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex 1 0 0\nvertex 0 1 0\nendloop\nendfacet\nendsolid\n"));
        // In an ASCII STL the text after "solid" on the first line is the only header comment, and
        // "solid ascii" names no scan software.
        Assert.Equal(new[] { "solid ascii" }, MeshFileGuessScanSoftwareManufacturer.GetMeshHeaderCommentsFromMeshMetaData(plain));
        Assert.Null(MeshFileGuessScanSoftwareManufacturer.GuessScanSoftwareManufacturerFromMeshMetaData(plain));
    }

    [Fact]
    public void PlyCommentsAreTrimmedAndTextureLinesDropped()
    {
        // The PLY header holds two comments: the TextureFile line must be dropped, and the
        // semicolons around "Exported by LabScan" must be trimmed.
        var ply = "ply\nformat ascii 1.0\ncomment TextureFile created by PaintTool.png\ncomment ;Exported by LabScan;\n"
                + "element vertex 3\nproperty float x\nproperty float y\nproperty float z\nelement face 1\nproperty list uchar int vertex_indices\nend_header\n"
                + "0 0 0\n1 0 0\n0 1 0\n3 0 1 2\n";
        using var vo = Load("scan.ply", Encoding.ASCII.GetBytes(ply));

        Assert.Equal(new[] { "Exported by LabScan" }, MeshFileGuessScanSoftwareManufacturer.GetMeshHeaderCommentsFromMeshMetaData(vo));
        Assert.Equal("LabScan", MeshFileGuessScanSoftwareManufacturer.GuessScanSoftwareManufacturerFromMeshMetaData(vo));
        // With the wording classifier switched off nothing is recognised.
        Assert.Null(MeshFileGuessScanSoftwareManufacturer.GuessScanSoftwareManufacturerFromHeaderComments(new[] { "Exported by LabScan" }, true, false));
    }

    [Fact]
    public void DcmFilesFallBackToTheSpellingOfTheImportDeviceMap()
    {
        // No mesh is loaded; the object only gets a file name whose extension is upper case, so a
        // DCM guess depends on the extension alone and not on its case.
        using var vo = _factory.CreateViewerObject(_viewer);
        vo.FileName = Path.Combine(_dir, "scan.DCM");
        var guess = MeshFileGuessScanSoftwareManufacturer.GuessScanSoftwareManufacturerFromMeshMetaData(vo);

        Assert.False(MeshFileGuessScanSoftwareManufacturer.StringIsEmptyOrInvalidScannerName(guess));
        // The guess is taken from the values of the import-device map.
        Assert.Contains(guess, MeshFileGuessScanSoftwareManufacturer.ProjectImportDeviceToScannerName.Values);

        vo.Dispose();
        // A disposed object and a null object both give null and do not throw.
        Assert.Null(MeshFileGuessScanSoftwareManufacturer.GuessScanSoftwareManufacturerFromMeshMetaData(vo));
        Assert.Null(MeshFileGuessScanSoftwareManufacturer.GuessScanSoftwareManufacturerFromMeshMetaData(null));
    }

    [Fact]
    public void ImportDeviceIsMatchedAsSubstringIgnoringCase()
    {
        var map = MeshFileGuessScanSoftwareManufacturer.ProjectImportDeviceToScannerName;
        // "order-SCANIMPORT06-0042" contains the key "ScanImport06" when case is ignored, so the
        // substring match returns that key's scanner name.
        Assert.Equal(map["ScanImport06"], MeshFileGuessScanSoftwareManufacturer.GuessScanSoftwareManufacturerFromScanImportDevice("order-SCANIMPORT06-0042"));
        Assert.Null(MeshFileGuessScanSoftwareManufacturer.GuessScanSoftwareManufacturerFromScanImportDevice("ScanImport05"));
        // Whitespace matches no device and gives null.
        Assert.Null(MeshFileGuessScanSoftwareManufacturer.GuessScanSoftwareManufacturerFromScanImportDevice(" "));

        // "Unknown" and "NoVendorInfo" mean no scanner, compared case-sensitively.
        Assert.True(MeshFileGuessScanSoftwareManufacturer.StringIsEmptyOrInvalidScannerName("Unknown"));
        Assert.True(MeshFileGuessScanSoftwareManufacturer.StringIsEmptyOrInvalidScannerName("NoVendorInfo"));
        // "unknown" in lower case counts as a real name, because the comparison with "Unknown" is
        // case-sensitive.
        Assert.False(MeshFileGuessScanSoftwareManufacturer.StringIsEmptyOrInvalidScannerName("unknown"));
    }

    [Fact]
    public void ProjectFolderMetadataIsCheckedInOrder()
    {
        // Each call writes the given files into a new GUID subfolder and returns the guess for
        // that folder alone.
        string Folder(params (string name, string text)[] files)
        {
            var d = Directory.CreateDirectory(Path.Combine(_dir, Guid.NewGuid().ToString("N"))).FullName;
            foreach (var (name, text) in files) File.WriteAllText(Path.Combine(d, name), text);
            return MeshFileGuessScanSoftwareManufacturer.GuessScanSoftwareManufacturerByProjectFolderMetaData(d);
        }

        var order = Folder(("case.inProject", "{\"SnDentalOrder\":1}"));
        var panda = Folder(("panda.json", "{}"));
        var profile = Folder(("profile.json", "{\"Device\": \"3ds\"}"));
        Assert.NotNull(order);
        Assert.NotNull(panda);
        Assert.NotNull(profile);
        // The project-order marker and panda.json must map to different scanners, as must
        // profile.json and panda.json.
        Assert.NotEqual(order, panda);
        Assert.NotEqual(profile, panda);

        // The first check wins; a project file without the key, or other JSON spacing, proves nothing.
        Assert.Equal(order, Folder(("case.inProject", "SnDentalOrder"), ("panda.json", "{}")));
        // A project file without "SnDentalOrder" is skipped, and an empty .iftscan file gives the
        // same result as panda.json.
        Assert.Equal(panda, Folder(("case.inProject", "{}"), ("scan.iftscan", "")));
        // Without the space after the colon the profile is not recognised, so the device text is
        // matched literally.
        Assert.Null(Folder(("profile.json", "{\"Device\":\"3ds\"}")));
        // A folder that does not exist gives null and does not throw.
        Assert.Null(MeshFileGuessScanSoftwareManufacturer.GuessScanSoftwareManufacturerByProjectFolderMetaData(Path.Combine(_dir, "missing")));
    }
}
