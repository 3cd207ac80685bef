// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Viewer+TouchScreenButton: renders a touch-screen button face (WPF); returns null where WPF is unavailable so callers use their fallback.
namespace DentalBaseDotNet;

public partial class Viewer
{
    public static class TouchScreenButton
    {
        public static System.Windows.Media.Imaging.BitmapSource GetRenderedButton(string topText, string bottomText, bool isActive, out System.Windows.Size sizeRenderedImage)
        {
            sizeRenderedImage = new System.Windows.Size(120, 60);
            try
            {
                var visual = new System.Windows.Media.DrawingVisual();
                using (var dc = visual.RenderOpen())
                {
                    var back = isActive ? System.Windows.Media.Brushes.SteelBlue : System.Windows.Media.Brushes.DimGray;
                    dc.DrawRoundedRectangle(back, new System.Windows.Media.Pen(System.Windows.Media.Brushes.White, 1), new System.Windows.Rect(0.5, 0.5, 119, 59), 6, 6);
                    var face = new System.Windows.Media.Typeface("Segoe UI");
                    double y = 6;
                    foreach (var (text, size) in new[] { (topText, 18.0), (bottomText, 12.0) })
                    {
                        if (string.IsNullOrEmpty(text)) continue;
                        var ft = new System.Windows.Media.FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, face, size, System.Windows.Media.Brushes.White, 1.0)
                        { MaxTextWidth = 112, TextAlignment = System.Windows.TextAlignment.Center, MaxLineCount = 1, Trimming = System.Windows.TextTrimming.CharacterEllipsis };
                        dc.DrawText(ft, new System.Windows.Point(4, y));
                        y += ft.Height + 2;
                    }
                }
                var bmp = new System.Windows.Media.Imaging.RenderTargetBitmap(120, 60, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                bmp.Render(visual);
                bmp.Freeze();
                return bmp;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
