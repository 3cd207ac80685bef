// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.EnumUtils.
namespace DentalConfig.Utils;

public static partial class EnumUtils
{
    // A defined value, or for [Flags] enums a combination of defined bits.
    private static bool IsValidEnumValue(Type enumType, long value)
    {
        if (enumType == null || !enumType.IsEnum)
            throw new ArgumentException("Not an enum type.", nameof(enumType));
        var underlying = Enum.GetUnderlyingType(enumType);
        var values = Enum.GetValues(enumType).Cast<object>().Select(v => Convert.ToInt64(Convert.ChangeType(v, underlying))).ToList();
        if (values.Contains(value))
            return true;
        if (!enumType.IsDefined(typeof(FlagsAttribute), false))
            return false;
        long all = values.Aggregate(0L, (a, v) => a | v);
        return (value & ~all) == 0;
    }

    public static bool IsValidEnumValue(Type enumType, int value) => IsValidEnumValue(enumType, (long)value);
}
