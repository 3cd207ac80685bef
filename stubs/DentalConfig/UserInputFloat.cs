// Stand-in for the maker's DentalConfig assembly, type DentalConfig.UserInputFloat: formats numbers for display.
using System.Globalization;

namespace DentalConfig;

public partial class UserInputFloat
{
    // withUnits: the caller shows the text followed by its unit, which it appends itself (" mm", "°"), so no unit is added here.
    public static string ToString(double value, int decimalPrecision, bool addThousandsSeparatorIfPositiveAndGreaterThan4Digits = false, bool withUnits = false)
    {
        if (double.IsNaN(value) || double.IsInfinity(value))
            return value.ToString(CultureInfo.CurrentCulture);
        var decimals = Math.Max(0, Math.Min(15, decimalPrecision));
        var grouping = addThousandsSeparatorIfPositiveAndGreaterThan4Digits && value >= 10000;
        return value.ToString((grouping ? "N" : "F") + decimals.ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentCulture);
    }
}
