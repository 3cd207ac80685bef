/*
 * Cloud storage transfer service for scan-import orders, built with the ProvideriTero constant and
 * the upload-request path from application settings. It excludes the sample-case order from upload
 * and shows orders under their id without the ScanImport01@ prefix.
 */
using DentalConfig.CloudStorage;

namespace EvreNor.briviNor;

internal class ScanImport01CloudStorageTransferService(ICloudStorageUploadRequestFileCollector fileCollector)
    : UploadRequestBasedCloudStorageTransferService(
        fileCollector,
        Services.CloudStorageServiceConstants.ProvideriTero,
        Config.ApplicationSettings.ScanImport01CloudStorageUploadRequestsPathRooted
    )
{
    /// <summary>
    /// The comparison ignores case, so the sample-case id is excluded in any casing.
    /// </summary>
    public override bool IsOrderEligibleForUpload(string importedOrderId) =>
        !Services.CloudStorageServiceConstants.OrderIdSampleCaseiTero.Equals(importedOrderId, StringComparison.OrdinalIgnoreCase);

    public override string GetDisplayOrderId(string projectPath, string importedOrderId)
    {
        // Ids without the prefix are shown unchanged.
        if (briviNorIntegrationConfiguration.TryGetiTeroOrderId(importedOrderId, out var briviNorOrderId))
        {
            return briviNorOrderId;
        }

        return importedOrderId;
    }
}
