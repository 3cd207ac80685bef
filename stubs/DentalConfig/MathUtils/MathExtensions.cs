// Stand-in for the maker's DentalConfig assembly, type DentalConfig.MathUtils.MathExtensions: numeric helpers and extension methods.
namespace DentalConfig.MathUtils;

public static partial class MathExtensions
{
    // Single precision epsilon used for "almost equal" checks on float data.
    public static double FEpsilon => 1e-6;
    private static double DEpsilon => 1e-12;

    public static bool IsAlmostZero(this double value, double epsilon) => Math.Abs(value) <= epsilon;
    public static bool IsAlmostZero(this double value) => IsAlmostZero(value, DEpsilon);
    public static double Lerp(double a, double b, double t) => a + (b - a) * t;
    public static double Clamp(this double value, double min, double max) => value < min ? min : value > max ? max : value;
}
