// Stand-in for the maker's DentalConfig assembly, type DentalConfig.I18nProvider: the translation provider (returns the text it holds for a key, the key itself
// where it has none) and the dental-notation helpers (FDI, Universal, Palmer).
using System.Collections.Concurrent;
using System.Globalization;

namespace DentalConfig;

public enum DentalNotation
{
    FDI,
    Universal,
    Palmer,
}

[Serializable]
public partial class I18nProvider : ITranslationProvider
{
    private readonly ConcurrentDictionary<string, string> _texts = new(StringComparer.Ordinal);

    public I18nProvider() { }

    public static ITranslationProvider Current { get; set; } = new I18nProvider();

    public static DentalNotation UsedDentalNotation { get; set; } = DentalNotation.FDI;

    public static Dictionary<string, string> CultureNameForLanguageSetting { get; } = new(StringComparer.OrdinalIgnoreCase)
    {
        ["English"] = "en", ["en"] = "en",
        ["German"] = "de", ["Deutsch"] = "de", ["de"] = "de",
        ["French"] = "fr", ["fr"] = "fr",
        ["Italian"] = "it", ["it"] = "it",
        ["Spanish"] = "es", ["es"] = "es",
        ["Portuguese"] = "pt", ["pt"] = "pt",
        ["Dutch"] = "nl", ["nl"] = "nl",
        ["Polish"] = "pl", ["pl"] = "pl",
        ["Russian"] = "ru", ["ru"] = "ru",
        ["Turkish"] = "tr", ["tr"] = "tr",
        ["Japanese"] = "ja", ["ja"] = "ja",
        ["Korean"] = "ko", ["ko"] = "ko",
        ["Chinese"] = "zh-CN", ["zh"] = "zh-CN",
    };

    public string this[string key] => key != null && _texts.TryGetValue(key, out var text) ? text : key;

    public void Set(string key, string text)
    {
        if (key != null)
            _texts[key] = text;
    }

    public bool TryTranslate(string key, ref string translation)
    {
        if (key != null && _texts.TryGetValue(key, out var text))
        {
            translation = text;
            return true;
        }
        return false;
    }

    public string StringFormat(string keyOrFormat, params object[] args)
    {
        var format = this[keyOrFormat] ?? string.Empty;
        if (args == null || args.Length == 0)
            return format;
        try
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }
        catch (FormatException)
        {
            return format + " " + string.Join(", ", args.Select(a => a?.ToString()));
        }
    }

    public static string GetUsedDentalNotationAsString() => UsedDentalNotation switch
    {
        DentalNotation.Universal => "Universal",
        DentalNotation.Palmer => "Palmer",
        _ => "FDI",
    };

    public static string GetToothNumberForDisplay(int toothNumberFDI)
    {
        if (!IsFDI(toothNumberFDI))
            return toothNumberFDI.ToString(CultureInfo.InvariantCulture);
        switch (UsedDentalNotation)
        {
            case DentalNotation.Universal:
                return FDIToUniversal(toothNumberFDI).ToString(CultureInfo.InvariantCulture);
            case DentalNotation.Palmer:
                var quadrant = toothNumberFDI / 10;
                var prefix = quadrant switch { 1 => "UR", 2 => "UL", 3 => "LL", _ => "LR" };
                return prefix + (toothNumberFDI % 10).ToString(CultureInfo.InvariantCulture);
            default:
                return toothNumberFDI.ToString(CultureInfo.InvariantCulture);
        }
    }

    // Turns a tooth number written in the used notation into FDI (Palmer numbers are taken as FDI).
    public static int GetToothNumberFDI(int toothNumber)
    {
        if (UsedDentalNotation == DentalNotation.Universal && toothNumber >= 1 && toothNumber <= 32)
            return UniversalToFDI(toothNumber);
        return toothNumber;
    }

    private static bool IsFDI(int toothNumber)
    {
        int quadrant = toothNumber / 10, position = toothNumber % 10;
        return quadrant >= 1 && quadrant <= 4 && position >= 1 && position <= 8;
    }

    private static int FDIToUniversal(int fdi)
    {
        int quadrant = fdi / 10, position = fdi % 10;
        return quadrant switch
        {
            1 => 9 - position,
            2 => 8 + position,
            3 => 25 - position,
            _ => 24 + position,
        };
    }

    private static int UniversalToFDI(int universal)
    {
        if (universal <= 8) return 10 + (9 - universal);
        if (universal <= 16) return 20 + (universal - 8);
        if (universal <= 24) return 30 + (25 - universal);
        return 40 + (universal - 24);
    }
}
