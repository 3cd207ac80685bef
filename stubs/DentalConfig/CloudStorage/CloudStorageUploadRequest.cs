// Stand-in for the maker's DentalConfig assembly, type DentalConfig.CloudStorage.CloudStorageUploadRequest: what an upload request names.
namespace DentalConfig.CloudStorage;

public partial class CloudStorageUploadRequest
{
    public string ProjectDirectory { get; set; }
    public string ProjectGuid { get; set; }
    public string ProjectName { get; set; }
    public Guid RequestUuid { get; set; }
}
