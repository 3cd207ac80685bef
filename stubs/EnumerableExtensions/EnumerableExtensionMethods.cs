// Stand-in for the maker's EnumerableExtensions assembly: extension methods of the namespace EnumerableExtensions.
namespace EnumerableExtensions;

public static partial class EnumerableExtensionMethods
{
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        if (source == null || action == null)
            return;
        foreach (var item in source.ToList())
            action(item);
    }

    public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
    {
        if (source == null)
            return true;
        if (source is ICollection<T> collection)
            return collection.Count == 0;
        if (source is IReadOnlyCollection<T> readOnly)
            return readOnly.Count == 0;
        return !source.Any();
    }
}
