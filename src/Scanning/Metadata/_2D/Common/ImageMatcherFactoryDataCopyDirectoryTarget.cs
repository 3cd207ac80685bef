/*
 * Copies each received file on disk into a target directory tree. The file's relative folder is
 * recreated under the target root before the copy.
 */
#nullable enable

using DentalConfig.Utils;

using System;
using System.IO;

namespace EvreNor.Scanning.Metadata._2D.Common
{
    public class ImageMatcherFactoryDataCopyDirectoryTarget : IImageMatcherFactoryDataCopyTarget
    {
        private readonly DirectoryInfo _targetDirectory;

        public ImageMatcherFactoryDataCopyDirectoryTarget(DirectoryInfo targetDirectory)
        {
            _targetDirectory = targetDirectory ?? throw new ArgumentNullException(nameof(targetDirectory));
        }

        public void ReceiveFile(FileInfo fileInfo, string relativeDirectory)
        {
            // A missing source fails here with its full path, before any folder is created.
            if (!fileInfo.Exists)
            {
                throw new InvalidOperationException("Trying to copy a non-existing file: " + fileInfo.FullName);
            }

            // For example, root out, relative folder a/b and file img.png give out/a/b/img.png.
            var targetFileInfo = new FileInfo(FileUtil.JoinPaths(_targetDirectory.FullName, relativeDirectory, fileInfo.Name));
            var targetDirectory = targetFileInfo.Directory;

            if (targetDirectory == null)
            {
                throw new InvalidOperationException("Unable to get directory of file target path: $" + targetFileInfo.FullName);
            }

            // Create also builds every missing parent folder, so nested relative paths work on the
            // first copy.
            if (!targetDirectory.Exists)
            {
                targetDirectory.Create();
            }

            // This CopyTo overload does not overwrite, so sending the same file twice to one
            // target throws an IOException.
            fileInfo.CopyTo(targetFileInfo.FullName);
        }
    }
}
