/*
 * Records installed and used libraries, either as ImplantLibraryEntry or as any signed entry,
 * pairing each use with its tooth part. Persist has a generic overload restricted to signed entry
 * types.
 */
using DentalConfig.GenericLibrary;

namespace EvreNor.LibraryServices
{
    public interface IImplantLibraryStatisticsService
    {
        void RegisterInstalledLibrary(ImplantLibraryEntry entry);
        void RegisterInstalledLibrary(ILibraryEntryWithSignature entry);
        void RegisterUsedLibrary(ImplantLibraryEntry entry, ToothPart toothPart);
        void RegisterUsedLibrary(ILibraryEntryWithSignature entry, ToothPart toothPart);
        void Persist();
        void Persist<TLibrary>() where TLibrary : ILibraryEntryWithSignature, new();
    }
}
