// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.CloudStorage.ICloudStorageTransferService.
namespace DentalConfig.CloudStorage;

public partial interface ICloudStorageTransferService
{
}
