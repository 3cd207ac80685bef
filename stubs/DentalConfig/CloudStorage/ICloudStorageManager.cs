// Stand-in for the maker's DentalConfig assembly, type DentalConfig.CloudStorage.ICloudStorageManager.
namespace DentalConfig.CloudStorage;

public partial interface ICloudStorageManager
{
    // Sets up the transfer services the settings switch on; runs once the services are built, before ChooseTransferService.
    void Initialize();

    ICloudStorageTransferService ChooseTransferService(string importedOrderId);
}
