// Stand-in for the maker's DentalConfig assembly, type DentalConfig.CloudStorage.UploadRequestBasedCloudStorageTransferService:
// writes each upload request, with the files collected for its project, as a JSON file into the local folder it is given (a setting names it);
// the uploading server is not rebuilt.
using Newtonsoft.Json;

namespace DentalConfig.CloudStorage;

public abstract partial class UploadRequestBasedCloudStorageTransferService : ICloudStorageTransferService
{
    private const string RequestFileExtension = ".uploadrequest.json";

    protected UploadRequestBasedCloudStorageTransferService(ICloudStorageUploadRequestFileCollector fileCollector, string providerName, string uploadRequestsPath)
    {
        FileCollector = fileCollector;
        ProviderName = providerName;
        UploadRequestsPath = uploadRequestsPath;
    }

    private ICloudStorageUploadRequestFileCollector FileCollector { get; }

    public string ProviderName { get; }

    private string UploadRequestsPath { get; }

    public virtual bool IsOrderEligibleForUpload(string importedOrderId) => !string.IsNullOrWhiteSpace(importedOrderId);

    public virtual string GetDisplayOrderId(string projectPath, string importedOrderId) => importedOrderId;

    public virtual OpResult RequestUpload(CloudStorageUploadRequest request)
    {
        try
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            if (string.IsNullOrWhiteSpace(UploadRequestsPath))
                throw new InvalidOperationException("No upload request folder is configured for " + ProviderName);
            Directory.CreateDirectory(UploadRequestsPath);
            var content = JsonConvert.SerializeObject(new
            {
                Provider = ProviderName,
                request.RequestUuid,
                request.ProjectGuid,
                request.ProjectName,
                request.ProjectDirectory,
                Files = FileCollector?.TakeFilesOfProject(request.ProjectName),
                CreatedUtc = DateTime.UtcNow,
            }, Formatting.Indented);
            var target = Path.Combine(UploadRequestsPath, request.RequestUuid.ToString("D") + RequestFileExtension);
            var temp = target + ".tmp";
            File.WriteAllText(temp, content);
            if (File.Exists(target))
                File.Delete(target);
            File.Move(temp, target);
            return OpResult.FromSuccess();
        }
        catch (Exception ex)
        {
            return OpResult.FromError(ex);
        }
    }
}
