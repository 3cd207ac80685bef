/*
 * Chains two value converters one way: the output of Converter1 becomes the input of Converter2.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EvreNor.Converters;

    public class CombiningConverter : IValueConverter
    {
        public IValueConverter Converter1 { get; set; }
        public IValueConverter Converter2 { get; set; }

        public object Convert(object? value, Type targetType, object? parameter, CultureInfo? culture)
        {
            // Converter1 is always asked for bool, whatever the binding's target type, and
            // Converter2 then converts that result to the real target type. Both properties must
            // be set before the first conversion.
            object intermediateValue = Converter1.Convert(value, typeof(bool), parameter, culture);
            return Converter2.Convert(intermediateValue, targetType, parameter, culture);
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo? culture)
        {
            throw new NotSupportedException();
        }
    }
