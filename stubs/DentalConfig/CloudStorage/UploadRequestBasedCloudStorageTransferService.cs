// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.CloudStorage.UploadRequestBasedCloudStorageTransferService.
namespace DentalConfig.CloudStorage;

public partial struct UploadRequestBasedCloudStorageTransferService
{
}
