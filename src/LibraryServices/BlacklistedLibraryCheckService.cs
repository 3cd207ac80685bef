/*
 * Flags entries with a recalled signature or a software version mismatch as blacklisted, and
 * reports unsigned entries separately when not blacklisted; a null entry is neither.
 */
using DentalConfig.GenericLibrary;

namespace EvreNor.LibraryServices;

public class BlacklistedLibraryCheckService : IBlacklistedLibraryCheckService
{
    public bool IsBlacklisted(ILibraryEntryWithSignature libraryEntry) => libraryEntry is { HasRecalledSignature: true } or { SoftwareVersionConstraintMismatch: true };

    public bool IsUnsignedButNotBlacklisted(ILibraryEntryWithSignature libraryEntry) => libraryEntry is { IsSigned: false } && !IsBlacklisted(libraryEntry);
}
