// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Conversions: unit conversions.
namespace DentalBaseDotNet;

public static partial class Conversions
{
    public static double DegToRad(double degrees) => degrees * Math.PI / 180.0;
    public static double RadToDeg(double radians) => radians * 180.0 / Math.PI;
}
