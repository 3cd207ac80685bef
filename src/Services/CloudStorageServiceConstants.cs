/*
 * Shared string constants naming a cloud-storage provider and a sample-case order id.
 */
namespace EvreNor.Services;

public class CloudStorageServiceConstants
{

    public static readonly string ProvideriTero = "briviNor";
    public static readonly string OrderIdSampleCaseiTero = "ScanImport01@SampleCase";
}
