/*
 * Picks the transfer service for an order. Initialize creates the ScanImport01 service only when
 * both the general cloud-storage setting and the ScanImport01 setting are on. Until Initialize has
 * run, ChooseTransferService returns null for every order.
 */
using DentalConfig.CloudStorage;
using EvreNor.briviNor;

namespace EvreNor.Services;

public class CloudStorageManager : ICloudStorageManager
{
    private readonly ICloudStorageUploadRequestFileCollector _fileCollector;

    /// <summary>
    /// Stays null if either feature setting was off during Initialize.
    /// </summary>
    private UploadRequestBasedCloudStorageTransferService? _scanImport01CloudStorageManager;

    public CloudStorageManager(ICloudStorageUploadRequestFileCollector fileCollector)
    {
        _fileCollector = fileCollector;
    }

    public void Initialize()
    {
        if (!Config.ApplicationSettings.CloudStorageFeatureEnabled)
            return;

        if (Config.ApplicationSettings.ScanImport01CloudStorageFeatureEnabled)
            _scanImport01CloudStorageManager = new ScanImport01CloudStorageTransferService(_fileCollector);
    }

    /// <summary>
    /// Returns the ScanImport01 service, which may be null, for ids that IsiTeroOrder accepts, and
    /// null for every other id.
    /// </summary>
    public ICloudStorageTransferService? ChooseTransferService(string? importedOrderId)
    {
        if (briviNorIntegrationConfiguration.IsiTeroOrder(importedOrderId))
            return _scanImport01CloudStorageManager;
            
        return null;
    }
}
