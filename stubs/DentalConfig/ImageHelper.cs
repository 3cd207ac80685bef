// Stand-in for the maker's DentalConfig assembly, type DentalConfig.ImageHelper: conversions between WPF and System.Drawing images and byte arrays, and rendering a WPF element to a bitmap.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DentalConfig;

public partial class ImageHelper
{
    public static BitmapSource BitmapSourceFromStream(Stream stream)
    {
        var image = new BitmapImage();
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = stream;
        image.EndInit();
        return image;
    }

    public static System.Drawing.Bitmap BitmapWPFToBitmap(BitmapSource source)
    {
        if (source == null)
            return null;
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(source));
        using var ms = new MemoryStream();
        encoder.Save(ms);
        ms.Position = 0;
        using var loaded = new System.Drawing.Bitmap(ms);
        return new System.Drawing.Bitmap(loaded);
    }

    public static byte[] ImageToByteArray(System.Drawing.Image image)
    {
        if (image == null)
            return null;
        using var ms = new MemoryStream();
        image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
        return ms.ToArray();
    }

    public static System.Drawing.Image ByteArrayToImage(byte[] bytes)
    {
        if (bytes == null || bytes.Length == 0)
            return null;
        using var ms = new MemoryStream(bytes);
        using var loaded = System.Drawing.Image.FromStream(ms);
        return new System.Drawing.Bitmap(loaded);
    }

    // Lays the element out at its Width/Height (or the given pixel size) and renders it at 96 dpi; fillWhiteBackground paints white behind it.
    public static BitmapSource RenderFrameworkElement(FrameworkElement element, int? pixelWidth, int? pixelHeight, bool fillWhiteBackground)
    {
        if (element == null)
            return null;
        double width = pixelWidth ?? (double.IsNaN(element.Width) ? element.ActualWidth : element.Width);
        double height = pixelHeight ?? (double.IsNaN(element.Height) ? element.ActualHeight : element.Height);
        if (!(width >= 1) || !(height >= 1))
        {
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            width = Math.Max(1, element.DesiredSize.Width);
            height = Math.Max(1, element.DesiredSize.Height);
        }
        var size = new Size(width, height);
        element.Measure(size);
        element.Arrange(new Rect(size));
        element.UpdateLayout();
        var target = new RenderTargetBitmap((int)Math.Ceiling(width), (int)Math.Ceiling(height), 96, 96, PixelFormats.Pbgra32);
        if (fillWhiteBackground)
        {
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
                dc.DrawRectangle(Brushes.White, null, new Rect(size));
            target.Render(visual);
        }
        target.Render(element);
        if (target.CanFreeze)
            target.Freeze();
        return target;
    }
}
