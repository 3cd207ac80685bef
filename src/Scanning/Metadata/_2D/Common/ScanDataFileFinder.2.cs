/*
 * Finds scan data for a jaw by deriving candidate project names from its project directory path
 * and passing them, with the configured search directories, to BrivinorScanDataFileFinder. Each
 * public factory call runs the search again, so results follow the file system at call time.
 * SearchDirectory expands environment variables, resolves relative paths against the project
 * directory, and lists subdirectories down to a depth limit.
 */
using DentalBaseDotNet;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI;
using DentalGUIHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;

namespace EvreNor.Scanning.Metadata._2D.Common
{
	public class ScanDataFileFinder : IImageMatcherFactory
	{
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
			/// Throws ArgumentException for a null jaw. A relative path such as "..\Scans" with
			/// project directory C:\P\Case resolves to C:\P\Scans.
			/// </summary>
			public string GetFullPath(IJaw jaw)
			{
				if (jaw == null)
				{
					throw new ArgumentException($"{nameof(jaw)} is null");
				}

				string path = Environment.ExpandEnvironmentVariables(_path);
				if (!Path.IsPathRooted(path))
				{
					return Path.GetFullPath(Path.Combine(jaw.ProjectDir, path));
				}

				return path;
			}

			public bool IsSamePath(string path)
			{
				// Compares the raw strings first and then the expanded forms, so "%TEMP%" also
				// matches its expanded path; both comparisons are case-sensitive.
				return _path == path || Environment.ExpandEnvironmentVariables(_path) == Environment.ExpandEnvironmentVariables(path);
			}

			public IEnumerable<string> EnumerateDirectoryTree(IJaw jaw)
			{
				return EnumerateDirectoriesRecursive(GetFullPath(jaw), _maxRecursionDepth);
			}

			/// <summary>
			/// Yields a directory before its descendants, depth first. Depth 0 yields only the
			/// root, depth 1 adds its direct children, and a missing directory yields nothing.
			/// </summary>
			private static IEnumerable<string> EnumerateDirectoriesRecursive(string path, int maxRecursionDepth)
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

				IEnumerable<string> recursed;
				// If starting the child listing fails with a path-length or access error, that
				// subtree counts as empty while the root is still yielded.
				try
				{
					recursed = Directory.EnumerateDirectories(path)
						.SelectMany(childPath => EnumerateDirectoriesRecursive(childPath, maxRecursionDepth - 1));
				}
				catch (Exception e) when (e is PathTooLongException || e is SecurityException || e is UnauthorizedAccessException)
				{
					recursed = Enumerable.Empty<string>();
				}
				foreach (var directory in recursed)
				{
					yield return directory;
				}
			}
		}

		public List<SearchDirectory> AdditionalSearchPaths { get; }

		public int ProjectFileDirectoryTraversalLimit { get; }

		public ScanDataFileFinder(int projectFileDirectoryTraversalLimit)
			: this(new List<SearchDirectory>(), projectFileDirectoryTraversalLimit)
		{
		}

		public ScanDataFileFinder(IEnumerable<SearchDirectory> additionalSearchPaths, int projectFileDirectoryTraversalLimit)
		{
			// Copies the given directories into a new list, so later changes to the passed
			// sequence have no effect here.
			AdditionalSearchPaths = additionalSearchPaths.ToList();
			ProjectFileDirectoryTraversalLimit = projectFileDirectoryTraversalLimit;
		}

		public void AddSearchDirectory(SearchDirectory directory)
		{
			AdditionalSearchPaths.Add(directory);
		}

		public void RemoveSearchDirectory(string directory)
		{
			// Removes every entry that IsSamePath matches, not only the first.
			AdditionalSearchPaths.RemoveAll(searchDirectory => searchDirectory.IsSamePath(directory));
		}

		public IImageMatcherModule CreateModule(IJaw jaw, Matrix4 additionalMeshTransform)
		{
			return FindScanData(jaw)?.CreateModule(jaw, additionalMeshTransform);
		}

		public BriviNorFileOpenDialogImageMatcherFactory CreateImageMatcherFactory(IJaw jaw)
		{
			// Null when nothing is found or the found factory is of another type.
			return FindScanData(jaw) as BriviNorFileOpenDialogImageMatcherFactory;
		}

		public bool IsDataAvailable(IJaw jaw, ImageMatcherAvailabilityCheckDepth depth)
		{
			var factory = FindScanData(jaw);
			return factory != null && factory.IsDataAvailable(jaw, depth);
		}

		public string DescribeDataLocation(IJaw jaw)
		{
			// Empty string when no scan data is found.
			return FindScanData(jaw)?.DescribeDataLocation(jaw) ?? string.Empty;
		}

		private IImageMatcherFactory FindScanData(IJaw jaw)
		{
			return jaw != null ? FindScanData(jaw, GetPossibleProjectNames(jaw), AdditionalSearchPaths) : null;
		}

		private static IImageMatcherFactory FindScanData(
			IJaw jaw,
			IReadOnlyCollection<string> possibleProjectNames,
			IReadOnlyCollection<SearchDirectory> searchDirectories)
		{
			return BrivinorScanDataFileFinder.FindScanData(jaw, possibleProjectNames, searchDirectories);
		}

		/// <summary>
		/// Strips the root, splits on the separator, reverses, and keeps the innermost names up to
		/// the limit. C:\Data\Cases\Upper with limit 2 gives "Upper", "Cases". A trailing separator
		/// puts an empty name first.
		/// </summary>
		private List<string> GetPossibleProjectNames(IJaw jaw)
		{
			var path = jaw.ProjectDir;

			var pathParts = path.Remove(0, Path.GetPathRoot(path).Length)
				.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.None)
				.Reverse();

			return pathParts.Take(ProjectFileDirectoryTraversalLimit).ToList();
		}
	}
}
