// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.DentalScannerHelper.
namespace DentalConfig.Utils;

public static partial class DentalScannerHelper
{
    private const char ImportPrefixSeparator = ':';

    // Imported order IDs are stored as "<import source>:<order id>"; gives the order id and the import source (empty without one).
    public static string ParseImportedOrderIdWithoutImportPrefix(string importedOrderId, out string importPrefix)
    {
        importPrefix = "";
        if (string.IsNullOrEmpty(importedOrderId))
            return importedOrderId;
        var index = importedOrderId.IndexOf(ImportPrefixSeparator);
        if (index <= 0 || index == importedOrderId.Length - 1)
            return importedOrderId;
        importPrefix = importedOrderId.Substring(0, index);
        return importedOrderId.Substring(index + 1);
    }
}
