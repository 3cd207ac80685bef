// Stand-in for the maker's DentalConfig assembly: extension methods of DentalConfig.TypeExtensions.
using System.Globalization;
using System.Reflection;

namespace DentalConfig.TypeExtensions;

public static partial class TypeExtensionMethods
{
    // Indexers and properties without a public setter are not part of a stored entry.
    public static bool IsNotSettable(this PropertyInfo property)
        => property == null || !property.CanWrite || property.GetSetMethod() == null || property.GetIndexParameters().Length > 0;

    // Rounded to the given number of decimals, trailing zeros dropped, current culture.
    public static string ToStringRoundDecimals(this double value, int decimals)
        => Math.Round(value, decimals, MidpointRounding.AwayFromZero).ToString("0." + new string('#', Math.Max(0, decimals)), CultureInfo.CurrentCulture);

    // An int read from storage as an enum value.
    public static TEnum Cast<TEnum>(this int value) where TEnum : struct, Enum => (TEnum)Enum.ToObject(typeof(TEnum), value);
}
