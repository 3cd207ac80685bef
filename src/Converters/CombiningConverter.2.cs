/*
 * Chains two value converters for one-way bindings: Converter1 turns the bound value into a bool,
 * and Converter2 turns that result into the binding's target type.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EvreNor.Converters
{
    /// <summary>
    /// Allows to combine two converters.<br />
    /// Data -> Converter1 -> Bool -> Converter2 &lt;=&gt; Data
    /// </summary>
    public class CombiningConverter : IValueConverter
    {
        public IValueConverter Converter1
        {
            get;
            set;
        }

        public IValueConverter Converter2
        {
            get;
            set;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both converters must be set before the first conversion, or this throws. The same
            // parameter and culture go to each converter.
            object v1 = Converter1.Convert(value, typeof(bool), parameter, culture);
            return Converter2.Convert(v1, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
