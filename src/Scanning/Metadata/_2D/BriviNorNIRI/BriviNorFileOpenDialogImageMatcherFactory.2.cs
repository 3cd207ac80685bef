/*
 * Builds an image matcher module from a NIRI or zip scan archive plus an optional transform file,
 * using paths given directly or picked through file dialogs. DisplayDialog asks for the archive
 * first and the transform second. CreateModule reads the archive, combines the loaded transform
 * with the caller's extra mesh transform, and hands its inverse to ScanDataLoader. IsDataAvailable
 * and DescribeDataLocation only inspect the two stored paths. A missing transform path counts as
 * the identity matrix.
 */
using System;
using System.IO;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Extensions;
using EvreNor.Scanning.Metadata._2D.Common;
using Microsoft.Win32;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI;

public class BriviNorFileOpenDialogImageMatcherFactory : IImageMatcherFactory
{
    private readonly string _archivePath;
    private readonly string _actualUsedTransformPath;
    private readonly string _projectName;

    public BriviNorFileOpenDialogImageMatcherFactory(string archivePath, string actualUsedTransformPath, string projectName)
    {
        _archivePath = archivePath;
        _actualUsedTransformPath = actualUsedTransformPath;
        _projectName = projectName;
    }

    /// <summary>
    /// Returns null if either dialog is cancelled, so callers must handle a null factory; the
    /// project name is always null on this path.
    /// </summary>
    public static BriviNorFileOpenDialogImageMatcherFactory DisplayDialog()
    {
        var openBrivinorFileDialog = new OpenFileDialog
        {
            Title = ConfigBase.Translation["ImageMatcherHelper.OpenFileDialogTitle.IOScannerArchive"],
            Filter = "All Supported|*.zip;*.niri|Archive (*.zip)|*.zip|NIRI archive (*.niri)|*.niri",
        };
        var result = openBrivinorFileDialog.ShowDialog();

        // ShowDialog returns a nullable bool, so comparing with true treats both false and null as
        // a cancel.
        if (result != true)
        {
            return null;
        }

        var openActualUsedTransformFileDialog = new OpenFileDialog
        {
            Title = ConfigBase.Translation["ImageMatcherHelper.OpenFileDialogTitle.ActualUsedTransform"],
            Filter = "All Supported|*.matrix4;*.xml;*.zip|Matrix (*.matrix4)|*.matrix4|briviNor Export (*.xml)|*.xml|briviNor Export (*.zip)|*.zip",
        };
        result = openActualUsedTransformFileDialog.ShowDialog();

        if (result != true)
        {
            return null;
        }

        return new BriviNorFileOpenDialogImageMatcherFactory(openBrivinorFileDialog.FileName, openActualUsedTransformFileDialog.FileName, null);
    }

    public IImageMatcherModule CreateModule(IJaw jaw, Matrix4 additionalMeshTransform)
    {
        // The archive is read again on every call, so each module gets its own freshly loaded
        // data.
        var (brivinorOpenDataFile, brivinorImagesData) = ScanDataLoader.ReadDataArchive(_archivePath);

        var actualUsedTransform = LoadActualUsedTransform();
        // Matrix products do not commute, so swapping these operands would give a different
        // combined transform.
        actualUsedTransform *= additionalMeshTransform;

        // The loader receives the inverse of the combined transform, not the transform itself.
        return new BriviNorImageMatcherModule(jaw, new ScanDataLoader(brivinorImagesData, actualUsedTransform.Inverse(), brivinorOpenDataFile));
    }

    public bool IsDataAvailable(IJaw jaw, ImageMatcherAvailabilityCheckDepth depth)
    {
        switch (depth)
        {
            case ImageMatcherAvailabilityCheckDepth.CheckMetadataExistence:
                return this.DoesMetadataExist();
            case ImageMatcherAvailabilityCheckDepth.CheckMetadataReadability:
                return this.IsMetadataReadable();
            default:
                // Any depth value other than the two handled ones throws instead of reporting
                // false.
                throw new ArgumentOutOfRangeException(nameof(depth), depth, null);
        }
    }

    public string DescribeDataLocation(IJaw jaw)
    {
        return "NIRI: " + _archivePath + "\n" +
               "Transform: " + _actualUsedTransformPath;
    }

    public string GetProjectName()
    {
        return _projectName;
    }

    /// <summary>
    /// The archive must be an existing file. The transform path is optional, but when it is set it
    /// may point to either a file or a directory, such as an unpacked export folder.
    /// </summary>
    private bool DoesMetadataExist()
    {
        if (_archivePath.IsNullOrEmpty() || !File.Exists(_archivePath))
        {
            return false;
        }

        if (_actualUsedTransformPath.IsNotNullNorEmpty() && (!File.Exists(_actualUsedTransformPath) && !Directory.Exists(_actualUsedTransformPath)))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only InvalidFileException is turned into false; any other exception from reading the archive
    /// or the transform reaches the caller. The transform is loaded only to see whether it throws,
    /// and the result is discarded.
    /// </summary>
    private bool IsMetadataReadable()
    {
        try
        {
            var (brivinorOpenDataFile, brivinorImagesData) = ScanDataLoader.ReadDataArchive(_archivePath);
            LoadActualUsedTransform();
            return brivinorOpenDataFile != null && brivinorImagesData != null;
        }
        catch (InvalidFileException)
        {
            return false;
        }
    }

    private Matrix4 LoadActualUsedTransform()
    {
        // A null or empty path yields Matrix4.Identity, so CreateModule then uses only
        // additionalMeshTransform.
        if (!_actualUsedTransformPath.IsNotNullNorEmpty())
        {
            return Matrix4.Identity;
        }

        return ScanDataLoader.OpenJsonCoordinatesToMeshCoordinatesFile(_actualUsedTransformPath);
    }
}
