/*
 * Finds a NIRI scan archive and its matching export by trying each candidate project name in each
 * directory produced by the search directories for a jaw. It returns a factory for the first
 * directory and name pair where both files exist. The guards return null for a null jaw, an empty
 * project directory, no search directories, or a project path that resolves to a root with no
 * parent directory.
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
    public static IImageMatcherFactory FindScanData(IJaw jaw, IReadOnlyCollection<string> possibleProjectNames, IReadOnlyCollection<ScanDataFileFinder.SearchDirectory> searchDirectories)
    {
        if (jaw == null)
        {
            return null;
        }

        var projectFile = jaw.ProjectDir;
        if (projectFile.IsNullOrEmpty())
        {
            return null;
        }

        if (!searchDirectories.Any())
        {
            return null;
        }

        // For a root such as C:\, GetDirectoryName returns null, so the search stops here.
        if (Path.GetDirectoryName(Path.GetFullPath(projectFile)).IsNullOrEmpty())
        {
            return null;
        }

        // SelectMany is lazy, so the directory trees are walked only until the first match is
        // found.
        var possibleDirectories = searchDirectories.SelectMany(searchDirectory =>
            searchDirectory.EnumerateDirectoryTree(jaw));

        var projectFilesPathAndName = FindProjectFilesInDirectories(possibleProjectNames, possibleDirectories);
        if (projectFilesPathAndName == null)
        {
            return null;
        }

        return new BriviNorFileOpenDialogImageMatcherFactory(projectFilesPathAndName.Value.niriPath, projectFilesPathAndName.Value.brivinorExportPath, projectFilesPathAndName.Value.projectName);
    }

    /// <summary>
    /// Directory order takes priority over name order: with directories A and B and names p and q,
    /// the order tried is A/p, A/q, B/p, B/q.
    /// </summary>
    private static (string niriPath, string brivinorExportPath, string projectName)? FindProjectFilesInDirectories(IReadOnlyCollection<string> possibleProjectNames,
        IEnumerable<string> possibleDirectories)
    {
        foreach (var directory in possibleDirectories)
        {
            foreach (var projectName in possibleProjectNames)
            {
                var files = FindProjectFilesInDirectory(directory, projectName);
                if (files != null)
                {
                    return (files.Value.niriPath, files.Value.brivinorExportPath, projectName);
                }
            }
        }

        return null;
    }

    private static (string niriPath, string brivinorExportPath)? FindProjectFilesInDirectory(string directory, string projectName)
    {
        // A rooted name would make Path.Combine discard the directory, so it is rejected with an
        // exception.
        if (Path.IsPathRooted(projectName))
        {
            throw new ArgumentException("projectName must not be an absolute path: " + projectName);
        }

        var projectPath = Path.Combine(directory, projectName + ".niri");
        if (!File.Exists(projectPath))
        {
            return null;
        }

        // A .niri file without an export gives null, so the search moves on to the next pair.
        var briviNorExportPath = FindBriviNorExportPathInDirectory(directory, projectName);
        if (briviNorExportPath.IsNullOrEmpty())
        {
            return null;
        }

        return (projectPath, briviNorExportPath);
    }

    private static string FindBriviNorExportPathInDirectory(string directory, string projectName)
    {
        if (Path.IsPathRooted(projectName))
        {
            throw new ArgumentException("projectName must not be an absolute path: " + projectName);
        }

        // A zip export is preferred over a folder with the same name.
        var path = Path.Combine(directory, projectName + ".zip");
        if (File.Exists(path))
        {
            return path;
        }

        path = Path.Combine(directory, projectName);
        if (Directory.Exists(path))
        {
            return path;
        }

        // An empty string signals that no export was found, and FindProjectFilesInDirectory checks
        // for it.
        return string.Empty;
    }

    /// <summary>
    /// Returns the last path segment; for example, C:\scans\case12 gives case12.
    /// </summary>
    public static string GetProjectName(string projectDirectory)
    {
        if (projectDirectory.IsNullOrEmpty())
        {
            return string.Empty;
        }

        var directoryInfo = new DirectoryInfo(projectDirectory);
        return directoryInfo.Name;
    }
}
