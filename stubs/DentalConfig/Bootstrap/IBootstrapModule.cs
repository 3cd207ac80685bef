// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Bootstrap.IBootstrapModule.
namespace DentalConfig.Bootstrap;

public partial interface IBootstrapModule
{
}
