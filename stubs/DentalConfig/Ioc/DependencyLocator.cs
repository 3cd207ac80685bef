// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Ioc.DependencyLocator.
namespace DentalConfig.Ioc;

public partial class DependencyLocator
{
}
