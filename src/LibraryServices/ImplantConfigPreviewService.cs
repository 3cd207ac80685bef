using System;
using DentalConfig;

namespace EvreNor.LibraryServices;

public class ImplantConfigPreviewService : SingleLibraryPreviewServiceBase<ImplantConfig>
{
    protected override ToothPartType? PreviewToothPartType => _libraryEntry?.PreviewToothPartType;

    public ImplantConfigPreviewService(ImplantConfig implantConfig) : base(implantConfig) { }

    protected override OpResult LoadToToothAndReturnOpResult(Tooth tooth, Scene scene)
    {
        try
        {
            // For the time being, we restrict ourselves to a single preview implant
            var toothPart = _libraryEntry?.LoadImplantPart(scene, (ToothPartType)PreviewToothPartType);
            if (toothPart == null)
                return OpResult.FromSuccess();
            // The part is added to the tooth before the config set is registered; the returned
            // incompatible configs are not used.
            tooth.AddPart(toothPart);
            // This staggers and commits the implant to position correctly but has no direct implications on the preview
            tooth.ImplantConfigs.ImplantConfigSetup.AddConfigToCorrectPositionAndReturnIncompatibleConfigs(new ImplantLibraryUtility.ImplantConfigSet(_libraryEntry, toothPart));
        }
        catch (Exception e)
        {
            return OpResult.FromError(e);
        }
        return OpResult.FromSuccess();
    }
}
