// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Config.ColorParams: named colours and colour definitions of the DentalConfig level;
// names it does not hold are asked of Fallback (the host may point it at its colour provider).
using System.Collections.Concurrent;
using System.Drawing;

namespace DentalConfig.Config;

public partial class ColorParams
{
    private static readonly ConcurrentDictionary<string, Color> _colors = new(StringComparer.OrdinalIgnoreCase);
    private static readonly ConcurrentDictionary<string, ColorDefinition> _definitions = new(StringComparer.OrdinalIgnoreCase);

    public static Func<string, Color?> ColorFallback { get; set; }

    // Color.Empty (or the given default) when the name is unknown.
    public static Color GetColor(string name, Color? defaultColor = null)
    {
        if (name != null && _colors.TryGetValue(name, out var color))
            return color;
        return (name != null ? ColorFallback?.Invoke(name) : null) ?? defaultColor ?? Color.Empty;
    }
}
