// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Ioc.DependencyLocator: resolves from the IServiceProvider the start builds (static, settable).
using Microsoft.Extensions.DependencyInjection;

namespace DentalConfig.Ioc;

public partial class DependencyLocator
{
    public static IServiceProvider ServiceProvider { get; set; }

    // Builds the provider from the given modules' registrations and makes it the current one.
    public static IServiceProvider Build(IServiceCollection services, params Bootstrap.IBootstrapModule[] modules)
    {
        services ??= new ServiceCollection();
        foreach (var module in modules ?? new Bootstrap.IBootstrapModule[0])
            module?.Bootstrap(services);
        ServiceProvider = services.BuildServiceProvider();
        return ServiceProvider;
    }

    // Null when no provider is set or the type is not registered.
    public static T GetDependency<T>() where T : class => ServiceProvider?.GetService<T>();
}
