// Stand-in for the maker's DentalConfig assembly, type DentalConfig.CommonNative.ApplicationSettings: settings shared with the native parts.
namespace DentalConfig.CommonNative;

public static partial class ApplicationSettings
{
    // Whether library entries show their supplier's info window when asked to.
    public static bool ShowSupplierInfoInfo { get; set; } = true;
}
