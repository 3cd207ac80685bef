// Stand-in for the maker's DentalConfig assembly, type DentalConfig.ErrorReporting: writes what it is handed (exceptions, session events, meta data) to Trace and the console.
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace DentalConfig;

public partial class ErrorReporting
{
    private static readonly object _lock = new();
    private static readonly Dictionary<string, string> _metaData = new();
    private static readonly HashSet<string> _namesToAnonymize = new(StringComparer.OrdinalIgnoreCase);
    private static int _handlingDepth;

    public static DateTime StartTime { get; } = GetProcessStartTime();

    public static bool IsExceptionHandlingRunningNow => Volatile.Read(ref _handlingDepth) > 0;

    public static string DisplayAdapterInfo
    {
        get => GetMetaData(nameof(DisplayAdapterInfo)) ?? string.Empty;
        set => AddMetaData(nameof(DisplayAdapterInfo), value, true);
    }

    public static bool WriteToConsole { get; set; } = true;

    public static string AddSessionEvent(string sessionEvent)
    {
        var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + Anonymize(sessionEvent ?? string.Empty);
        Log("SessionEvent: " + line);
        return line;
    }

    public static void HandleException(Exception ex, bool showUserMessage = true, string additionalInfo = null)
    {
        if (ex == null)
            return;
        Interlocked.Increment(ref _handlingDepth);
        try
        {
            var text = Anonymize(DescribeException(ex) + (string.IsNullOrEmpty(additionalInfo) ? "" : Environment.NewLine + "Info: " + additionalInfo));
            Log("HandleException: " + text);
            if (showUserMessage)
            {
                try
                {
                    ShowUserMessage(ex);
                }
                catch (Exception uiEx) when (uiEx is FileNotFoundException || uiEx is TypeLoadException || uiEx is InvalidOperationException)
                {
                    Log("No user interface to show the message: " + uiEx.Message);
                }
            }
        }
        finally
        {
            Interlocked.Decrement(ref _handlingDepth);
        }
    }

    public static void AddMetaData(string key, string value, bool doNotLog = false)
    {
        if (key == null)
            return;
        lock (_lock)
            _metaData[key] = value;
        if (!doNotLog)
            Log("MetaData: " + key + "=" + Anonymize(value ?? string.Empty));
    }

    public static string GetMetaData(string key)
    {
        if (key == null)
            return null;
        lock (_lock)
            return _metaData.TryGetValue(key, out var value) ? value : null;
    }

    public static void PatientNameToAnonymizeRegister(string name, string firstName = null)
    {
        lock (_lock)
        {
            foreach (var n in new[] { name, firstName })
                if (!string.IsNullOrWhiteSpace(n) && n.Trim().Length > 1)
                    _namesToAnonymize.Add(n.Trim());
        }
    }

    private static string Anonymize(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;
        string[] names;
        lock (_lock)
            names = _namesToAnonymize.OrderByDescending(n => n.Length).ToArray();
        foreach (var name in names)
            text = System.Text.RegularExpressions.Regex.Replace(text, System.Text.RegularExpressions.Regex.Escape(name), "***", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        return text;
    }

    // Kept apart so that hosts without WPF (e.g. Mono) can still record exceptions.
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void ShowUserMessage(Exception ex)
        => SolverenMessageBox.Show(Anonymize(ex.Message), ex.GetType().Name, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);

    private static string DescribeException(Exception ex)
    {
        var sb = new System.Text.StringBuilder();
        for (var e = ex; e != null; e = e.InnerException)
        {
            if (sb.Length > 0)
                sb.AppendLine().Append(" ---> ");
            sb.Append(e.GetType().FullName).Append(": ").Append(e.Message);
        }
        if (ex.StackTrace != null)
            sb.AppendLine().Append(ex.StackTrace);
        return sb.ToString();
    }

    private static void Log(string text)
    {
        Trace.WriteLine(text, "ErrorReporting");
        if (WriteToConsole)
        {
            try { Console.Error.WriteLine("[ErrorReporting] " + text); }
            catch (IOException) { }
        }
    }

    private static DateTime GetProcessStartTime()
    {
        try { return Process.GetCurrentProcess().StartTime; }
        catch (Exception) { return DateTime.Now; }
    }
}
