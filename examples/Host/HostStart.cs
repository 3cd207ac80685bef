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
    // builds the provider, sets up cloud storage and resolves every service the modules registered.
    public static IServiceProvider BuildServices(Action<string> log)
    {
        var services = new ServiceCollection();
        new DentalConfigBootstrapModule().Bootstrap(services);
        int hostCount = services.Count;
        IBootstrapModule[] modules = { new EvreNorBootstrapModule(), new CloudStorageBootstrapModule() };
        foreach (var module in modules)
        {
            int before = services.Count;
            module.Bootstrap(services);
            log($"bootstrap {module.GetType().Name}: {services.Count - before} services registered");
        }
        var provider = DependencyLocator.Build(services);
        DentalConfig.ConfigBase.Translation = provider.GetRequiredService<DentalConfig.ITranslationProvider>();
        provider.GetRequiredService<DentalConfig.CloudStorage.ICloudStorageManager>().Initialize();
        foreach (var descriptor in services.Skip(hostCount))
        {
            try
            {
                object service = descriptor.IsKeyedService
                    ? ((IKeyedServiceProvider)provider).GetRequiredKeyedService(descriptor.ServiceType, descriptor.ServiceKey)
                    : provider.GetRequiredService(descriptor.ServiceType);
                log($"resolved {descriptor.ServiceType.Name} -> {service.GetType().Name}");
            }
            catch (Exception ex) when (NeedsWpf(ex))
            {
                log($"resolved {descriptor.ServiceType.Name}: needs WPF, which this runtime lacks");
            }
        }
        return provider;
    }

    // True when the exception comes from WPF's assemblies missing (Mono has no PresentationCore/PresentationFramework).
    public static bool NeedsWpf(Exception ex)
    {
        for (; ex != null; ex = ex.InnerException)
            if (ex is TypeLoadException || ex.Message.Contains("PresentationCore") || ex.Message.Contains("PresentationFramework"))
                return true;
        return false;
    }

    // Opens a form holding a scene and loads each file into it as a tooth part, as the scene's own loading does.
    // Returns null where the scene can't be made because WPF is missing (Mono): the scene holds WPF parts.
    public static Scene OpenScene(Form form, IEnumerable<string> files, Action<string> log)
    {
        form.Show();
        Scene scene;
        try
        {
            scene = CreateScene();
        }
        catch (Exception ex) when (NeedsWpf(ex))
        {
            log("scene: needs WPF, which this runtime lacks; no file loaded");
            return null;
        }
        form.Controls.Add(scene);
        log("scene opened");
        foreach (var file in files)
        {
            var part = new ToothPart(ToothPartType.UnsegmentedJaw, scene, file);
            log($"loaded {Path.GetFileName(file)}: {part.VertexCount} vertices, {part.TriangleCount} triangles");
        }
        log($"scene holds {scene.ViewerObjects.Count} objects");
        return scene;
    }

    // Kept apart so that the runtime meets the Scene type only when this is called.
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static Scene CreateScene() => new Scene { Dock = DockStyle.Fill };
}
