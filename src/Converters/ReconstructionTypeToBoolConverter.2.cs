using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EvreNor.Converters
{
    public class ReconstructionTypeToBoolConverter : IValueConverter
    {
        private object _lastValue;

        /// <summary>
        /// The parameter must be a string naming a ReconstructionType. If parsing fails, val keeps
        /// its default value and the comparison runs against that. A null value throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Enum.TryParse((string)parameter, out ReconstructionType val);

            return val.ToString().Equals(value.ToString());
        }

        /// <summary>
        /// Convert an expanded Boolean back into a reconstruction type
        /// </summary>
        /// <param name="value">The expanded boolean</param>
        /// <param name="targetType">Not used</param>
        /// <param name="parameter">The parameter string as part of the binding</param>
        /// <param name="culture">Not used</param>
        /// <returns>Readable value</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An unchecked state leaves the source unchanged, so only the control that becomes
            // true writes its enum value, as with radio buttons.
            if (!(bool)value) return Binding.DoNothing;

            bool convertible = Enum.TryParse((string)parameter, out ReconstructionType val);

            if (convertible)
            {
                // Written only here and never read in this class.
                _lastValue = val;
            }

            // A parameter that cannot be parsed maps to Normal instead of failing.
            return convertible ? val : ReconstructionType.Normal;
        }
    }
}
