/*
 * Immutable record pairing a library part's identifier with its hash.
 */
namespace EvreNor.LibraryServices;

public record LibraryPartStatisticsEntry(string LibraryPartIdentifier, string LibraryPartHash);
