// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Configuration.Benchmarks: timings of named code sections (recorded; traced when Enabled).
using System.Collections.Concurrent;
using System.Globalization;

namespace DentalConfig.Configuration;

public partial class Benchmarks
{
    public sealed class Measurement
    {
        public Measurement(string name, TimeSpan duration)
        {
            Name = name;
            Duration = duration;
        }

        private string Name { get; }
        private TimeSpan Duration { get; }
    }

    private static readonly ConcurrentQueue<Measurement> _measurements = new();

    public static bool Enabled { get; set; }

    public static int MaxKeptMeasurements { get; set; } = 10000;

    private static void Record(string name, TimeSpan duration)
    {
        if (!Enabled)
            return;
        _measurements.Enqueue(new Measurement(name, duration));
        while (_measurements.Count > MaxKeptMeasurements && _measurements.TryDequeue(out _)) { }
        System.Diagnostics.Trace.WriteLine(name + ": " + duration.TotalMilliseconds.ToString("0.###", CultureInfo.InvariantCulture) + " ms", "Benchmark");
    }
}
