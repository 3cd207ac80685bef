using System.Drawing;

namespace EvreNor.Scanning.Metadata._2D.Common;

/// <summary>
/// One scanner camera image: where it is read from, its kind, and the image itself (read on first
/// use).
/// </summary>
public partial record ImageInfo(string FileUrl, ScannerCameraImageType ImageType, bool LazyLoad, bool IsInfrared, Size DesiredSize, Func<string, Stream> FileLoader) : IDisposable
{
    private readonly object _lock = new object();
    private Bitmap _bitmap;
    private bool _loaded;

    public string Path => FileUrl;

    /// <summary>
    /// The image at DesiredSize (its own size when empty); near-infrared images are gray. Null when
    /// there is no file to read.
    /// </summary>
    public Bitmap Bitmap
    {
        get
        {
            EnsureLoaded();
            return _bitmap;
        }
    }

    public Size ImageSize => Bitmap?.Size ?? Size.Empty;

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
            using var original = new Bitmap(stream);
            var size = DesiredSize.IsEmpty ? original.Size : DesiredSize;
            var bitmap = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(bitmap))
            {
                if (IsInfrared)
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
    }

    public void Dispose()
    {
        lock (_lock)
        {
            _bitmap?.Dispose();
            _bitmap = null;
            _loaded = false;
        }
    }

    /// <summary>
    /// Images are the same when they come from the same file, so loading never changes equality.
    /// </summary>
    public virtual bool Equals(ImageInfo other) => other is not null && string.Equals(FileUrl, other.FileUrl, StringComparison.Ordinal) && ImageType == other.ImageType;

    public override int GetHashCode() => ((FileUrl?.GetHashCode() ?? 0) * 397) ^ ImageType.GetHashCode();
}
