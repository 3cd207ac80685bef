// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Configuration.Benchmarks.
namespace DentalConfig.Configuration;

public partial class Benchmarks
{
}
