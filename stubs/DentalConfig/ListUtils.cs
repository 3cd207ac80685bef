// Stand-in for the maker's DentalConfig assembly, type DentalConfig.ListUtils.
namespace DentalConfig;

public static partial class ListUtils
{
    // All values of an enum in declaration (value) order.
    public static List<T> GetEnumValues<T>() where T : struct, Enum => Enum.GetValues(typeof(T)).Cast<T>().ToList();
}
