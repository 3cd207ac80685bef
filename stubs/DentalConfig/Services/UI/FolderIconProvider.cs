// Stand-in for the maker's DentalConfig assembly: an IIconProvider reading "<key>.png" (or .ico/.bmp/.jpg) from a folder, cached; null where no file is.
using System.Collections.Concurrent;
using System.Windows.Media.Imaging;

namespace DentalConfig.Services.UI;

public class FolderIconProvider : IIconProvider
{
    private static readonly string[] Extensions = { ".png", ".ico", ".bmp", ".jpg" };
    // Values are BitmapSources, kept as object so that the class loads where WPF is missing (Mono).
    private readonly ConcurrentDictionary<string, object> _cache = new(StringComparer.OrdinalIgnoreCase);

    public FolderIconProvider(string iconDirectory)
    {
        IconDirectory = iconDirectory;
    }

    private string IconDirectory { get; }

    public BitmapSource this[string key]
    {
        get
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(IconDirectory))
                return null;
            return (BitmapSource)_cache.GetOrAdd(key, k => Load(k));
        }
    }

    private BitmapSource Load(string key)
    {
        foreach (var ext in Extensions)
        {
            var path = Path.Combine(IconDirectory, key + ext);
            if (!File.Exists(path))
                continue;
            using var stream = File.OpenRead(path);
            var image = ImageHelper.BitmapSourceFromStream(stream);
            if (image.CanFreeze)
                image.Freeze();
            return image;
        }
        return null;
    }
}
