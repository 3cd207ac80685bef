/*
 * Looks up prosthetic, implant and implant connection axes for a tooth or a library part under a
 * configuration. Any of these results may be null.
 */
using DentalBaseDotNet;

namespace EvreNor.LibraryServices
{
    public interface IImplantLibraryAxisInSceneService
    {
        Vec3? GetProstheticAxisForTooth(Tooth tooth);
        Vec3? GetProstheticAxisForLibraryPart(ImplantConfig config, ToothPart libraryPart);
        Vec3? GetImplantAxisForLibraryPart(ImplantConfig config, ToothPart libraryPart);
        Vec3? GetImplantConnectionAxisForLibraryPart(ImplantConfig config, ToothPart libraryPart);
    }
}
