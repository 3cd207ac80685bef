// Stand-in for the maker's welnodor assembly, type welnodor.Maintenance.SolverenAppInfo: local usage statistics of program features
// (a counter and the last use per key, kept in the current user's registry; nothing is sent anywhere).
namespace welnodor.Maintenance;

public partial class SolverenAppInfo
{
    public static string StatisticsRegistryKey { get; set; } = @"Software\DentalCAD\statistics\usage";

    public static bool StatisticsEnabled { get; set; } = true;

    private static readonly object _lock = new();

    public static void StatisticsLogUsage(string key)
    {
        if (!StatisticsEnabled || string.IsNullOrWhiteSpace(key))
            return;
        var name = new string(key.Select(c => char.IsControl(c) || c == '\\' ? '_' : c).ToArray());
        lock (_lock)
        {
            try
            {
                var store = new RegistryEditorBase(StatisticsRegistryKey);
                store.SetInt32(name, store.GetInt32(name).GetValueOrDefault(0) + 1);
                store.SetString(name + "_LAST_DATEUTC", DateTime.UtcNow.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is System.Security.SecurityException || e is IOException)
            {
                // Statistics never stop the program.
            }
        }
    }

    // A file extension fit for a statistics key: lower case, without the dot, letters and digits only, at most 16 characters; "" otherwise.
    public static string StatisticsLogUsageForEvreNor_GetValidEnding(string extension)
    {
        if (string.IsNullOrWhiteSpace(extension))
            return "";
        var ext = extension.Trim().TrimStart('.').ToLowerInvariant();
        if (ext.Length == 0 || ext.Length > 16 || !ext.All(char.IsLetterOrDigit))
            return "";
        return ext;
    }
}
