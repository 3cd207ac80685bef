using DentalBaseDotNet;
using DentalConfig.Bootstrap;
using DentalConfig.Ioc;
using EvreNor;
using EvreNor.Bootstrap;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Forms;

namespace Host;

// What the host program does for this assembly: registers its services, then opens a scene and loads mesh files into it.
public static class HostStart
{
    // Runs both bootstrap modules, adds what the host itself hands in (translation, messaging, file system),
    // builds the provider and resolves every service the modules registered.
    public static IServiceProvider BuildServices(Action<string> log)
    {
        var services = new ServiceCollection();
        new DentalConfigBootstrapModule().Bootstrap(services);
        int hostCount = services.Count;
        IBootstrapModule[] modules = { new EvreNorBootstrapModule(), new CloudStorageBootstrapModule() };
        foreach (var module in modules)
        {
            module.Bootstrap(services);
            log($"bootstrap {module.GetType().Name}: {services.Count - hostCount} services registered");
        }
        var provider = DependencyLocator.Build(services);
        foreach (var descriptor in services.Skip(hostCount))
        {
            object service = descriptor.IsKeyedService
                ? ((IKeyedServiceProvider)provider).GetRequiredKeyedService(descriptor.ServiceType, descriptor.ServiceKey)
                : provider.GetRequiredService(descriptor.ServiceType);
            log($"resolved {descriptor.ServiceType.Name} -> {service.GetType().Name}");
        }
        return provider;
    }

    // Opens a form holding a scene and loads each file into it as a tooth part, as the scene's own loading does.
    public static Scene OpenScene(Form form, IEnumerable<string> files, Action<string> log)
    {
        var scene = new Scene { Dock = DockStyle.Fill };
        form.Controls.Add(scene);
        form.Show();
        log("scene opened");
        foreach (var file in files)
        {
            var part = new ToothPart(ToothPartType.UnsegmentedJaw, scene, file);
            log($"loaded {Path.GetFileName(file)}: {part.VertexCount} vertices, {part.TriangleCount} triangles");
        }
        return scene;
    }
}
