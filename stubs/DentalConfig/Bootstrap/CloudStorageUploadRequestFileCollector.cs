// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Bootstrap.CloudStorageUploadRequestFileCollector.
namespace DentalConfig.Bootstrap;

public partial class CloudStorageUploadRequestFileCollector
{
}
