// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.CloudStorage.CloudStorageUploadRequest.
namespace DentalConfig.CloudStorage;

public partial class CloudStorageUploadRequest
{
}
