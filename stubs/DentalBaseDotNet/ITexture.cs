// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ITexture: a texture held as a bitmap copy (no GPU upload).
using System.Drawing;
using System.Drawing.Imaging;

namespace DentalBaseDotNet;

[Serializable]
public partial class ITexture : IDisposable
{
    private Bitmap _bitmap;

    private ITexture(Bitmap bitmap, bool useAlpha)
    {
        _bitmap = bitmap;
        UseAlpha = useAlpha;
    }

    public string Name { get; set; }
    private bool UseAlpha { get; }
    private bool GenerateMipmaps { get; set; }
    public bool SerializeTexture { get; set; } = true;
    private TextureFilterMode MinFilter { get; set; } = TextureFilterMode.Linear;
    private TextureFilterMode MagFilter { get; set; } = TextureFilterMode.Linear;
    private Viewer Viewer { get; set; }

    public bool IsNull => _bitmap == null;
    public int Width => _bitmap?.Width ?? 0;
    public int Height => _bitmap?.Height ?? 0;
    // 0 = no data, 1 = a single row, 2 = an image.
    public int Dimension => _bitmap == null ? 0 : (_bitmap.Height == 1 ? 1 : 2);

    public void SetFilterMode(TextureFilterMode minFilter, TextureFilterMode magFilter)
    {
        MinFilter = minFilter;
        MagFilter = magFilter;
    }

    // The texture keeps its own copy, so the caller may dispose the bitmap.
    public static ITexture CreateFromBitmap(Viewer viewer, Bitmap bitmap, bool useAlpha, bool generateMipmaps = false)
    {
        if (bitmap == null || bitmap.Width <= 0 || bitmap.Height <= 0) return null;
        return new ITexture(Copy(bitmap, useAlpha), useAlpha) { Viewer = viewer, GenerateMipmaps = generateMipmaps };
    }

    public static Bitmap SaveToBitmap(ITexture texture) => SaveToBitmap(texture, texture?.UseAlpha ?? false);
    public static Bitmap SaveToBitmap(ITexture texture, bool withAlpha) => texture?._bitmap == null ? null : Copy(texture._bitmap, withAlpha);
    public static Bitmap SaveToBitmap(Viewer viewer, ITexture texture, bool withAlpha) => SaveToBitmap(texture, withAlpha);

    private static Bitmap Copy(Bitmap source, bool withAlpha)
    {
        lock (source)
        {
            var copy = new Bitmap(source.Width, source.Height, withAlpha ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb);
            using var g = Graphics.FromImage(copy);
            g.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height));
            return copy;
        }
    }

    public void Dispose()
    {
        _bitmap?.Dispose();
        _bitmap = null;
    }
}
