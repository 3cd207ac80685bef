/*
 * Builds a Newtonsoft serializer that knows the three string-to-value converters, and supplies
 * default matrices parsed from application settings.
 */
using EvreNor.Scanning.Metadata._2D.Common;
using Newtonsoft.Json;


namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;

public static class BriviNorJsonSerializerUtils
{
    public static JsonSerializer CreateJsonSerializer()
    {
        // A new serializer is made on each call, so converter lists are not shared between
        // callers.
        var serializer = new JsonSerializer();
        serializer.Converters.Add(new BriviNorJsonListOfDoubleConverter());
        serializer.Converters.Add(new BriviNorJsonFlattenedMatrix4Converter());
        serializer.Converters.Add(new BriviNorJsonCameraToPixelMatrixConverter());
        return serializer;
    }

    /// <summary>
    /// Expression-bodied, so every access re-reads the setting and parses it again; parser
    /// exceptions propagate unwrapped.
    /// </summary>
    public static BriviNorJsonCameraToPixelMatrix DefaultCameraToPixelMatrix => new()
    {
        Value = ImportConversionHelper.ToCameraToPixelMatrixFromFlattened(DentalConfig.Config.ApplicationSettings.ScanDataAdditionalImageViewerBriviNorDefaultCameraToPixelMatrix)
    };

    public static BriviNorJsonFlattenedMatrix4 DefaultScanToCamTxMatrix => new()
    {
        Value = ImportConversionHelper.ToMatrix4FromFlattened(DentalConfig.Config.ApplicationSettings.ScanDataAdditionalImageViewerBriviNorDefaultScanToCamTxMatrix)
    };
}
