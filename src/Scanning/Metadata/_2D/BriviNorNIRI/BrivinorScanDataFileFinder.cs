/*
 * Searches configured directory trees for a project's .niri archive together with its export,
 * either a .zip file or a folder with the same base name. The first pair found becomes a factory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DentalConfig.Extensions;
using EvreNor.Scanning.Metadata._2D.Common;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI;

public class BrivinorScanDataFileFinder
{
	/// <summary>
	/// Returns null without searching when the jaw is null, its project directory is empty, there
	/// are no search directories, or the project directory's full path has no parent directory.
	/// </summary>
	public static IImageMatcherFactory? FindScanData(IJaw jaw, IReadOnlyCollection<string> possibleProjectNames, IReadOnlyCollection<ScanDataFileFinder.SearchDirectory> searchDirectories)
	{
		if (jaw == null)
		{
			return null;
		}
		string projectDir = jaw.ProjectDir;
		if (projectDir.IsNullOrEmpty())
		{
			return null;
		}
		if (!searchDirectories.Any())
		{
			return null;
		}
		if (Path.GetDirectoryName(Path.GetFullPath(projectDir)).IsNullOrEmpty())
		{
			return null;
		}
		// SelectMany is deferred, so a later search directory's tree is enumerated only if the
		// earlier ones yield no match.
		IEnumerable<string> possibleDirectories = searchDirectories.SelectMany((ScanDataFileFinder.SearchDirectory searchDirectory) => searchDirectory.EnumerateDirectoryTree(jaw));
		(string, string)? tuple = FindProjectFilesInDirectories(possibleProjectNames, possibleDirectories);
		if (!tuple.HasValue)
		{
			return null;
		}
		return new BriviNorFileOpenDialogImageMatcherFactory(tuple.Value.Item1, tuple.Value.Item2);
	}

	/// <summary>
	/// Directories form the outer loop, so every name is tried in one directory before the next
	/// directory is tried. Directory order therefore outranks name order.
	/// </summary>
	private static (string niriFilePath, string briviNorExportPath)? FindProjectFilesInDirectories(IReadOnlyCollection<string> possibleProjectNames, IEnumerable<string> possibleDirectories)
	{
		foreach (string possibleDirectory in possibleDirectories)
		{
			foreach (string possibleProjectName in possibleProjectNames)
			{
				(string, string)? tuple = FindProjectFilesInDirectory(possibleDirectory, possibleProjectName);
				if (tuple.HasValue)
				{
					return tuple;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Both files must be present. A .niri file with no export returns null, and the search moves
	/// on.
	/// </summary>
	private static (string niriFilePath, string briviNorExportPath)? FindProjectFilesInDirectory(string directory, string projectName)
	{
		// Rooted names are rejected because Path.Combine discards the directory when its second
		// argument is absolute.
		if (Path.IsPathRooted(projectName))
		{
			throw new ArgumentException("projectName must not be an absolute path: " + projectName);
		}
		string niriFilePath = Path.Combine(directory, projectName + ".niri");
		if (!File.Exists(niriFilePath))
		{
			return null;
		}
		string briviNorExportPath = FindBriviNorExportPathInDirectory(directory, projectName);
		if (briviNorExportPath.IsNullOrEmpty())
		{
			return null;
		}
		return (niriFilePath, briviNorExportPath);
	}

	private static string FindBriviNorExportPathInDirectory(string directory, string projectName)
	{
		if (Path.IsPathRooted(projectName))
		{
			throw new ArgumentException("projectName must not be an absolute path: " + projectName);
		}
		// A zip takes priority over a folder: if both A.zip and folder A exist, the zip is
		// returned.
		string zipPath = Path.Combine(directory, projectName + ".zip");
		if (File.Exists(zipPath))
		{
			return zipPath;
		}
		string folderPath = Path.Combine(directory, projectName);
		if (Directory.Exists(folderPath))
		{
			return folderPath;
		}
		// An empty string means no export was found, which the caller checks for.
		return string.Empty;
	}
}
