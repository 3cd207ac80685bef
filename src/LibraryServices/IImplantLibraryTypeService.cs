/*
 * Lists generic and non-generic implant library types and works out a file's type, which may be
 * null.
 */
using System.Collections.Generic;

namespace EvreNor.LibraryServices
{
    public interface IImplantLibraryTypeService
    {
        IReadOnlyCollection<ImplantLibraryType> GenericLibraryTypes { get; }
        IReadOnlyCollection<ImplantLibraryType> NonGenericLibraryTypes { get; }
        ImplantLibraryType? GetImplantLibraryTypeFromFile(string fullfilename);
    }
}
