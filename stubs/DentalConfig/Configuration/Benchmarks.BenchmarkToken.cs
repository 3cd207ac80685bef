// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Configuration.Benchmarks+BenchmarkToken.
namespace DentalConfig.Configuration;

public partial class Benchmarks
{
    public partial class BenchmarkToken
    {
    }
}
