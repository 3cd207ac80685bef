/*
 * Registers the cloud storage manager, upload request file collector, upload request factory and
 * storage service as singletons, so each interface resolves to one shared instance per container.
 */
using DentalConfig.Bootstrap;
using DentalConfig.CloudStorage;
using EvreNor.Services;
using Microsoft.Extensions.DependencyInjection;

namespace EvreNor.Bootstrap;

public class CloudStorageBootstrapModule : IBootstrapModule
{
    public void Bootstrap(IServiceCollection serviceRegistry)
    {
        serviceRegistry.AddSingleton<ICloudStorageManager, CloudStorageManager>();
        serviceRegistry.AddSingleton<ICloudStorageUploadRequestFileCollector, CloudStorageUploadRequestFileCollector>();
        serviceRegistry.AddSingleton<ICloudStorageUploadRequestFactory, CloudStorageUploadRequestFactory>();
        serviceRegistry.AddSingleton<ICloudStorageService, CloudStorageService>();
    }
}
