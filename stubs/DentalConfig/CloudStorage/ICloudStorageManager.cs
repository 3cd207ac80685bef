// Stand-in for the maker's DentalConfig assembly, type DentalConfig.CloudStorage.ICloudStorageManager.
namespace DentalConfig.CloudStorage;

public partial interface ICloudStorageManager
{
    ICloudStorageTransferService ChooseTransferService(string importedOrderId);
}
