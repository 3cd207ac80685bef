// Stand-in for the maker's DentalConfig assembly: the icon set ConfigBase.Icon hands out (image files by name from an icon directory).
using System.Windows.Media.Imaging;

namespace DentalConfig;

public class IconProvider
{
    private static readonly string[] Extensions = { ".png", ".ico", ".bmp", ".jpg", ".gif" };
    // object-typed so that the type loads where WPF is missing (Mono).
    private readonly Dictionary<string, object> _cache = new(StringComparer.OrdinalIgnoreCase);
    private string _directory;

    // Directory of the icon image files, default "Icons" beside the program.
    public string Directory
    {
        get => _directory ??= Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons");
        set { _directory = value; lock (_cache) _cache.Clear(); }
    }

    private string GetFileName(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        var dir = Directory;
        foreach (var candidate in new[] { name }.Concat(Extensions.Select(e => name + e)))
        {
            var file = Path.Combine(dir, candidate);
            if (File.Exists(file))
                return file;
        }
        return null;
    }

    // null when no image file has that name.
    public BitmapSource this[string name]
    {
        get
        {
            lock (_cache)
            {
                if (name != null && _cache.TryGetValue(name, out var cached))
                    return (BitmapSource)cached;
                var file = GetFileName(name);
                BitmapSource image = null;
                if (file != null)
                {
                    var bi = new BitmapImage();
                    bi.BeginInit();
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.UriSource = new Uri(file, UriKind.Absolute);
                    bi.EndInit();
                    bi.Freeze();
                    image = bi;
                }
                if (name != null)
                    _cache[name] = image;
                return image;
            }
        }
    }

    public System.Drawing.Bitmap GetBitmap(string name)
    {
        var file = GetFileName(name);
        if (file == null)
            return null;
        using var loaded = System.Drawing.Image.FromFile(file);
        return new System.Drawing.Bitmap(loaded);
    }
}
