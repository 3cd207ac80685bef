// One scanner camera image: where it is read from, its kind, and the image itself (loaded on first use when lazy).
using System.Drawing;
using System.Windows.Media.Imaging;

namespace EvreNor.Scanning.Metadata._2D.Common;

public partial record ImageInfo(string FileUrl, ScannerCameraImageType ImageType, bool LazyLoad, bool IsInfrared, Size DesiredSize, Func<string, Stream> FileLoader) : IDisposable
{
    private readonly object _lock = new object();
    private Bitmap _bitmap;
    private BitmapSource _imageSource;
    private bool _loaded;

    public string Path => FileUrl;

    // Near-infrared images are always shown gray.
    public bool LoadAsGray => IsInfrared;

    public Bitmap Bitmap
    {
        get
        {
            EnsureLoaded();
            return _bitmap;
        }
    }

    public BitmapSource ImageSource
    {
        get
        {
            EnsureLoaded();
            return _imageSource;
        }
    }

    // Loads at once unless lazy.
    public ImageInfo Initialize()
    {
        if (!LazyLoad)
            EnsureLoaded();
        return this;
    }

    private void EnsureLoaded()
    {
        lock (_lock)
        {
            if (_loaded)
                return;
            _loaded = true;
            if (FileLoader == null || string.IsNullOrEmpty(FileUrl))
                return;
            using var stream = FileLoader(FileUrl);
            if (stream == null)
                return;
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            bytes.Position = 0;
            using (var original = new Bitmap(bytes))
            {
                var size = DesiredSize.IsEmpty ? original.Size : DesiredSize;
                var bitmap = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (var g = Graphics.FromImage(bitmap))
                {
                    if (LoadAsGray)
                    {
                        var gray = new System.Drawing.Imaging.ColorMatrix(new[]
                        {
                            new[] { 0.299f, 0.299f, 0.299f, 0, 0 },
                            new[] { 0.587f, 0.587f, 0.587f, 0, 0 },
                            new[] { 0.114f, 0.114f, 0.114f, 0, 0 },
                            new[] { 0f, 0, 0, 1, 0 },
                            new[] { 0f, 0, 0, 0, 1 },
                        });
                        using var attributes = new System.Drawing.Imaging.ImageAttributes();
                        attributes.SetColorMatrix(gray);
                        g.DrawImage(original, new Rectangle(0, 0, size.Width, size.Height), 0, 0, original.Width, original.Height, GraphicsUnit.Pixel, attributes);
                    }
                    else
                    {
                        g.DrawImage(original, new Rectangle(0, 0, size.Width, size.Height));
                    }
                }
                _bitmap = bitmap;
            }
            bytes.Position = 0;
            var source = new BitmapImage();
            source.BeginInit();
            source.CacheOption = BitmapCacheOption.OnLoad;
            source.StreamSource = bytes;
            if (!DesiredSize.IsEmpty)
            {
                source.DecodePixelWidth = DesiredSize.Width;
                source.DecodePixelHeight = DesiredSize.Height;
            }
            source.EndInit();
            source.Freeze();
            _imageSource = LoadAsGray ? new FormatConvertedBitmap(source, System.Windows.Media.PixelFormats.Gray8, null, 0) : source;
            if (_imageSource.CanFreeze && !_imageSource.IsFrozen)
                _imageSource.Freeze();
        }
    }

    public void Dispose()
    {
        lock (_lock)
        {
            _bitmap?.Dispose();
            _bitmap = null;
            _imageSource = null;
            _loaded = false;
        }
    }

    // Images are the same when they come from the same file.
    public virtual bool Equals(ImageInfo other) => other is not null && string.Equals(FileUrl, other.FileUrl, StringComparison.Ordinal) && ImageType == other.ImageType;

    public override int GetHashCode() => ((FileUrl?.GetHashCode() ?? 0) * 397) ^ ImageType.GetHashCode();
}
