/*
 * Asks the user about using an unsigned library and reports that a blacklisted one is refused.
 */
namespace EvreNor.LibraryServices
{
    public interface ILibraryPromptService
    {
        bool AskUserIfHeWantsToUseUnsignedLibrary(string libraryDisplayInformation, bool useAnyWay);
        bool InformUserBlacklistedLibraryCannotBeUsed(string libraryDisplayInformation);
    }
}
