using System.IO;
using DentalBaseDotNet;

namespace EvreNor.Scanning.Metadata._2D.Common;

/// <summary>
/// Creates, checks and copies image matcher data per jaw. Check IsDataAvailable before
/// CreateModule. Even at the deepest check depth a true result does not prove the files are intact
/// or their data valid, so CreateModule can still meet bad data. DescribeDataLocation is meant for
/// debugging output.
/// </summary>
public interface IImageMatcherFactory
{
    /// <summary>
    /// Uses the jaw parameter to initialize an image matcher module which can be queried by the
    /// system service.
    /// </summary>
    IImageMatcherModule CreateModule(
        IJaw jaw, Matrix4 additionalMeshTransform);

    /// <summary>
    /// Returns true if all the data required to create the module exists. Regardless of
    /// the check depth, this method will not do extensive checks on file integrity or validity
    /// of the data within those files.
    /// </summary>
    bool IsDataAvailable(IJaw jaw,
        ImageMatcherAvailabilityCheckDepth depth);

    /// <summary>
    /// As a debugging tool, this method retrieves the locations where data for the module 
    /// is stored. A typical implementation would return the paths on disk.
    /// </summary>
    string DescribeDataLocation(IJaw jaw);

    /// <summary>
    /// Enumerates all the relevant image matching data files associated with the jaw and
    /// copies them to the specified target.
    /// </summary>
    void CopyData(
        IJaw jaw,
        IImageMatcherFactoryDataCopyTarget target);
}

/// <summary>
/// Allows the factory to copy data that relates to image matching of a certain jaw.
/// </summary>
public interface IImageMatcherFactoryDataCopyTarget
{
    /// <summary>
    /// Asks the receiver to store a file. The relative file path is needed, because
    /// every factory needs to store specific files within subdirectories and this needs
    /// to be communicated to the receiver. The receiver bears the responsibility of
    /// creating the relative path if it doesn't exist.
    /// </summary>
    void ReceiveFile(FileInfo fileInfo, string relativeFilePath);
}
