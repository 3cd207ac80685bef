/*
 * This one-way multi-binding converter returns true unless some bound value is the boolean false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EvreNor.Converters;

public class BooleanAndConverter : IMultiValueConverter
{
    public object Convert(object[]? values, Type targetType, object? parameter, CultureInfo culture)
    {
        // Entries that are not bool are skipped, so [true, "x"] gives true. An empty array also
        // gives true.
        foreach (object? val in values)
        {
            if (val is bool v && !v) return false;
        }
        return true;
    }

    public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException("BooleanAndConverter is a OneWay converter.");
    }
}
