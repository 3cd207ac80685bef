// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Extensions.StringExtension.
namespace DentalConfig.Extensions;

public static partial class StringExtension
{
    public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

    public static bool IsNotNullNorEmpty(this string value) => !string.IsNullOrEmpty(value);
}
