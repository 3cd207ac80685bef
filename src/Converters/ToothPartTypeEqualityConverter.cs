/*
 * Compares a ToothPartType with the member named by the string parameter. Going back, it writes
 * that member only when the bound bool is true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EvreNor.Converters;

public class ToothPartTypeEqualityConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // A parameter that does not parse gives false. Value is cast directly, so it must be a
        // ToothPartType.
        bool parsingResult = Enum.TryParse((string)parameter!, out ToothPartType convertedParameter);
        // Return true if the current value matches the converter parameter
        return parsingResult && convertedParameter == (ToothPartType)value!;
    }

    public object ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        // False means another option was chosen, so DoNothing leaves the source property
        // untouched. A parameter that does not parse has the same result below.
        if (!(bool)value!)
        {
            return Binding.DoNothing;
        }

        bool parsingResult = Enum.TryParse((string)parameter!, out ToothPartType convertedParameter);
        return parsingResult ? convertedParameter : Binding.DoNothing;
    }
}
