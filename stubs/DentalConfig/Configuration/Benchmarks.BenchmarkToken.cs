// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Configuration.Benchmarks+BenchmarkToken: times the section between creation and Dispose.
namespace DentalConfig.Configuration;

public partial class Benchmarks
{
    public partial class BenchmarkToken : IDisposable
    {
        private readonly System.Diagnostics.Stopwatch _watch = System.Diagnostics.Stopwatch.StartNew();
        private bool _disposed;

        public BenchmarkToken(string name)
        {
            Name = name;
        }

        private string Name { get; }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            _watch.Stop();
            Record(Name, _watch.Elapsed);
        }
    }
}
