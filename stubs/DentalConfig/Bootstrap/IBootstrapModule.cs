// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Bootstrap.IBootstrapModule: a module registers its services into the collection the start builds.
using Microsoft.Extensions.DependencyInjection;

namespace DentalConfig.Bootstrap;

public partial interface IBootstrapModule
{
    void Bootstrap(IServiceCollection serviceRegistry);
}
