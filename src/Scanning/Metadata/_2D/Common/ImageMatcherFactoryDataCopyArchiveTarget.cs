/*
 * Writes each received file as a new entry in a zip archive that is already open, placing it under
 * a fixed sub-directory. The caller keeps ownership of the archive and must dispose it to finish
 * writing.
 */
#nullable enable

using DentalConfig.Utils;

using System;
using System.IO;
using System.IO.Compression;

namespace EvreNor.Scanning.Metadata._2D.Common
{
    public class ImageMatcherFactoryDataCopyArchiveTarget : IImageMatcherFactoryDataCopyTarget
    {
        private readonly ZipArchive _target;
        private readonly string _subDirectory;

        public ImageMatcherFactoryDataCopyArchiveTarget(ZipArchive target, string subDirectory)
        {
            _target = target;
            _subDirectory = subDirectory;
        }

        public void ReceiveFile(FileInfo fileInfo, string relativeFilePath)
        {
            // The entry name joins the sub-directory, the relative path and the file's own name,
            // so relativeFilePath names a folder and not the file. The entry stream is closed
            // before the archive can continue.
            using (var targetFile = _target.CreateEntry(FileUtil.JoinPaths(_subDirectory, relativeFilePath, fileInfo.Name)).Open())
            {
                using (var sourceFile = fileInfo.OpenRead())
                {
                    sourceFile.CopyTo(targetFile);
                }
            }
        }
    }
}
