using System.Diagnostics;

namespace EvreNor;

/// <summary>
/// Times a scope (using block) and writes its duration to the trace when it ends.
/// </summary>
public sealed partial class BenchmarkToken : IDisposable
{
    private readonly Stopwatch _stopwatch;
    private bool _disposed;

    public BenchmarkToken(string name)
    {
        Name = name;
        _stopwatch = Stopwatch.StartNew();
    }

    public string Name { get; }

    public void Dispose()
    {
        if (_disposed)
            return;
        _disposed = true;
        _stopwatch.Stop();
        Trace.WriteLine("Benchmark " + Name + ": " + _stopwatch.Elapsed.TotalMilliseconds.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " ms");
    }
}
