/*
 * Immutable record of a library's type, entry type, folder name and signature identifier.
 */
namespace EvreNor.LibraryServices;

public record LibraryStatisticsEntry(string LibraryType, string LibraryEntryType, string LibraryFolderName, string LibrarySignatureIdentifier);
