// Stand-in for the maker's DentalConfig assembly: registers the DentalConfig-level services (translation, UI messages, file system, error reporting, icons) for the start to build.
using DentalConfig.Services.FileSystem;
using DentalConfig.Services.UI;
using DentalConfig.Utils;
using Microsoft.Extensions.DependencyInjection;

namespace DentalConfig.Bootstrap;

public class DentalConfigBootstrapModule : IBootstrapModule
{
    public static string IconDirectory { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons");

    public void Bootstrap(IServiceCollection serviceRegistry)
    {
        serviceRegistry.AddSingleton<ITranslationProvider>(_ => I18nProvider.Current);
        serviceRegistry.AddSingleton<IUIMessagingService, UIWindowsMessagingService>();
        serviceRegistry.AddSingleton<IFileSystemService, FileSystemService>();
        serviceRegistry.AddSingleton<ExceptionHelper.IErrorReportingService, ExceptionHelper.ErrorReportingService>();
        serviceRegistry.AddSingleton<IIconProvider>(_ => new FolderIconProvider(IconDirectory));
    }
}
