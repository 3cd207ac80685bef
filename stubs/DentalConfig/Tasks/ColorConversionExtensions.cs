// Part F. Stand-in for the maker's DentalConfig assembly: extension methods of DentalConfig.Tasks for colours.
namespace DentalConfig.Tasks;

public static partial class ColorConversionExtensions
{
    public static System.Drawing.Color ToWinformsColor(this System.Windows.Media.Color color) => System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);

    public static System.Windows.Media.Color ToWpfColor(this System.Drawing.Color color) => System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
}
