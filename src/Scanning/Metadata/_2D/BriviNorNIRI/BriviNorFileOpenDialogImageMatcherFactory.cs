/*
 * Lets the user pick a scanner archive and an optional transform file, then builds an image
 * matcher module from them. DisplayDialog shows the two open-file dialogs in turn, and the finder
 * can also supply both paths. CreateModule reads the archive through ScanDataLoader and loads the
 * transform, falling back to identity when there is none. It combines that transform with the
 * caller's mesh transform and passes the inverse of the result to the loader. IsDataAvailable runs
 * either a cheap file-existence check or a full trial load, depending on the requested depth.
 */
using System;
using System.IO;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Extensions;
using EvreNor.Scanning.Metadata._2D.Common;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.OrderId;
using Newtonsoft.Json.Linq;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI;

/// <summary>
/// Holds the scanner archive path and the transform path, chosen either through the two dialogs or
/// by BrivinorScanDataFileFinder.
/// </summary>
public class BriviNorFileOpenDialogImageMatcherFactory : IImageMatcherFactory
{
	private readonly string _archivePath;
	private readonly string _actualUsedTransformPath;

	public BriviNorFileOpenDialogImageMatcherFactory(string archivePath, string actualUsedTransformPath)
	{
		_archivePath = archivePath;
		_actualUsedTransformPath = actualUsedTransformPath;
	}

	/// <summary>
	/// Returns null if the user cancels either dialog, and the transform dialog opens only after an
	/// archive is chosen. The dialogs are owned by the main window when a WPF application is
	/// running.
	/// </summary>
	public static BriviNorFileOpenDialogImageMatcherFactory? DisplayDialog()
	{
		Microsoft.Win32.OpenFileDialog archiveDialog = new Microsoft.Win32.OpenFileDialog();
		archiveDialog.Title = ConfigBase.Translation["ImageMatcherHelper.OpenFileDialogTitle.IOScannerArchive"];
		archiveDialog.Filter = "All Supported|*.zip;*.niri|Archive (*.zip)|*.zip|NIRI archive (*.niri)|*.niri";
		System.Windows.Window? mainWindow = System.Windows.Application.Current?.MainWindow;
		if (archiveDialog.ShowDialog(mainWindow) != true)
		{
			return null;
		}
		Microsoft.Win32.OpenFileDialog transformDialog = new Microsoft.Win32.OpenFileDialog();
		transformDialog.Title = ConfigBase.Translation["ImageMatcherHelper.OpenFileDialogTitle.ActualUsedTransform"];
		transformDialog.Filter = "All Supported|*.matrix4;*.xml;*.zip|Matrix (*.matrix4)|*.matrix4|briviNor Export (*.xml)|*.xml|briviNor Export (*.zip)|*.zip";
		if (transformDialog.ShowDialog(mainWindow) != true)
		{
			return null;
		}
		return new BriviNorFileOpenDialogImageMatcherFactory(archiveDialog.FileName, transformDialog.FileName);
	}

	public IImageMatcherModule CreateModule(IJaw jaw, Matrix4 additionalMeshTransform)
	{
		(Func<string, Stream>, JObject) tuple = ScanDataLoader.ReadDataArchive(_archivePath);
		Func<string, Stream> fileLoader = tuple.Item1;
		JObject metadata = tuple.Item2;
		// The transform is read from disk again on every call and is not cached.
		Matrix4 matrix = LoadActualUsedTransform();
		// The loader receives the inverse of this combined product, so the caller's mesh transform
		// is folded in before the inversion.
		matrix *= additionalMeshTransform;
		// The order-id source is pointed at the directory that contains the archive, not at the
		// archive itself.
		return new BriviNorImageMatcherModule(jaw, this, new ScanDataLoader(metadata, matrix.Inverse(), fileLoader, new AnonymizedCaseInfoJsonOrderIdSource(Directory.GetParent(_archivePath))));
	}

	public bool IsDataAvailable(IJaw jaw, ImageMatcherAvailabilityCheckDepth depth)
	{
		// A depth value outside the two handled cases throws instead of reporting that data is
		// unavailable.
		bool result = depth switch
		{
			ImageMatcherAvailabilityCheckDepth.CheckMetadataExistence => DoesMetadataExist(), 
			ImageMatcherAvailabilityCheckDepth.CheckMetadataReadability => IsMetadataReadable(), 
			_ => throw new ArgumentOutOfRangeException("depth", depth, null), 
		};
		return result;
	}

	public string DescribeDataLocation(IJaw jaw)
	{
		return "NIRI: " + _archivePath + "\nTransform: " + _actualUsedTransformPath;
	}

	public void CopyData(IJaw jaw, IImageMatcherFactoryDataCopyTarget target)
	{
		ScanDataLoader.CopyProjectFiles(_archivePath, _actualUsedTransformPath, target);
	}

	/// <summary>
	/// The archive must be an existing file. The transform path is optional: null or empty passes,
	/// but a non-empty path must name an existing file or directory, because the finder can return
	/// an export folder.
	/// </summary>
	private bool DoesMetadataExist()
	{
		if (_archivePath.IsNullOrEmpty())
		{
			return false;
		}
		if (!File.Exists(_archivePath))
		{
			return false;
		}
		if (_actualUsedTransformPath.IsNotNullNorEmpty() && !File.Exists(_actualUsedTransformPath) && !Directory.Exists(_actualUsedTransformPath))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Performs a full load and throws the results away. Only InvalidFileException turns into
	/// false, and any other exception reaches the caller.
	/// </summary>
	private bool IsMetadataReadable()
	{
		try
		{
			(Func<string, Stream>, JObject) tuple = ScanDataLoader.ReadDataArchive(_archivePath);
			Func<string, Stream> fileLoader = tuple.Item1;
			JObject metadata = tuple.Item2;
			LoadActualUsedTransform();
			return fileLoader != null && metadata != null;
		}
		catch (InvalidFileException)
		{
			return false;
		}
	}

	/// <summary>
	/// A null or empty path gives the identity matrix, so an archive can be used without a
	/// transform.
	/// </summary>
	private Matrix4 LoadActualUsedTransform()
	{
		if (!_actualUsedTransformPath.IsNotNullNorEmpty())
		{
			return Matrix4.Identity;
		}
		return ScanDataLoader.OpenJsonCoordinatesToMeshCoordinatesFile(_actualUsedTransformPath);
	}
}
