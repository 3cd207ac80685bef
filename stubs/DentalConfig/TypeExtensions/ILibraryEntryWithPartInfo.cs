// Stand-in for the maker's DentalConfig assembly, type DentalConfig.TypeExtensions.ILibraryEntryWithPartInfo.
using DentalConfig.GenericLibrary;

namespace DentalConfig.TypeExtensions;

// A generic library entry whose mesh files come with part infos, and which can tell whether the installed library still matches it.
public partial interface ILibraryEntryWithPartInfo : ILibraryEntryWithSignature
{
    // toothPartType: the caller's tooth part type (an enum value); the result is the caller's part info object, null without one.
    object LoadPartInfo(object toothPartType, bool ignoreSoftwareVersionConstraint);

    bool IsLibraryAvailableAndOfIntegrity(object tooth, bool haltOnFirstProblem,
        out bool? configNotAvailable, out bool? configSignatureChanged,
        out List<object> partsChanged, out List<object> partsWithChangedPartInfo, out List<string> nonPartFilesChanged,
        out List<Type> missingCompatibilities);
}
