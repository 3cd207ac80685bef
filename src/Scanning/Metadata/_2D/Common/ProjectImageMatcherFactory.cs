/*
 * Provides image matcher modules and data access for a jaw's scan project, delegating to
 * BriviNorNIRI.ScanDataLoader with the jaw's project directory and name. Loading first confirms
 * that the expected files exist. It then wraps the loader's data in a BriviNorImageMatcherModule
 * that refers back to this factory.
 */
#nullable enable

using DentalBaseDotNet;
using DentalConfig;

using System;

namespace EvreNor.Scanning.Metadata._2D.Common
{
    public class ProjectImageMatcherFactory : IImageMatcherFactory
    {
        public IImageMatcherModule? CreateModule(IJaw jaw, Matrix4 additionalMeshTransform)
        {
            // A null jaw yields no module rather than an error.
            if (jaw == null)
            {
                return null;
            }

            IImageMatcherModule? loaded = null;
            // The holder is disposed when loading ends, even if it throws.
            using (new DentalGUIHelper.HourGlassHolder())
            {
                loaded = TryLoadBriviNor2DImageMatcherForProject(jaw);
            } // end using HourGlassHolder

            return loaded;
        }

        public bool IsDataAvailable(IJaw jaw, ImageMatcherAvailabilityCheckDepth depth)
        {
            if (jaw == null)
            {
                return false;
            }

            try
            {
                // Only the CheckMetadataExistence depth limits the check to file existence; every
                // other depth asks for the fuller check.
                return IsAnyMatcherAvailableForDirectory(jaw.ProjectDir, jaw.ProjectName, checkOnlyFileExistence: depth == ImageMatcherAvailabilityCheckDepth.CheckMetadataExistence);
            }
            catch (Exception exception)
            {
                // The failure is shown to the user and then rethrown unchanged, so callers still
                // receive it.
                ErrorReporting.HandleException(exception, showUserMessage: true);
                throw;
            }
        }

        public string DescribeDataLocation(IJaw jaw)
        {
            return jaw.ProjectDir;
        }

        public void CopyData(IJaw jaw, IImageMatcherFactoryDataCopyTarget target)
        {
            BriviNorNIRI.ScanDataLoader.CopyProjectFiles(jaw, target);
        }

        private IImageMatcherModule? TryLoadBriviNor2DImageMatcherForProject(IJaw jaw)
        {
            // Only file existence is checked before loading. Null is returned when the structure
            // is missing.
            if (!BriviNorNIRI.ScanDataLoader.IsDirectoryStructureAvailable(jaw.ProjectDir, jaw.ProjectName, checkOnlyFileExistence: true))
            {
                return null;
            }

            return new BriviNorNIRI.BriviNorImageMatcherModule(jaw, this, BriviNorNIRI.ScanDataLoader.CreateFromProject(jaw));
        }

        /// <summary>
        /// Static, so a directory can be tested without a jaw; a null projectDirectory is passed
        /// through as is.
        /// </summary>
        public static bool IsAnyMatcherAvailableForDirectory(string? projectDirectory, string projectName, bool checkOnlyFileExistence)
        {
            return BriviNorNIRI.ScanDataLoader.IsDirectoryStructureAvailable(projectDirectory, projectName, checkOnlyFileExistence);
        }
    }
}
