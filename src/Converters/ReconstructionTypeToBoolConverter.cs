/*
 * Converts between a ReconstructionType value and a bool, for an option named by a string
 * parameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EvreNor.Converters;

    public class ReconstructionTypeToBoolConverter : IValueConverter
    {
        private object? _lastValue;
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo? culture)
        {
            // The comparison is by name. If parsing fails, result holds the enum's default, so the
            // output tells whether value has that default's name.
            Enum.TryParse((string)parameter!, out ReconstructionType result);
            return result.ToString().Equals(value!.ToString());
        }

        /// <summary>
        /// False leaves the source unchanged through Binding.DoNothing. True returns the parsed
        /// member, or BLR_M when the parameter does not parse.
        /// </summary>
        public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture) => !(bool)
            value! ? Binding.DoNothing : Enum.TryParse(
            (string)parameter!, out ReconstructionType result)
            ? (_lastValue = result)
            : ReconstructionType.BLR_M;
    }
