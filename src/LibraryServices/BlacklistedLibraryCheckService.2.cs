/*
 * Flags library entries with a recalled signature or software-version mismatch as blacklisted, and
 * reports unsigned entries that are not blacklisted; null entries yield false.
 */
namespace EvreNor.LibraryServices
{
    internal class BlacklistedLibraryCheckService
    {
        public bool IsBlacklisted(DentalConfig.GenericLibrary.ILibraryEntryWithSignature libraryEntry)
            => libraryEntry is { } && (libraryEntry.HasRecalledSignature || libraryEntry.SoftwareVersionConstraintMismatch);

        public bool IsUnsignedButNotBlacklisted(DentalConfig.GenericLibrary.ILibraryEntryWithSignature libraryEntry)
            => libraryEntry is { } && !libraryEntry.IsSigned && !IsBlacklisted(libraryEntry);
    }
}
