// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.FileUtil.
using System.Diagnostics;
using System.Security.Cryptography;

namespace DentalConfig.Utils;

public static partial class FileUtil
{
    public static LongPathHelper FileIOLongPath { get; } = new LongPathHelper();

    // Directory.Exists that gives up (false) after the timeout, e.g. on a network share that does not answer.
    public static bool DirectoryExistsWithTimeout(string path, int timeoutMilliseconds = 2000)
    {
        if (string.IsNullOrEmpty(path))
            return false;
        var task = Task.Run(() => Directory.Exists(path));
        return task.Wait(timeoutMilliseconds) && task.Result;
    }

    public static string GetSHA256Hash(string filename)
    {
        using (var stream = File.OpenRead(filename))
        using (var sha256 = SHA256.Create())
            return string.Concat(sha256.ComputeHash(stream).Select(b => b.ToString("x2")));
    }

    // Path.Combine of the non-empty parts.
    public static string JoinPaths(params string[] parts)
        => parts == null ? "" : Path.Combine(parts.Where(p => !string.IsNullOrEmpty(p)).ToArray());

    // Shows the file selected in the file manager.
    public static void OpenFileInExplorer(string filename)
    {
        if (string.IsNullOrEmpty(filename))
            return;
        if (IsWindows)
            Start("explorer.exe", "/select,\"" + filename + "\"");
        else
            Start("xdg-open", "\"" + (Path.GetDirectoryName(filename) ?? filename) + "\"");
    }

    private static bool IsWindows => Path.DirectorySeparatorChar == '\\';

    private static void Start(string program, string arguments)
    {
        try
        {
            Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false })?.Dispose();
        }
        catch (System.ComponentModel.Win32Exception ex)
        {
            Trace.WriteLine("FileUtil: could not start " + program + ": " + ex.Message);
        }
    }

    // Long-path forms of paths on Windows ("\\?\C:\..." and "\\?\UNC\server\..."); other systems have no such limit.
    public sealed class LongPathHelper
    {
        public string MakeUNC(string path)
        {
            if (string.IsNullOrEmpty(path) || !IsWindows || path.StartsWith(@"\\?\", StringComparison.Ordinal))
                return path;
            if (path.StartsWith(@"\\", StringComparison.Ordinal))
                return @"\\?\UNC\" + path.Substring(2);
            return @"\\?\" + Path.GetFullPath(path);
        }
    }
}
