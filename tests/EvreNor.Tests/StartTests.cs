/*
 * These tests check host startup from outside: service registration through
 * `HostStart.BuildServices`, scene opening, a settings file applied to both settings providers,
 * and the access-check delegate. The first two pass a logging callback and check the collected
 * lines. The settings test changes static, process-wide settings, so it restores them in
 * `finally`. `TempDir` is also used by the scene-file tests.
 */
using System.Collections.Concurrent;
using System.Windows.Forms;
using DentalConfig;
using DentalConfig.CloudStorage;
using EvreNor.ImplantPlanning;
using EvreNor.LibraryServices;
using EvreNor.LibraryServices.Validation;
using EvreNor.Services;
using Host;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace EvreNor.Tests;

public class StartTests
{
    [Fact]
    public void BuildServicesResolvesBothModulesThroughTheRealClasses()
    {
        var log = new List<string>();
        // Every startup message goes to the callback, so the list holds the "bootstrap" and
        // "resolved" lines checked below.
        var provider = HostStart.BuildServices(log.Add);

        Assert.IsType<Vec3ValidationService>(provider.GetRequiredService<IVec3ValidationService>());
        Assert.IsType<PointCollectionValidationService>(provider.GetRequiredService<IPointCollectionValidationService>());
        Assert.IsType<ZygomaticImplantValidationService>(provider.GetRequiredService<IZygomaticImplantValidationService>());
        Assert.IsType<ImplantLibraryCompatibilityService>(provider.GetRequiredService<IImplantLibraryCompatibilityService>());
        Assert.IsType<CloudStorageService>(provider.GetRequiredService<ICloudStorageService>());
        Assert.IsType<CloudStorageManager>(provider.GetRequiredService<ICloudStorageManager>());
        // The provider hands back the existing static settings object rather than a new instance.
        Assert.Same(Config.ApplicationSettings, provider.GetRequiredService<ApplicationSettingsProviderCAD>());
        // The preview cache is a keyed registration; its concrete type must be a thread-safe
        // `ConcurrentDictionary`.
        Assert.IsType<ConcurrentDictionary<string, IReadOnlyCollection<string>>>(
            provider.GetRequiredKeyedService<IDictionary<string, IReadOnlyCollection<string>>>("IPartInfoService.PreviewPartNumberCache"));
        // Every registration is resolved or reported; those that hold WPF types are reported, not fatal.
        int registered = log.Where(l => l.StartsWith("bootstrap ")).Sum(l => int.Parse(l.Split(':')[1].Trim().Split(' ')[0]));
        // A bootstrap line is split at its first colon, and the first word after it is parsed as a
        // count. For example, "bootstrap X: 12 services" adds 12. The total must equal the number
        // of "resolved " lines. A bootstrap line with no colon would throw here.
        Assert.Equal(registered, log.Count(l => l.StartsWith("resolved ")));
        Assert.Contains(log, l => l.Contains("ILibraryPromptService: needs WPF"));
    }

    [Fact]
    public void OpenSceneReportsThatTheSceneNeedsWpf()
    {
        var log = new List<string>();
        using var form = new Form();
        // The scene cannot be built without WPF, so null is returned with a "needs WPF" log line,
        // and no "loaded" line may appear.
        Assert.Null(HostStart.OpenScene(form, new[] { "missing.stl" }, log.Add));
        Assert.Contains(log, l => l.Contains("needs WPF"));
        Assert.DoesNotContain(log, l => l.StartsWith("loaded"));
    }

    [Fact]
    public void ImplantPlanningSettingsFileUpdatesBothProviders()
    {
        var cad = Config.ApplicationSettings;
        bool before = cad.AbutmentDesignShowAngulatedScrewChannelRelativeToAbutmentTop;
        double lengthBefore = ApplicationSettingsProviderImplantPlanning.Instance.ImplantInsertionChannelLength;
        var path = Path.Combine(TempDir(), "usersettings-implantplanning.xml");
        // The file sets the boolean to the opposite of its current value, written in lower case as
        // XML booleans are, so a change can be detected.
        File.WriteAllText(path,
            "<ApplicationSettingsProviderImplantPlanning>" +
            $"<AbutmentDesignShowAngulatedScrewChannelRelativeToAbutmentTop>{(!before).ToString().ToLowerInvariant()}</AbutmentDesignShowAngulatedScrewChannelRelativeToAbutmentTop>" +
            "<ImplantInsertionChannelLength>12.5</ImplantInsertionChannelLength>" +
            "</ApplicationSettingsProviderImplantPlanning>");
        try
        {
            // One implant-planning settings file must update the CAD settings object in place and
            // the implant-planning singleton as well.
            ApplicationSettingsProviderImplantPlanning.UpdateSettingsFromFile(path);
            Assert.Same(cad, Config.ApplicationSettings);
            Assert.Equal(!before, cad.AbutmentDesignShowAngulatedScrewChannelRelativeToAbutmentTop);
            Assert.Equal(12.5, ApplicationSettingsProviderImplantPlanning.Instance.ImplantInsertionChannelLength);
        }
        finally
        {
            // Restores both static values so later tests in the same process see the original
            // settings.
            cad.AbutmentDesignShowAngulatedScrewChannelRelativeToAbutmentTop = before;
            ApplicationSettingsProviderImplantPlanning.Instance.ImplantInsertionChannelLength = lengthBefore;
        }
    }

    [Fact]
    public void AccessCheckRefusesWhenTheHostSetsNoDelegate()
    {
        Assert.Null(Config.DAccessCheckTimerTriggerDelegate);
        // With no delegate set by the host, the trigger throws instead of skipping the check.
        Assert.Throws<InvalidProgramException>(() => Config.DAccessCheckTimerTrigger());
    }

    internal static string TempDir()
    {
        // Each call creates a new GUID-named folder, which is not deleted afterwards.
        var dir = Path.Combine(Path.GetTempPath(), "evrenor-q2-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}
