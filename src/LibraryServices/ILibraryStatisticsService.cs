/*
 * Records installed libraries and used libraries with their part entries, and persists statistics
 * for a named library type.
 */
using DentalConfig.GenericLibrary;

namespace EvreNor.LibraryServices
{
    public interface ILibraryStatisticsService
    {
        void RegisterInstalledLibrary(LibraryStatisticsEntry entry);
        void RegisterUsedLibrary(LibraryStatisticsEntry libraryEntry, LibraryPartStatisticsEntry partEntry);
        void Persist(string libraryType);
    }
}
