/*
 * Locates scan data for a jaw and forwards the image matcher factory calls to whatever factory is
 * found. Candidate project names come from the last directories of the jaw's project path, nearest
 * first, up to a set limit. They are searched together with a configurable list of extra
 * directories, and those directories expand environment variables and resolve relative paths
 * against the project directory. Each forwarding method searches again on every call, and when
 * nothing is found it returns null, false, an empty string or does nothing.
 */
using DentalBaseDotNet;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;

namespace EvreNor.Scanning.Metadata._2D.Common
{
    /// <summary>
    /// Helper class to find scan data for a jaw
    /// </summary>
    public class ScanDataFileFinder : IImageMatcherFactory
    {
        /// <summary>
        /// One extra search root, stored unexpanded, with a limit on how many levels of
        /// subdirectories are walked below it.
        /// </summary>
        public class SearchDirectory
        {
            private string _path { get; }
            private readonly int _maxRecursionDepth;

            public SearchDirectory(string path, int maxRecursionDepth)
            {
                _path = path;
                _maxRecursionDepth = maxRecursionDepth;
            }

            /// <summary>
            /// Get the full path, expanding when it's relative and resolve environment variables.
            /// </summary>
            public string GetFullPath(IJaw jaw)
            {
                // An ArgumentException is thrown because a relative path cannot be resolved
                // without the jaw's project directory.
                if (jaw == null)
                {
                    throw new ArgumentException("jaw is null");
                }

                var expandedPath = Environment.ExpandEnvironmentVariables(_path);

                // Relative paths are resolved against the jaw's project directory; for example,
                // "scans" becomes ProjectDir\scans.
                if (!Path.IsPathRooted(expandedPath))
                {
                    return Path.GetFullPath(Path.Combine(jaw.ProjectDir, expandedPath));
                }

                return expandedPath;
            }

            public bool IsSamePath(string path)
            {
                // Compares both the raw strings and the environment-expanded strings with exact,
                // case-sensitive string equality.
                return _path == path || Environment.ExpandEnvironmentVariables(_path) == Environment.ExpandEnvironmentVariables(path);
            }

            public IEnumerable<string> EnumerateDirectoryTree(IJaw jaw)
            {
                return EnumerateDirectoriesRecursive(GetFullPath(jaw), _maxRecursionDepth);
            }

            /// <summary>
            /// A lazy depth-first walk that yields each directory before its children. Depth 0
            /// yields only the root, and depth 1 adds its immediate children. A path that does not
            /// exist yields nothing.
            /// </summary>
            private static IEnumerable<string> EnumerateDirectoriesRecursive(
                string path,
                int maxRecursionDepth
            )
            {
                if (!Directory.Exists(path))
                {
                    yield break;
                }

                yield return path;

                if (maxRecursionDepth <= 0)
                {
                    yield break;
                }

                IEnumerable<string> allSubdirectories;
                try
                {
                    allSubdirectories = Directory.EnumerateDirectories(path).SelectMany(childPath => EnumerateDirectoriesRecursive(childPath, maxRecursionDepth - 1));
                }
                catch (Exception ex) when (
                    ex is PathTooLongException
                    || ex is SecurityException
                    || ex is UnauthorizedAccessException
                )
                {
                    // Just ignore a directory we cannot read.
                    allSubdirectories = Enumerable.Empty<string>();
                }

                foreach (var subdirectory in allSubdirectories)
                {
                    yield return subdirectory;
                }
            }
        }

        public List<SearchDirectory> AdditionalSearchPaths { get; }
        public int ProjectFileDirectoryTraversalLimit { get; }

        public ScanDataFileFinder(
            int projectFileDirectoryTraversalLimit
        ) : this(
            new List<SearchDirectory>(),
            projectFileDirectoryTraversalLimit
        )
        { }

        public ScanDataFileFinder(
            IEnumerable<SearchDirectory> additionalSearchPaths,
            int projectFileDirectoryTraversalLimit
        )
        {
            // The given paths are copied into a new list, so later Add and Remove calls do not
            // change the caller's collection.
            this.AdditionalSearchPaths = additionalSearchPaths.ToList();
            this.ProjectFileDirectoryTraversalLimit = projectFileDirectoryTraversalLimit;
        }

        public void AddSearchDirectory(SearchDirectory directory)
        {
            AdditionalSearchPaths.Add(directory);
        }

        public void RemoveSearchDirectory(string directory)
        {
            // Removes every entry that matches either before or after environment expansion, not
            // only the first match.
            AdditionalSearchPaths.RemoveAll((SearchDirectory searchDirectory) => { return searchDirectory.IsSamePath(directory); });
        }

        public IImageMatcherModule CreateModule(IJaw jaw, Matrix4 additionalMeshTransform)
        {
            // Returns null when no scan data is found for the jaw.
            return FindScanData(jaw)?.CreateModule(jaw, additionalMeshTransform);
        }

        public bool IsDataAvailable(IJaw jaw, ImageMatcherAvailabilityCheckDepth depth)
        {
            var factory = FindScanData(jaw);

            return factory != null && factory.IsDataAvailable(jaw, depth);
        }

        public string DescribeDataLocation(IJaw jaw)
        {
            return FindScanData(jaw)?.DescribeDataLocation(jaw) ?? string.Empty;
        }

        public void CopyData(IJaw jaw, IImageMatcherFactoryDataCopyTarget target)
        {
            FindScanData(jaw)?.CopyData(jaw, target);
        }

        /// <summary>
        /// Provides data about the image cutting module.
        /// </summary>
        private IImageMatcherFactory FindScanData(IJaw jaw)
        {
            // A null jaw means no search at all, and every caller then takes its empty result
            // path.
            return jaw == null ? null : FindScanData(jaw, GetPossibleProjectNames(jaw), AdditionalSearchPaths);
        }

        private static IImageMatcherFactory FindScanData(
            IJaw jaw,
            IReadOnlyCollection<string> possibleProjectNames,
            IReadOnlyCollection<SearchDirectory> searchDirectories
        )
        {
            // Only the briviNor finder is consulted.
            return BrivinorScanDataFileFinder.FindScanData(jaw, possibleProjectNames, searchDirectories);
        }

        private List<string> GetPossibleProjectNames(IJaw jaw)
        {
            var projectDir = jaw.ProjectDir;
            // Removes the drive or root prefix so that the root itself never becomes a candidate
            // name.
            var pathWithoutRoot = projectDir.Remove(0, Path.GetPathRoot(projectDir).Length);
            var possibleDirNames =
                pathWithoutRoot.Split(new[] { Path.DirectorySeparatorChar })
                .Reverse();

            // For example, a ProjectDir of C:\data\cases\p17 with a limit of 2 gives [p17, cases].
            // A trailing separator adds an empty string as the first candidate.
            return possibleDirNames.Take(ProjectFileDirectoryTraversalLimit).ToList();
        }
    }
}
