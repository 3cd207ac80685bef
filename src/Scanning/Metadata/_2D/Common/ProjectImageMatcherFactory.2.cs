/*
 * Builds a matcher module from scan data in the jaw's project directory, checking the directory
 * structure through ScanDataLoader before loading. A null jaw yields no module and no data.
 */
using DentalBaseDotNet;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI;
using DentalGUIHelper;
using System;
using static DentalConfig.ErrorReporting;

namespace EvreNor.Scanning.Metadata._2D.Common
{
	public class ProjectImageMatcherFactory : IImageMatcherFactory
	{
		public IImageMatcherModule CreateModule(IJaw jaw, Matrix4 additionalMeshTransform)
		{
			if (jaw == null)
			{
				return null;
			}

			IImageMatcherModule imageMatcherModule = null;

			// The hourglass is shown for the length of the load and released even if loading
			// throws.
			using (var _ = new HourGlassHolder())
			{
				imageMatcherModule = TryLoadBriviNor2DImageMatcherForProject(jaw);
			}

			return imageMatcherModule;
		}

		public bool IsDataAvailable(IJaw jaw, ImageMatcherAvailabilityCheckDepth depth)
		{
			if (jaw == null)
			{
				return false;
			}

			try
			{
				// Only CheckMetadataExistence limits the check to file existence; any other depth
				// does the full structure check.
				return IsAnyMatcherAvailableForDirectory(jaw.ProjectDir, jaw.ProjectName, depth == ImageMatcherAvailabilityCheckDepth.CheckMetadataExistence);
			}
			catch (Exception e)
			{
				HandleException(e, true);
				// The exception is reported first and then still passed to the caller.
				throw;
			}
		}

		public string DescribeDataLocation(IJaw jaw)
		{
			return jaw.ProjectDir;
		}

		private static IImageMatcherModule TryLoadBriviNor2DImageMatcherForProject(IJaw jaw)
		{
			if (!ScanDataLoader.IsDirectoryStructureAvailable(jaw.ProjectDir, jaw.ProjectName, true))
			{
				return null;
			}

			return new BriviNorImageMatcherModule(jaw, ScanDataLoader.CreateFromProject(jaw));
		}

		public static bool IsAnyMatcherAvailableForDirectory(string projectDirectory, string projectName, bool checkOnlyFileExistence)
		{
			return ScanDataLoader.IsDirectoryStructureAvailable(projectDirectory, projectName, checkOnlyFileExistence);
		}
	}
}
