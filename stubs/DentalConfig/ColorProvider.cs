// Stand-in for the maker's DentalConfig assembly, type DentalConfig.ColorProvider.
namespace DentalConfig;

public partial class ColorProvider
{
    // "#RRGGBB", or "#AARRGGBB" when the colour is not opaque.
    public static string GetColorHTML(System.Drawing.Color color)
        => color.A == 255 ? $"#{color.R:X2}{color.G:X2}{color.B:X2}" : $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
}
