// Stand-in for the maker's DentalConfig assembly, type DentalConfig.CloudStorage.ICloudStorageUploadRequestFileCollector.
namespace DentalConfig.CloudStorage;

public partial interface ICloudStorageUploadRequestFileCollector
{
    void AddFilesToProject(string projectName, IEnumerable<string> files);
}
