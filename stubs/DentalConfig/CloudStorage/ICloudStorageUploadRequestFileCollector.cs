// Stand-in for the maker's DentalConfig assembly, type DentalConfig.CloudStorage.ICloudStorageUploadRequestFileCollector.
namespace DentalConfig.CloudStorage;

public partial interface ICloudStorageUploadRequestFileCollector
{
    void AddFilesToProject(string projectName, IEnumerable<string> files);

    // The files collected for the project (none if nothing was collected); the collector forgets them.
    IReadOnlyCollection<string> TakeFilesOfProject(string projectName);
}
