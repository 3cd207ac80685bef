// Stand-in for the maker's welnodor assembly, type welnodor.TypeUtils.
using System.Linq.Expressions;

namespace welnodor;

// Names of members taken from expressions, e.g. GetPropertyName(() => x.Name) gives "Name".
public static partial class TypeUtils
{
    public static string GetPropertyName<T>(Expression<Func<T>> expression) => DentalConfig.GenericLibrary.TypeUtils.GetPropertyName(expression);
}
