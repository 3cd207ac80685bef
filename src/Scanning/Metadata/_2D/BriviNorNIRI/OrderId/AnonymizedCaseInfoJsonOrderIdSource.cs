/*
 * Finds an order id digest in JSON index files. The given path is either one file or a directory
 * searched with a configured file name pattern, and each candidate is parsed into nested contract
 * classes down to AnonymizedCaseInfo.HashedOrderID.Digest. Missing paths, unreadable files and
 * absent fields all yield null rather than an exception.
 */
using System.IO;
using Newtonsoft.Json;

using System.Runtime.Serialization;
using System.Text;
using DentalConfig;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.OrderId;

public class AnonymizedCaseInfoJsonOrderIdSource(FileSystemInfo path) : IOrderIdSource
{
    private readonly FileSystemInfo _path = path;

    public string? GetOrderId()
    {
        if (_path == null || !_path.Exists)
        {
            return null;
        }

        if (_path.Attributes.HasFlag(FileAttributes.Directory))
        {
            return TryFindInDirectory(new DirectoryInfo(_path.FullName));
        }

        return TryReadFromFile(new FileInfo(_path.FullName));
    }

    private static string? TryFindInDirectory(DirectoryInfo directory)
    {
        if (!directory.Exists)
        {
            return null;
        }

        // Select is lazy, so files are opened one at a time and the search stops at the first file
        // that yields a digest.
        return directory.EnumerateFiles(Config.ApplicationSettings.ScanCameraImages_briviNorImagesData_AnonymizedNiriAndItrJsonFileNameSearchPattern)
            .Select(TryReadFromFile)
            .FirstOrDefault(foundOrderId => foundOrderId is not null);
    }

    private static string? TryReadFromFile(FileInfo file)
    {
        if (!file.Exists)
        {
            return null;
        }

        try
        {
            using FileStream fileStream = file.OpenRead();
            using StreamReader streamReader = new(fileStream, Encoding.UTF8);
            var json = JsonConvert.DeserializeObject<AnonymizedNiriAndItrJsonIndexData>(streamReader.ReadToEnd());
            return json?.AnonymizedCaseInfo?.HashedOrderID?.Digest;
        }
        catch (Exception e)
        {
            // Errors are reported and swallowed, so one broken file in a directory does not stop
            // the search of later ones.
            ErrorReporting.HandleException(e, true);
            return null;
        }
    }

    /// <summary>
    /// Json.NET honors DataContract, so only DataMember properties are bound, using the names given
    /// there.
    /// </summary>
    [DataContract]
    private class AnonymizedNiriAndItrJsonIndexData
    {
        [DataMember(Name = "AnonymizedCaseInfo")]
        public AnonymizedCaseInfoData? AnonymizedCaseInfo { get; set; }
    }

    [DataContract]
    public class AnonymizedCaseInfoData
    {
        [DataMember(Name = "HashedOrderID")]
        public HashedOrderIdData? HashedOrderID { get; set; }
    }

    [DataContract]
    public class HashedOrderIdData
    {
        [DataMember(Name = "Digest")]
        public string? Digest { get; set; }
    }
}
