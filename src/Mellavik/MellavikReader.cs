/*
 * Reads a zipped Mellavik export and turns it into jaw data. OpenZip copies every archive entry
 * into a MellavikRawData buffer named by its entry path, SortMellavikData sorts those buffers into
 * upper, lower and other lists, and LoadScene chains both steps and then parses the jaws.
 * ImportJawsFromMellavikToExistingMetadata converts each parsed tooth's shape bytes into scene
 * tooth parts and adds them to an existing jaw, placing the upper jaw with scale, flip and offset
 * settings taken from application configuration. Shapes reach the scene through a temporary .ply
 * file, because the scene loader used here is called with file names.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using DentalBaseDotNet;
using DentalConfig;

namespace EvreNor.Mellavik;

public class MellavikReader
{
    /// <summary>
    /// Compared against the lowercased file name, so this constant must stay in lower case or
    /// nothing will match.
    /// </summary>
    public const string FILE_ENDING = "mellavik.zip";

    public static string FileDialogFilter = "ALF Exocad Compressed File(*.mellavik.zip)|*.mellavik.zip";


    /// <summary>
    ///     This file gets exported by solverenCAD
    /// </summary>
    public static bool IsMellaVikFile(string filenameOrFullPath)
    {
        // The match ignores case, so "X.MELLAVIK.ZIP" also counts; a null argument throws.
        return filenameOrFullPath.ToLowerInvariant().EndsWith(FILE_ENDING);
    }

    /// <summary>
    /// Returns false only when data is null; otherwise it processes every tooth and returns true. A
    /// tooth without shape bytes is still added as an empty Tooth, while a tooth whose shape fails
    /// to load or has no vertices is skipped entirely.
    /// </summary>
    public static async Task<bool> ImportJawsFromMellavikToExistingMetadata(MellavikScanData? data, Jaw? jaw, Scene scene)
    {
        if (data == null)
            return false;

        // Caches both parsed jaws, so the GetUpperJaw and GetLowerJaw calls below reuse the same
        // objects instead of parsing the raw entries again.
        data.DeserializeBothJaws();

        var useToWorldInfoFromJson = data.GetUpperJaw().OriginalConverter != null &&
                                     data.GetLowerJaw().OriginalConverter != null &&
                                     Config.ApplicationSettings.MellaVikOverwriteToWorldInfoFromJson == false;

        var jawDistance = useToWorldInfoFromJson ? throw new NotImplementedException() : Config.ApplicationSettings.MellaVikJawDistance;
        var scaleFactor = useToWorldInfoFromJson ? throw new NotImplementedException() : Config.ApplicationSettings.MellaVikScaleFactor;

        // Upper jaw placement: a shift of jawDistance along z, a half turn (pi) about the y axis,
        // and a uniform scale by scaleFactor.
        var translate = Matrix4.Translation(new Vec3(0, 0, jawDistance));
        var rotate = Matrix4.Rotation(new Vec3(0d, 1d, 0d), Math.PI);
        var scale = Matrix4.Scaling(scaleFactor);

        // Index 0 walks the lower jaw and index 1 the upper jaw; only the upper jaw gets the flip
        // and offset below.
        for (var isUpperJaw = 0; isUpperJaw <= 1; isUpperJaw++)
        {
            foreach (var tooth in isUpperJaw == 1 ? data.GetUpperJaw().Teeth : data.GetLowerJaw().Teeth)
            {
                var t = new Tooth(tooth.ToothNumber);
                if (tooth.Shape != null && tooth.Shape.Length > 0)
                {
                    var shape = await LoadToothPartFromMemWorkaround(tooth.Shape, scene);
                    if (shape == null || shape.VertexCount == 0) continue;
                    // Scaling is skipped when the setting is within 1e-5 of 1, so a factor of
                    // 1.000001 leaves the mesh untouched while 0.5 is applied.
                    if (Math.Abs(Config.ApplicationSettings.MellaVikScaleFactor - 1.0) > 1e-5)
                        shape.MatrixToWorld *= scale; //Back to mm
                    // The factors are multiplied onto MatrixToWorld in the order scale, rotation,
                    // translation. Matrix products do not commute, so reordering these lines
                    // changes where the upper jaw ends up.
                    if (isUpperJaw == 1)
                    {
                        if (Config.ApplicationSettings.MellaVikFlipUpperJaw)
                            shape.MatrixToWorld *= rotate;
                        if (jawDistance != 0)
                            shape.MatrixToWorld *= translate;
                    }

                    // Runs only after every factor has been multiplied in, so it sees the complete
                    // matrix.
                    shape.ApplyTransformationToMesh();
                    shape.SetVertexColors(Color.Beige, false);
                    t.AddPart(shape);
                    shape.IsAddedToViewer = true;
                }

                jaw.AddTooth(t);
            }
        }

        // Zooms to all parts of the target jaw, including any parts it already held before this
        // import.
        scene.ZoomToObjects(jaw.AllParts);
        return true;
    }


    /// <summary>
    /// Writes the stream to a .ply file named after a fresh temp name and loads it through the
    /// scene, returning the first part, or null when nothing loads. Path.GetTempFileName itself
    /// creates an empty file, which is why the finally block removes both that file and the .ply
    /// copy, even when loading throws.
    /// </summary>
    private static async Task<ToothPart?> LoadToothPartFromMemWorkaround(MemoryStream ms, Scene scene)
    {
        var tempFile = Path.GetTempFileName();
        var fname = tempFile + ".ply";

        try
        {
            // Rewinds first because OpenZip left the buffer at its end, and copying from there
            // would write an empty file.
            ms.Position = 0;
            using (var fs = new FileStream(fname, FileMode.Create, FileAccess.Write))
            {
                ms.CopyTo(fs);
            }

            var m = await scene.LoadToothPartsByFileNamesAsync("", ToothPartType.HealthyTooth, new[] { fname }, true);
            if (m == null || m.Count == 0) return null;
            return m[0];
        }
        finally
        {
            if (File.Exists(fname)) File.Delete(fname);
            if (File.Exists(tempFile)) File.Delete(tempFile);
        }
    }

    /// <summary>
    /// Returns null only when the file does not exist; otherwise the result already has both jaws
    /// parsed and cached.
    /// </summary>
    public MellavikScanData? LoadScene(string filename)
    {
        if (File.Exists(filename))
        {
            var list = OpenZip(filename);
            if (list != null)
            {
                var data = SortMellavikData(list);
                data.DeserializeBothJaws();

                return data;
            }
        }

        return null;
    }

    /// <summary>
    /// Each entry, including any directory entry, becomes one MellavikRawData whose Id is the full
    /// path inside the archive. The copy leaves each buffer positioned at its end, so later readers
    /// rewind before reading.
    /// </summary>
    public List<MellavikRawData>? OpenZip(string filename)
    {
        var zip = filename;
        var raw = new List<MellavikRawData>();

        using var zipToOpen = File.OpenRead(zip);
        using var archive = new ZipArchive(zipToOpen, ZipArchiveMode.Read);

        foreach (var entry in archive.Entries)
        {
            var f = new MellavikRawData
            {
                Id = entry.FullName
            };

            using (var s = entry.Open())
                s.CopyTo(f.Data);

            raw.Add(f);
        }

        return raw;
    }

    /// <summary>
    /// Drops entries that are null or hold no bytes. Matching ignores case and tests "upper" first,
    /// so "Upper/tooth~3/shape.ply" goes to the upper list and a path containing both words never
    /// reaches the lower list; everything else lands in Other.
    /// </summary>
    public MellavikScanData? SortMellavikData(List<MellavikRawData> list)
    {
        var data = new MellavikScanData();

        foreach (var r in list)
        {
            if (r?.Data != null && r.Data.Length != 0)
            {
                if (r.Id.ToLowerInvariant().Contains("upper"))
                    data.UpperJaw.Add(r);
                else if (r.Id.ToLowerInvariant().Contains("lower"))
                    data.LowerJaw.Add(r);
                else
                    data.Other.Add(r);
            }
        }

        return data;
    }
}
