// Stand-in for the maker's DentalConfig assembly: extension methods of DentalConfig.Tasks for colours.
namespace DentalConfig.Tasks;

public static partial class ColorConversionExtensions
{
    public static System.Drawing.Color ToWinformsColor(this System.Windows.Media.Color color) => System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
}
