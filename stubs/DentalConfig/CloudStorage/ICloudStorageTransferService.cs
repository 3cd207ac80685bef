// Stand-in for the maker's DentalConfig assembly, type DentalConfig.CloudStorage.ICloudStorageTransferService.
namespace DentalConfig.CloudStorage;

public partial interface ICloudStorageTransferService
{
    string ProviderName { get; }
    bool IsOrderEligibleForUpload(string importedOrderId);
    string GetDisplayOrderId(string projectPath, string importedOrderId);
    OpResult RequestUpload(CloudStorageUploadRequest request);
}
