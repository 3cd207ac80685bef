/*
 * Maps an enum value to whether it equals the member named by the string parameter. Going back, it
 * maps to that named member.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EvreNor.Converters;

public class EnumToBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (parameter is not string enumString)
        {
            return DependencyProperty.UnsetValue;
        }

        // Values that are not defined members of their enum yield UnsetValue rather than false.
        if (!Enum.IsDefined(value.GetType(), value))
        {
            return DependencyProperty.UnsetValue;
        }

        // The parameter is parsed against the runtime type of value, so value Mode.A with
        // parameter "A" gives true. A name that is not a member makes Enum.Parse throw.
        return Enum.Parse(value.GetType(), enumString).Equals(value);
    }

    public object ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        if (parameter is not string enumString)
        {
            return DependencyProperty.UnsetValue;
        }

        // This ignores whether value is true or false and always returns the parsed member.
        return Enum.Parse(targetType, enumString);
    }
}
