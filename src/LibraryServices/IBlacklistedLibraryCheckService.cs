/*
 * Classifies a library entry carrying a signature as blacklisted, or as unsigned but not
 * blacklisted.
 */
using DentalConfig.GenericLibrary;

namespace EvreNor.LibraryServices
{
    public interface IBlacklistedLibraryCheckService
    {
        bool IsBlacklisted(ILibraryEntryWithSignature libraryEntry);
        bool IsUnsignedButNotBlacklisted(ILibraryEntryWithSignature libraryEntry);
    }
}
