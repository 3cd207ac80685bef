/*
 * Registers the part-info, library, validation and settings services with the container, all as
 * singletons. A keyed concurrent dictionary is registered first as a shared cache. The colour and
 * application settings are not built by the container; factory lambdas return the static Config
 * members instead.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using DentalConfig.Bootstrap;
using EvreNor.LibraryServices;
using EvreNor.LibraryServices.Validation;
using EvreNor.Services;
using Microsoft.Extensions.DependencyInjection;

namespace EvreNor.Bootstrap;

public class EvreNorBootstrapModule : IBootstrapModule
{
    public void Bootstrap(IServiceCollection serviceRegistry)
    {
        // This is a keyed registration, so it is injected only where this exact key string is
        // requested, and every such consumer shares the one dictionary. ConcurrentDictionary lets
        // concurrent readers and writers use that shared instance.
        serviceRegistry.AddKeyedSingleton<IDictionary<string, IReadOnlyCollection<string>>, ConcurrentDictionary<string, IReadOnlyCollection<string>>>("IPartInfoService.PreviewPartNumberCache");
        serviceRegistry.AddSingleton<IPartInfoService, PartInfoService>();

        // Set application and color settings for EvreNor
        serviceRegistry.AddSingleton<IColorProviderCAD>(_ => Config.ColorParams);
        serviceRegistry.AddSingleton<ApplicationSettingsProviderCAD>(_ => Config.ApplicationSettings);

        serviceRegistry.AddSingleton<IAbutmentSupportScrewChannelAlignmentService, AbutmentSupportScrewChannelAlignmentService>();
        serviceRegistry.AddSingleton<IBlacklistedLibraryCheckService, BlacklistedLibraryCheckService>();
        serviceRegistry.AddSingleton<IImplantAndToolsPreviewService, ImplantAndToolsPreviewService>();
        serviceRegistry.AddSingleton<IImplantLibraryCompatibilityService, ImplantLibraryCompatibilityService>();
        serviceRegistry.AddSingleton<IImplantLibraryStatisticsService, ImplantLibraryStatisticsService>();
        serviceRegistry.AddSingleton<IImplantLibraryTypeService, ImplantLibraryTypeService>();
        serviceRegistry.AddSingleton<ILibraryIdentifierService, LibraryIdentifierService>();
        serviceRegistry.AddSingleton<ILibraryMeshService, LibraryMeshService>();
        serviceRegistry.AddSingleton<ILibraryRegulatoryRequirementService, LibraryRegulatoryRequirementService>();
        serviceRegistry.AddSingleton<ILibraryPromptService, LibraryPromptService>();
        serviceRegistry.AddSingleton<ILibraryStatisticsService, LibraryStatisticsService>();
        serviceRegistry.AddSingleton<IProstheticComponentTypeService, ProstheticComponentTypeService>();
        serviceRegistry.AddSingleton<IProtocolStepsInconsistencyCheckService, ProtocolStepsInconsistencyCheckService>();
        serviceRegistry.AddSingleton<ICrownGenerationToothPartInformationService, CrownGenerationToothPartInformation>();
        serviceRegistry.AddSingleton<ISleeveWindowService, SleeveWindowService>();
        serviceRegistry.AddSingleton<ITiBaseLibraryPartGenerationService, TiBaseLibraryPartGenerationService>();
        serviceRegistry.AddSingleton<IBarLibraryService, BarLibraryService>();
        serviceRegistry.AddSingleton<IToothPartFactoryService, ToothPartFactoryService>();
        serviceRegistry.AddSingleton<IVec3ValidationService, Vec3ValidationService>();
        serviceRegistry.AddSingleton<IImplantLibraryAxisInSceneService, ImplantLibraryAxisInSceneService>();

        // These are validation services. As singletons, one instance serves every consumer of each
        // interface.
        serviceRegistry.AddSingleton<IPointCollectionValidationService, PointCollectionValidationService>();
        serviceRegistry.AddSingleton<IScrewChannelParameterValidationService, ScrewChannelParameterValidationService>();
        serviceRegistry.AddSingleton<IZygomaticImplantValidationService, ZygomaticImplantValidationService>();
        serviceRegistry.AddSingleton<ILibraryMinimumThicknessValidationService, LibraryMinimumThicknessValidationService>();
    }
}
